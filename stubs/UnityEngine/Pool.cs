// Stand-in for Unity's UnityEngine.Pool.ObjectPool<T>: a stack of released objects, with the
// create/get/release/destroy callbacks and counts as Unity has them. CountAll counts the objects
// the pool itself created (in Get), so objects made elsewhere and handed to Release count only as
// inactive, and CountActive (CountAll - CountInactive) can go below zero.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        private readonly Stack<T> _inactive;
        private readonly Func<T> _createFunc;
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            _inactive = new Stack<T>(defaultCapacity);
            _createFunc = createFunc;
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public int CountAll { get; private set; }
        public int CountActive { get { return CountAll - CountInactive; } }
        public int CountInactive { get { return _inactive.Count; } }

        public T Get()
        {
            T element;
            if (_inactive.Count == 0)
            {
                element = _createFunc();
                CountAll++;
            }
            else
            {
                element = _inactive.Pop();
            }
            _actionOnGet?.Invoke(element);
            return element;
        }

        // Beyond maxSize inactive objects, a released object is destroyed instead of kept.
        public void Release(T element)
        {
            if (_collectionCheck && _inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _actionOnRelease?.Invoke(element);
            if (CountInactive < _maxSize)
            {
                _inactive.Push(element);
            }
            else
            {
                CountAll--;
                _actionOnDestroy?.Invoke(element);
            }
        }
    }
}

// Stand-in for Unity's UnityEngine.UI: Graphic and Image (they only keep their values: there is no
// renderer), Selectable with interactable, Select and simple move navigation, Button (a click or
// submit invokes onClick), Toggle (isOn fires onValueChanged when it changes), ScrollRect's
// settings and LayoutRebuilder.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> _all = new List<Selectable>();

        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable() => interactable;

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        // Moves the selection to the nearest active, interactable Selectable in that direction.
        public virtual void OnMove(AxisEventData eventData)
        {
            Vector3 dir;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: dir = Vector3.left; break;
                case MoveDirection.Right: dir = Vector3.right; break;
                case MoveDirection.Up: dir = Vector3.up; break;
                case MoveDirection.Down: dir = Vector3.down; break;
                default: return;
            }
            Selectable next = FindSelectable(dir);
            if (next != null && next.IsActive())
                eventData.selectedObject = next.gameObject;
        }

        // Scores each candidate ahead of this one by its distance along dir over its squared
        // distance, so near objects in line with dir win.
        public Selectable FindSelectable(Vector3 dir)
        {
            Vector3 from = transform.position;
            Selectable best = null;
            float best_score = 0f;
            foreach (Selectable other in _all)
            {
                if (other == this || other == null || !other.IsActive() || !other.IsInteractable())
                    continue;
                Vector3 to = other.transform.position - from;
                float along = Vector3.Dot(dir, to);
                if (along <= 0f)
                    continue;
                float score = along / to.sqrMagnitude;
                if (score > best_score)
                {
                    best_score = score;
                    best = other;
                }
            }
            return best;
        }

        protected override void OnEnable() => _all.Add(this);
        protected override void OnDisable() => _all.Remove(this);
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
                return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public virtual void OnPointerClick(PointerEventData eventData) => InternalToggle();
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
                return;
            _isOn = value;
            if (sendCallback)
                onValueChanged.Invoke(_isOn);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform viewport { get; set; }
        public Vector2 velocity { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        // No layout groups or size fitters exist here, so there is nothing to rebuild: sizes stay
        // as they were set.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

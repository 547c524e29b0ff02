/*
 * Draws indices from a weighted table that shifts after every draw. The drawn index drops back to
 * its base weight, while every other index gains loss times its base weight, so indices not drawn
 * lately become likelier. Reset copies the base weights into the live table and seeds the
 * generator, so it must follow SetBase or SetBaseUniform. Until Reset or a successful ReadJSON,
 * Initialized is false and the state is not serialized.
 */
using UnityEngine;

public class QuasiRandomInt : IJSONWriteable , IJSONReadable
{
    private float[] _probabilities;
    private float[] _base;
    private RandomInt _random;
    private float _loss;
    private int _count;
    private bool _initialized;

    public bool Initialized { get { return _initialized; } }

    public QuasiRandomInt(int count, float loss)
    {
    _probabilities = new float[count];
    _base = new float[count];
    _random = new RandomInt();
    _loss = loss;
    _count = count;
    _initialized = false;
    }

    public void SetBaseUniform()
    {
    float p = 1.0f / _probabilities.Length;
    for(int i = 0; i < _probabilities.Length; ++i)
    {
        _base[i] = p;
    }
    }

    public void SetBase(int index, float probability)
    {
    _base[index] = probability;
    }

    public void Reset(uint seed)
    {
    for(int i = 0; i < _count; ++i)
    {
        _probabilities[i] = _base[i];
    }

    _random.Reset(seed);
    _initialized = true;
    }

    /// <summary>
    /// Example with three base weights of 1/3 and loss 0.5: if index 0 is drawn, the weights become
    /// 1/3, 1/2, 1/2 and then normalize to 0.25, 0.375, 0.375. When v exceeds the total weight, the
    /// last index is chosen.
    /// </summary>
    public int Generate()
    {
    float v = _random.Value();

    int index = _probabilities.Length - 1;
    for(int i = 0; i < _probabilities.Length; ++i)
    {
        if(v < _probabilities[i])
        {
        index = i;
        break;
        }
        else
        {
        v -= _probabilities[i];
        }
    }

    _probabilities[index] = _base[index];
    float sum = 0.0f;
    for(int i = 0; i < _probabilities.Length; ++i)
    {
        if(i != index)
        _probabilities[i] += _loss * _base[i];

        _probabilities[i] = Mathf.Clamp(_probabilities[i], 0.0f, 1.0f);
        sum += _probabilities[i];
    }

    // Normalization is skipped when almost no weight remains, which avoids dividing by a tiny sum.
    if(sum > 0.0001f)
    {
        sum = 1.0f / sum;
        for(int i = 0; i < _probabilities.Length; ++i)
        _probabilities[i] *= sum;
    }

    return index;
    }

    public bool ShouldWriteJSON()
    {
        return _initialized;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("probabilities", _probabilities);
        writer.KeyValue("random", _random);
    }

    public bool ReadJSON(JSONReader reader)
    {
        _initialized = false;

        // Only the live weights and generator state are read, so the object must already be built
        // with the same count, loss and base weights.
        if(!reader.KeyValue("probabilities", _probabilities, true))
            return false;

        if(!reader.KeyValue("random", _random, true))
            return false;

        _initialized = true;

        return true;
    }

}

/*
 * Provides a seeded 32-bit xorshift generator whose state can be saved and restored as JSON.
 * RandomSeed converts seeds to six-character base-32 codes and back. The lowest bit of a generated
 * or parsed seed carries the game mode, a short list of seeds is treated specially, and zero is
 * reserved as the invalid seed.
 */
using System;

public class RandomInt : IJSONWriteable , IJSONReadable
{
    private uint _state;

    public RandomInt()
    {
    _state = 0xDEADBEEFU;
    }

    public bool ShouldWriteJSON()
    {
        return true;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("state", _state);
    }

    public bool ReadJSON(JSONReader reader)
    {
        if(!reader.KeyValue("state", out _state, 0U, false))
            return false;

        return true;
    }

    /// <summary>
    /// Zero is replaced by a fixed nonzero constant because a zero xorshift state would yield zero
    /// forever.
    /// </summary>
    public void Reset(uint seed)
    {
    if(seed == 0U)
    {
        _state = 0xDEADBEEFU;
    }
    else
    {
        _state = seed;
    }
    }

    public uint Next()
    {
    uint x = _state;
    x ^= x << 13;
    x ^= x >> 17;
    x ^= x << 5;
    _state = x;

    return _state;
    }

    public float Value()
    {
    // Keeps the low 24 bits and divides by 2^24, giving values in [0, 1) on a grid that a float
    // represents exactly.
    return (float)(Next() & 0xFFFFFFU) / 16777216.0f;
    }

    /// <summary>
    /// Returns min for an empty range; otherwise it gives a value in [min, max) by modulo. For
    /// example, Range(3, 7) with Next() = 10 gives 3 + 10 % 4 = 5.
    /// </summary>
    public int Range(int min, int max)
    {
    if(min >= max)
        return min;

    uint d = (uint)(max - min);
    return min + (int)(Next() % d);
    }

    public float Range(float min, float max)
    {
    return min + (max - min) * Value();
    }

}

public static class RandomSeed
{
    public static readonly int SeedLength = 6;
    public static readonly uint InvalidSeed = 0U;
    private static readonly uint[] _Special = {565199712U, 682381656U, 672137073U,
                        696822451U, 702939539U, 21525327U};
    private static readonly string _Charset = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
    private static readonly uint _ModeMask = 0x00000001U;

    public static int SpecialSeedIndex(uint seed)
    {
    for(int i = 0; i < _Special.Length; ++i)
    {
        if(seed == _Special[i])
        return i;
    }

    return -1;
    }

    /// <summary>
    /// Six base-32 digits keep seeds below 32^6, so they always fit the code. The low bit is then
    /// forced to the mode's low bit. Zero can arise only for mode bit 0, and it becomes 2, which
    /// keeps that bit clear. The loop draws again while the seed is a special one.
    /// </summary>
    public static uint GenerateIntSeed(GameModeType mode)
    {
    uint seed = 0U;

    uint base32 = (uint)_Charset.Length;
    do
    {
        seed = 0U;

        for(int i = 0; i < SeedLength; ++i)
        {
        uint v = (uint)UnityEngine.Random.Range(0, _Charset.Length);
        seed = (seed * base32) + v;
        }

        seed = (seed & ~_ModeMask) | ((uint)mode & _ModeMask);

        if(seed == InvalidSeed)
        seed = 2U;
    }
    while(SpecialSeedIndex(seed) >= 0);

    return seed;
    }

    public static bool TryParseString(string text, out uint seed, out GameModeType mode)
    {
    seed = InvalidSeed;
    mode = GameModeType.Endless;

    if(String.IsNullOrEmpty(text))
        return false;

    string s = text.Trim();
    if(s.Length != SeedLength)
        return false;

    uint value = 0;
    uint base32 = (uint)_Charset.Length;
    for(int i = 0; i < s.Length; ++i)
    {
        int index = CharIndex(s[i]);
        if(index < 0)
        return false;

        value = (value * base32) + (uint)index;
    }

    if(value == InvalidSeed)
        return false;

    seed = value;

    if(SpecialSeedIndex(seed) >= 0)
    {
        mode = GameModeType.Endless;
    }
    else
    {
        mode = (GameModeType)(value & _ModeMask);
    }

    return true;
    }

    /// <summary>
    /// Skips unreadable characters and keeps at most six in their charset form; for example, "ab-cd
    /// o" becomes "ABCD0".
    /// </summary>
    public static string NormalizeString(string text)
    {
    if(String.IsNullOrEmpty(text))
        return String.Empty;

    char[] cs = new char[SeedLength];
    int count = 0;
    for(int i = 0; i < text.Length; ++i)
    {
        int index = CharIndex(text[i]);
        if(index < 0)
        continue;

        cs[count++] = _Charset[index];
        if(count >= SeedLength)
        break;
    }

    return new string(cs, 0, count);
    }

    public static string IntToString(uint seed)
    {
    char[] cs = new char[SeedLength];

    uint base32 = (uint)_Charset.Length;
    for(int i = SeedLength - 1; i >= 0; --i)
    {
        cs[i] = _Charset[(int)(seed % base32)];
        seed /= base32;
    }

    return new string(cs);
    }

    private static int CharIndex(char c)
    {
    c = Char.ToUpperInvariant(c);

    switch(c)
    {
        case 'O': c = '0'; break;
        case 'I': c = '1'; break;
        case 'L': c = '1'; break;
        case 'U': c = 'V'; break;
    }

    return _Charset.IndexOf(c);
    }

}

using Xunit;

// Seeds and the seeded generators that make the same seed give the same game.
public class SeedTests
{
    [Fact]
    public void SeedTextRoundTripsAndCarriesTheMode()
    {
        uint seed = RandomSeed.GenerateIntSeed(GameModeType.Scavenger);
        string text = RandomSeed.IntToString(seed);
        Assert.True(RandomSeed.TryParseString(text.ToLowerInvariant(), out uint parsed, out GameModeType mode));
        Assert.Equal(seed, parsed);
        Assert.Equal(GameModeType.Scavenger, mode);

        // Look-alike letters read as the digits and letters they stand for.
        Assert.True(RandomSeed.TryParseString("OIL2UA", out uint alike, out _));
        Assert.True(RandomSeed.TryParseString("0112VA", out uint plain, out _));
        Assert.Equal(plain, alike);
        Assert.Equal("AB12", RandomSeed.NormalizeString("a-b 1 2"));

        Assert.False(RandomSeed.TryParseString("00000", out _, out _));
        Assert.False(RandomSeed.TryParseString("000000", out _, out _));
        Assert.False(RandomSeed.TryParseString("ABC!EF", out _, out _));
    }

    [Fact]
    public void GeneratorsRepeatForASeedAndContinueAfterASave()
    {
        var a = new RandomInt();
        var b = new RandomInt();
        a.Reset(1234);
        b.Reset(1234);
        for (int i = 0; i < 5; i++)
            Assert.Equal(a.Range(0, 1000), b.Range(0, 1000));

        var writer = new JSONWriter();
        writer.Value(a);
        var restored = new RandomInt();
        Assert.True(new JSONReader(writer.ToString()).Value(restored));
        Assert.Equal(a.Next(), restored.Next());

        var quasi = new QuasiRandomInt(4, 0.5f);
        quasi.SetBaseUniform();
        quasi.Reset(99);
        var again = new QuasiRandomInt(4, 0.5f);
        again.SetBaseUniform();
        again.Reset(99);
        int repeats = 0, last = -1;
        for (int i = 0; i < 40; i++)
        {
            int value = quasi.Generate();
            Assert.Equal(value, again.Generate());
            Assert.InRange(value, 0, 3);
            repeats += value == last ? 1 : 0;
            last = value;
        }
        // A value just drawn falls back to its base chance, so runs are rarer than uniform draws.
        Assert.True(repeats < 10);
    }
}

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The menu as the player meets it from the start program.
public class MenuTests
{
    [Fact]
    public void NameModalThenPagesOpenAndCloseByTypedCommands()
    {
        Play.Open();
        Assert.Contains("[NameOkay", Program.Screen());

        Assert.Equal("ok", Program.Run("type NameInput Ada"));
        Assert.Equal("ok", Program.Run("press NameOkay"));
        Assert.DoesNotContain("[NameOkay", Program.Screen());

        Program.Run("press Progress");
        Program.Run("wait 1");
        string progress = Program.Screen();
        Assert.Contains("Subtitle: Progress", progress);
        Assert.Contains("Fire 100 nuts. (0/100)", progress);

        Program.Run("press Back");
        Assert.Contains("[Play]", Program.Screen());
        Assert.StartsWith("no control", Program.Run("press NoSuchButton"));
    }
}

using Xunit;

namespace WellaTor.Tests;

public class StartTests : JobTest
{
    [Fact]
    public void J1_FirstRunShowsTermsThenInstructions()
    {
        string screen = Start();
        Assert.Contains("PAGE TermsCond", screen);
        Assert.Contains("TÉRMINOS", screen.ToUpperInvariant());
        Assert.Contains("PAGE Instructions", Run("tap btnAccept"));
    }

    [Fact]
    public void J4_LoginOpensShellMenu()
    {
        string screen = Login();
        Assert.Contains("PAGE MenuOptions", screen);
    }
}

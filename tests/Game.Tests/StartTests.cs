using System.IO;
using Host;
using Xunit;

public class StartTests : EngineTest
{
    [Fact]
    public void TypedCommandsGoFromTheMenuToAFirstPuzzleGrid()
    {
        Shell.Start(saveFolder);
        StringWriter output = new StringWriter();
        Shell shell = new Shell(output);
        foreach (string line in new[] { "click PlayButton", "wait 2", "click TutorialToggle", "click StartButton", "wait 15", "click Puzzle0_0_0", "wait 2", "show" })
        {
            Assert.True(shell.Run(line));
        }
        string screen = output.ToString();
        Assert.Contains("SizeText: 5x5", screen);
        Assert.Contains("col 4: ", screen);
        Assert.Matches(@"\n\.\.\.\.\.  [0-9 ]+\n", screen);
        // An address outside the grid is refused, not wrapped onto the next row.
        Assert.Throws<System.ArgumentException>(() => Shell.Find("cell:5,0"));
    }
}

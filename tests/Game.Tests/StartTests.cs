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

    [Fact]
    public void AMistypedAddressOrNumberIsRefusedWithAMessageAndTheNextCommandRuns()
    {
        StringWriter output = new StringWriter();
        TextWriter standardOutput = System.Console.Out;
        System.Console.SetIn(new StringReader("click cell:a,0\nclick cell:3\nwait x\nshow\nquit\n"));
        System.Console.SetOut(output);
        Assert.Equal(0, Program.Main(new string[0]));
        System.Console.SetOut(standardOutput);
        string text = output.ToString();
        Assert.Contains("'a'", text);
        Assert.Contains("a cell is named cell:x,y\n", text);
        Assert.True(text.LastIndexOf("VersionText: ") > text.IndexOf("'x'"));
    }
}

/*
 * Checks the typed-command path two ways. A Shell writing into a StringWriter runs a script from
 * the menu to a puzzle, and Program.Main reads a script of bad commands from a redirected console.
 */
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
        // Every line must report true, and the final show writes the screen into output.
        foreach (string line in new[] { "click PlayButton", "wait 2", "click TutorialToggle", "click StartButton", "wait 15", "click Puzzle0_0_0", "wait 2", "show" })
        {
            Assert.True(shell.Run(line));
        }
        string screen = output.ToString();
        Assert.Contains("SizeText: 5x5", screen);
        Assert.Contains("col 4: ", screen);
        // An untouched row is five dots, two spaces and its clue numbers.
        Assert.Matches(@"\n\.\.\.\.\.  [0-9 ]+\n", screen);
        // An address outside the grid is refused, not wrapped onto the next row.
        Assert.Throws<System.ArgumentException>(() => Shell.Find("cell:5,0"));
    }

    [Fact]
    public void AMistypedAddressNumberOrActionIsRefusedWithAMessageAndTheNextCommandRuns()
    {
        StringWriter output = new StringWriter();
        TextWriter standardOutput = System.Console.Out;
        // Every line before show and quit is refused for its own reason; quit lets Main return.
        System.Console.SetIn(new StringReader("click cell:0,0\nclick cell:a,0\nclick cell:3\naction Foo\naction\nhold\nhold Foo\nrelease\nrelease A\nwait x\nshow\nquit\n"));
        System.Console.SetOut(output);
        Assert.Equal(0, Program.Main(new string[0]));
        // Console.Out is put back before the asserts.
        System.Console.SetOut(standardOutput);
        string text = output.ToString();
        Assert.Contains("'a'", text);
        Assert.Contains("a cell is named cell:x,y\n", text);
        // No grid before a run starts; no action of these names in the actions asset.
        Assert.Contains("no cell 0,0 in the 0x0 grid\n", text);
        // Splitting counts the six refused lines (action Foo, action, hold, hold Foo, release and
        // release A), which give seven pieces.
        Assert.Equal(6, text.Split("no action named ").Length - 1);
        // The show after the refused wait x still ran, so its VersionText comes after the 'x'
        // message.
        Assert.True(text.LastIndexOf("VersionText: ") > text.IndexOf("'x'"));
    }
}

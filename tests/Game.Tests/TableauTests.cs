/*
 * Builds TableauClass grids from strings and checks their run-length clues, both normal and
 * inverted.
 */
using Xunit;

public class TableauTests
{
    /// <summary>
    /// Width comes from the first row and height from the row count; '1' fills a cell, and any
    /// other character leaves it empty.
    /// </summary>
    private static TableauClass FromRows(params string[] rows)
    {
        TableauClass tableau = new TableauClass();
        tableau.SetTableauSize(rows[0].Length, rows.Length);
        for (int y = 0; y < rows.Length; y++)
        {
            for (int x = 0; x < rows[y].Length; x++)
            {
                tableau.SetCase(x, y, rows[y][x] == '1');
            }
        }
        return tableau;
    }

    [Fact]
    public void RowAndColumnCluesCountRuns()
    {
        TableauClass tableau = FromRows("1101110", "0000000", "1000001");
        // Rows are joined top to bottom.
        Assert.Equal("110111000000001000001", tableau.ContentString());
        // A first argument of true picks a row: 1101110 has runs of 2 and 3, a line with no filled
        // cell gives "0", and column 0 reads 1, 0, 1.
        Assert.Equal("2 3", tableau.GetIndices(true, 0, false));
        Assert.Equal("0", tableau.GetIndices(true, 1, false));
        Assert.Equal("1 1", tableau.GetIndices(false, 0, false));
        Assert.Equal("0", tableau.GetIndices(false, 2, false));
    }

    [Fact]
    public void InvertedCluesCountEmptyCells()
    {
        TableauClass tableau = FromRows("1101110", "0000000");
        // Inverted, row 0's empty cells sit at 2 and 6, which are two runs of 1, and the all-empty
        // row is one run of 7.
        Assert.Equal("1 1", tableau.GetIndices(true, 0, true));
        Assert.Equal("7", tableau.GetIndices(true, 1, true));
    }
}

using System.Collections.Generic;

/// <summary>
/// The puzzles of one difficulty.
/// </summary>
[System.Serializable]
internal class PuzzleList
{
    public List<PuzzleEntry> entries = new List<PuzzleEntry>();
}

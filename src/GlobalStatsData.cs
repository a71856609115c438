/*
 * Serializable container of cumulative play statistics. Unity serializes its public fields, so
 * each counter here is a stored value, and most of them are long.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GlobalStatsData
{
    public long gamePlayedCount;
    public long usedItemCount;
    public long thrownInTrashItemCount;
    public long goldGained;

    public int lastUsedClassIndex;

    public long completedCellCount;
    public long completedBlockCount;
    public long completedCrossCount;

    public long loseHPCount;
    public long healHPCount;

    public long collectedTimeCount;
    public long loseTimeCount;

    public long playTimeSeconds;

    public long loseGoldCount;
    public long defeatedBossCount;
    public long completedFloorCount;

    public long successGameCount;
    public long failedGameCount;
    public long completedPuzzleCount;
    public long perfectPuzzleCount;

    public long collectedGoldCellCount;
    public long disabledHuntCellCount;

    public double biggestTimeMultiplicator;

    /// <summary>
    /// Starting values for a fresh save: floor 1 reached, no version recorded, and -1 for no
    /// difficulty completed, below the first index 0.
    /// </summary>
    public int maxFloorReach = 1;
    public string lastVersionUsed = "Not Set";
    public int maxDifficultyCompleted = -1;

    /// <summary>
    /// Per-asset count entries for artifacts, items, places and bosses.
    /// </summary>
    public List<CountSOEntry> artifactsCE = new List<CountSOEntry>();
    public List<CountSOEntry> itemsCE = new List<CountSOEntry>();
    public List<CountSOEntry> placesCE = new List<CountSOEntry>();
    public List<CountSOEntry> bossCE = new List<CountSOEntry>();
}

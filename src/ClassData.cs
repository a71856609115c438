/*
 * Per-class progress serialized to JSON by ClassSO: XP, level, runs played and difficulty unlocks.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ClassData
{
    public int xpAmount;
    public int level = 1;
    public int gamePlayedCount;

    public int maxDifficultyUnlocked = 2;
    public bool isLastDifficultyNew;
    public List<int> difficultyCompletedList = new List<int>();
}

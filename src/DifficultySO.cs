/*
 * Asset listing the difficulty levels. A level's position in difficultyLevels is the index that
 * DifficultyManager stores.
 */
using System.Collections.Generic;
using UnityEngine;

using Localization = UnityEngine.Localization.LocalizedString;

[CreateAssetMenu(fileName = "DifficultySO", menuName = "Scriptable Objects/DifficultySO")]
public class DifficultySO : ScriptableObject
{
    [System.Serializable]
    public struct DifficultyLevel
    {
        /// <summary>
        /// Floor count of a run at this level. Floors past it are treated as endless.
        /// </summary>
        public int bossesToDefeat;
        /// <summary>
        /// Added to the time multiplicator each time a floor is left.
        /// </summary>
        public float timePerFloor;
        public float startTimeMultiplicator;
        public int errorDamage;
        public int xpGainPorcent;
    }

    public List<DifficultyLevel> difficultyLevels;
}

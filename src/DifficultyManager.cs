/*
 * Holds the chosen difficulty index and whether the run counted as a success. GetDifficultyLevel
 * looks the index up in the DifficultySO list, so the index must be within difficultyLevels.
 */
using UnityEngine;

public class DifficultyManager : MonoBehaviour
{
    [SerializeField]
    private DifficultySO difficultySO;

    private int difficultyIndex;

    /// <summary>
    /// Only ever set to true here, and starts false for each new instance.
    /// </summary>
    private bool isSuccess;

    public void SetDifficultyIndex(int index)
    {
        difficultyIndex = index;
    }

    public int GetDifficultyIndex()
    {
        return difficultyIndex;
    }

    public DifficultySO GetDifficultySO()
    {
        return difficultySO;
    }

    public DifficultySO.DifficultyLevel GetDifficultyLevel()
    {
        return difficultySO.difficultyLevels[difficultyIndex];
    }

    public void SetSuccess()
    {
        isSuccess = true;
    }

    public bool IsSuccess()
    {
        return isSuccess;
    }
}

/*
 * Shows a confirmation for wiping save data. Confirming resets the class and global stats JSON,
 * plays the scene-out transition and reloads the active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ResetSave : MonoBehaviour
{
    [SerializeField] private Transform confirmTransform;
    [SerializeField] private Toggle resetToggle;

    [Space]

    [SerializeField] private ClassSelector classSelector;
    [SerializeField] private GlobalStatsSO globalStatsSO;

    [Space]

    [SerializeField] private SceneTransition sceneTransition;
    [SerializeField] private Transform menuRoot;

    public void ResetToggle(bool active)
    {
        confirmTransform.gameObject.SetActive(active);
        resetToggle.isOn = active;
    }

    public void ResetSaveButton()
    {
        classSelector.ResetAllClassJSON();
        globalStatsSO.ResetJSON();
        sceneTransition.MoveOut(transform.root);

        // The reload waits for the transition's own duration so the move-out animation finishes
        // first.
        Invoke("ReloadScene", sceneTransition.GetMoveDuration());
    }

    private void ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}

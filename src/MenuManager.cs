using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;

/// <summary>
/// Menu scene: the unit labels used to write times and HP there, and the start of a run.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public LocalizedString ID_HP;
    public LocalizedString ID_Minutes;
    public LocalizedString ID_Seconds;

    [SerializeField] private SettingsSO settingsSO;

    private void Awake()
    {
        // As Main does in the game scene; the menu's settings wait for this first load.
        settingsSO.LoadJSON();
    }

    private void Start()
    {
        // Main does this in the game scene; here the menu hands its PlayerInput over.
        ManageOnlyController.SetPlayerInput(FindFirstObjectByType<PlayerInput>());
    }

    public void LaunchGame()
    {
        SceneManager.LoadScene("Main");
    }
}

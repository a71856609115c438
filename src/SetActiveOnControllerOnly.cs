using UnityEngine;

/// <summary>
/// Used to set object active only if controller is plugged in.
/// </summary>
public class SetActiveOnControllerOnly : MonoBehaviour
{
    public void Awake()
    {
        // Registers itself so ManageOnlyController can toggle it by controller state.
        ManageOnlyController.AddObject(this);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}

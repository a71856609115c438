using UnityEngine;

/// <summary>
/// Marker only. GetNearestSelectable skips selectables on objects that carry this component.
/// </summary>
public class NotAutoFocusSelectable : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

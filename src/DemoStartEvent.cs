/*
 * Fires demoEvent in demo builds and releaseEvent otherwise, once, in Awake, so scene setup can
 * differ by build type.
 */
using UnityEngine;
using UnityEngine.Events;

public class DemoStartEvent : MonoBehaviour
{
    [SerializeField]
    private UnityEvent demoEvent;

    [SerializeField]
    private UnityEvent releaseEvent;

    private void Awake()
    {
        if (BuildInfo.IsDemo)
            demoEvent.Invoke();
        else
            releaseEvent.Invoke();
    }
}

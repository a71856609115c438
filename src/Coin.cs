using UnityEngine;

/// <summary>
/// Keeps the coin simulated for timeBeforeSleep seconds, then puts its body to sleep so it stops
/// moving.
/// </summary>
public class Coin : MonoBehaviour
{
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private float timeBeforeSleep = 2f;
    [SerializeField] private RectTransform rectTransform;

    /// <summary>
    /// Calling this again cancels the pending sleep and starts the full countdown anew.
    /// </summary>
    public void StartSleepCountdown()
    {
        rb.WakeUp();
        CancelInvoke(nameof(Sleep));
        Invoke(nameof(Sleep), timeBeforeSleep);
    }

    public RectTransform GetRectTransform()
    {
        return rectTransform;
    }

    private void Sleep()
    {
        rb.Sleep();
    }
}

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
    /// Calling this again adds another Invoke without cancelling the first; the earliest one to
    /// fire puts the coin to sleep.
    /// </summary>
    public void StartSleepCountdown()
    {
        rb.WakeUp();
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

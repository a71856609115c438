/*
 * Plays the animation of a time reward before crediting it to the TimeDock. FillIn takes the
 * artifact-boosted amount, splits it into circles of timePerCircle seconds, fills them one after
 * another within fillDuration while the counter text counts up, and punches the glass and fires
 * coloured particles as each circle completes. After fillDuration a coroutine flies an effect from
 * the glass to the dock target and then calls TimeDock.AddTime with the unboosted amount, which
 * applies the bonus itself.
 */
using PrimeTween;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimeReward : MonoBehaviour
{
    [SerializeField] private Ease ease;
    /// <summary>
    /// When set, circles fill from the last array entry backward.
    /// </summary>
    [SerializeField] private bool invertOrder;

    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private Image glass;
    [SerializeField] private ParticleSystem circleParticleSystem;
    [SerializeField] private ParticleSystem circleParticleSystem2;
    [SerializeField] private ParticleSystem circleParticleSystem3;
    [SerializeField] private Image[] timeCircles;
    [SerializeField] private Color[] timeCircleColors;
    [SerializeField] private float timePerCircle = 30f;
    [SerializeField] private float fillDuration = 3f;

    [Header("Give Rewards")]
    [SerializeField] private TimeDock timeDock;
    [SerializeField] private Transform timeDockTarget;
    [SerializeField] private ParticleSystem explosionParticleSystem;
    [SerializeField] private ParticleSystem continuousParticleSystem;
    [SerializeField] private Transform timeToGiveEffect;

    /// <summary>
    /// Time of the latest colour punch; a pending reset compares against it so only the newest
    /// punch restores the colour.
    /// </summary>
    private float lastColorChangeTime = -1f;
    private Color baseTimeColor;

    private void Awake()
    {        
        baseTimeColor = timeText.color;
        ResetFill();
    }

    public void FillIn(int time)
    {
        ResetFill();

        // Used for the display only; GiveTimeCoroutine receives the raw time because AddTime
        // applies the same bonus when crediting.
        int bonusTime = timeDock.AmountWithArtifact(time);

        float totalFill = bonusTime / timePerCircle;
        // Every circle fills over the same duration, so the circles together take fillDuration: 75
        // seconds at 30 per circle gives 2.5 circles of 1.2 s each.
        float circleDuration = fillDuration / totalFill;

        // A zero reward gives zero circles and the loop does not run.
        for (int i = 0; i < Mathf.CeilToInt(totalFill); i++)
        {
            int index = !invertOrder ? i : timeCircles.Length - 1 - i;

            // In the 75-second example circles 0 and 1 fill fully with delays 0 and 1.2 s, and
            // circle 2 fills halfway starting at 2.4 s.
            float circleFill = Mathf.Min(1f, totalFill - i);

            // Circles beyond the array are not drawn, but full ones still trigger their effects;
            // with invertOrder their index goes negative.
            if (i < timeCircles.Length)
            {
                Image circle = timeCircles[index];
                Tween.Custom(0f, circleFill, circleDuration, (newVal) => circle.fillAmount = newVal, ease, 1, CycleMode.Restart, circleDuration * i);
            }

            if (circleFill >= 1f)
            {
                // Effects fire when a circle finishes, one circleDuration after its own start.
                Tween.PunchScale(glass.transform, Vector3.one * 0.05f, 0.5f, 10, true, Ease.Default, 0, 1, circleDuration * (i + 1));
                Tween.ShakeCamera(Camera.main, 0.2f, 0.5f, 10, circleDuration * (i + 1));
                StartCoroutine(ParticleTriggerCoroutine(index, circleDuration * (i + 1)));
            }
        }

        Tween.Custom(0, bonusTime, fillDuration, (newVal) => SetTimeText((int)newVal), Ease.Linear);

        SoundManager.Instance.PlaySound2D("Rewards_TimeGain");

        // Passes the original time, not bonusTime, so the bonus is applied once, in AddTime.
        StartCoroutine(GiveTimeCoroutine(fillDuration, time));
    }

    private void SetTimeText(int time)
    {
        int min = time/60;
        int sec = time%60;

        // Shows minutes and seconds with ' and ", e.g. 75 gives 1'15".
        timeText.text = $@"{min}'{sec}""";
    }

    private IEnumerator ParticleTriggerCoroutine(int index, float delay)
    {
        yield return new WaitForSeconds(delay);

        Color color = Color.wheat;
        // An index outside the circles, such as a negative one from invertOrder, falls back to
        // Color.wheat.
        if(index >= 0 && index < timeCircles.Length)
        {
            color = timeCircleColors[index];
        }

        circleParticleSystem.startColor = color;
        circleParticleSystem2.startColor = color;
        circleParticleSystem3.startColor = color;

        circleParticleSystem.Play();

        SoundManager.Instance.PlaySound2D("Rewards_TimeParticles");

        PunchTimeText(color);
    }

    private void PunchTimeText(Color color)
    {
        Tween.PunchScale(timeText.transform, Vector3.one * 0.2f, 0.5f, 10, true, Ease.Default);

        // The text takes a half-way blend toward the circle colour and a brighter face for 0.2 s.
        timeText.color = Color.Lerp(baseTimeColor, color, 0.5f);
        SetTimeTextColorIntensity(1.2f);

        lastColorChangeTime = Time.time;
        StartCoroutine(ResetTimeTextColorCoroutine(0.2f, lastColorChangeTime));
    }

    private IEnumerator ResetTimeTextColorCoroutine(float delay, float lastColorChangeTime)
    {
        yield return new WaitForSeconds(delay);

        // A newer punch has replaced the stored time, so this older reset leaves the colour alone.
        if(lastColorChangeTime != this.lastColorChangeTime) { yield break; }

        timeText.color = baseTimeColor;
        SetTimeTextColorIntensity(1f);
    }

    public void ResetFill()
    {
        for (int i = 0; i < timeCircles.Length; i++)
        {
            timeCircles[i].fillAmount = 0;
        }

        SetTimeText(0);
        timeText.color = baseTimeColor;
        SetTimeTextColorIntensity(1f);
    }

    private void SetTimeTextColorIntensity(float intensity)
    {
        // fontMaterial gives this text its own material instance, so brightening its face colour
        // does not touch other texts.
        Material fontMaterial = timeText.fontMaterial;

        Color color = Color.white;

        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);

        // Multiplies white's brightness, so 1.2 gives a face colour of 1.2 per channel, above the
        // normal range, and 1 restores plain white.
        Color intensifiedColor = Color.HSVToRGB(h, s, v * intensity);

        intensifiedColor.a = color.a;

        fontMaterial.SetColor("_FaceColor", intensifiedColor);
    }

    private IEnumerator GiveTimeCoroutine(float delay, int amount)
    {
        yield return new WaitForSeconds(delay);
                
        timeToGiveEffect.gameObject.SetActive(true);

        timeToGiveEffect.position = glass.transform.position;

        Tween.Scale(timeToGiveEffect, Vector2.zero, Vector2.one, 1f, Ease.InOutBack);
        // The effect grows in over 1 s and starts moving toward the dock at 1.2 s, arriving 0.5 s
        // later.
        Tween.Position(timeToGiveEffect, timeDockTarget.position, 0.5f, Ease.InSine, startDelay: 1.2f);

        continuousParticleSystem.Play();

        // Waiting for the move to end makes the time get added as the effect reaches the dock.
        yield return new WaitForSeconds(1.2f + 0.5f);

        continuousParticleSystem.Stop();

        Tween.Scale(timeToGiveEffect, Vector2.one, Vector2.zero, 0.3f, Ease.InQuad);

        explosionParticleSystem.Play();
        timeDock.AddTime(amount);

        Tween.ShakeCamera(Camera.main, 0.2f, 0.5f, 10);

        yield return new WaitForSeconds(1.5f);
        // The effect is hidden after its 0.3 s shrink and the shake have finished.
        timeToGiveEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Editor menu entries that run FillIn with fixed amounts, from under one circle up to many.
    /// </summary>
    [ContextMenu("Test Fill In 30")]
    private void TestFillIn30() => FillIn(30);

    [ContextMenu("Test Fill In 120")]
    private void TestFillIn120() => FillIn(120);

    [ContextMenu("Test Fill In 250")]
    private void TestFillIn250() => FillIn(250);

    [ContextMenu("Test Fill In 360")]
    private void TestFillIn360() => FillIn(360);

    [ContextMenu("Test Fill In 720")]
    private void TestFillIn720() => FillIn(720);


}

/*
 * Runs a countdown clock whose seconds pass at a variable rate: Update ticks timeLeft down once
 * per 1/timeMultiplicator seconds of game time, while AddTime and the multiplier methods change
 * the amount and the rate from outside. Each tick updates global stats, turns the needle against
 * the total captured by StartTimeDock, switches alert visuals at a quarter of that total and red
 * visuals at zero, and after time runs out costs HP every secondsBeforeHit seconds. SetBaseTime
 * and StartTimeDock set up a run; StopTimeDock halts ticking and resets the colours. Positive
 * gains pass through the coin artifacts' percentage bonuses first.
 */
using PrimeTween;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimeDock : MonoBehaviour
{
    [SerializeField] private GlobalStatsSO globalStats;

    [SerializeField] private int timeLeft = 120;         // Initial time in seconds
    [SerializeField] private float timeMultiplicator = 1.0f;  // Initial time multiplicator
    [SerializeField] private GameObject aiguille;         // Reference to the "aiguille" object
    [SerializeField] private int secondsBeforeHit = 3;  // Number of seconds before a hit occurs
    [SerializeField] private GainLoseArrow gainLoseArrow; // Reference to the gain/lose arrow
    [SerializeField] private float spawnDelay = 2.75f;

    [Header("Error Shake")]
    [SerializeField] private float errorShakeForce = 3f;
    [SerializeField] private float errorShakeLength = 0.5f;

    [SerializeField] private Color normalTextColor;      // Normal text color
    [SerializeField] private Color redTextColor;         // Red text color

    private bool isStarted = false;                      // Flag to indicate if the Dock is started
           
    private float lastSecondTime;                        // Variable to track the last time a second passed
    /// <summary>
    /// Taken in StartTimeDock and not changed by later gains or losses, it is the full-circle value
    /// for the needle and the base of the quarter-time alert threshold.
    /// </summary>
    private int timeBeforeStart;                         // Time before the Dock started
    private HPDock hpDock;
    private Main main;
    private ArtifactManager artifactManager;
    private DifficultyManager difficultyManager;

    [Header("Animators")]
    [SerializeField] private Animator cadranAnimator;
    [SerializeField] private Animator glassAnimator;
    [SerializeField] private Animator backgroundAnimator;
    [SerializeField] private Animator aiguilleAnimator;
    [SerializeField] private Animator jointAnimator;

    [Header("TextMeshPro")]
    [SerializeField] private TextMeshProUGUI minutesText;
    [SerializeField] private TextMeshProUGUI secondsText;
    [SerializeField] private TextMeshProUGUI secondsSymbolText;
    [SerializeField] private TextMeshProUGUI minutesSymbolText;
    [SerializeField] private TextMeshProUGUI timeMultiplicatorText;

    [Header("Artifacts SO")]
    [SerializeField] private ArtifactSO ASO_silverCoin;
    [SerializeField] private ArtifactSO ASO_greenCoin;

    private void Awake()
    {
        // Later methods use these references without null checks, so one object of each type must
        // exist in the scene when this component wakes.
        hpDock = FindFirstObjectByType<HPDock>();
        main = FindFirstObjectByType<Main>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        difficultyManager = FindFirstObjectByType<DifficultyManager>();
    }

    private void Start()
    {
        // In the tutorial the multiplier is set to 0, so the clock shows its time but never ticks,
        // even after StartTimeDock.
        if (main.GetTutorialBool())
        {
            SetTimeMultiplicator(0f);
        }
        else
        {
            InitialiseTimeMultiplicator();
        }
    }

    public void InitialiseTimeMultiplicator()
    {
        // Overwrites the current rate with the difficulty's start value, so any multiplier changes
        // made before this call are discarded.
        float newMult = difficultyManager.GetDifficultyLevel().startTimeMultiplicator;
        SetTimeMultiplicator(newMult);
    }
    public void SetBaseTime(int baseTime)
    {
        timeLeft = baseTime;
        InitialiseTimeMultiplicator();
        // The instant call with 0 resets the displayed seconds, so the following animated call
        // counts them up from zero to the new base time.
        UpdateTextNumbers(0, true);
        UpdateTextNumbers(timeLeft);
        UpdateTimeMultiplicatorText();
    }

    public void StartTimeDock()
    {
        isStarted = true;
        // Starting the reference at the current time makes the first tick come one full scaled
        // second after the start.
        lastSecondTime = Time.time; // Start timing from the current time
        timeBeforeStart = timeLeft; // To initiate different part of the Dock Animation Loop
        glassAnimator.SetBool("IsOpen", true); // Trigger de l'anim open glass
        // The glass opens at once, while the dial and needle spawn triggers wait spawnDelay
        // seconds.
        StartCoroutine(DelaySpawnAnimation(spawnDelay));
        UpdateAiguilleQuaternion(timeLeft, timeBeforeStart); //Explicit => aiguille de secours si la fonction update timedock fail
    }

    private void Update()
    {
        TimePassingUpdate();
    }

    private void TimePassingUpdate()
    {
        if (isStarted)
        {
            // Seconds are counted in scaled game time: at multiplier 2 a tick comes every 0.5 s,
            // at 0.5 every 2 s. At multiplier 0 the division gives infinity, so no tick fires and
            // the dock stays paused; the last second is held at the current time meanwhile, so the
            // paused span is not caught up once the multiplier is positive again.
            float nextSecond = lastSecondTime + 1.0f / timeMultiplicator;

            if (Time.time >= nextSecond)
            {
                SoundManager.Instance.PlaySound2D("Time_Seconds");
                // timeLeft keeps going below zero while the dock runs; only StopTimeDock clamps it
                // back to 0.
                timeLeft--; // Decrement time left by 1 second

                // ASSIGNER NB STATS TEMPS UTILISÉ:
                globalStats.stats.loseTimeCount++;
                main.IncrementBoussoleTimeArtifactCount(1);

                // C# remainder keeps the sign of the dividend, so with secondsBeforeHit 3 the hits
                // land at 0, -3, -6 and so on, since -3 % 3 and -6 % 3 are both 0.
                if (timeLeft <= 0 && timeLeft % secondsBeforeHit == 0) // Hit every X seconds when time is up
                {
                    hpDock.AddHP(main.GetErrorHPAmount(-1));

                    Tween.ShakeCamera(Camera.main, errorShakeForce, errorShakeLength);
                }
                // Zero is tested before the quarter mark, so a start total below 4 (whose quarter
                // is 0) plays only the no-time sound; with 120 the low-time sound plays once
                // timeLeft reaches exactly 30.
                if (timeLeft == 0)
                {
                    Debug.Log("TIMENOLEFT");
                    SoundManager.Instance.PlaySound2D("Time_NoLeft", 1);
                }
                else if (timeLeft == timeBeforeStart / 4)
                {
                    Debug.Log("TIMELOW");
                    SoundManager.Instance.PlaySound2D("Time_Low", 2);
                }
                
                // The needle and alerts always measure against the snapshot total, so time gained
                // after the start can push timeLeft above it.
                UpdateAiguilleQuaternion(timeLeft, timeBeforeStart);
                UpdateRedAlert(timeLeft, timeBeforeStart);
                UpdateTextNumbers(timeLeft, true);
                
                

                // Update the last recorded time
                lastSecondTime = nextSecond;
            }
            else if (timeMultiplicator <= 0f)
            {
                lastSecondTime = Time.time;
            }

        }
    }
    public void AddTimeMultiplicatorModif(float effect, float duree)
    {
        float appliedEffect = effect;
        // Clamps a slowdown so the rate cannot drop below zero, e.g. multiplier 0.5 with effect -1
        // applies only -0.5, giving 0.
        if(effect < 0 && (timeMultiplicator + effect) < 0)
        {
            appliedEffect = -timeMultiplicator;
        }
        AddTimeMultiplicator(appliedEffect);
        // The coroutine later removes exactly the applied amount, so in the example above 0.5
        // comes back after duree seconds; overlapping modifiers add up and each removes only its
        // own share.
        StartCoroutine(TimeMultiplicatorModifRemove(appliedEffect, duree));
    }
    IEnumerator TimeMultiplicatorModifRemove(float effect, float duree)
    {
        yield return new WaitForSeconds(duree);
        AddTimeMultiplicator(-effect);
    }

    public void AddTimeMultiplicator(float multiplicator)
    {
        timeMultiplicator += multiplicator;
        // Rates never go negative through this path; SetTimeMultiplicator does no such clamp.
        timeMultiplicator = Mathf.Max(0f, timeMultiplicator);
        UpdateTimeMultiplicatorText();
    }
    public float GetTimeMultiplicator()
    {
        return timeMultiplicator;
    }
    public void SetTimeMultiplicator(float multiplicator)
    {
        timeMultiplicator = multiplicator;
        UpdateTimeMultiplicatorText();
    }
    private void CheckIfBiggestTimeMultiplicator()
    {
        // Only a new record updates the stat and reruns the unlock checks; the zero-rate
        // achievement is checked on every call.
        if (timeMultiplicator > globalStats.stats.biggestTimeMultiplicator)
        {
            globalStats.stats.biggestTimeMultiplicator = timeMultiplicator;
            globalStats.CheckAllUnlockConditions(true);
        }

        if(timeMultiplicator <= 0f)
        {
            SteamStatsManager.Instance.UnlockAchievement("ACH_Reach0.00xTimeMultiplier");
        }
    }

    public int AmountWithArtifact(int amount, bool forText = false)
    {
        if (amount > 0)
        {
            Artifact silverCoin = artifactManager.GetArtifactWithSO(ASO_silverCoin);
            Artifact greenCoin = artifactManager.GetArtifactWithSO(ASO_greenCoin);
            if (silverCoin != null)
            {
                // With forText true the bonus is only computed for display, without playing the
                // artifacts' effects.
                if (!forText)
                {
                    silverCoin.UseVFXEffect();
                }
                float bonusAmount = silverCoin.GetFloatValue();
                // The bonuses compound and floor after each step: 100 with a 20 silver bonus gives
                // 120, then a 10 green bonus gives 132.
                amount = Mathf.FloorToInt(amount * (1f + bonusAmount / 100f));
            }
            if (greenCoin != null)
            {
                if (!forText)
                {
                    greenCoin.UseVFXEffect();
                }
                float bonusAmount = greenCoin.GetFloatValue();
                amount = Mathf.FloorToInt(amount * (1f + bonusAmount / 100f));
            }
        }

        return amount;
    }

    public void AddTime(int amount)
    {
        if (amount > 0)
        {
            // Only gains are boosted by artifacts; losses are applied at face value.
            amount = AmountWithArtifact(amount);

            //ASSIGNER NB STATS TEMPS OBTENU:
            globalStats.stats.collectedTimeCount += amount;

            gainLoseArrow.GainArrow(); // Trigger gain arrow animation
            SoundManager.Instance.PlaySound2D("Time_Gain");
        }
        else if (amount < 0)
        {
            SoundManager.Instance.PlaySound2D("Time_Lose");

            // amount is negative here, so subtracting it adds its size to the lost-time stat and
            // to the artifact count.
            globalStats.stats.loseTimeCount -= amount;
            gainLoseArrow.LoseArrow(); // Trigger lose arrow animation
            main.IncrementBoussoleTimeArtifactCount(-amount);
        }

        // The comparisons skip any change whose int sum would wrap around, e.g. adding to a
        // timeLeft near int.MaxValue.
        if ((amount > 0 && timeLeft + amount > timeLeft) || (amount < 0 && timeLeft + amount < timeLeft))
            timeLeft += amount;
        // Not instant, so the displayed digits animate over half a second toward the new value.
        UpdateTextNumbers(timeLeft);

    }

    private IEnumerator DelaySpawnAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        cadranAnimator.SetTrigger("Spawn");
        aiguilleAnimator.SetTrigger("Spawn");
    }
    private IEnumerator DelayCloseAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        glassAnimator.SetTrigger("Close");
    }

    private void UpdateTimeMultiplicatorText()
    {
        CheckIfBiggestTimeMultiplicator();
        timeMultiplicatorText.text = "x" + timeMultiplicator.ToString("0.00");
        // The text grows from normal to double size over 1 s, and the second tween starts after a
        // 2 s delay and shrinks it back over another second.
        Tween.Scale(timeMultiplicatorText.transform, Vector3.one, Vector3.one*2, 1,Ease.InOutCubic);
        Tween.Scale(timeMultiplicatorText.transform, Vector3.one*2, Vector3.one, 1f, Ease.InOutCubic, 1, CycleMode.Restart, 2);
    }

    public void StopTimeDock()
    {
        isStarted = false;
        cadranAnimator.SetTrigger("Stop"); // Animation blockpage
        aiguilleAnimator.SetTrigger("Despawn");
        glassAnimator.SetBool("IsOpen", false); // Trigger de l'anim fermeture glass
                                                //on reset les couleurs / animations du timeDock
        ResetRedAlert();
        // Negative time left from an overrun is cleared so the next run does not start below zero.
        if (timeLeft < 0) { timeLeft = 0; }
    }

    private void UpdateAiguilleQuaternion(int currentTime, int totalTime)
    {
        // The needle turns clockwise in proportion to time left: 60 of 120 gives -180 degrees, 0
        // gives 0, and negative time turns it the other way; the Max guards a zero total.
        float angleRotationZ = -360f * currentTime / Mathf.Max(totalTime, 1f);
        Tween.LocalRotation(aiguille.transform, Quaternion.Euler(0f, 0f, angleRotationZ), 0.2f, Ease.InOutCubic);
    }

    private void UpdateRedAlert(int currentTime, int totalTime)
    {
        if(currentTime > 0)
        {
            // Integer division sets the threshold, e.g. a total of 120 gives 30, so alert visuals
            // switch on at 30 seconds and stay on down to 1.
            if (currentTime <= totalTime / 4)
            {
                cadranAnimator.SetBool("Alert", true);
                backgroundAnimator.SetBool("Alert", true);
                aiguilleAnimator.SetBool("Alert", true);
                jointAnimator.SetBool("Alert", true);
            }
        }
        else
        {
            // At zero and below, the red state and colours replace the alert; only ResetRedAlert
            // in StopTimeDock turns them back.
            minutesText.color = redTextColor;
            secondsText.color = redTextColor;
            minutesSymbolText.color = redTextColor;
            secondsSymbolText.color = redTextColor;
            cadranAnimator.SetBool("Red", true);
            backgroundAnimator.SetBool("Red", true);
            aiguilleAnimator.SetBool("Red", true);
            jointAnimator.SetBool("Red", true);
        }
       
    }
    private void ResetRedAlert()
    {
        cadranAnimator.SetBool("Alert", false);
        backgroundAnimator.SetBool("Alert", false);
        aiguilleAnimator.SetBool("Alert", false);
        jointAnimator.SetBool("Alert", false);
        cadranAnimator.SetBool("Red", false);
        backgroundAnimator.SetBool("Red", false);
        aiguilleAnimator.SetBool("Red", false);
        jointAnimator.SetBool("Red", false);

        minutesText.color = normalTextColor;
        secondsText.color = normalTextColor;
        minutesSymbolText.color = normalTextColor;
        secondsSymbolText.color = normalTextColor;
    }

    private void UpdateTextNumbers(int t, bool instant = false)
    {
        // Division truncates toward zero, so -75 gives -1 minute and 15 seconds, and -30 gives 0
        // minutes; the sign comes from timeLeft, so the latter shows as "- 0" and 30.
        int minutes = t / 60;
        int secondes = Mathf.Abs(t % 60);

        float tweenduration = instant ? 0 : 0.5f;

        // The minutes tween starts from timeLeft's minutes as just written by
        // ResetFormatMinuteText, not from the previous display, so it only moves when t differs
        // from timeLeft.
        Tween.Custom(int.Parse(ResetFormatMinuteText(timeLeft)), minutes, tweenduration, (newVal) =>
        {
            // Ajoutez le signe négatif si timeLeft est négatif
            minutesText.text = timeLeft < 0 ? "- "+ Mathf.Abs(Mathf.FloorToInt(newVal)).ToString() : Mathf.FloorToInt(newVal).ToString();
        });
        // Starts from the displayed seconds, so secondsText must always hold a plain integer or
        // int.Parse throws.
        Tween.Custom(int.Parse(secondsText.text), secondes, tweenduration, (newVal) =>
        {
            secondsText.text = Mathf.FloorToInt(newVal).ToString();
        
        
        });
    }

    private string ResetFormatMinuteText(int t)
    {
        // Writes the absolute minute count into the text and returns the same string as the
        // tween's start value.
        return minutesText.text = Mathf.Abs(t / 60).ToString();
    }

    //FONCTION FUSION ARTIFACT / TimeDockCanvas
    public int GetTimeRemaining()
    {
        // May be negative while the dock is running past zero.
        return timeLeft;
    }

    private void LateUpdate()
    {
        // Only a text holding a {0} placeholder changes, with it replaced by 00; plain number text
        // passes through as it is.
        secondsText.text = string.Format(secondsText.text, "00");
        minutesText.text = string.Format(minutesText.text, "00");
    }
}

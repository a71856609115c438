/*
 * Tracks the player's hit points as a current and maximum pair and keeps the HP dock display in
 * step with them. AddHP and SetHP change the stored values, then start a tween that calls SetHP_UI
 * on each step. SetHP_UI clamps the pair, reapplies the crystal heart maximum, drives the low-HP
 * alert and moves the blood mask. Artifact bonuses go through AmountWithArtifact. Reaching zero HP
 * while the game is running calls Defeat, which marks the game ended so later zero-HP redraws do
 * not call it again. SetBaseHP sets the starting pair, and the other methods measure against the
 * maximum it stores.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using PrimeTween;

public class HPDock : MonoBehaviour
{
    [SerializeField] private GlobalStatsSO globalStatsSO;
    [SerializeField] private SettingsSO settingsSO;

    [SerializeField] private RectTransform HP_Blood_Mask;
    [SerializeField] private TextMeshProUGUI HP_CurrentNumber;
    [SerializeField] private TextMeshProUGUI HP_TotalNumber;
    [SerializeField] private Vector2 clampMaskPosY;

    /// <summary>
    /// x is the current HP and y the maximum. The crystal heart can raise y above baseHP.y.
    /// </summary>
    Vector2Int HP;
    /// <summary>
    /// Unmodified class HP. The crystal heart bonus is always recomputed from baseHP.y, so repeated
    /// redraws do not stack it: base 30 with a bonus of 10 gives 40 every time, never 50.
    /// </summary>
    Vector2Int baseHP;

    [SerializeField] private GainLoseArrow gainLoseArrow;
    [SerializeField] private Animator hpDockAnimator;
    [SerializeField] private Transform tutorialRoot;
    [SerializeField] private Color highDamageColor, damageColor;

    [SerializeField] private LocalizedString ID_HP;
    [SerializeField] private Selectable defeatSelectable;

    [Header("Artifacts SO")]
    [SerializeField] private ArtifactSO ASO_shield;
    [SerializeField] private ArtifactSO ASO_bronzeCoin;
    [SerializeField] private ArtifactSO ASO_greenCoin;
    [SerializeField] private ArtifactSO ASO_crystalHeart;
    [SerializeField] private ArtifactSO ASO_ScepterOfBlood;

    [Header("Boss")]
    [SerializeField] private MapNodeSO MNSO_Leech;

    private SceneTransition sceneTransition;
    private DefeatScreenManager defeatScreenManager;
    private TimeDock timeDock;
    private Main main;
    private ArtifactManager artifactManager;
    DefeatStats defeatStats;
    DamageTextManager damageTextManager;
    BossDock bossDock;

    /// <summary>
    /// Latch so the alert animation and loop sound start once per entry into the danger zone, not
    /// on every tween step.
    /// </summary>
    private bool wasInDanger;

    private bool stopDangerSoundAfterSeconds;

    /// <summary>
    /// Scene references are looked up once here, and later methods use them without null checks.
    /// </summary>
    private void Awake()
    {
        sceneTransition = FindFirstObjectByType<SceneTransition>();
        defeatScreenManager = FindFirstObjectByType<DefeatScreenManager>();
        timeDock = FindFirstObjectByType<TimeDock>();
        main = FindFirstObjectByType<Main>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        damageTextManager = FindFirstObjectByType<DamageTextManager>();
        defeatStats = FindFirstObjectByType<DefeatStats>();
        bossDock = FindFirstObjectByType<BossDock>();
    }
    /// <summary>
    /// Scales a heal up by the bronze coin percentage, then the green coin percentage, flooring
    /// after each step, or scales a loss down by the shield percentage. Example: a heal of 10 with
    /// a 20% bronze coin gives 12, and a 10% green coin then gives floor(13.2) = 13. For losses
    /// FloorToInt rounds away from zero, so -10 with a 25% shield gives floor(-7.5) = -8. forText
    /// skips the VFX so the value can be shown without playing effects. Zero is returned unchanged.
    /// </summary>
    public int AmountWithArtifact(int amount, bool forText = false)
    {
        if(amount > 0)
        {
            Artifact bronzeCoin = artifactManager.GetArtifactWithSO(ASO_bronzeCoin);
            Artifact greenCoin = artifactManager.GetArtifactWithSO(ASO_greenCoin);
            if (bronzeCoin != null)
            {
                if(!forText)
                {
                    bronzeCoin.UseVFXEffect();
                }
                float percentBonus = bronzeCoin.GetFloatValue(false);
                amount = Mathf.FloorToInt(amount * (1f + (percentBonus / 100f)));
            }
            if(greenCoin != null)
            {
                if (!forText)
                {
                    greenCoin.UseVFXEffect();
                }
                float percentBonus = greenCoin.GetFloatValue(false);
                amount = Mathf.FloorToInt(amount * (1f + (percentBonus / 100f)));
            }
        }
        else if (amount < 0)
        {
            Artifact shield = artifactManager.GetArtifactWithSO(ASO_shield);
            if (shield != null)
            {
                if(!forText)
                {
                    shield.UseVFXEffect();
                }
                float percentBonus = shield.GetFloatValue(false);
                amount = Mathf.FloorToInt(amount * (1f - (percentBonus / 100f)));
            }
        }
        return amount;
    }
    void Start()
    {
        LoadSettings();
    }
    public void LoadSettings()
    {
        // Unless the continuous low sound setting is on, the alert loop is stopped a few seconds
        // after it starts. Start calls this, and calling it again re-reads the setting.
        stopDangerSoundAfterSeconds = !settingsSO.cloudSettingsData.continousLowSound;
    }
    public bool IsMaxHP()
    {
        return HP.x >= HP.y;
    }
    public Vector2Int GetHP()
    {
        return HP;
    }
    /// <summary>
    /// Sets current, maximum and base HP to the same pair and redraws at once without a tween.
    /// </summary>
    public void SetBaseHP(Vector2Int classHP)
    {
        HP = classHP;
        baseHP = classHP;
        SetHP_UI(HP.x);
    }

    /// <summary>
    /// Heals a percentage of the maximum, floored: 25% of a 30 HP maximum heals floor(7.5) = 7.
    /// </summary>
    public void AddHPInPorcent(float porcent, bool instant = false)
    {
        AddHP(Mathf.FloorToInt((HP.y * porcent) / 100f), instant);
    }

    public void AddHP(int amount, bool instant = false)
    {
        float duration = instant ? 0f : 1f;
        // Artifact bonuses, sound and stats apply to a heal only when HP is below maximum. A heal
        // at full HP falls through to the else branch unchanged.
        if (amount > 0 && HP.x != HP.y)
        {
            amount = AmountWithArtifact(amount);

            SoundManager.Instance.PlaySound2D("Heal");

            gainLoseArrow.GainArrow();

            globalStatsSO.stats.healHPCount += amount;
        }
        else if (amount < 0)
        {
            amount = AmountWithArtifact(amount);

            // The loss is checked again because a shield of 100% or more can bring it to zero or
            // above.
            if (amount < 0 && !main.IsGameEnd())
            {
                main.ErrorShakeCamera();
            }

            if (!SoundManager.Instance.IsOneShotSoundPlayingByName("Hurt"))
            {
                SoundManager.Instance.PlaySound2D("Hurt");
            }

            // During an active, undefeated Leech fight, the boss heals by three times the damage
            // taken, passed as a percentage to AddHPWithPorcent.
            if (bossDock.IsBossDockActive() && !bossDock.IsDefeated() && bossDock.GetCurrentBossNode() == MNSO_Leech && !main.IsGameEnd())
            {
                bossDock.AddHPWithPorcent(-amount * 3);
            }

            Artifact scepterOfBlood = artifactManager.GetArtifactWithSO(ASO_ScepterOfBlood);
            if (scepterOfBlood != null)
            {
                scepterOfBlood.UseVFXEffect();
                int multiplier = Mathf.FloorToInt(scepterOfBlood.GetFloatValue(false));
                // With the scepter, the damage taken times the floored scepter value goes to the
                // time dock: 5 damage with a value of 2 passes 10.
                timeDock.AddTime(-amount * multiplier);
            }

            main.IncrementHPLoseArtifactCount(-amount);

            // amount is negative here, so subtracting it adds the size of the loss to the stat.
            globalStatsSO.stats.loseHPCount -= amount;

            gainLoseArrow.LoseArrow();
        }
        else
        {
            // Zero, or a heal at full HP, only redraws the dock at its maximum.
            SetHP_UI(HP.y);
        }

        // Instant changes show no floating text. The text shows the amount after artifact bonuses;
        // losses fade from damageColor toward white as they grow, and heals are green.
        if(!instant)
        {
            // Damage text
            Color textColor = amount < 0 ? Color.Lerp(damageColor, Color.white, amount / -100f) : Color.green;
            // The font grows from 11 to 17 for amounts up to 100, since Lerp clamps its factor: a
            // loss of 50 gives size 14.
            float fontSize = Mathf.Lerp(11, 17, Mathf.Abs(amount) / 100f);
            Vector2 newPosition = (Vector2)HP_CurrentNumber.transform.position + new Vector2(UnityEngine.Random.Range(-0.15f, 0.15f), UnityEngine.Random.Range(-0.15f, 0.15f));
            damageTextManager.CreateDamageText(newPosition, amount + " " + ID_HP.GetLocalizedString(), textColor, fontSize, 0);
        }

        // The tween starts from HP.x before HP.x is updated below. SetHP_UI clamps each shown
        // value to 0..maximum, so a heal or loss that overshoots draws as full or empty.
        Tween.Custom(HP.x, HP.x + amount, duration, (float newVal) => { SetHP_UI(Mathf.FloorToInt(newVal)); });

        // The change is kept only when the sum moves in the direction of amount, so an int sum
        // that wraps around is dropped. Results above the maximum or below zero are clamped later
        // by ClampHPVector in SetHP_UI.
        if(amount > 0 && HP.x + amount > HP.x || amount < 0 && HP.x + amount < HP.x)
        {
            HP.x = HP.x + amount;
        }
    }

    /// <summary>
    /// Sets current HP directly, capped at the maximum but not at zero; ClampHPVector raises a
    /// negative value on the next redraw. No artifact bonuses, sounds or stats apply.
    /// </summary>
    public void SetHP(int amount, bool instant = false)
    {
        if (amount > HP.x)
        {
            gainLoseArrow.GainArrow();
        }
        else if (amount < HP.x)
        {
            gainLoseArrow.LoseArrow();
        }

        int currentHP = HP.x;

        HP.x = Mathf.Min(amount, HP.y);

        float duration = instant ? 0f : 1f;

        Tween.Custom(currentHP, HP.x, duration, (float newVal) => { SetHP_UI(Mathf.FloorToInt(newVal)); });
    }
    /// <summary>
    /// current is the shown value, which can trail HP.x while a tween runs. The defeat and danger
    /// checks use the stored HP.x; the mask and numbers use current.
    /// </summary>
    void SetHP_UI(int current)
    {
        ClampHPVector();

        Artifact crystalHeart = artifactManager.GetArtifactWithSO(ASO_crystalHeart);
        if (crystalHeart != null)
        {
            float hpBonus = crystalHeart.GetFloatValue(false);

            // The VFX plays only when the bonus changes the maximum, such as on the first redraw
            // after the heart is gained.
            if (HP.y != baseHP.y + hpBonus)
            {
                crystalHeart.UseVFXEffect();
            }

            HP.y = Mathf.FloorToInt(baseHP.y + hpBonus);
        }

        int total = HP.y;

        // Defeat marks the game ended, so this check does not call it again on later zero-HP
        // redraws.
        if(HP.x <= 0 && !main.IsGameEnd())
        {
            SoundManager.Instance.StopSoundLoop2D("HP_Alert");
            Defeat();
        }


        // The danger zone runs from 1 up to a quarter of the maximum, using integer division: a
        // maximum of 30 gives 1 to 7.
        if(HP.x <= HP.y / 4 && HP.x > 0)
        {
            // The alert animation and sound start on each entry into the danger zone.
            if(!wasInDanger)
            {
                wasInDanger = true;
                hpDockAnimator.SetBool("Alert", true);
                SoundManager.Instance.PlaySoundLoop2D("HP_Alert");

                if(stopDangerSoundAfterSeconds)
                {
                    // Leaving the danger zone cancels this pending stop.
                    Invoke(nameof(DisableAlertSound), 4);
                }
            }
        }
        else
        {
            wasInDanger = false;
            CancelInvoke(nameof(DisableAlertSound));
            hpDockAnimator.SetBool("Alert", false);
            SoundManager.Instance.StopSoundLoop2D("HP_Alert");
        }

        // Maps the clamped shown value linearly from clampMaskPosY.x at empty to clampMaskPosY.y
        // at full: with x = -100 and y = 0, 15 of 30 HP gives -50.
        float finalPosY = ((clampMaskPosY.y - clampMaskPosY.x) * Mathf.Max(Mathf.Min(current, total), 0) / total) + clampMaskPosY.x;
        HP_Blood_Mask.anchoredPosition = new Vector2(HP_Blood_Mask.anchoredPosition.x, finalPosY);

        HP_CurrentNumber.text = Mathf.Max(Mathf.Min(current, total), 0).ToString();
        HP_TotalNumber.text = total.ToString();
    }

    void DisableAlertSound()
    {
        SoundManager.Instance.StopSoundLoop2D("HP_Alert");
    }

    /// <summary>
    /// The current window is read before the defeat screen moves in. The move-out coroutine and
    /// StartDefeatScreen both wait one move duration, so the old windows leave only after the
    /// move-in has had its full duration.
    /// </summary>
    public void Defeat()
    {
        SoundManager.Instance.StopSoundLoop2D("HP_Alert");
        SoundManager.Instance.PlayMusic2D("Die", false);

        SelectIfController.StaticSelect(defeatSelectable);

        timeDock.StopTimeDock();
        main.SetGameEnd();

        Transform currentWindow = sceneTransition.GetCurrentWindow();
        sceneTransition.MoveIn(sceneTransition.defeatScreenRoot);

        StartCoroutine(DefeatMoveOutDelay(currentWindow));
        defeatScreenManager.Invoke("StartDefeatScreen", sceneTransition.GetMoveDuration());
        defeatStats.SetDefeatTime(Time.time);

        if(main.GetTutorialBool())
        {
            SoundManager.Instance.StopSoundLoop2D("TutorialCross_Speak");
        }

        globalStatsSO.stats.gamePlayedCount++;
        globalStatsSO.CheckAllUnlockConditions(false);
    }

    /// <summary>
    /// Waits one move duration, then moves out this dock's root and the window that was open at
    /// defeat, and hides the tutorial.
    /// </summary>
    System.Collections.IEnumerator DefeatMoveOutDelay(Transform previousWindow)
    {
        yield return new WaitForSeconds(sceneTransition.GetMoveDuration());
        sceneTransition.MoveOut(transform.root);
        sceneTransition.MoveOut(previousWindow);
        tutorialRoot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Keeps HP.x within 0..HP.y. SetHP_UI calls this before the crystal heart sets HP.y, so it
    /// clamps against the maximum from the previous redraw.
    /// </summary>
    void ClampHPVector()
    {
        if (HP.x < 0)
        {
            HP.x = 0;
        }
        else if (HP.x > HP.y)
        {
            HP.x = HP.y;
        }
    }
}

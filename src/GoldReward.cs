/*
 * Animates a gold reward on a UI panel, then credits the gold to the inventory dock. FillIn takes
 * the gold after artifact modifiers, schedules pooled coins evenly across fillDuration along with
 * glass punches, camera shakes and particle bursts, and counts the text up to that total. After
 * fillDuration, a coroutine flies an effect to the dock and adds the money. Coins move from a list
 * of inactive coins into an out-of-pool list while they are shown. ResetFill returns them after a
 * one-frame delay and restores the text and its colour.
 */
using System.Collections;
using System.Collections.Generic;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GoldReward : MonoBehaviour
{
    /// <summary>
    /// Horizontal spawn bounds: x is the minimum and y the maximum of the random anchored X.
    /// </summary>
    [SerializeField] private Vector2 spawnAnchoredPosXRange;
    [SerializeField] private float spawnAnchoredPosY;
    [SerializeField] private TextMeshProUGUI goldText;
    [SerializeField] private Image glass;
    [SerializeField] private GameObject coinPrefab;
    [SerializeField] private Transform pool;
    [SerializeField] private int preAmountPool = 2000;
    [SerializeField] private int moneyPerCoin = 3;
    [SerializeField] private float fillDuration = 3.0f;

    [SerializeField] private ParticleSystem circleParticleSystem;
    [SerializeField] private ParticleSystem circleParticleSystem2;
    [SerializeField] private ParticleSystem circleParticleSystem3;

    [Header("Give Rewards")]
    [SerializeField] private InventoryDock inventoryDock;
    [SerializeField] private Transform inventoryDockTarget;

    [SerializeField] private ParticleSystem explosionParticleSystem;
    [SerializeField] private ParticleSystem continuousParticleSystem;
    [SerializeField] private Transform goldToGiveEffect;

    /// <summary>
    /// Inactive coins ready for reuse; GetCoinInPool takes from the front.
    /// </summary>
    List<Coin> coinList = new List<Coin>();
    List<Coin> outPoolList = new List<Coin>();

    Color baseGoldColor;
    /// <summary>
    /// Stamp of the latest text colour change, used so that only the newest reset coroutine
    /// restores the colour.
    /// </summary>
    private float lastColorChangeTime = -1;

    private void Awake()
    {
        // Captured before ResetFill, which restores the text to this colour.
        baseGoldColor = goldText.color;
        ResetFill();
    }

    public void FillIn(int amount)
    {
        // Coins left from a previous fill are queued back into the pool before new ones are
        // scheduled.
        ResetFill();

        int gainedAmount = inventoryDock.AmountWithArtifact(amount);
        // One coin per moneyPerCoin gold, rounded down: 250 gold at 3 per coin gives 83 coins,
        // spread over fillDuration at coinInterval = 3.0 / 83 ≈ 0.036 s apart.
        int coinCount = gainedAmount / moneyPerCoin;
        float coinInterval = fillDuration / coinCount;

        for (int i = 0; i < coinCount; i++)
        {
            // Coin i appears at coinInterval × i, so the last coin appears just before
            // fillDuration ends.
            Invoke("GetCoinInPool", coinInterval * i);

            // Each glass punch lands one step after its coin spawns, e.g. coin 0 at 0 s, punch at
            // coinInterval.
            Tween.PunchScale(glass.transform, Vector3.one * 0.05f, 0.5f, startDelay: coinInterval * (i + 1));

            // Every tenth coin, starting with coin 0, adds a bigger punch, a shake and a burst: 83
            // coins give bursts at i = 0, 10, …, 80, nine in all.
            if (i % 10 == 0)
            {
                Tween.PunchScale(glass.transform, Vector3.one * 0.1f, 0.5f, startDelay: coinInterval * (i + 1));
                Tween.ShakeCamera(Camera.main, 0.2f, 0.5f, startDelay: coinInterval * (i + 1));
                StartCoroutine(ParticleTriggerCoroutine(i, coinInterval * (i + 1)));
            }
        }

        // The text counts linearly from 0 to the modified total over the same duration as the
        // coins, and the cast truncates each intermediate value.
        Tween.Custom(0, gainedAmount, duration: fillDuration, newVal => SetGoldText((int)newVal), Ease.Linear);

        // The dock later receives the unmodified amount, while the text shows the modified total.
        StartCoroutine(GiveGoldCoroutine(fillDuration, amount));
    }

    private Coin GetCoinInPool()
    {
        // When the pool is empty, one coin is created and the method recurses. The new coin is now
        // in coinList, so the second call takes this branch.
        if (coinList.Count > 0)
        {
            SoundManager.Instance.PlaySound2D("Rewards_GoldGain");

            Coin coin = coinList[0];
            RectTransform coinRect = coin.GetRectTransform();

            coinList.RemoveAt(0);
            outPoolList.Add(coin);

            coin.gameObject.SetActive(true);
            coinRect.anchoredPosition = new Vector2(Random.Range(spawnAnchoredPosXRange.x, spawnAnchoredPosXRange.y), spawnAnchoredPosY);
            coinRect.localScale = Vector3.one;
            coinRect.eulerAngles = Vector3.zero;
            coin.StartSleepCountdown();

            return coin;
        }

        InstantiateCoin(1);
        return GetCoinInPool();
    }

    [ContextMenu("Generate Pool")]
    private void PreGeneratePool()
    {
        for (int i = 0; i < coinList.Count; i++)
        {
            // Destroys pooled coins after a short delay. Coins currently out of the pool are not
            // affected.
            Destroy(coinList[i].gameObject, 0.2f);
        }
        coinList.Clear();

        InstantiateCoin(2000);
    }

    private void InstantiateCoin(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            GameObject coinGO = Instantiate(coinPrefab, Vector2.zero, Quaternion.identity, pool);
            // New coins go through ReturnInPool, so they start inactive in coinList.
            ReturnInPool(coinGO.GetComponent<Coin>());
        }
    }

    private void ReturnInPoolWithDelay(Coin coin, float delay = 0.0f)
    {
        StartCoroutine(ReturnInPoolCoroutine(coin, delay));
    }

    private void ReturnInPool(Coin coin)
    {
        coin.gameObject.SetActive(false);
        coinList.Add(coin);

        if (outPoolList.Contains(coin))
        {
            outPoolList.Remove(coin);
        }
    }

    private IEnumerator ReturnInPoolCoroutine(Coin coin, float delay)
    {
        yield return new WaitForSeconds(delay);

        ReturnInPool(coin);
    }

    private void SetGoldText(int amount)
    {
        goldText.text = $"{amount} <sprite name=\"MoneySymbol\">";
    }

    IEnumerator ParticleTriggerCoroutine(int index, float delay)
    {
        yield return new WaitForSeconds(delay);

        SoundManager.Instance.PlaySound2D("Rewards_GoldParticles");

        // Later bursts drift toward wheat: index 0 gives the base colour, 100 gives halfway, and
        // 200 or more gives full wheat because Lerp clamps.
        Color color = Color.Lerp(baseGoldColor, Color.wheat, index / 200f);

        circleParticleSystem.startColor = color;
        circleParticleSystem2.startColor = color;
        circleParticleSystem3.startColor = color;

        circleParticleSystem.Play();

        PunchGoldText(color);
    }

    private void PunchGoldText(Color color)
    {
        Tween.PunchScale(goldText.transform, Vector3.one * 0.2f, 0.5f);
        // The text takes a colour halfway between its base colour and the burst colour.
        goldText.color = Color.Lerp(baseGoldColor, color, 0.5f);
        SetGoldTextColorIntensity(1.2f);
        lastColorChangeTime = Time.time;
        // A reset scheduled by an earlier punch sees the newer stamp and exits. With punches at
        // 1.0 s and 1.1 s, only the second reset, at 1.3 s, restores the colour.
        StartCoroutine(ResetGoldTextColorCoroutine(0.2f, lastColorChangeTime));
    }

    private IEnumerator ResetGoldTextColorCoroutine(float delay, float lastColorChangeTime)
    {
        yield return new WaitForSeconds(delay);

        if (lastColorChangeTime != this.lastColorChangeTime) yield break;

        goldText.color = baseGoldColor;
        SetGoldTextColorIntensity(1f);
    }

    public void ResetFill()
    {
        for (int i = 0; i < outPoolList.Count; i++)
        {
            // Returns each coin one frame later. The list is cleared now, so coins spawned by the
            // next fill are tracked on their own.
            ReturnInPoolWithDelay(outPoolList[i], Time.deltaTime);
        }
        outPoolList.Clear();

        SetGoldText(0);

        goldText.color = baseGoldColor;
        SetGoldTextColorIntensity(1f);
    }

    private void SetGoldTextColorIntensity(float intensity)
    {
        Material mat = goldText.fontMaterial;

        Color baseColor = Color.white;

        // Scales the brightness of white: v = 1 becomes 1.2, which gives a face colour of (1.2,
        // 1.2, 1.2). The three-argument HSVToRGB allows values above 1.
        Color.RGBToHSV(baseColor, out float h, out float s, out float v);
        Color newColorValue = Color.HSVToRGB(h, s, v * intensity);
        newColorValue.a = baseColor.a;

        mat.SetColor("_FaceColor", newColorValue);
    }

    IEnumerator GiveGoldCoroutine(float delay, int amount)
    {

        // Waits for the coin fill and the count-up to finish.
        yield return new WaitForSeconds(delay);

        goldToGiveEffect.gameObject.SetActive(true);
        goldToGiveEffect.transform.position = glass.transform.position;

        Tween.Scale(goldToGiveEffect, Vector2.zero, Vector2.one, 1.0f, Ease.InBounce);
        // The move starts at 1.2 s, after the 1 s scale-in, and takes 0.5 s, so it arrives at 1.7
        // s, matching the wait below.
        Tween.Position(goldToGiveEffect, inventoryDockTarget.position, 0.5f, Ease.InSine, startDelay: 1.2f);

        continuousParticleSystem.Play();

        yield return new WaitForSeconds(1.7f);

        continuousParticleSystem.Stop();

        Tween.Scale(goldToGiveEffect, Vector2.one, Vector2.zero, 0.3f, Ease.InQuad);

        explosionParticleSystem.Play();
        // With the default fillDuration of 3 s, the money is credited about 4.7 s after FillIn.
        inventoryDock.AddMoney(amount);

        Tween.ShakeCamera(Camera.main, 0.2f, 0.5f);

        // The effect stays visible until the 0.3 s shrink has finished, then it is hidden.
        yield return new WaitForSeconds(1.5f);
        goldToGiveEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Editor test entries. Without artifact modifiers, 30 gold at 3 per coin spawns 10 coins.
    /// </summary>
    [ContextMenu("Test Fill In 30")]
    void TestFillIn30()
    {
        FillIn(30);
    }

    [ContextMenu("Test Fill In 120")]
    private void TestFillIn120()
    {
        FillIn(120);
    }

    [ContextMenu("Test Fill In 250")]
    private void TestFillIn250()
    {
        FillIn(250);
    }

    [ContextMenu("Test Fill In 360")]
    private void TestFillIn360()
    {
        FillIn(360);
    }
    
    [ContextMenu("Test Fill In 720")]
    void TestFillIn720()
    {
        FillIn(720);
    }
}

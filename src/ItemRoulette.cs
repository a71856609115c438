/*
 * Builds and spins an eight-slice loot wheel. SetWheel turns a percentage into a total item count,
 * spreads it over the slices (0 to 3 items each) and reveals each slice's label and highlight one
 * after another. It can also schedule SpinWheel. SpinWheel picks a slice and rotates the wheel so
 * it comes to rest inside that slice. It then puts one random reward into an inventory case per
 * item in the slice and registers each reward with the rewards manager. A coroutine waits for the
 * spin to end, then enables the skip button and plays sounds and particles. itemCountPerPart is
 * the state they share, and only SetWheel fills it, so SetWheel must run before SpinWheel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemRoulette : MonoBehaviour
{
    [SerializeField] private float spinDuration = 3f;
    /// <summary>
    /// Number of full 360-degree turns added before the final landing angle, so 5 turns add 1800
    /// degrees.
    /// </summary>
    [SerializeField] private int turnCount = 5;
    [SerializeField] private float setUpDuration = 2f;
    [SerializeField] private float spinAfterSetUpDelay = 1f;
    [SerializeField] private Ease spinEase;
    [SerializeField] private RectTransform wheel;
    [SerializeField] private Image wheelBlend;
    /// <summary>
    /// Indexed by a slice's item count, 0 to 3, so it needs four entries; the same color tints the
    /// slice label, its highlight and the landing particles.
    /// </summary>
    [SerializeField] private Color[] highlightColor = new Color[4];
    [SerializeField] private SelectableDock selectableDock;

    [SerializeField] private ParticleSystem circleParticleSystem;
    [SerializeField] private ParticleSystem circleParticleSystem2;
    [SerializeField] private ParticleSystem circleParticleSystem3;
    [SerializeField] private TextMeshProUGUI[] textArray;
    /// <summary>
    /// One entry per inventory case slot; ResetWheel indexes it for every inventory case, so it
    /// must be at least as long as inventoryCases.
    /// </summary>
    [SerializeField] private ParticleSystem[] highlightParticles = new ParticleSystem[3];
    [SerializeField] private Image[] highlightArray;
    [SerializeField] private InventoryCase[] inventoryCases;
    [SerializeField] private bool debugForceLoot;
    /// <summary>
    /// Item count for each of the eight slices, written by GenerateWheelLuck through SetWheel and
    /// read by SpinWheel.
    /// </summary>
    private int[] itemCountPerPart;

    private RewardsManager rewardsManager;
    private Main main;
    private FloorDock floorDock;
    private NodeMap nodeMap;
    private TutorialManager tutorialManager;

    private void Awake()
    {
        rewardsManager = FindFirstObjectByType<RewardsManager>();
        main = FindFirstObjectByType<Main>();
        floorDock = FindFirstObjectByType<FloorDock>();
        nodeMap = FindFirstObjectByType<NodeMap>();
        tutorialManager = FindFirstObjectByType<TutorialManager>();
    }

    private void Start()
    {
        ResetWheel();

        selectableDock.SetSelectableLink(true);
    }

    [ContextMenu("Spin Wheel")]
    public void SpinWheel()
    {
        // With no override below, every slice is equally likely, whatever its item count.
        int index = UnityEngine.Random.Range(0, textArray.Length);

        // On the tutorial's first floor, at map row 1, the result is forced to a slice with at
        // least one item, when the wheel holds any.
        if (main.GetTutorialBool() && floorDock.GetFloor() == 0 && nodeMap.GetLastSelectedNode().mapPos.y == 1)
        {
            index = GetIndexWithMinimumReward(1);
        }

        // Applied after the tutorial check, so it also takes effect outside the tutorial.
        if (debugForceLoot)
        {
            index = GetIndexWithMinimumReward(1);
        }

        // Each slice spans 45 degrees (8 × 45 = 360), and the 16 to 47 offset picks a point inside
        // the chosen slice; for index 2 the angle falls between 106 and 137 degrees.
        float angle = UnityEngine.Random.Range(16f + 45f * index, 47f + 45f * index);

        // The tween always starts from 0 rather than the wheel's current rotation, so with 5 turns
        // and index 2 it ends between 1906 and 1937 degrees.
        Tween.Custom(0f, 360f * turnCount + angle, spinDuration, (newVal) =>
        {
            wheel.transform.eulerAngles = new Vector3(0f, 0f, newVal);
        }, spinEase);

        // The blend fades out over one second, starting only once the spin has finished.
        SetWheelBlend(false, spinDuration);

        // A slice holds at most 3 items, so at most the first three inventory cases and highlight
        // particles are used.
        for (int i = 0; i < itemCountPerPart[index]; i++)
        {
            InventoryCase inventoryCase = inventoryCases[i];

            // Each case pops in at the moment the spin ends, 0.5 seconds after the previous one,
            // in step with the highlight particles and the drop sounds.
            Tween.Scale(inventoryCase.transform, Vector3.zero, Vector3.one, 1, Ease.OutBounce, 1, CycleMode.Restart, spinDuration + i * 0.5f);

            GameObject reward = rewardsManager.GetNewRandomItem();
            // Passing false keeps the reward's local layout relative to the case instead of its
            // old world position; the scale is then reset to one.
            reward.transform.SetParent(inventoryCase.transform, false);
            reward.transform.localScale = Vector3.one;

            InventoryItem inventoryItem = reward.GetComponent<InventoryItem>();
            inventoryCase.SetItem(inventoryItem);
            inventoryItem.SetBasePos();
            inventoryItem.SetInventoryCase(inventoryCase);

            // The slot index i tells the rewards manager which case the item sits in.
            rewardsManager.AddItemToGive(inventoryItem, i);

            StartCoroutine(PlayHighlightParticleWithDelay(i, spinDuration + i * 0.5f));

        }

        // Three is the largest count a slice can hold, so this only fires when the wheel lands on
        // a full slice.
        if(itemCountPerPart[index] >= 3)
        {
            SteamStatsManager.Instance.UnlockAchievement("ACH_Loot3ItemsAtOnce");
        }

        StartCoroutine(PlayParticlesCoroutine(itemCountPerPart[index], spinDuration));

        // The wheel punches once, when its rotation ends.
        Tween.PunchScale(wheel.transform, Vector3.one * 0.05f, 0.5f, 10, true, startDelay: spinDuration);
    }

    /// <summary>
    /// The index is the inventory case slot whose particle plays once the delay has passed.
    /// </summary>
    private IEnumerator PlayHighlightParticleWithDelay(int index, float delay)
    {
        yield return new WaitForSeconds(delay);
        highlightParticles[index].Play();
    }

    public void StopHighlightParticle(int index)
    {
        highlightParticles[index].Stop();
    }

    /// <summary>
    /// Called with the spin duration as the delay, so everything here happens as the wheel stops.
    /// The skip button re-enabled here is the one ResetWheel disabled.
    /// </summary>
    private IEnumerator PlayParticlesCoroutine(int rewardCount, float delay)
    {
        yield return new WaitForSeconds(delay);

        rewardsManager.SetIsItemSpinFinished();
        rewardsManager.SetSkipButtonInteractable(true);

        if (rewardCount > 0)
        {
            // Same tutorial condition as in SpinWheel; the tutorial step loads only when the
            // landed slice actually gave items.
            if (main.GetTutorialBool() && floorDock.GetFloor() == 0 && nodeMap.GetLastSelectedNode().mapPos.y == 1)
            {
                tutorialManager.LoadTutorialStep();
            }

            Color color = highlightColor[rewardCount];

            // All three circle systems take the color, but only the first is played, once per item
            // at 0.5-second intervals.
            circleParticleSystem.startColor = color;
            circleParticleSystem2.startColor = color;
            circleParticleSystem3.startColor = color;

            for (int i = 0; i < rewardCount; i++)
            {
                SoundManager.Instance.PlaySound2D("Rewards_ItemDrop");
                circleParticleSystem.Play();

                yield return new WaitForSeconds(0.5f);
            }
        }
        else
        {
            SoundManager.Instance.PlaySound2D("Rewards_NoItem");
        }
    }

    /// <summary>
    /// Returns the first slice holding exactly count items; if none, the last slice holding more;
    /// the first slice if neither exists.
    /// </summary>
    private int GetIndexWithMinimumReward(int count)
    {
        // -1 means no slice with more than count has been seen; each later match overwrites it.
        int next = -1;
        for (int i = 0; i < itemCountPerPart.Length; i++)
        {
            if (itemCountPerPart[i] == count)
            {
                return i;
            }
            if (itemCountPerPart[i] > count)
            {
                next = i;
            }
        }
        if (next != -1)
        {
            return next;
        }
        // No slice holds that many (for a minimum of 1, every slice is empty): the first one is
        // taken.
        return 0;
    }

    private void SetWheelBlend(bool active, float delay = 0f)
    {
        // Tweens from the current fill to full or empty over one second; the start value is read
        // when the call is made, not when the delay ends.
        Tween.Custom(wheelBlend.fillAmount, active ? 1f : 0f, 1f, newVal =>
        {
            wheelBlend.fillAmount = newVal;
        }, Ease.Default, 1, CycleMode.Restart, delay);
    }
    public void SetWheel(float porcent, bool callSpinAfterSet = false)
    {
        ResetWheel();
        SetWheelBlend(true);

        // The percentage becomes a total item count, which GenerateWheelLuck then splits across
        // the slices.
        int itemLuck = GetItemLuck(porcent);
        itemCountPerPart = GenerateWheelLuck(itemLuck);
        // Each slice gets an equal share of the setup time and starts when the previous one
        // finishes. With 2 seconds and 8 slices, each takes 0.25 seconds and the last starts at
        // 1.75.
        float setUpWaitDuration = setUpDuration / textArray.Length;
        for (int i = 0; i < textArray.Length; i++)
        {
            TextMeshProUGUI text = textArray[i];
            // Reads itemCountPerPart by label index, so textArray may not have more than eight
            // entries.
            int count = itemCountPerPart[i];
            Color color = highlightColor[count];
            text.text = count == 0 ? "-" : $"x{count}";
            text.color = color;
            Tween.Scale(text.transform, Vector3.zero, Vector3.one, setUpWaitDuration, Ease.InSine, 1, CycleMode.Restart, setUpWaitDuration * i);

            Image highlight = highlightArray[i];
            highlight.color = color;
            Tween.Custom(0, 1, setUpWaitDuration, newVal =>
            {
                highlight.fillAmount = newVal;
            }, Ease.InSine, 1, CycleMode.Restart, setUpWaitDuration * i);
        }

        if (callSpinAfterSet)
        {
            // The spin starts only after every slice has appeared plus an extra pause; with the
            // defaults that is 3 seconds.
            Invoke(nameof(SpinWheel), setUpDuration + spinAfterSetUpDelay);
        }
    }

    public int GetItemLuck(float porcent)
    {
        // 8 slices × 3 items sets the maximum at 24, so 0 gives 0, 50 gives 12 and 100 gives 24.
        return Mathf.FloorToInt(8 * 3 * porcent / 100f);
    }

    public void ResetWheel()
    {
        // Stays disabled until PlayParticlesCoroutine re-enables it at the end of a spin.
        rewardsManager.SetSkipButtonInteractable(false);

        wheelBlend.fillAmount = 0f;
        wheel.transform.eulerAngles = Vector3.zero;

        for (int i = 0; i < textArray.Length; i++)
        {
            TextMeshProUGUI text = textArray[i];
            text.text = "";
            text.transform.localScale = Vector3.zero;
            highlightArray[i].fillAmount = 0f;
        }

        for (int i = 0; i < inventoryCases.Length; i++)
        {
            InventoryCase inventoryCase = inventoryCases[i];

            // Rewards from the previous spin are destroyed before the cases are hidden by scaling
            // them to zero.
            inventoryCase.DestroyInventoryItem();

            inventoryCase.transform.localScale = Vector3.zero;

            highlightParticles[i].Stop();
        }
    }

    /// <summary>
    /// Starts from random counts, then moves one random slice up or down by one until the total
    /// matches. The loop ends only once sum equals targetSum, so targetSum must lie between 0 and
    /// 24.
    /// </summary>
    private int[] GenerateWheelLuck(int targetSum)
    {
        int[] itemCounts = new int[8];
        int sum = 0;

        for (int i = 0; i < 8; i++)
        {
            itemCounts[i] = UnityEngine.Random.Range(0, 4);
            sum += itemCounts[i];
        }

        while (sum != targetSum)
        {
            int index = UnityEngine.Random.Range(0, 8);

            // Picks that are already at 0 (when lowering) or at 3 (when raising) are skipped, and
            // the loop draws again.
            if (sum > targetSum && itemCounts[index] > 0)
            {
                itemCounts[index]--;
                sum--;
            }
            else if (sum < targetSum && itemCounts[index] < 3)
            {
                itemCounts[index]++;
                sum++;
            }
        }

        return itemCounts;
    }

    /// <summary>
    /// Editor menu entries that set up the wheel for 0, 12 and 24 items without spinning it.
    /// </summary>
    [ContextMenu("Set Wheel 0")]
    private void TestSetWheel0()
    {
        SetWheel(0);
    }
    [ContextMenu("Set Wheel 50")]
    private void TestSetWheel50()
    {
        SetWheel(50);
    }
    [ContextMenu("Set Wheel 100")]
    private void TestSetWheel100()
    {
        SetWheel(100);
    }
}

/*
 * A trash dock that slides in and out horizontally. While it is shown, a held item within
 * minDistance of it switches the animator's hover state on. DestroyItem destroys the item and,
 * when that succeeds, updates global stats and applies the effects of the Old Boot, Damaged Rudder
 * and Rusty Orb artifacts. It then always slides the dock back out and moves the selection to the
 * element below it.
 */
using PrimeTween;
using UnityEngine;

public class ItemTrash : MonoBehaviour
{
    /// <summary>
    /// x is the anchored X when the dock is shown, y when it is hidden.
    /// </summary>
    [SerializeField] private Vector2 posXRange;
    [SerializeField] private float tweenDuration = 2f;
    [SerializeField] private Ease ease = Ease.InOutQuad;
    [SerializeField] private ParticleSystem particleSystem;
    [SerializeField] private float minDistance;

    /// <summary>
    /// Kept so the next MoveDock can stop a slide that is still running before starting the new
    /// one.
    /// </summary>
    private Tween moveTween;
    private RectTransform rectTransform;
    private RedirectNavigation redirectNavigation;
    private SelectIfController selectIfController;
    private bool isActive;
    private UnityEngine.UI.Selectable selectable;
    private InventoryDock inventoryDock;
    private Animator animator;

    [SerializeField] private GlobalStatsSO globalStats;

    private ArtifactManager artifactManager;
    [SerializeField] private ArtifactSO ASO_OldBoot;
    [SerializeField] private ArtifactSO ASO_RustyOrb;
    [SerializeField] private ArtifactSO ASO_DamagedRudder;
    private Main main;
    private TimeDock timeDock;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        selectable = GetComponent<UnityEngine.UI.Selectable>();
        selectIfController = FindFirstObjectByType<SelectIfController>();
        redirectNavigation = GetComponent<RedirectNavigation>();
        rectTransform = GetComponent<RectTransform>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        main = FindFirstObjectByType<Main>();
        timeDock = FindFirstObjectByType<TimeDock>();
        // The dock starts out hidden.
        MoveDock(false);
    }

    private void Update()
    {
        UpdateHover();
    }

    private void UpdateHover()
    {
        if (inventoryDock.IsHoldingAnyItem() && IsNearEnough(inventoryDock.GetHoldingItem()))
        {
            animator.SetBool("isHover", true);
        }
        else
        {
            animator.SetBool("isHover", false);
        }
    }

    public void MoveDock(bool active)
    {
        isActive = active;
        // Redirected navigation is active only while the dock is hidden.
        redirectNavigation.enabled = !active;

        moveTween.Stop();
        float targetPosX = active ? posXRange.x : posXRange.y;
        // Starts from the current X, so reversing halfway through a slide carries on smoothly from
        // where the dock is.
        moveTween = Tween.Custom(rectTransform.anchoredPosition.x, targetPosX, tweenDuration, newVal =>
        {
            rectTransform.anchoredPosition = new Vector2(newVal, rectTransform.anchoredPosition.y);
        }, ease);
    }

    public bool IsActive()
    {
        return isActive;
    }

    public void DestroyItem(InventoryItem item)
    {
        // The price is read before the item is destroyed and stays 0 for a null item.
        int price = 0;

        if (item != null)
        {
            price = item.GetItemSO().GetPrice();
        }

        // Stats and artifact effects apply only when the item's own DestroyItem reports success.
        if (item != null && item.DestroyItem())
        {
            globalStats.stats.thrownInTrashItemCount++;
            globalStats.CheckAllUnlockConditions(true);

            particleSystem.Play();

            Artifact oldBoot = artifactManager.GetArtifactWithSO(ASO_OldBoot);
            if (oldBoot != null)
            {
                float floatValue = oldBoot.GetFloatValue();
                oldBoot.UseVFXEffect();

                // The Old Boot refunds a percentage of the price, rounded down; a price of 10 at
                // 50 gives 5.
                int additionalMoney = Mathf.FloorToInt(price * floatValue / 100f);
                inventoryDock.AddMoney(additionalMoney);
            }

            Artifact damagedRudder = artifactManager.GetArtifactWithSO(ASO_DamagedRudder);
            if (damagedRudder != null)
            {
                damagedRudder.UseVFXEffect();
                // The Damaged Rudder's value is added as a negative time multiplicator.
                timeDock.AddTimeMultiplicator(-damagedRudder.GetFloatValue());
            }

            if (main.IsInPuzzle())
            {
                Artifact rustyOrb = artifactManager.GetArtifactWithSO(ASO_RustyOrb);
                if(rustyOrb != null)
                {
                    // The Rusty Orb's value is rounded to a cell count and fills that many random
                    // cells, only during a puzzle.
                    int count = Mathf.RoundToInt(rustyOrb.GetFloatValue());
                    rustyOrb.UseVFXEffect();
                    main.FillXRandomCell(count, "Crystal_Yellow");
                }
            }
        }
        MoveDock(false);
        selectIfController.Select(selectable.navigation.selectOnDown);
    }

    public bool IsNearEnough(InventoryItem item)
    {
        // Returns false whenever the dock is hidden. The distance is measured between world
        // positions.
        return isActive && Vector2.Distance(item.transform.position, transform.position) <= minDistance;
    }
}

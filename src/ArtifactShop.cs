/*
 * Runs one shop slot that sells a chosen artifact for money. SetArtifactToSpawn picks the
 * ArtifactSO; StartShop then clears the slot, spawns that artifact through ArtifactManager inside
 * the case, registers it for selection and takes its price. Update recolors the price text each
 * frame by whether the InventoryDock money covers the price. BuyArtifact checks CanBuyArtifact,
 * takes the money and marks the slot sold out. Several methods are virtual so variants can change
 * pricing and buying.
 */
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ArtifactShop : MonoBehaviour
{
    [SerializeField] protected ArtifactSO artifactToSpawn;
    [SerializeField] protected Transform spawnPos;
    [SerializeField] protected Transform artifactCanvas;
    [SerializeField] protected SelectableDock caseSelectableDock;
    [SerializeField] protected Selectable caseSelectable;
    [SerializeField] protected TextMeshProUGUI priceText;
    [SerializeField] protected LocalizedString ID_SoldOut;
    [SerializeField] protected Color basePriceTextColor;
    [SerializeField] protected Color overPriceTextColor;
    [SerializeField] protected SkipWindowButton skipWindowButton;
    /// <summary>
    /// Default only; StartShop replaces it with the SO's price.
    /// </summary>
    protected int price = 200;
    protected Artifact artifact;
    protected InventoryDock inventoryDock;
    protected Main main;
    protected ArtifactManager artifactManager;

    protected void Awake()
    {
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        main = FindFirstObjectByType<Main>();
        artifactManager = FindFirstObjectByType<ArtifactManager>();
    }

    protected void Update()
    {
        // Only while something is on offer; after a sale artifact is null, so the sold-out color
        // set by SetPriceTextSold stays.
        if (artifact != null)
        {
            if (inventoryDock.GetMoney() < price)
            {
                priceText.color = overPriceTextColor;
                return;
            }
            priceText.color = basePriceTextColor;
        }
    }

    public Artifact GetArtifact()
    {
        return artifact;
    }

    public virtual bool BuyArtifact()
    {
        bool canBuy = CanBuyArtifact();
        if (canBuy)
        {
            // The bought artifact is neither destroyed nor moved here; only the reference is
            // dropped, so the slot counts as empty and ClearShop will not destroy it.
            inventoryDock.AddMoney(-price);
            caseSelectableDock.ResetSelectable();
            artifact = null;
            SelectIfController.StaticSelect(caseSelectable);
            SetPriceTextSold();
            return canBuy;
        }
        // A failed purchase shakes the camera with Main's error force and length.
        ErrorShake();
        return canBuy;
    }

    public void ErrorShake()
    {
        Tween.ShakeCamera(Camera.main, main.GetItemErrorShakeForce(),
            main.GetItemErrorShakeLength());
    }

    public virtual bool CanBuyArtifact()
    {
        // Buyable only while an artifact is on offer and money is at least the price; exactly
        // equal money is enough.
        if (artifact != null && inventoryDock.GetMoney() >= price)
        {
            return true;
        }

        return false;
    }

    public void SetPrice(int amount)
    {
        this.price = amount;
    }

    protected virtual void SetPriceText()
    {
        // Reads the price from the SO directly rather than from the price field.
        priceText.text = artifactToSpawn.GetPrice().ToString() + " <sprite name=\"MoneySymbol\">";        
    }

    public void SetArtifactToSpawn(ArtifactSO artifactSO)
    {
        artifactToSpawn = artifactSO;
    }


    public virtual void StartShop()
    {
        ClearShop();
        // A non-null artifactToSpawn makes InstantiateArtifact skip the random roll and return
        // that exact artifact.
        artifact = artifactManager.InstantiateArtifact(artifactToSpawn).GetComponent<Artifact>();
        // Parented without keeping its world position, then moved to spawnPos with its scale reset
        // to one, so the canvas does not distort it.
        artifact.transform.SetParent(artifactCanvas, false);
        artifact.transform.position = spawnPos.position;
        artifact.SetShop(this);
        artifact.transform.localScale = Vector3.one;
        caseSelectableDock.AddSelectable(artifact.GetComponent<Selectable>());
        caseSelectableDock.SetSelectableLink(true);
        
        SetPrice(artifactToSpawn.GetPrice());
        SetPriceText();
        skipWindowButton.SetInteractable(true);
    }

    public void ClearShop()
    {
        // Destroys the artifact only while it is still on offer.
        if (artifact != null)
        {
            Destroy(artifact.gameObject);
            artifact = null;
            caseSelectableDock.ResetSelectable();
        }
    }

    protected void SetPriceTextSold()
    {
        priceText.text = ID_SoldOut.GetLocalizedString();
        priceText.color = overPriceTextColor;
    }
}

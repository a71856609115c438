/*
 * Item asset that holds display data, throw settings, price and unlock conditions, and applies the
 * item's effects when it is used. ItemAction runs each Actions entry in list order through
 * OneItemAction, which switches on groupID to a helper that finds the scene component it needs
 * (HP, inventory, time, artifacts or the Main grid) and changes it. A helper returns false when
 * its effect cannot apply, and that stops the remaining actions. Unlock checks combine the
 * UnlockCondition entries against global stats.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "ItemSO", menuName = "Scriptable Objects/ItemSO")]
public class ItemSO : ScriptableObjectWithId, IHasUnlockConditions
{
    #region Fields
    /// <summary>
    /// The description text goes through the amount converters in GetDescription before display.
    /// </summary>
    [SerializeField]
    private LocalizedString ID_Name;
    [SerializeField]
    private LocalizedString ID_Description;
    [SerializeField]
    private Sprite icon;
    [Header("Throwable Item")]
    [SerializeField]
    private bool isThrowableOnGrid;
    /// <summary>
    /// Shape used when the item is thrown on the grid, together with patternSize.
    /// </summary>
    [SerializeField]
    private ThrowPattern pattern;
    [SerializeField]
    private int price = 100; // 100 par défaut si pas défini dans le so
    [Header("Probability")]
    public MapNodeSO bossNodeOnly;
    [SerializeField]
    private int patternSize = 1; // 1 fix

    /// <summary>
    /// Effects applied in this list's order when the item is used.
    /// </summary>
    [SerializeField]
    List<Actions> actions;
    [SerializeField]
    private bool isDropable = true;
    [Header("Conditions")]
    [SerializeField] private UnlockCondition[] unlockConditions = new UnlockCondition[0];
    #endregion;

    /// <summary>
    /// groupID selects the branch in OneItemAction, and amounts holds its parameters. Most effects
    /// read amounts[0], GoldMultiply also reads amounts[1] as a cap, and the drop and dice effects
    /// read none.
    /// </summary>
    [System.Serializable]
    public struct Actions
    {
        public actionsItem groupID;
        public List<float> amounts;
    }
    public enum ThrowPattern
    {
        Null,
        Square,
        Cross,
        Line,
        Column,
        Diagonal,
        InvertedDiagonal
    }
    public enum actionsItem
    {
        //Health
        Heal,
        //Gold
        GoldGain,
        GoldMultiply,
        //Time
        TimeGain,
        //Artifact
        AddRandomArtifact,
        BloodyDice,
        FillXRandomCell,
        Drop_Fill,
        DropFillGoldTile,
        DropSetGoldTile,
        AddTimeMultiplicator
    }
    #region Getters_Setters
    public string GetName()
    {
        return this.ID_Name.GetLocalizedString();
    }

    public UnlockCondition[] GetUnlockConditions()
    {
        return unlockConditions;
    }

    /// <summary>
    /// Non-null condition texts are joined with newlines, and the separator is added only once text
    /// exists. An empty or all-null array gives an empty string.
    /// </summary>
    public string GetConditionDescription()
    {
        string value = "";

        for (int i = 0; i < unlockConditions.Length; i++)
        {
            UnlockCondition unlockCondition = unlockConditions[i];
            if (unlockCondition != null)
            {
                if (value != "")
                    value += "\n";
                value += unlockCondition.GetDescription();
            }
        }

        return value;
    }
    public bool IsDropable()
    {
        return this.isDropable;
    }
    /// <summary>
    /// When Main is in the scene, amounts are converted with its artifact-aware method. Otherwise
    /// the static converter takes the HP and time labels from a MenuManager, which must then exist.
    /// </summary>
    public string GetDescription()
    {
        string description = "";
        Main main = GameObject.FindFirstObjectByType<Main>();
        if (main != null)
        { description += main.ConvertAmountStringWithArtifact(ID_Description.GetLocalizedString()); }
        else
        { 
            MenuManager menu = GameObject.FindFirstObjectByType<MenuManager>();
            description += Main.ConvertAmountString(ID_Description.GetLocalizedString(), menu.ID_HP, menu.ID_Minutes, menu.ID_Seconds);
        }
        return (description);
    }
    /// <summary>
    /// Every non-null condition must be met; null slots are ignored, and an empty array returns
    /// true.
    /// </summary>
    public bool CanUnlock(GlobalStatsSO stats)
    {
        for (int i = 0; i < unlockConditions.Length; i++)
        {
            UnlockCondition unlockCondition = unlockConditions[i];
            if (unlockCondition != null && !unlockCondition.IsMet(stats))
                return false;
        }

        return true;
    }
    /// <summary>
    /// Indices at or past the array length return 0 rather than reading out of range.
    /// </summary>
    public float GetUnlockFill(int index)
    {
        if (unlockConditions.Length > index)
        {
            return (unlockConditions[index].GetFillAmount());
        }

        return 0f;
    }
    public Sprite GetIcon()
    {
        return this.icon;
    }
    public int GetPrice()
    {
        return this.price;
    }
    #endregion
    /// <summary>
    /// The first false result stops the loop, but effects already applied by earlier actions stay
    /// applied. An empty list returns true.
    /// </summary>
    public bool ItemAction(InventoryItem item) //return true if the item should be use or false if there was a problem
    {
        for (int i = 0; i < actions.Count; i++)
        {
            if (OneItemAction(item, i) == false)
                return false;
        }
        return true;
    }
    /// <summary>
    /// Float amounts become ints through FloorToInt, so 2.7 becomes 2 and -2.3 becomes -3.
    /// </summary>
    bool OneItemAction(InventoryItem item, int actionIndex) //return true if the item should be use or false if there was a problem
    {
        switch (actions[actionIndex].groupID)
        {
            case actionsItem.Heal:
                HPDock hp = GameObject.FindFirstObjectByType<HPDock>();

                // A positive heal is refused at full HP, but a zero or negative amount still goes
                // through and returns true.
                if (actions[actionIndex].amounts[0] > 0 && hp.IsMaxHP()) //add only
                    return false;
                Heal(Mathf.FloorToInt(actions[actionIndex].amounts[0]));
                return true;

            case actionsItem.GoldGain:
                GoldGain(Mathf.FloorToInt(actions[actionIndex].amounts[0]));
                return true;

            // amounts[0] is the multiplier and amounts[1] is the cap on the resulting change.
            case actionsItem.GoldMultiply:
                GoldMultiply(actions[actionIndex].amounts[0], Mathf.FloorToInt(actions[actionIndex].amounts[1]));
                return true;

            case actionsItem.TimeGain:
                TimeGain(Mathf.FloorToInt(actions[actionIndex].amounts[0]));
                return true;

            case actionsItem.AddRandomArtifact:
                return AddRandomArtifact(Mathf.FloorToInt(actions[actionIndex].amounts[0]), item);

            case actionsItem.BloodyDice:
                return BloodyDice();
            case actionsItem.FillXRandomCell:
                return FillXRandomCell(Mathf.FloorToInt(actions[actionIndex].amounts[0]));

            case actionsItem.Drop_Fill:
                return DropFill(item.GetDropCaseTileList());

            case actionsItem.DropFillGoldTile:
                return DropFillGoldTile(item.GetDropCaseTileList());
            case actionsItem.DropSetGoldTile:
                return DropSetGoldTile(item.GetDropCaseTileList());
            case actionsItem.AddTimeMultiplicator:
                return AddTimeMultiplicator(actions[actionIndex].amounts[0]);
            // A groupID with no case reports failure.
            default:
                return false;
        }
    }
    void Heal(int amount)
    {
        HPDock hp = GameObject.FindFirstObjectByType<HPDock>();
        // A negative amount is damage, signalled by a camera shake before the HP change.
        if (amount < 0)
        {
            PrimeTween.Tween.ShakeCamera(Camera.main, 1.5f, 1f, 10f, 0f, 0f, false);
        }
        hp.AddHP(amount, false);
    }

    bool DropFill(List<TilePicross> tiles)
    {
        int max = tiles.Count;
        // With no target tiles the item is not used.
        if (max == 0)
            return false;
        Main main = GameObject.FindFirstObjectByType<Main>();
        // The grid is marked as touched by the player before any tile is filled.
        main.SetHasPlayerInteractWithGridThisPuzzle();
        for (int i = 0; i < max; i++)
        {
            tiles[i].Fill();
        }
        return true;
    }

    bool DropFillGoldTile(List<TilePicross> tiles)
    {
        int max = tiles.Count;
        if (max == 0)
            return false;
        // The interaction mark is set once, when the first gold tile is found.
        bool hasGold = false;
        for (int i = 0; i < max; i++)
        {
            var tile = tiles[i];
            if (tile.IsGold())
            {
                if (!hasGold)
                {
                    Main main = GameObject.FindFirstObjectByType<Main>();
                    main.SetHasPlayerInteractWithGridThisPuzzle();
                    hasGold = true;
                }
                tile.Fill();
            }
        }
        // With no gold tile in the drop area nothing changes and the item is not used.
        if (hasGold == false)
            return false;
        return true;
    }
    bool DropSetGoldTile(List<TilePicross> tiles)
    {
        int max = tiles.Count;
        if (max == 0)
            return false;
        // Here hasGold means at least one tile was turned gold.
        bool hasGold = false;
        for (int i = 0; i < max; i++)
        {
            var tile = tiles[i];

            // Only tiles that are neither gold nor filled are converted.
            if (tile.IsGold() == false && tile.IsFilled() == false)
            {
                hasGold = true;
                tile.SetGoldTile(true);
            }
        }
        if (hasGold == false)
            return false;
        return true;
    }

    bool BloodyDice()
    {
        HPDock hp = GameObject.FindFirstObjectByType<HPDock>();
        // The dice is refused at full HP.
        if (hp.IsMaxHP() == true)
            return false;
        // Values above 0.5 give -1 (a loss); the rest give 1 (a heal).
        int value = Random.value > 0.5f?-1:1;
        switch (value)
        {
            case 1:
                Heal(hp.GetHP().y); //heal at max
                break;
            case -1:
                // Loses half the current HP rounded down, with a minimum of 1: 7 HP loses 3, and 1
                // HP loses 1.
                hp.AddHP(-(Mathf.Max((hp.GetHP().x / 2), 1)), false);
                break;
        }
        return true;
    }
    void GoldGain(int amount)
    {
        InventoryDock inventory = GameObject.FindFirstObjectByType<InventoryDock>();
        inventory.AddMoney(amount, true, false);
    }
    /// <summary>
    /// Adds money × (amount − 1), so the total becomes money × amount, with the change capped by
    /// max. Example: 50 gold, amount 1.5, max 20 gives 25, capped to 20. A multiplier below 1
    /// yields a negative change that Min leaves as it is, and a negative multiplier changes
    /// nothing.
    /// </summary>
    void GoldMultiply(float amount, int max)
    {
        InventoryDock inventory = GameObject.FindFirstObjectByType<InventoryDock>();
        int goldAmount;
        if (amount >= 0)
        {
            if (inventory.GetMoney() >= 0)
            {
                goldAmount = Mathf.FloorToInt(inventory.GetMoney() * (amount - 1));
                goldAmount = Mathf.Min(goldAmount, max);
            }
            else
            {
                // With negative money and a multiplier above 1 the change is negative, bounded
                // below by -max.
                goldAmount = Mathf.FloorToInt(inventory.GetMoney() * (amount - 1));
                goldAmount = Mathf.Max(goldAmount, -max);
            }
            inventory.AddMoney(goldAmount, false, false);
        }
    }
    void TimeGain(int amount)
    {
        TimeDock time = GameObject.FindFirstObjectByType<TimeDock>();
        time.AddTime(amount);
    }
    /// <summary>
    /// Picks a random obtained artifact that is not at its max and spawns a new one from its
    /// ArtifactSO. The call returns true right after the first artifact is added, so at most one is
    /// added; if none is eligible it returns false.
    /// </summary>
    bool AddRandomArtifact(int amount, InventoryItem item)
    {
        ArtifactManager artifactManager = GameObject.FindFirstObjectByType<ArtifactManager>();
        for (int i = 0; i < amount; i++)
        {
            List<Artifact> artifacts = artifactManager.GetArtifactObtainedList();
            if (artifacts.Count > 0)
            {
                List<Artifact> toInstantiate = new();
                for (int j = 0; j < artifacts.Count; j++)
                    if (!artifacts[j].IsMax())
                        toInstantiate.Add(artifacts[j]);
                if (toInstantiate.Count > 0)
                {
                    var newArtifactObj = artifactManager.InstantiateArtifact(toInstantiate[Random.Range(0, toInstantiate.Count)].GetArtifactSO(), null);
                    // Parented under the manager with its scale reset to one, and placed at the
                    // used item's position.
                    newArtifactObj.transform.parent = artifactManager.transform;
                    newArtifactObj.transform.localScale = Vector3.one;
                    newArtifactObj.transform.position = item.transform.position;
                    Artifact newArtifact = newArtifactObj.GetComponent<Artifact>();
                    newArtifact.AddArtifactToDock(false);
                    return true;
                }
            }
        }
        return false;
    }
    bool FillXRandomCell(int amount)
    {
        Main main = GameObject.FindFirstObjectByType<Main>();
        // Outside a puzzle the item is not used.
        if (!main.IsInPuzzle())
            return false;

        main.SetHasPlayerInteractWithGridThisPuzzle();
        main.FillXRandomCell(amount, "None");
        return true;
    }
    bool AddTimeMultiplicator(float amount)
    {
        TimeDock time = GameObject.FindFirstObjectByType<TimeDock>();
        float current = time.GetTimeMultiplicator();
        // Lowering is refused once the multiplier is at or below zero; a positive amount is always
        // applied. Example: current 0 and amount -0.5 returns false.
        if (amount < 0)
        {
            if (current <= 0)
                return false;
        }
        time.AddTimeMultiplicator(amount);
        return true;
    }
    public bool IsThrowableOnGrid()
    {
        return (this.isThrowableOnGrid);
    }
    public ThrowPattern GetThrowPattern()
    {
        return (this.pattern);
    }
    public int GetPatternSize()
    {
        return (this.patternSize);
    }
}

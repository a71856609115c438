/*
 * A shop that sells one artifact whose price doubles for each case the inventory dock holds beyond
 * two. It refuses sales until the scene transition's move duration has passed, and also once nine
 * cases are held.
 */
using PrimeTween;
using UnityEngine;

public class WorkshopManager : ArtifactShop
{
    [SerializeField] private Animator caseAnimator;
    [SerializeField] private SceneTransition sceneTransition;
    private bool isSetUp;
    public override bool CanBuyArtifact()
    {
        if(inventoryDock.GetCaseAmount() >= 9 || isSetUp == false){
            return false;
        }
        else{
            return base.CanBuyArtifact();
        }
    }
    public override void StartShop()
    {
        base.StartShop();

        isSetUp = false;
        Invoke("SetUp",sceneTransition.GetMoveDuration());

        int caseAmount = inventoryDock.GetCaseAmount();
        // At nine cases the shop is cleared, but the Start trigger below is still set afterwards.
        if(caseAmount == 9){
            caseAnimator.SetTrigger("Stop");
            ClearShop();
        }
        caseAnimator.SetTrigger("Start");

        int scaledPrice = artifactToSpawn.GetPrice();
        // With 4 cases and a base price of 10, the loop runs twice and gives 40, and with 2 or
        // fewer cases it does not run.
        for (int i = 0; i < caseAmount - 2; i++)
        {
            scaledPrice = Mathf.RoundToInt(scaledPrice * 2);
        }
        SetPrice(scaledPrice);
        SetPriceText();
    }
    private void SetUp(){
        isSetUp = true;
    }
    public override bool BuyArtifact()
    {
        if (CanBuyArtifact())
        {
            SoundManager.Instance.PlaySound2D("Atelier_Stop");
            caseAnimator.SetTrigger("Stop");
        }
        return base.BuyArtifact();
    }

    protected override void SetPriceText()
    {
        priceText.text = price.ToString() + " <sprite name=\"MoneySymbol\">";
    }
}

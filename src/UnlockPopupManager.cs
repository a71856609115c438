using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

/// <summary>
/// Stacks unlock popups with a pool; only the first active popup slides in to the show position,
/// the others wait stacked until it closes.
/// </summary>
public class UnlockPopupManager : MonoBehaviour
{
    [SerializeField] private GameObject popupPrefab;
    [SerializeField] private Transform popupParentTransform;
    [SerializeField] private Vector2 spawnPos;
    [SerializeField] private float hidePosX;
    [SerializeField] private float showPosX;
    //The offset between popup Y pos if there are not the first of the popup list
    [SerializeField] private float yOffsetPerCopy = 2f;
    //List of the popup displayed
    private List<UnlockPopup> activePopupList = new List<UnlockPopup>();
    //Pool of pre instanciated popup to avoid lags
    private List<UnlockPopup> popupPool = new List<UnlockPopup>(5);
    private bool canShow = true;

    private void Awake()
    {
        // Fills the pool to five up front; InstantiatePopup itself puts each one in the pool
        // deactivated.
        PreInstantiatePopup(5);
    }

    /**
    * Pre instantiate popup to avoid lag spikes in the game
    **/
    private void PreInstantiatePopup(int amount)
    {
        for (int i = popupPool.Count; i < amount; i++)
        {
            InstantiatePopup();
        }
    }

    /**
    * Instantiate a popup and return it
    **/
    private UnlockPopup InstantiatePopup()
    {
        UnlockPopup newPopup = Instantiate(popupPrefab, spawnPos, Quaternion.identity, popupParentTransform).GetComponent<UnlockPopup>();
        newPopup.Initialize(this);
        AddInPool(newPopup);
        return newPopup;
    }

    /**
    * Set the popup active in the pool and move all the other popups on the right Y pos
    **/
    public void AddInPool(UnlockPopup popup)
    {
        // Returning a popup removes it from the active stack, then re-stacks Y and shows the next
        // one in line.
        if (activePopupList.Contains(popup))
        {
            activePopupList.Remove(popup);
        }

        // The Contains check stops a popup closed twice from being pooled twice.
        if (popupPool.Contains(popup) == false)
        {
            popupPool.Add(popup);
            popup.gameObject.SetActive(false);
        }
        UpdatePopupY();
        MoveFirstActivePopup();
    }

    /**
     * a simple function that adds a delay to AddInPool using a coroutine.
    **/
    public void AddInPoolWithDelay(UnlockPopup popup, float delay = 0)
    {
        StartCoroutine(AddInPoolCoroutine(popup, delay));
    }

    private IEnumerator AddInPoolCoroutine(UnlockPopup popup, float delay)
    {
        // The delay lets the 0.5 s slide-out tween in ClosePopup finish before the popup is
        // deactivated.
        yield return new WaitForSeconds(delay);
        AddInPool(popup);
    }

    /**
    * Main function to create a popup if there is one is the pool or instantiate a new one if the pool is empty
    **/
    public void CreatePopup(Sprite icon, string title, string description, ArtifactRarity artifactRarity = ArtifactRarity.Common)
    {
        UnlockPopup popup;
        //Check if there is a Popup object in the pool
        if (popupPool.Count > 0)
        {
            //Get the first instantiate popup
            popup = popupPool[0];
        }
        else
        {
            //Instantiate a new popup to display
            popup = InstantiatePopup();
        }
        //Remove the popup from the pool and add to the active popup list
        popupPool.Remove(popup);
        // Each new popup goes to the end of the stack, so popups are shown in creation order.
        activePopupList.Add(popup);
        //Set the popup sprites content
        popup.SetPopupContent(icon, title, description, artifactRarity);
        //Activate the popup gameobject
        popup.gameObject.SetActive(true);
        //Teleport it to the spawn position
        popup.GetComponent<RectTransform>().anchoredPosition = spawnPos;
        //Set the popup parent as last sibling to avoid rendering issue
        popupParentTransform.transform.SetAsLastSibling();
        //Make the popup appear with a tween
        popup.MoveTweenX(hidePosX, 1f);
        //Update the popups Y pos
        UpdatePopupY();
        //Check the lenght of the popuplist to determine if it is the only popup, if it is active it
        if (activePopupList.Count == 1)
        {
            // Only shown at once when it is first; otherwise it waits until earlier popups return
            // to the pool.
            MoveFirstActivePopup();
        }
    }

    private void UpdatePopupY()
    {
        for (int i = 0; i < activePopupList.Count; i++)
        {
            //Stack the popups with a custom Y pos for each
            activePopupList[i].MoveTweenY(spawnPos.y + (yOffsetPerCopy * i), 0.5f);
        }
    }
    public void ClosePopup(UnlockPopup popup)
    {
        if (popup == null) return;
        popup.MoveTweenX(spawnPos.x, 0.5f);
        AddInPoolWithDelay(popup, 0.5f);

    }
    //Function to move the popup on the left through a tween
    private void MoveFirstActivePopup()
    {
        // While canShow is false popups keep queuing; SetCanShow(true) releases the first.
        if (activePopupList.Count > 0 && canShow)
        {
            UnlockPopup popup = activePopupList[0];
            popup.MoveTweenX(showPosX, 1f);
            // Calls StartAutoClose on the popup by name after one second.
            popup.Invoke("StartAutoClose", 1);
        }
    }

    public void SetCanShow(bool active)
    {
        canShow = active;
        if (canShow)
        {
            //Move the popup on the left if it's possible,
            MoveFirstActivePopup();
        }
    }
}

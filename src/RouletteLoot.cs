/*
 * Runs a slot-machine-style loot reel. It opens a two-panel grid, fills a vertical line with
 * random artifact icons tinted by rarity, and scrolls that line for a set time. It then either
 * hands the optional loot object to the selectable dock or shows a "nothing" message.
 * OpenGridWithDelay builds the line, SpinRoulette appends the loot object and starts the scroll
 * tween, Update plays a tick for each icon crossing the arrow, and an Invoke after duree runs
 * StopSpinRouletteEffect. These steps share lootObject, lootImageList and the children of
 * lootVerticalLine, and the sibling order of those children decides where the loot ends up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrimeTween;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class RouletteLoot : MonoBehaviour
{
    [SerializeField]
    private SelectableDock selectableDock;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Animator flecheAnimator;

    [SerializeField]
    private ParticleSystem particleFleche;

    /// <summary>
    /// Spin length in seconds. It is also used with lootBySecond to size the line and the scroll
    /// distance.
    /// </summary>
    [SerializeField]
    private float duree = 3;

    /// <summary>
    /// Icons generated per second of spin: with 5 and a duree of 3, GenerateVerticalLine makes 15
    /// icons on a full build and 13 on a reroll.
    /// </summary>
    [SerializeField]
    private float lootBySecond = 5;

    [SerializeField]
    private GameObject lootVerticalLine;

    [SerializeField]
    private GameObject nothingText;

    /// <summary>
    /// Objects that Update checks against the arrow, in the order they were added;
    /// GenerateVerticalLine refills it on every build.
    /// </summary>
    private List<GameObject> lootImageList = new();

    [SerializeField]
    private Material artifactMaterial;

    [SerializeField]
    private Color[] rarityColors;

    [SerializeField]
    private Ease ease = Ease.InOutCubic;

    [SerializeField]
    private Transform rouletteChild;

    /// <summary>
    /// Placeholder child of the line that every clear skips. It is moved to sibling index 1 when
    /// the line is built and to the second-to-last slot after a win.
    /// </summary>
    [SerializeField]
    private Transform emptyVerticalCell;

    [Header("Grid")]
    [SerializeField]
    private float openGridUpY;

    [SerializeField]
    private Vector2 openCloseGridDuration;

    [SerializeField]
    private RectTransform gridUp;

    [SerializeField]
    private RectTransform gridDown;

    [SerializeField]
    private Image gridShadowImage;

    [SerializeField]
    private GameObject blockRaycastGrid;

    private Tween gridUpTween;

    private Tween gridDownTween;

    private Tween gridShadowTween;

    private bool isOpen;

    [SerializeField]
    private GameObject arrowBody;

    [SerializeField]
    private GameObject arrowHead;

    [Header("Debug Optionnal")]
    [SerializeField]
    private List<ArtifactSO> testArtifactSO;

    [SerializeField]
    private GameObject testObject;

    /// <summary>
    /// Index in lootImageList of the last object that passed the arrow, or -1 before any. Each spin
    /// resets it so Update rescans from the start.
    /// </summary>
    private int lastBumpImage = -1;

    private bool isSpinning;

    /// <summary>
    /// The object won this spin, or null. It moves between the line, rouletteChild and the dock.
    /// </summary>
    private GameObject lootObject;

    private Tween moveVertical;

    private void Start()
    {
        nothingText.SetActive(false);
        Highlight(false);
    }

    /// <summary>
    /// The line scrolls upward, so an icon has passed the arrow once its world y reaches the
    /// arrow's. Scanning starts after lastBumpImage, so each icon ticks at most once per spin, and
    /// several can tick in the same frame.
    /// </summary>
    private void Update()
    {
        if (isSpinning)
        {
            for (int i = lastBumpImage + 1; i < lootImageList.Count; i++)
            {
                if (lootImageList[i].transform.position.y >= flecheAnimator.transform.position.y)
                {
                    SoundManager.Instance.PlaySound2D("Roulette_Bip");
                    Tween.ShakeScale(lootImageList[i].transform, Vector2.one, .3f);
                    lastBumpImage = i;
                }
            }
        }
    }

    /// <summary>
    /// Returns the roulette to an empty, closed state. The grid snaps shut, the loot object is
    /// destroyed when it sits under this roulette, and every line child except the empty cell is
    /// removed.
    /// </summary>
    public void Reset()
    {
        CloseGridInstant();
        RemoveLootObject(true);
        nothingText.SetActive(false);
        arrowBody.SetActive(false);
        lootImageList.Clear();

        // Destroy takes effect at the end of the frame, so destroying children while enumerating
        // them does not skip any.
        foreach (Transform child in lootVerticalLine.transform)
        {
            if (child != emptyVerticalCell)
            {
                // An icon's own material copy goes with it; an artifact keeps its own.
                if (child.GetComponent<Artifact>() == null) Destroy(child.GetComponent<Image>().material);
                Destroy(child.gameObject);
            }
        }
    }

    public bool IsOpen()
    {
        return isOpen;
    }

    /// <summary>
    /// Stopping all three tweens before new ones start keeps an earlier open or close from still
    /// writing positions or alpha.
    /// </summary>
    private void StopGridTween()
    {
        gridDownTween.Stop();
        gridUpTween.Stop();
        gridShadowTween.Stop();
    }

    public void OpenGridWithDelay(List<ArtifactSO> allPossibleArtifactSO, float delay)
    {
        StartCoroutine(OpenGridCoroutine(allPossibleArtifactSO, delay));
    }

    /// <summary>
    /// isOpen is set before the delay, so IsOpen reports true during the wait. The line is rebuilt
    /// and raycasts are unblocked only once the delay ends.
    /// </summary>
    private IEnumerator OpenGridCoroutine(List<ArtifactSO> allPossibleArtifactSO, float delay)
    {
        isOpen = true;
        yield return new WaitForSeconds(delay);
        StopGridTween();

        blockRaycastGrid.SetActive(false);
        GenerateVerticalLine(allPossibleArtifactSO, false);
        // The panels move apart symmetrically over openCloseGridDuration.x: the top one goes to
        // openGridUpY and the bottom one to its negative. Meanwhile the shadow clears to alpha 0
        // in 0.1 seconds.
        gridUpTween = Tween.Custom(
            gridUp.anchoredPosition.y,
            openGridUpY,
            openCloseGridDuration.x,
            newVal =>
            {
                gridUp.anchoredPosition = new Vector2(0, newVal);
            },
            ease: Ease.InBounce
        );

        gridDownTween = Tween.Custom(
            gridDown.anchoredPosition.y,
            -openGridUpY,
            openCloseGridDuration.x,
            newVal =>
            {
                gridDown.anchoredPosition = new Vector2(0, newVal);
            },
            ease: Ease.InBounce
        );

        gridShadowTween = Tween.Custom(
            gridShadowImage.color.a,
            0,
            .1f,
            newVal =>
            {
                gridShadowImage.color = new Color(
                    gridShadowImage.color.r,
                    gridShadowImage.color.g,
                    gridShadowImage.color.b,
                    newVal
                );
            },
            ease: Ease.InSine
        );
        SoundManager.Instance.PlaySound2D("Slot_Open");
    }

    /// <summary>
    /// Zero-duration tweens jump the panels to 0 and the shadow to alpha 0.9 at once. Using
    /// Tween.Custom still stores handles in the fields that StopGridTween stops.
    /// </summary>
    public void CloseGridInstant()
    {
        isOpen = false;
        StopGridTween();
        blockRaycastGrid.SetActive(true);
        gridUpTween = Tween.Custom(
            gridUp.anchoredPosition.y,
            0,
            0f,
            newVal =>
            {
                gridUp.anchoredPosition = new Vector2(0, newVal);
            },
            ease: Ease.OutBounce
        );

        gridDownTween = Tween.Custom(
            gridDown.anchoredPosition.y,
            0,
            0f,
            newVal =>
            {
                gridDown.anchoredPosition = new Vector2(0, newVal);
            },
            ease: Ease.OutBounce
        );
        gridShadowTween = Tween.Custom(
            gridShadowImage.color.a,
            .9f,
            0f,
            newVal =>
            {
                gridShadowImage.color = new Color(
                    gridShadowImage.color.r,
                    gridShadowImage.color.g,
                    gridShadowImage.color.b,
                    newVal
                );
            },
            ease: Ease.InSine
        );
    }

    /// <summary>
    /// Animated close over openCloseGridDuration.y. The shadow waits that same time before
    /// darkening, so with y = 0.5 the panels meet at 0.5 s and the shadow reaches 0.9 at 0.7 s.
    /// </summary>
    public void CloseGrid()
    {
        isOpen = false;
        StopGridTween();
        blockRaycastGrid.SetActive(true);
        gridUpTween = Tween.Custom(
            gridUp.anchoredPosition.y,
            0,
            openCloseGridDuration.y,
            newVal =>
            {
                gridUp.anchoredPosition = new Vector2(0, newVal);
            },
            ease: Ease.OutBounce
        );

        gridDownTween = Tween.Custom(
            gridDown.anchoredPosition.y,
            0,
            openCloseGridDuration.y,
            newVal =>
            {
                gridDown.anchoredPosition = new Vector2(0, newVal);
            },
            ease: Ease.OutBounce
        );
        gridShadowTween = Tween.Custom(
            gridShadowImage.color.a,
            .9f,
            .2f,
            newVal =>
            {
                gridShadowImage.color = new Color(
                    gridShadowImage.color.r,
                    gridShadowImage.color.g,
                    gridShadowImage.color.b,
                    newVal
                );
            },
            ease: Ease.InSine,
            startDelay: openCloseGridDuration.y
        );
        SoundManager.Instance.PlaySound2D("Slot_Close");
    }

    [ContextMenu("Test Roulette")]
    public void TestRoulette()
    {
        SpinRoulette(testArtifactSO, testObject);
    }

    /// <summary>
    /// The loot object is destroyed only when asked and only when it lies under this roulette's
    /// hierarchy. Otherwise just the reference is dropped and the object stays where it is.
    /// </summary>
    public void RemoveLootObject(bool destroyLootObject = false)
    {
        CloseGrid();
        selectableDock.ResetSelectable();
        if (lootObject != null)
        {
            if (lootObject.transform.IsChildOf(transform))
            {
                if (destroyLootObject)
                {
                    Destroy(lootObject);
                }
            }
            lootObject = null;
        }
    }

    public void Highlight(bool active)
    {
        animator.SetBool("highlight", active);
    }

    public float GetSpinDuree()
    {
        return duree;
    }

    /// <summary>
    /// Starts one spin whose outcome is fixed in advance: a win if lastObject is not null, nothing
    /// otherwise.
    /// </summary>
    public void SpinRoulette(List<ArtifactSO> allPossibleArtifactSO, GameObject lastObject = null)
    {
        DisableArrow();
        nothingText.SetActive(false);
        selectableDock.ResetSelectable();

        lootObject = lastObject;

        // The count is taken before reparenting, so the loot lands just before the last existing
        // child. With 17 children it goes to index 16, and the former last child moves to 17.
        int sizeLootVerticalLineList = lootVerticalLine.transform.childCount;
        if (lootObject != null)
        {
            lootObject.transform.SetParent(lootVerticalLine.transform);
            lootObject.transform.localScale = Vector3.one;
            lootObject.transform.SetSiblingIndex(sizeLootVerticalLineList - 1);
        }

        // Scrolls the line up from 18 to 18 × lootBySecond × duree; with 5 and 3 that is 18 to 270
        // over 3 seconds.
        moveVertical = Tween.Custom(
            18,
            18 * lootBySecond * duree,
            duration: duree,
            useUnscaledTime: false,
            onValueChange: (newValue) =>
            {
                lootVerticalLine.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    0,
                    newValue
                );
            },
            ease: Ease.InOutCubic
        );

        flecheAnimator.SetBool("spin", true);
        particleFleche.Play();
        lastBumpImage = -1;
        isSpinning = true;
        // Ends the spin after the same duree the tween uses; Update's tick checks run until then.
        Invoke(nameof(StopSpinRouletteEffect), duree);
    }

    public GameObject GetLootObject()
    {
        return lootObject;
    }

    public SelectableDock GetSelectableDock()
    {
        return selectableDock;
    }

    private void StopSpinRouletteEffect()
    {
        flecheAnimator.SetBool("spin", false);
        particleFleche.Stop();
        isSpinning = false;
        if (lootObject != null)
        {
            // The loot leaves the line for rouletteChild, so the empty cell is moved into the
            // second-to-last slot of the now shorter line.
            lootObject.transform.parent = rouletteChild.transform;
            lootObject.transform.position = rouletteChild.transform.position;

            emptyVerticalCell.transform.SetSiblingIndex(lootVerticalLine.transform.childCount - 2);
            // The scroll tween is stopped first so it cannot overwrite the 18-unit shift down
            // applied next.
            moveVertical.Stop();
            lootVerticalLine.GetComponent<RectTransform>().anchoredPosition += Vector2.down * 18;

            // Skips the win sound while one is already playing, so close wins don't stack it.
            if (!SoundManager.Instance.IsOneShotSoundPlayingByName("Roulette_Loot"))
            {
                SoundManager.Instance.PlaySound2D("Roulette_Loot");
            }

            Tween.ShakeScale(lootObject.transform, Vector2.one * 2f, .3f);

            // Starts the 3-second wiggle loop and hands the loot to the dock. SetCanAdd(true) is
            // also one of the conditions that keeps WiggleLoot repeating.
            StartCoroutine(WiggleLoot(3));
            selectableDock.AddSelectable(lootObject.GetComponent<Selectable>());
            lootObject.GetComponent<Artifact>().SetCanAdd(true);
        }
        else
        {
            // No loot: the message is shown and the grid closes right away.
            nothingText.SetActive(true);
            SoundManager.Instance.PlaySound2D("Roulette_NoLoot");

            Tween.ShakeScale(nothingText.transform, Vector2.one * 2f, .3f);
            CloseGrid();
        }
    }

    /// <summary>
    /// Rebuilds the reel. A full build clears every child but the empty cell. A reroll keeps the
    /// last three siblings: with 17 children, indices 14 to 16 are within 3 of the count and stay,
    /// and only icons from 2 upward are made.
    /// </summary>
    public void GenerateVerticalLine(List<ArtifactSO> allPossibleArtifactSO, bool forReroll)
    {
        lootImageList.Clear();
        foreach (Transform child in lootVerticalLine.transform)
        {
            if (child != emptyVerticalCell)
            {
                if (
                    !forReroll
                    || Mathf.Abs(child.GetSiblingIndex() - lootVerticalLine.transform.childCount) > 3
                )
                {
                    // An icon's own material copy goes with it; an artifact keeps its own.
                    if (child.GetComponent<Artifact>() == null) Destroy(child.GetComponent<Image>().material);
                    Destroy(child.gameObject);
                }
            }
        }

        nothingText.SetActive(false);
        // Rewinds the line to 18, the start value of the scroll tween.
        lootVerticalLine.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 18);
        for (int i = forReroll ? 2 : 0; i < lootBySecond * duree; i++)
        {
            GameObject go = new();

            // The list must not be empty: Random.Range(0, 0) returns 0, and the indexer then
            // throws.
            ArtifactSO artifactSO = allPossibleArtifactSO[Random.Range(0, allPossibleArtifactSO.Count)];
            go.transform.parent = lootVerticalLine.transform;
            go.transform.localScale = Vector3.one;

            var image = go.AddComponent<Image>();
            image.sprite = artifactSO.GetIcon();
            int index = 0;
            // Rarity picks a colour slot, and an unlisted rarity falls back to slot 0.
            // rarityColors needs four entries if Legendary icons can appear.
            switch (artifactSO.GetArtifactRarity())
            {
                case ArtifactRarity.Common:
                    index = 0;
                    break;
                case ArtifactRarity.Uncommon:
                    index = 1;
                    break;
                case ArtifactRarity.Rare:
                    index = 2;
                    break;
                case ArtifactRarity.Legendary:
                    index = 3;
                    break;
                default:
                    break;
            }
            // Each icon gets its own material copy so that setting _NewColor tints only that icon.
            // Reset and this method destroy these copies along with their icons.
            image.material = new Material(artifactMaterial);
            image.material.SetColor("_NewColor", rarityColors[index]);
            go.GetComponent<RectTransform>().sizeDelta = Vector2.one * 16;
            lootImageList.Add(go);
            go.transform.SetAsLastSibling();
        }

        // The loot object goes to the end of the line and into lootImageList, so it ticks past the
        // arrow like the icons. Its add flag is cleared for the spin.
        if (lootObject != null)
        {
            lootObject.transform.parent = lootVerticalLine.transform;
            lootImageList.Add(lootObject);
            lootObject.transform.localScale = Vector3.one;
            lootObject.GetComponent<Artifact>().SetCanAdd(false);
        }

        StartCoroutine(SetStartEmptyCellPos(forReroll));
    }

    /// <summary>
    /// Waits for the end of the frame so the objects destroyed above are gone and sibling indices
    /// count only surviving children. A full build sends child 1 to the end, and a reroll with loot
    /// puts the loot second to last. Either way, the empty cell is then placed at index 1.
    /// </summary>
    private IEnumerator SetStartEmptyCellPos(bool forReroll)
    {
        yield return new WaitForEndOfFrame();
        if (!forReroll)
        {
            lootVerticalLine.transform.GetChild(1).SetAsLastSibling();
        }
        else if (lootObject != null)
        {
            lootObject.transform.SetSiblingIndex(lootVerticalLine.transform.childCount - 2);
        }
        emptyVerticalCell.transform.SetSiblingIndex(1);
    }

    /// <summary>
    /// Repeats a small shake every 3 seconds while the loot still exists, can still be added and
    /// sits under rouletteChild. Once any of these fails, the chain stops for good.
    /// </summary>
    private IEnumerator WiggleLoot(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (
            lootObject != null
            && lootObject.GetComponent<Artifact>().GetCanAdd()
            && lootObject.transform.parent == rouletteChild.transform
        )
        {
            Tween.ShakeScale(lootObject.transform, Vector2.one * .5f, .3f);
            StartCoroutine(WiggleLoot(3));
        }
    }

    /// <summary>
    /// Only the last roulette (index equal to rouletteCount - 1) shows the arrow head, and every
    /// other one shows the body. With 3 roulettes, indices 0 and 1 show the body and 2 shows the
    /// head.
    /// </summary>
    public void SetArrow(int index, int rouletteCount)
    {
        if (index == rouletteCount - 1)
        {
            arrowHead.SetActive(true);
            arrowBody.SetActive(false);
        }
        else
        {
            arrowHead.SetActive(false);
            arrowBody.SetActive(true);
        }
    }

    private void DisableArrow()
    {
        arrowHead.SetActive(false);
        arrowBody.SetActive(false);
    }
}

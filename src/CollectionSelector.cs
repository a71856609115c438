/*
 * Builds a paged collection browser for four categories (artifacts, items, places and bosses) from
 * ScriptableObjects found with Resources.LoadAll, and shows each entry as locked or found using
 * the loaded global stats. Start sizes the grid and creates one selector node per category. It
 * then shows category 0, gathers every stored entry and decides whether the collection button's
 * new marker shows. Each category switch in SelectNode destroys the old grid cells and
 * instantiates the new ones. It registers their Selectables with the dock, pads the last page with
 * empty slots and returns to page 0. Paging slides the grid container sideways by whole pages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;
using PrimeTween;

public class CollectionSelector : MonoBehaviour
{
	[SerializeField] private RectTransform gridContainerRectTransform;
	/// <summary>
	/// Columns by rows of one page; the default 6×3 gives 18 cells per page, which FillEmptySlot,
	/// GetPageCount and the page offset in SelectPage all rely on.
	/// </summary>
	[SerializeField] private Vector2Int gridSize = new Vector2Int(6, 3);
	[SerializeField] private RectTransform gridContainerMaskRectTransform;
	[SerializeField] private GameObject leftButton;
	[SerializeField] private GameObject rightButton;
	[SerializeField] private GameObject gridLeftButton;
	[SerializeField] private GameObject gridRightButton;
	[SerializeField] private string artifactSODirectoryPath;
	[SerializeField] private string itemSODirectoryPath;
	[SerializeField] private string placeDirectoryPath;
	[SerializeField] private string bossDirectoryPath;
	[SerializeField] private GameObject artifactPrefab;
	[SerializeField] private GameObject itemPrefab;
	[SerializeField] private GlobalStatsSO globalStats;
	[SerializeField] private Color lockedColor;
	/// <summary>
	/// One localized name per category; its length sets how many selector nodes exist, and its
	/// order must follow the switch in SelectNode (0 artifacts, 1 items, 2 places, 3 bosses).
	/// </summary>
	[SerializeField] LocalizedString[] categoryIDArray;
	[SerializeField] private GameObject nodePrefab;
	[SerializeField] private TextMeshProUGUI categoryText;
	[SerializeField] private Material artifactMaterial;
	[SerializeField] private GameObject lockPrefab;
	[SerializeField] private GameObject noneSlotPrefab;
	[SerializeField] private GameObject mapNodePrefab;
	[SerializeField] private GameObject bossNodePrefab;
	[SerializeField] private SelectableDock selectableDock;
	[SerializeField] private Button homeButton;
	[SerializeField] private TextMeshProUGUI foundCountText;
	[SerializeField] private LocalizedString ID_Found;
	[SerializeField] private LocalizedString ID_Visited;
	[SerializeField] private LocalizedString ID_Defeated;
	[SerializeField] private GameObject collectionButtonNewText;

	/// <summary>
	/// Kept in the same order as categoryIDArray, so a category index also indexes its node.
	/// </summary>
	private List<GameObject> selectorNodes = new List<GameObject>();
	private int currentIndex;
	private int pageIndex;
	/// <summary>
	/// Entry count of the shown category, written by the InstantiateAll methods and read by
	/// GetPageCount.
	/// </summary>
	private int gridCount;
	/// <summary>
	/// Selectables of the shown grid cells; the found-count methods scan this array, so it must be
	/// set before they run.
	/// </summary>
	private Selectable[] selectableInGrid = new Selectable[0];
	private List<CountSOEntry> allCountSOEntry;
	/// <summary>
	/// Kept so a running page slide or count-up can be stopped before a new one starts.
	/// </summary>
	private Tween pageTween;
	private Tween countTween;

	private void Awake()
	{
		// Runs in Awake so the stats are loaded before Start reads unlock and count data from
		// them.
		globalStats.LoadJSON();
	}

	private void Start()
	{
		SetGridSize();
		// The nodes must exist before SelectNode, which indexes selectorNodes.
		GenerateCategories();
		SelectNode(0, -1, true);
		// Must come before CheckNewCollection, which iterates the list built here.
		LoadAllCountSOEntry();
		CheckNewCollection();
	}

	private void SetGridSize()
	{
		// Cells are 16 units with 10-unit gaps between them; for 6×3 this is 6*16+5*10 = 146 wide
		// by 3*16+2*10 = 68 high.
		Vector2 size = new Vector2(
			gridSize.x * 16
				+ (gridSize.x - 1) * 10,
			gridSize.y * 16
				+ (gridSize.y - 1) * 10
		);
		gridContainerRectTransform.sizeDelta = size;
	}

	public void CheckNewCollection()
	{
		// Needs allCountSOEntry to be built by LoadAllCountSOEntry first; the marker shows if any
		// entry in any category is flagged new, and the loop stops at the first one.
		bool hasNew = false;

		for (int i = 0; i < allCountSOEntry.Count; i++)
		{
			if (allCountSOEntry[i].isNewInCollection)
			{
				hasNew = true;
				break;
			}
		}
		collectionButtonNewText.SetActive(hasNew);
		globalStats.SaveJSON();
	}

	/// <summary>
	/// Gathers the stored progress entries of all four categories into one list; objects with no
	/// stored entry (a null lookup) are left out.
	/// </summary>
	private void LoadAllCountSOEntry()
	{
		ArtifactSO[] artifactSOList = LoadAllArtifactSO();
		ItemSO[] itemSOList = LoadAllItemSO();
		MapNodeSO[] placeSOList = LoadAllPlaceSO();
		MapNodeSO[] bossSOList = LoadAllBossSO();
		allCountSOEntry = new List<CountSOEntry>();
		allCountSOEntry.Clear();
		for (int i = 0; i < artifactSOList.Length; i++)
		{
			CountSOEntry c = globalStats.GetArtifactCE_Entry(artifactSOList[i]);
			if (c != null)
			{
				allCountSOEntry.Add(c);
			}
		}
		for (int i = 0; i < itemSOList.Length; i++)
		{
			CountSOEntry c = globalStats.GetItemCE_Entry(itemSOList[i]);
			if (c != null)
			{
				allCountSOEntry.Add(c);
			}
		}
		for (int i = 0; i < placeSOList.Length; i++)
		{
			CountSOEntry c = globalStats.GetPlaceCE_Entry(placeSOList[i]);
			if (c != null)
			{
				allCountSOEntry.Add(c);
			}
		}
		for (int i = 0; i < bossSOList.Length; i++)
		{
			CountSOEntry c = globalStats.GetBossCE_Entry(bossSOList[i]);
			if (c != null)
			{
				allCountSOEntry.Add(c);
			}
		}
	}

	/// <summary>
	/// Places artifacts grouped by rarity: four passes over all artifacts, Common, Uncommon, Rare
	/// then Legendary, each instantiating only the matching ones, so grid order follows rarity
	/// rather than load order.
	/// </summary>
	private Selectable[] InstantiateAllArtifacts()
	{
		ArtifactSO[] artifactSOList = LoadAllArtifactSO();
		GameObject[] artifactList = new GameObject[artifactSOList.Length];
		Selectable[] selectableList = new Selectable[artifactList.Length];
		int index = 0;
		for (int j = 0; j < 4; j++)
		{
			ArtifactRarity rarity = ArtifactRarity.Common;
			switch (j)
			{
				case 0:
					rarity = ArtifactRarity.Common;
					break;
				case 1:
					rarity = ArtifactRarity.Uncommon;
					break;
				case 2:
					rarity = ArtifactRarity.Rare;
					break;
				case 3:
					rarity = ArtifactRarity.Legendary;
					break;
			}
			for (int i = 0; i < artifactSOList.Length; i++)
			{
				ArtifactSO a = artifactSOList[i];
				if (a.GetArtifactRarity() == rarity)
				{
					// artifactList is indexed by load position while selectableList uses the
					// running index, so the Selectables stay in grid order.
					artifactList[i] = AddArtifact(a);
					Artifact artifact = artifactList[i].
						GetComponent<Artifact>();
					selectableList[index] = artifact.
						GetComponent<Selectable>();
					Image image = artifactList[i].GetComponent<Image>();
					// Locked entries are tinted with lockedColor and get a lock child whose fill
					// comes from GetUnlockFill(0).
					if (!a.CanUnlock(globalStats))
					{
						image.color = lockedColor;
						GameObject lockgo = Instantiate(lockPrefab,
							Vector2.zero, Quaternion.identity,
							artifactList[i].transform);
						LockCollection lockCollection = lockgo.
							GetComponent<LockCollection>();
						lockCollection.SetFill(a.GetUnlockFill(0));
					}
					// _BlendStep starts at 1 and drops to 0 only for entries whose stored count is
					// above zero.
					image.material.SetFloat("_BlendStep", 1f);
					CountSOEntry c = globalStats.GetArtifactCE_Entry(a);
					if (c != null && c.count > 0)
					{
						image.material.SetFloat("_BlendStep", 0f);
					}
					index++;
				}
			}
		}
		// gridCount is the number of loaded artifacts, which sets the page count.
		gridCount = artifactList.Length;
		return selectableList;
	}

	/// <summary>
	/// Places items in load order, with the same lock overlay and _BlendStep rule as the artifacts.
	/// </summary>
	private Selectable[] InstantiateAllItems()
	{
		ItemSO[] itemSOList = LoadAllItemSO();
		GameObject[] itemList = new GameObject[itemSOList.Length];
		Selectable[] selectableList = new Selectable[itemList.Length];
		for (int i = 0; i < itemSOList.Length; i++)
		{
			ItemSO a = itemSOList[i];
			itemList[i] = AddItem(a);
			selectableList[i] = itemList[i].
				GetComponent<Selectable>();
			if (!a.CanUnlock(globalStats))
			{
				itemList[i].GetComponent<Image>().color = lockedColor;
				GameObject lockgo = Instantiate(lockPrefab,
					Vector2.zero, Quaternion.identity,
					itemList[i].transform);
				LockCollection lockCollection = lockgo.
					GetComponent<LockCollection>();
				lockCollection.SetFill(a.GetUnlockFill(0));
			}
			itemList[i].GetComponent<Image>().material.
				SetFloat("_BlendStep", 1f);
			CountSOEntry c = globalStats.GetItemCE_Entry(a);
			if (c != null && c.count > 0)
			{
				itemList[i].GetComponent<Image>().material.
				SetFloat("_BlendStep", 0f);
			}
		}
		gridCount = itemList.Length;
		return selectableList;
	}

	/// <summary>
	/// Same steps as InstantiateAllItems for places, with the found state read from the place
	/// entries.
	/// </summary>
	private Selectable[] InstantiateAllPlaces()
	{
		MapNodeSO[] placeSOList = LoadAllPlaceSO();
		GameObject[] placeList = new GameObject[placeSOList.Length];
		Selectable[] selectableList = new Selectable[placeList.Length];
		for (int i = 0; i < placeSOList.Length; i++)
		{
			MapNodeSO a = placeSOList[i];
			placeList[i] = AddPlace(a);
			selectableList[i] = placeList[i].
				GetComponent<Selectable>();
			if (!a.CanUnlock(globalStats))
			{
				placeList[i].GetComponent<Image>().color = lockedColor;
				GameObject lockgo = Instantiate(lockPrefab,
					Vector2.zero, Quaternion.identity,
					placeList[i].transform);
				LockCollection lockCollection = lockgo.
					GetComponent<LockCollection>();
				lockCollection.SetFill(a.GetUnlockFill(0));
			}
			placeList[i].GetComponent<Image>().material.
				SetFloat("_BlendStep", 1f);
			CountSOEntry c = globalStats.GetPlaceCE_Entry(a);
			if (c != null && c.count > 0)
			{
				placeList[i].GetComponent<Image>().material.
				SetFloat("_BlendStep", 0f);
			}
		}
		gridCount = placeList.Length;
		return selectableList;
	}

	/// <summary>
	/// Same steps again for bosses, reading the boss entries.
	/// </summary>
	private Selectable[] InstantiateAllBosses()
	{
		MapNodeSO[] bossSOList = LoadAllBossSO();
		GameObject[] bossList = new GameObject[bossSOList.Length];
		Selectable[] selectableList = new Selectable[bossList.Length];
		for (int i = 0; i < bossSOList.Length; i++)
		{
			MapNodeSO a = bossSOList[i];
			bossList[i] = AddBoss(a);
			selectableList[i] = bossList[i].
				GetComponent<Selectable>();
			if (!a.CanUnlock(globalStats))
			{
				bossList[i].GetComponent<Image>().color = lockedColor;
				GameObject lockgo = Instantiate(lockPrefab,
					Vector2.zero, Quaternion.identity,
					bossList[i].transform);
				LockCollection lockCollection = lockgo.
					GetComponent<LockCollection>();
				lockCollection.SetFill(a.GetUnlockFill(0));
			}
			bossList[i].GetComponent<Image>().material.
				SetFloat("_BlendStep", 1f);
			CountSOEntry c = globalStats.GetBossCE_Entry(a);
			if (c != null && c.count > 0)
			{
				bossList[i].GetComponent<Image>().material.
				SetFloat("_BlendStep", 0f);
			}
		}
		gridCount = bossList.Length;
		return selectableList;
	}

	private void FillEmptySlot()
	{
		// Pads with empty slots up to the next multiple of one page: with 18 cells per page and 20
		// children, 18 - 20 % 18 = 16 slots are added, making 36.
		int requiredNumber = gridSize.x * gridSize.y;
		int missingNumber = requiredNumber -
			gridContainerRectTransform.childCount % requiredNumber;
		for (int i = 0; i < missingNumber; i++)
		{
			Instantiate(noneSlotPrefab, Vector2.zero, 
				Quaternion.identity, gridContainerRectTransform);
		}
	}

	/// <summary>
	/// LoadAll with a type returns only objects of that type, so each cast to ItemSO holds; the
	/// other three loaders follow the same pattern.
	/// </summary>
	private ItemSO[] LoadAllItemSO()
	{
		Object[] itemSOList = Resources.LoadAll
			(itemSODirectoryPath, typeof(ItemSO));
			ItemSO[] items = new ItemSO[itemSOList.Length];
			for (int i = 0; i < itemSOList.Length; i++)
			{
				items[i] = (ItemSO)itemSOList[i];
			}
		return items;
	}

	private ArtifactSO[] LoadAllArtifactSO()
	{
		Object[] artifactSOList = Resources.LoadAll
			(artifactSODirectoryPath, typeof(ArtifactSO));
			ArtifactSO[] artifacts = new ArtifactSO[artifactSOList.Length];
			for (int i = 0; i < artifactSOList.Length; i++)
			{
				artifacts[i] = (ArtifactSO)artifactSOList[i];
			}
			return artifacts;
	}

	private MapNodeSO[] LoadAllPlaceSO()
	{
		Object[] placeSOList = Resources.LoadAll
			(placeDirectoryPath, typeof(MapNodeSO));
		MapNodeSO[] places = new MapNodeSO[placeSOList.Length];
		for (int i = 0; i < placeSOList.Length; i++)
		{
			places[i] = (MapNodeSO)placeSOList[i];
		}
		return places;
	}

	private MapNodeSO[] LoadAllBossSO()
	{
		Object[] bossSOList = Resources.LoadAll
			(bossDirectoryPath, typeof(MapNodeSO));
		MapNodeSO[] bosses = new MapNodeSO[bossSOList.Length];
		for (int i = 0; i < bossSOList.Length; i++)
		{
			bosses[i] = (MapNodeSO)bossSOList[i];
		}
		return bosses;
	}

	/// <summary>
	/// Creates a grid cell under the container and grows it from zero to full scale over 0.5 s.
	/// localScale is zeroed first so the cell starts hidden until the tween grows it. No caller
	/// here passes a delay, so every cell grows at once.
	/// </summary>
	private GameObject AddArtifact(ArtifactSO artifactSO, float delay = 0f)
	{
		GameObject go = Instantiate(artifactPrefab,
			Vector2.zero, Quaternion.identity, gridContainerRectTransform);
		Artifact artifact = go.GetComponent<Artifact>();
		artifact.SetArtifactSO(artifactSO);
		go.transform.localScale = Vector2.zero;
		Tween.Scale(go.transform, Vector2.zero, Vector2.one,
			0.5f, Ease.InOutCirc, 1, CycleMode.Restart, delay);
		artifact.DesactiveCountText();
		return go;
	}

	private GameObject AddItem(ItemSO itemSO, float delay = 0f)
	{
		GameObject go = Instantiate(itemPrefab,
			Vector2.zero, Quaternion.identity, gridContainerRectTransform);
		InventoryItem inventoryItem = go.GetComponent<InventoryItem>();
		inventoryItem.SetItemSO(itemSO);
		go.transform.localScale = Vector2.zero;
		Image image = go.GetComponent<Image>();
		// Each cell gets its own copy of artifactMaterial, so setting _BlendStep on one cell
		// leaves the others alone; SelectNode destroys these copies with the cells.
		image.material = new Material(artifactMaterial);
		Tween.Scale(go.transform, Vector2.zero, Vector2.one,
			0.5f, Ease.InOutCirc, 1, CycleMode.Restart, delay);
		return go;
	}

	private GameObject AddPlace(MapNodeSO placeSO, float delay = 0f)
	{
		GameObject go = Instantiate(mapNodePrefab, Vector2.zero,
			Quaternion.identity, gridContainerRectTransform);
		MapNodeCollection map = go.GetComponent<MapNodeCollection>();
		map.SetMapNodeSO(placeSO);
		go.transform.localScale = Vector2.zero;
		Image image = go.GetComponent<Image>();
		image.material = new Material(artifactMaterial);
		Tween.Scale(go.transform, Vector2.zero, Vector2.one,
			0.5f, Ease.InOutCirc, 1, CycleMode.Restart, delay);
		return go;
	}

	private GameObject AddBoss(MapNodeSO bossSO, float delay = 0f)
	{
		// Same as AddPlace but from bossNodePrefab; places and bosses share MapNodeCollection, so
		// only the stats lookup tells them apart.
		GameObject go = Instantiate(bossNodePrefab, Vector2.zero,
			Quaternion.identity, gridContainerRectTransform);
		MapNodeCollection map = go.
			GetComponent<MapNodeCollection>();
		map.SetMapNodeSO(bossSO);
		go.transform.localScale = Vector2.zero;
		Image image = go.GetComponent<Image>();
		image.material = new Material(artifactMaterial);
		Tween.Scale(go.transform, Vector2.zero, Vector2.one,
			0.5f, Ease.InOutCirc, 1, CycleMode.Restart, delay);
		return go;
	}

	private Selectable[] GetAllGridSelectableChildren()
	{
		List<Selectable> selectableList = new List<Selectable>
			(selectableDock.GetComponentsInChildren<Selectable>());
		selectableList.RemoveAt(0);
		return selectableList.ToArray();
	}

	private void GenerateCategories()
	{
		for (int i = 0; i < categoryIDArray.Length; i++)
		{
			GameObject o = Instantiate(nodePrefab, Vector2.zero,
				Quaternion.identity, transform);
			selectorNodes.Add(o);
		}
		// New nodes are appended after the existing children, so the right button is moved back to
		// the end to sit after them.
		rightButton.transform.SetAsLastSibling();
	}

	public void GoLeft()
	{
		// Each arrow moves only within 0 to categoryIDArray.Length - 1; at an end it does nothing.
		if (currentIndex > 0)
		{
			SelectNode(currentIndex - 1, currentIndex);
		}
	}

	public void GoRight()
	{
		if (currentIndex < categoryIDArray.Length - 1)
		{
			SelectNode(currentIndex + 1, currentIndex);
		}
	}

	public void GridGoLeft()
	{
		if (pageIndex > 0)
		{
			SelectPage(pageIndex - 1, pageIndex);
		}
	}

	public void GridGoRight()
	{
		// With 20 entries and 18 cells per page there are 2 pages, so pageIndex stops at 1.
		if (pageIndex < GetPageCount() - 1)
		{
			SelectPage(pageIndex + 1, pageIndex);
		}
	}

	private void SelectPage(int index, int previousIndex = -1, bool instant = false, bool firstSetup = false)
	{
		pageIndex = index;
		// A running slide is stopped so two tweens do not drive the container position at once.
		if (pageTween.isAlive) pageTween.Stop();
		// A page is gridSize.x cells of 26 units (a 16-unit cell plus a 10-unit gap), so page 1 of
		// a 6-column grid puts the container at x = -156; instant makes the duration 0.
		pageTween = Tween.Custom(
			gridContainerRectTransform.anchoredPosition,
			new Vector2(
				-pageIndex * 26 * gridSize.x,
				gridContainerRectTransform.anchoredPosition.y
			),
			instant ? 0 : 1f,
			newVal => gridContainerRectTransform.anchoredPosition = newVal,
			Ease.InOutCubic);
		gridLeftButton.GetComponent<Button>().interactable = pageIndex != 0;
		gridRightButton.GetComponent<Button>().interactable =
			pageIndex != GetPageCount() - 1;
		// The dock is told the new page, with firstSetup passed through from Start's first
		// selection.
		selectableDock.SetPage(index, firstSetup);
	}

	private int GetPageCount()
	{
		// Whole pages needed, rounded up: 20 entries at 18 per page gives ceil(1.11) = 2, and no
		// entries gives 0.
		return Mathf.CeilToInt(
			(float)gridCount / (gridSize.x * gridSize.y));
	}

	public void SelectNode(int index, int previousIndex = -1, bool firstSetup = false)
	{
		// previousIndex -1 marks a call with no earlier node to shrink, as the first call from
		// Start. Selected nodes grow to 5×5 and the rest shrink to 2×2 over 0.5 s.
		if (previousIndex != -1)
		{
			Tween.Custom(new Vector2(5f, 5f),
			new Vector2(2f, 2f),
				0.5f, newVal => selectorNodes[previousIndex].
				GetComponent<RectTransform>().sizeDelta = newVal,
				Ease.InOutCubic);
		}
		else
		{
			selectorNodes[currentIndex].GetComponent<RectTransform>().sizeDelta =
				new Vector2(2f, 2f);
			Tween.Custom(new Vector2(5f, 5f),
			new Vector2(2f, 2f),
				0.5f, newVal => selectorNodes[currentIndex].
				GetComponent<RectTransform>().sizeDelta = newVal,
				Ease.InOutCubic);
		}
		currentIndex = index;
		// The grow tween keeps to the node it was started for, so a quick second switch does not
		// redirect it.
		Tween.Custom(new Vector2(2f, 2f),
		new Vector2(5f, 5f),
			0.5f, newVal => selectorNodes[index].
			GetComponent<RectTransform>().sizeDelta = newVal,
			Ease.InOutCubic);
		string id = categoryIDArray[currentIndex].GetLocalizedString();
		categoryText.text = id;
		// Clears the old category's cells before the new ones are created.
		foreach (Transform child in gridContainerRectTransform)
		{
			// Item, place and boss cells take their own material copy (AddItem, AddPlace, AddBoss),
			// destroyed with them.
			if (child.GetComponent<InventoryItem>() != null || child.GetComponent<MapNodeCollection>() != null)
			{
				Destroy(child.GetComponent<Image>().material);
			}
			Destroy(child.gameObject);
		}
		// The dock's selection is reset before the new Selectables are added.
		selectableDock.ResetSelectable();
		int totalFound = 0;
		string foundText = "";
		// Each found count runs after selectableInGrid is set, because it scans that array.
		switch (index)
		{
			case 0:
				selectableInGrid = InstantiateAllArtifacts();
				totalFound = GetArtifactFoundCount();
				foundText = ID_Found.GetLocalizedString();
				break;

			case 1:
				selectableInGrid = InstantiateAllItems();
				totalFound = GetItemFoundCount();
				foundText = ID_Found.GetLocalizedString();
				break;

			case 2:
				selectableInGrid = InstantiateAllPlaces();
				totalFound = GetMapNodeFoundCount();
				foundText = ID_Visited.GetLocalizedString();
				break;

			case 3:
				selectableInGrid = InstantiateAllBosses();
				totalFound = GetBossFoundCount();
				foundText = ID_Defeated.GetLocalizedString();
				break;
		}
		foreach (Selectable selectable in selectableInGrid)
		{
			selectableDock.AddSelectable(selectable);
		}
		countTween.Stop();
		// Counts up from 0 to the found total over 1 s; with 7 of 20 found, the text climbs to
		// 7/20 followed by the localized label.
		countTween = Tween.Custom(
			0f,
			totalFound,
			1f,
			newVal => foundCountText.text =
				$"{(int)newVal}/{selectableInGrid.Length} {foundText}",
			Ease.InOutSine
		);
		// Padding and the page reset come after the cells exist, so the empty slots land at the
		// end and the page count uses the new gridCount.
		FillEmptySlot();
		SelectPage(0, -1, true, firstSetup);
		// The category arrows are disabled at the first and last category.
		leftButton.GetComponent<Button>().interactable = currentIndex != 0;
		rightButton.GetComponent<Button>().
			interactable = currentIndex != selectorNodes.Count - 1;
	}

	/// <summary>
	/// Counts cells whose artifact has a stored count above zero; cells without an Artifact
	/// component are skipped.
	/// </summary>
	private int GetArtifactFoundCount()
	{
		int number = 0;
		for (int i = 0; i < selectableInGrid.Length; i++)
		{
			Artifact artifact = selectableInGrid[i].
				GetComponent<Artifact>();
			if (artifact != null)
			{
				ArtifactSO artifactSO = artifact.GetArtifactSO();
				CountSOEntry c = globalStats.GetArtifactCE_Entry(artifactSO);
				if (c != null && c.count > 0)
				{
					number++;
				}
			}
		}
		return number;
	}

	private int GetItemFoundCount()
	{
		int number = 0;
		for (int i = 0; i < selectableInGrid.Length; i++)
		{
			InventoryItem item = selectableInGrid[i].
				GetComponent<InventoryItem>();
			if (item != null)
			{
				ItemSO itemSO = item.GetItemSO();
				CountSOEntry c = globalStats.GetItemCE_Entry(itemSO);
				if (c != null && c.count > 0)
				{
					number++;
				}
			}
		}
		return number;
	}

	/// <summary>
	/// Places and bosses both use MapNodeCollection, so this count and GetMapNodeFoundCount differ
	/// only in which stats lookup they use.
	/// </summary>
	private int GetBossFoundCount()
	{
		int number = 0;
		for (int i = 0; i < selectableInGrid.Length; i++)
		{
			MapNodeCollection mapNode = selectableInGrid[i].
				GetComponent<MapNodeCollection>();
			if (mapNode != null)
			{
				MapNodeSO mapNodeSO = mapNode.GetMapNodeSO();
				CountSOEntry c = globalStats.GetBossCE_Entry(mapNodeSO);
				if (c != null && c.count > 0)
				{
					number++;
				}
			}
		}
		return number;
	}

	private int GetMapNodeFoundCount()
	{
		int number = 0;
		for (int i = 0; i < selectableInGrid.Length; i++)
		{
			MapNodeCollection mapNode = selectableInGrid[i].
				GetComponent<MapNodeCollection>();
			if (mapNode != null)
			{
				MapNodeSO mapNodeSO = mapNode.GetMapNodeSO();
				CountSOEntry c = globalStats.GetPlaceCE_Entry(mapNodeSO);
				if (c != null && c.count > 0)
				{
					number++;
				}
			}
		}
		return number;
	}

	/// <summary>
	/// Keeps the container size in step with gridSize when it is edited in the Inspector.
	/// </summary>
	private void OnValidate()
	{
		SetGridSize();
	}
}

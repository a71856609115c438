using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class TableauUIManager : MonoBehaviour
{
	[SerializeField]
	private Main main;

	[SerializeField]
	private SelectableDock selectableDock;

	[SerializeField]
	private GameObject casePrefab;

	[SerializeField]
	private GameObject horizontalLayoutPrefab;

	[SerializeField]
	private TextMeshProUGUI sizeText;

	[SerializeField]
	private GameObject indiceHPrefab;

	[SerializeField]
	private GameObject indiceVPrefab;

	[SerializeField]
	private GameObject indiceHParent;

	[SerializeField]
	private GameObject indiceVParent;

	[SerializeField]
	private int startTileCountInPool = 225;

	[SerializeField]
	private float baseGoldTilePorcent = 1f;

	private bool middleClicked;

	[SerializeField]
	private PlayerInput playerInput;

	[SerializeField]
	private NavigationCursor navigationCursor;

	[SerializeField]
	private Transform tilePoolParent;

	[SerializeField]
	private BossDock bossDock;

	[SerializeField]
	private ArtifactManager artifactManager;

	[SerializeField]
	private SceneTransition sceneTransition;

	[SerializeField]
	private TableauUIManager tableauUi;

	[SerializeField]
	private InventoryDock inventoryDock;

	[SerializeField]
	private HPDock hpDock;

	[SerializeField]
	private TutorialManager tutorialManager;

	[SerializeField]
	private InfoDock infoDock;

	[Header("MNSO")]
	[SerializeField]
	private MapNodeSO MNSO_Ash;

	[SerializeField]
	private MapNodeSO MNSO_Jester;

	[SerializeField]
	private MapNodeSO MNSO_Shadow;

	[SerializeField]
	private MapNodeSO MNSO_Harpy;

	[Header("Artifacts")]
	[SerializeField]
	private ArtifactSO ASO_GoldenShovel;

	[SerializeField]
	private float indiceHMargin = 0.25f;

	[SerializeField]
	private float indiceVMargin = 0.25f;

	[HideInInspector]
	public List<TilePicross> casesList = new List<TilePicross>();

	private List<IndicesContainer> indiceRowList = new List<IndicesContainer>();

	private List<IndicesContainer> indiceColList = new List<IndicesContainer>();

	private Vector2Int lastIndiceHovered = -Vector2Int.one;

	private List<TilePicross> tilePool = new List<TilePicross>();

	private void Start()
	{
		PreInstantiatePool();
	}

	/// <summary>
	/// Destroys any earlier pool after a short delay, then pre-builds startTileCountInPool tiles.
	/// </summary>
	private void PreInstantiatePool()
	{
		for (int i = 0; i < tilePool.Count; i++)
		{
			Object.Destroy(tilePool[i].gameObject, 0.2f);
		}
		tilePool.Clear();
		for (int j = 0; j < startTileCountInPool; j++)
		{
			InstantiateTile();
		}
	}

	private void Update()
	{
		// Every highlight is cleared each frame, so a clue stays lit only while HoverIndices keeps
		// being called.
		ResetHoverIndices();
	}

	public void CreateTableauUI(TableauClass tableau)
	{
		// An empty grid is refused before the old board is cleared.
		if (tableau.GetDimensions() == Vector2Int.zero)
		{
			Debug.LogError("ERREUR : CreateTableauUI() impossible car le tableau est vide");
			return;
		}
		ClearTableauUI();
		selectableDock.SetGridSize(tableau.GetDimensions());
		float y = GetComponent<RectTransform>().sizeDelta.y;
		float y2 = tableau.GetDimensions().y;
		float num = y / y2;
		float x = GetComponent<RectTransform>().sizeDelta.x;
		Vector2Int dimensions = tableau.GetDimensions();
		// The tile side is the smaller of the height-fit and width-fit sizes so the grid fits both
		// ways; a 600x400 panel with a 10x5 grid gives min(80, 60) = 60.
		float num2 = Mathf.Min(num, x / (float)dimensions.x);
		for (int i = 0; i < tableau.GetDimensions().y; i++)
		{
			GameObject gameObject = Object.Instantiate(original: horizontalLayoutPrefab.gameObject, position: Vector2.zero, rotation: Quaternion.identity, parent: base.transform);
			gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(num2 * (float)tableau.GetDimensions().x, num2);
			for (int j = 0; j < tableau.GetDimensions().x; j++)
			{
				Vector2Int pos = new Vector2Int(j, i);
				CreateTile(pos, gameObject.transform);
			}
		}
		StartCoroutine(ResizeAllButtonChildImage());
		UpdateSizeText(tableau.GetDimensions());
	}

	public TilePicross[] GetCornerTiles()
	{
		TilePicross[] array = new TilePicross[4];
		Vector2Int dimensions = main.GetDimensions();
		// casesList is filled row by row, so cell (x, y) sits at y*width+x. These entries are the
		// first tile, the end of the first row, the start of the last row and the last tile.
		array[0] = casesList[0];
		array[1] = casesList[dimensions.x - 1];
		array[2] = casesList[(dimensions.y - 1) * dimensions.x];
		array[3] = casesList[dimensions.x * dimensions.y - 1];
		return array;
	}

	private TilePicross CreateTile(Vector2Int pos, Transform layout)
	{
		TilePicross tilePicross;
		// With an empty pool one tile is made and the call retried; this ends because
		// InstantiateTile always adds the new tile.
		if (tilePool.Count <= 0)
		{
			InstantiateTile();
			return CreateTile(pos, layout);
		}
		tilePicross = tilePool[0];
		tilePicross.SetUp(pos, layout);
		float num = baseGoldTilePorcent;
		Artifact artifactWithSO = artifactManager.GetArtifactWithSO(ASO_GoldenShovel);
		if (artifactWithSO != null)
		{
			artifactWithSO.UseVFXEffect();
			num += artifactWithSO.GetFloatValue();
		}
		// The gold chance is in percent: the base of 1 gives about 1 in 100 tiles, and the
		// artifact's value adds percentage points to it.
		if (Random.Range(0f, 100f) <= num)
		{
			tilePicross.SetGoldTile(active: true);
		}
		casesList.Add(tilePicross);
		selectableDock.AddSelectable(tilePicross.GetSelectable());
		// Taking the tile out of the pool stops the next CreateTile from handing out the same
		// object.
		tilePool.Remove(tilePicross);
		return tilePicross;
	}

	private void InstantiateTile()
	{
		TilePicross component = Object.Instantiate(casePrefab, Vector2.zero, Quaternion.identity, tilePoolParent).GetComponent<TilePicross>();
		component.Initialise(main, playerInput, navigationCursor, bossDock, artifactManager, sceneTransition, tableauUi, inventoryDock, hpDock, tutorialManager, infoDock);
		AddTileInPool(component);
	}

	/// <summary>
	/// The Contains check keeps a tile from entering the pool twice. Pooled tiles move under the
	/// pool parent and are deactivated.
	/// </summary>
	public void AddTileInPool(TilePicross tile)
	{
		if (!tilePool.Contains(tile))
		{
			tilePool.Add(tile);
			tile.transform.SetParent(tilePoolParent, worldPositionStays: true);
			tile.gameObject.SetActive(value: false);
		}
	}

	public void AutoCrossColumn(int pos)
	{
		int num = 0;
		int num2 = 0;
		TilePicross tilePicross;
		while (num2 < main.GetDimensions().y)
		{
			tilePicross = casesList[num2 * main.GetDimensions().x + pos].GetComponent<TilePicross>();
			if (!main.GetCase(tilePicross.GetListPos().x, tilePicross.GetListPos().y) && !tilePicross.IsCrossed())
			{
				// Only cells that are empty in the solution and not yet crossed get a cross. The
				// second argument grows with each cross placed, scaled by the auto-cross length
				// over the column height, so the crosses run in sequence down the column.
				tilePicross.SetCross(active: true, num * main.GetAutoCrossLength() / main.GetDimensions().y);
				num++;
			}
			num2++;
		}
	}

	public void AutoCrossRow(int pos)
	{
		int num = 0;
		int num2 = 0;
		TilePicross tilePicross;
		while (num2 < main.GetDimensions().x)
		{
			tilePicross = casesList[pos * main.GetDimensions().x + num2].GetComponent<TilePicross>();
			if (!main.GetCase(tilePicross.GetListPos().x, tilePicross.GetListPos().y) && !tilePicross.IsCrossed())
			{
				// Same staggering as in AutoCrossColumn, scaled by the row width.
				tilePicross.SetCross(active: true, num * main.GetAutoCrossLength() / main.GetDimensions().x);
				num++;
			}
			num2++;
		}
	}

	public void ResetItemSelectionAlert()
	{
		for (int i = 0; i < casesList.Count; i++)
		{
			casesList[i].GetComponent<TilePicross>().SetItemSelectionAlert(active: false);
		}
	}

	private void UpdateSizeText(Vector2Int size)
	{
		sizeText.text = $"{size.x}x{size.y}";
	}

	public bool IsThereCrossPlaced()
	{
		foreach (TilePicross cases in casesList)
		{
			if (cases.IsCrossed())
			{
				return true;
			}
		}
		return false;
	}

	public bool IsThereBlockPlaced()
	{
		foreach (TilePicross cases in casesList)
		{
			if (cases.IsBlocked())
			{
				return true;
			}
		}
		return false;
	}

	public void DeleteAllIndices()
	{
		foreach (IndicesContainer indiceRow in indiceRowList)
		{
			Object.Destroy(indiceRow.gameObject);
		}
		foreach (IndicesContainer indiceCol in indiceColList)
		{
			Object.Destroy(indiceCol.gameObject);
		}
		indiceRowList.Clear();
		indiceColList.Clear();
	}

	public void HoverIndices(int x, int y)
	{
		if (main.IsInPuzzle())
		{
			lastIndiceHovered = new Vector2Int(x, y);
			// Clears the previous highlight before lighting the hovered column and row.
			ResetHoverIndices();
			indiceColList[x].HoverIndices(show: true);
			indiceRowList[y].HoverIndices(show: true);
		}
	}

	private void ResetHoverIndices()
	{
		foreach (IndicesContainer indiceRow in indiceRowList)
		{
			indiceRow.HoverIndices(show: false);
		}
		foreach (IndicesContainer indiceCol in indiceColList)
		{
			indiceCol.HoverIndices(show: false);
		}
	}

	public void SetExternalNavigation(bool active)
	{
		selectableDock.SetSelectableLink(active);
	}

	private IEnumerator ResizeAllButtonChildImage()
	{
		// Waits for layout to size the tiles, then makes each tile square from its height and
		// gives its overlays that size; the target is twice as large.
		yield return new WaitForEndOfFrame();
		foreach (TilePicross cases in casesList)
		{
			RectTransform component = cases.GetComponent<RectTransform>();
			component.sizeDelta = new Vector2(component.sizeDelta.y, component.sizeDelta.y);
			Vector2 sizeDelta = component.sizeDelta;
			cases.block.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			cases.mark.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			cases.cross.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			cases.top5x5.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			cases.left5x5.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			cases.targetAnimator.GetComponent<RectTransform>().sizeDelta = sizeDelta * 2f;
			cases.tileFireAnimator.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			cases.goldImage.GetComponent<RectTransform>().sizeDelta = sizeDelta;
		}
	}

	public IEnumerator SetIndices(TableauClass tableau)
	{
		// Two end-of-frame waits happen before tile positions and sizes are read, because the
		// clues are placed from them.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		DeleteAllIndices();
		// Clue containers are 25 wide or high when tiles are under 16 units across, and 32
		// otherwise.
		float num = ((!(casesList[0].GetComponent<RectTransform>().sizeDelta.x < 16f)) ? 32 : 25);
		// Margins scale with tile size: a 50-wide tile and a 0.25 margin give an offset of 0.125.
		float num2 = casesList[0].GetComponent<RectTransform>().sizeDelta.x / 100f;
		Vector2Int dimensions = tableau.GetDimensions();
		bool areIndicesInverted = false;
		bool jesterizeIndice = false;
		bool shadowizeIndice = false;
		// Boss effects on clues apply only while a boss is active and not defeated: Ash inverts
		// clues, Jester and Shadow change how they look.
		if (bossDock.IsBossDockActive() && !bossDock.IsDefeated())
		{
			if (bossDock.GetCurrentBossNode() == MNSO_Ash)
			{
				areIndicesInverted = true;
			}
			if (bossDock.GetCurrentBossNode() == MNSO_Jester)
			{
				jesterizeIndice = true;
			}
			if (bossDock.GetCurrentBossNode() == MNSO_Shadow)
			{
				shadowizeIndice = true;
			}
		}
		for (int i = 0; i < tableau.GetDimensions().x; i++)
		{
			// Column clues are placed above the first-row tiles, casesList[0..width-1].
			GameObject gameObject = Object.Instantiate(original: indiceVPrefab, position: (Vector2)casesList[i].transform.position + Vector2.up * num2 * indiceVMargin, rotation: Quaternion.identity, parent: indiceVParent.transform);
			gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(num, gameObject.GetComponent<RectTransform>().sizeDelta.y);
			IndicesContainer component = gameObject.GetComponent<IndicesContainer>();
			component.CreateIndicesWithString(tableau.GetIndices(hIndice: false, i, areIndicesInverted), i, dimensions, areIndicesInverted);
			component.JesterizeIndices(jesterizeIndice);
			if (shadowizeIndice)
			{
				component.ShadowizeIndices();
			}
			indiceColList.Add(component);
		}
		for (int j = 0; j < tableau.GetDimensions().y; j++)
		{
			// Row clues are placed left of the first tile of each row.
			GameObject gameObject2 = Object.Instantiate(original: indiceHPrefab, position: (Vector2)casesList[j * dimensions.x].transform.position + Vector2.left * num2 * indiceHMargin, rotation: Quaternion.identity, parent: indiceHParent.transform);
			gameObject2.GetComponent<RectTransform>().sizeDelta = new Vector2(gameObject2.GetComponent<RectTransform>().sizeDelta.x, num);
			IndicesContainer component2 = gameObject2.GetComponent<IndicesContainer>();
			component2.CreateIndicesWithString(tableau.GetIndices(hIndice: true, j, areIndicesInverted), j, dimensions, areIndicesInverted);
			component2.JesterizeIndices(jesterizeIndice);
			if (shadowizeIndice)
			{
				component2.ShadowizeIndices();
			}
			indiceRowList.Add(component2);
		}
		// During the Harpy fight row clues start hidden unless the game has ended.
		if (bossDock.IsBossDockActive() && bossDock.GetCurrentBossNode() == MNSO_Harpy && !bossDock.IsDefeated() && !main.IsGameEnd())
		{
			HideAllIndices(row: true, col: false);
		}
	}

	public void HideAllIndices(bool row, bool col)
	{
		if (row)
		{
			for (int i = 0; i < indiceRowList.Count; i++)
			{
				indiceRowList[i].HideAllIndices(state: true);
			}
		}
		if (col)
		{
			for (int j = 0; j < indiceColList.Count; j++)
			{
				indiceColList[j].HideAllIndices(state: true);
			}
		}
	}

	/// <summary>
	/// Keeps every hunt tile plus every tile not filled.
	/// </summary>
	public List<TilePicross> GetHuntCasesList(bool isHunt)
	{
		List<TilePicross> list = new List<TilePicross>();
		for (int i = 0; i < casesList.Count; i++)
		{
			TilePicross item = casesList[i];
			if (casesList[i].IsHunt())
			{
				list.Add(item);
			}
			else if (!casesList[i].IsFilled())
			{
				list.Add(item);
			}
		}
		return list;
	}

	public void UnhideAllIndices(bool row, bool col)
	{
		if (row)
		{
			for (int i = 0; i < indiceRowList.Count; i++)
			{
				indiceRowList[i].HideAllIndices(state: false);
			}
		}
		if (col)
		{
			for (int j = 0; j < indiceColList.Count; j++)
			{
				indiceColList[j].HideAllIndices(state: false);
			}
		}
	}

	/// <summary>
	/// Encodes the player's row and column as "1" block, "2" cross and "0" empty, and the solution
	/// as 1 or 0. Both strings go to the clue so it can decide on greying.
	/// </summary>
	public void CheckIndicesCorrect(TableauClass solutionTableau, Vector2Int pos)
	{
		string text = "";
		string text2 = "";
		for (int i = 0; i < solutionTableau.GetDimensions().x; i++)
		{
			text2 += (solutionTableau.GetCase(i, pos.y) ? 1 : 0);
			if (casesList[i + solutionTableau.GetDimensions().x * pos.y].GetComponent<TilePicross>().block.activeSelf)
			{
				text += "1";
			}
			else if (casesList[i + solutionTableau.GetDimensions().x * pos.y].GetComponent<TilePicross>().cross.activeSelf)
			{
				text += "2";
			}
			else
			{
				text += "0";
			}
		}
		// Row and column are checked only once row clues exist for this row.
		if (indiceRowList.Count - 1 >= pos.y)
		{
			indiceRowList[pos.y].CheckIndiceToGrey(text, text2);
			text = "";
			text2 = "";
			for (int j = 0; j < solutionTableau.GetDimensions().y; j++)
			{
				text2 += (solutionTableau.GetCase(pos.x, j) ? 1 : 0);
				if (casesList[pos.x + solutionTableau.GetDimensions().x * j].GetComponent<TilePicross>().block.activeSelf)
				{
					text += "1";
				}
				else if (casesList[pos.x + solutionTableau.GetDimensions().x * j].GetComponent<TilePicross>().cross.activeSelf)
				{
					text += "2";
				}
				else
				{
					text += "0";
				}
			}
			indiceColList[pos.x].CheckIndiceToGrey(text, text2);
		}
	}

	/// <summary>
	/// Sends every tile back to the pool, destroys the rows they stood in and drops the selectables
	/// for the old grid.
	/// </summary>
	public void ClearTableauUI()
	{
		for (int i = 0; i < casesList.Count; i++)
		{
			Object.Destroy(casesList[i].transform.parent.gameObject);
			casesList[i].ReleaseInPool();
		}
		casesList.Clear();
		selectableDock.ResetSelectable();
	}
}

/*
 * Builds and maintains the on-screen picross grid. Tiles come from a pool of pre-instantiated
 * TilePicross objects, are laid out in rows sized to fit the panel, and are registered with the
 * SelectableDock for navigation. After CreateTableauUI, the SetIndices coroutine spawns the row
 * and column clue containers from a TableauClass and alters them according to the active,
 * undefeated boss. casesList holds the tiles in row-major order (index y * width + x), and the
 * auto-cross, corner and clue-checking methods all rely on that ordering. ClearTableauUI returns
 * tiles to the pool before a new grid is built.
 */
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

	/// <summary>
	/// Number of tiles PreInstantiatePool creates up front; larger grids grow the pool one tile at
	/// a time through CreateTile.
	/// </summary>
	[SerializeField]
	private int startTileCountInPool = 225;

	/// <summary>
	/// Percentage chance, out of 100, that a new tile is made gold; with 1, roughly one tile in a
	/// hundred.
	/// </summary>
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

	/// <summary>
	/// Inactive tiles parked under tilePoolParent; CreateTile takes from the front and
	/// AddTileInPool puts tiles back.
	/// </summary>
	private List<TilePicross> tilePool = new List<TilePicross>();

	private void Start()
	{
		PreInstantiatePool();
	}

	private void PreInstantiatePool()
	{
		// Any existing pooled tiles are destroyed after a short delay before the pool is refilled
		// to startTileCountInPool.
		for (int i = 0; i < tilePool.Count; i++)
		{
			Destroy(tilePool[i].gameObject, 0.2f);
		}
		tilePool.Clear();
		for (int j = 0; j < startTileCountInPool; j++)
		{
			InstantiateTile();
		}
	}

	private void Update()
	{
		// Clears every clue highlight each frame, so HoverIndices has to set a highlight again for
		// it to remain.
		ResetHoverIndices();
	}

	public void CreateTableauUI(TableauClass tableau)
	{
		// GetDimensions returns (0,0) for an empty grid, which is used here to refuse building
		// nothing.
		if (tableau.GetDimensions() == Vector2Int.zero)
		{
			Debug.LogError("ERREUR : CreateTableauUI() impossible car le tableau est vide");
			return;
		}
		ClearTableauUI();
		selectableDock.SetGridSize(tableau.GetDimensions());
		float panelHeight = GetComponent<RectTransform>().sizeDelta.y;
		float heightFitSize = panelHeight / tableau.GetDimensions().y;
		float panelWidth = GetComponent<RectTransform>().sizeDelta.x;
		Vector2Int dimensions = tableau.GetDimensions();
		// Tiles are square and must fit both ways, so the smaller fit wins. A 500x400 panel with
		// 10 columns and 5 rows gives min(400/5, 500/10) = 50.
		float tileSize = Mathf.Min(heightFitSize, panelWidth / dimensions.x);
		for (int i = 0; i < tableau.GetDimensions().y; i++)
		{
			GameObject row = Instantiate(horizontalLayoutPrefab, Vector2.zero, Quaternion.identity, transform);
			row.GetComponent<RectTransform>().sizeDelta = new Vector2(tileSize * tableau.GetDimensions().x, tileSize);
			for (int j = 0; j < tableau.GetDimensions().x; j++)
			{
				CreateTile(new Vector2Int(j, i), row.transform);
			}
		}
		// The child images are resized in a coroutine after the end of the frame, reading each
		// tile's size once it has been placed in its row.
		StartCoroutine(ResizeAllButtonChildImage());
		UpdateSizeText(tableau.GetDimensions());
	}

	public TilePicross[] GetCornerTiles()
	{
		// Returns the first and last tile of the first row, then of the last row, using row-major
		// indices; for a 5x5 grid these are 0, 4, 20 and 24. Dimensions come from main, so they
		// must match the grid built here.
		TilePicross[] corners = new TilePicross[4];
		Vector2Int dimensions = main.GetDimensions();
		corners[0] = casesList[0];
		corners[1] = casesList[dimensions.x - 1];
		corners[2] = casesList[(dimensions.y - 1) * dimensions.x];
		corners[3] = casesList[dimensions.x * dimensions.y - 1];
		return corners;
	}

	private TilePicross CreateTile(Vector2Int pos, Transform layout)
	{
		// When the pool is empty, one tile is instantiated and the call retries, so a tile is
		// always available.
		if (tilePool.Count <= 0)
		{
			InstantiateTile();
			return CreateTile(pos, layout);
		}
		TilePicross tile = tilePool[0];
		tile.SetUp(pos, layout);
		// If the golden shovel artifact is owned, its value is added to the gold chance and its
		// effect plays for every tile created.
		float goldTilePorcent = baseGoldTilePorcent;
		Artifact goldenShovel = artifactManager.GetArtifactWithSO(ASO_GoldenShovel);
		if (goldenShovel != null)
		{
			goldenShovel.UseVFXEffect();
			goldTilePorcent += goldenShovel.GetFloatValue();
		}
		if (Random.Range(0f, 100f) <= goldTilePorcent)
		{
			tile.SetGoldTile(true);
		}
		// Adding tiles in creation order keeps casesList row-major, because CreateTableauUI loops
		// over rows and then columns.
		casesList.Add(tile);
		selectableDock.AddSelectable(tile.GetSelectable());
		// Taken out of the pool so the next call gets a different tile.
		tilePool.Remove(tile);
		return tile;
	}

	private void InstantiateTile()
	{
		// New tiles receive all their scene references here, once, since pooled tiles are reused
		// across grids.
		TilePicross tile = Instantiate(casePrefab, Vector2.zero, Quaternion.identity, tilePoolParent).GetComponent<TilePicross>();
		tile.Initialise(main, playerInput, navigationCursor, bossDock, artifactManager, sceneTransition, tableauUi, inventoryDock, hpDock, tutorialManager, infoDock);
		AddTileInPool(tile);
	}

	public void AddTileInPool(TilePicross tile)
	{
		// A tile already in the pool is not added again; pooled tiles are reparented and
		// deactivated.
		if (!tilePool.Contains(tile))
		{
			tilePool.Add(tile);
			tile.transform.SetParent(tilePoolParent, true);
			tile.gameObject.SetActive(false);
		}
	}

	public void AutoCrossColumn(int pos)
	{
		int crossCount = 0;
		int row = 0;
		while (row < main.GetDimensions().y)
		{
			// Row-major index of the cell at column pos in this row.
			TilePicross tile = casesList[row * main.GetDimensions().x + pos].GetComponent<TilePicross>();
			// Only cells that are empty in the solution and not yet crossed get a cross. The
			// second SetCross argument is crossCount times GetAutoCrossLength divided by the grid
			// height, so it grows with each cross placed.
			if (!main.GetCase(tile.GetListPos().x, tile.GetListPos().y) && !tile.IsCrossed())
			{
				tile.SetCross(true, crossCount * main.GetAutoCrossLength() / main.GetDimensions().y);
				crossCount++;
			}
			row++;
		}
	}

	public void AutoCrossRow(int pos)
	{
		int crossCount = 0;
		int column = 0;
		while (column < main.GetDimensions().x)
		{
			TilePicross tile = casesList[pos * main.GetDimensions().x + column].GetComponent<TilePicross>();
			// Works as AutoCrossColumn does, with the value scaled by the grid width instead of
			// its height.
			if (!main.GetCase(tile.GetListPos().x, tile.GetListPos().y) && !tile.IsCrossed())
			{
				tile.SetCross(true, crossCount * main.GetAutoCrossLength() / main.GetDimensions().x);
				crossCount++;
			}
			column++;
		}
	}

	public void ResetItemSelectionAlert()
	{
		for (int i = 0; i < casesList.Count; i++)
		{
			casesList[i].GetComponent<TilePicross>().SetItemSelectionAlert(false);
		}
	}

	private void UpdateSizeText(Vector2Int size)
	{
		sizeText.text = $"{size.x}x{size.y}";
	}

	public bool IsThereCrossPlaced()
	{
		foreach (TilePicross tile in casesList)
		{
			if (tile.IsCrossed())
			{
				return true;
			}
		}
		return false;
	}

	public bool IsThereBlockPlaced()
	{
		foreach (TilePicross tile in casesList)
		{
			if (tile.IsBlocked())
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
			Destroy(indiceRow.gameObject);
		}
		foreach (IndicesContainer indiceCol in indiceColList)
		{
			Destroy(indiceCol.gameObject);
		}
		indiceRowList.Clear();
		indiceColList.Clear();
	}

	public void HoverIndices(int x, int y)
	{
		// Highlights only during a puzzle; the reset first clears any previous row and column pair
		// before the hovered cell's clue containers are lit.
		if (main.IsInPuzzle())
		{
			lastIndiceHovered = new Vector2Int(x, y);
			ResetHoverIndices();
			indiceColList[x].HoverIndices(true);
			indiceRowList[y].HoverIndices(true);
		}
	}

	private void ResetHoverIndices()
	{
		foreach (IndicesContainer indiceRow in indiceRowList)
		{
			indiceRow.HoverIndices(false);
		}
		foreach (IndicesContainer indiceCol in indiceColList)
		{
			indiceCol.HoverIndices(false);
		}
	}

	public void SetExternalNavigation(bool active)
	{
		selectableDock.SetSelectableLink(active);
	}

	private IEnumerator ResizeAllButtonChildImage()
	{
		// Each tile is made square, using its height as the side, and its overlay images take that
		// size. The target animator gets twice the size, so a tile 40 high gives 80x80.
		yield return new WaitForEndOfFrame();
		foreach (TilePicross tile in casesList)
		{
			RectTransform tileRect = tile.GetComponent<RectTransform>();
			tileRect.sizeDelta = new Vector2(tileRect.sizeDelta.y, tileRect.sizeDelta.y);
			Vector2 sizeDelta = tileRect.sizeDelta;
			tile.block.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			tile.mark.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			tile.cross.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			tile.top5x5.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			tile.left5x5.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			tile.targetAnimator.GetComponent<RectTransform>().sizeDelta = sizeDelta * 2f;
			tile.tileFireAnimator.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			tile.goldImage.GetComponent<RectTransform>().sizeDelta = sizeDelta;
		}
	}

	public IEnumerator SetIndices(TableauClass tableau)
	{
		// Two end-of-frame waits come before tile positions and sizes are read below, after the
		// tiles placed by CreateTableauUI.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		DeleteAllIndices();
		// Clues are 25 units thick for tiles narrower than 16, else 32. Margins scale with tile
		// width, so a tile 50 wide uses 0.5 times each margin field.
		float clueThickness = casesList[0].GetComponent<RectTransform>().sizeDelta.x < 16f ? 25 : 32;
		float marginScale = casesList[0].GetComponent<RectTransform>().sizeDelta.x / 100f;
		Vector2Int dimensions = tableau.GetDimensions();
		bool areIndicesInverted = false;
		bool jesterizeIndice = false;
		bool shadowizeIndice = false;
		// Boss effects apply only while the boss dock is active and the boss undefeated. The Ash
		// node inverts clues so they count empty runs, while Jester and Shadow alter how the clues
		// are shown.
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
			// Each column clue is placed above its first-row tile, offset by the scaled vertical
			// margin.
			GameObject columnClue = Instantiate(indiceVPrefab, (Vector2)casesList[i].transform.position + Vector2.up * marginScale * indiceVMargin, Quaternion.identity, indiceVParent.transform);
			columnClue.GetComponent<RectTransform>().sizeDelta = new Vector2(clueThickness, columnClue.GetComponent<RectTransform>().sizeDelta.y);
			IndicesContainer columnIndices = columnClue.GetComponent<IndicesContainer>();
			columnIndices.CreateIndicesWithString(tableau.GetIndices(false, i, areIndicesInverted), i, dimensions, areIndicesInverted);
			columnIndices.JesterizeIndices(jesterizeIndice);
			if (shadowizeIndice)
			{
				columnIndices.ShadowizeIndices();
			}
			indiceColList.Add(columnIndices);
		}
		for (int j = 0; j < tableau.GetDimensions().y; j++)
		{
			// Each row clue is placed left of the first tile of its row, at index j * width,
			// offset by the scaled horizontal margin.
			GameObject rowClue = Instantiate(indiceHPrefab, (Vector2)casesList[j * dimensions.x].transform.position + Vector2.left * marginScale * indiceHMargin, Quaternion.identity, indiceHParent.transform);
			rowClue.GetComponent<RectTransform>().sizeDelta = new Vector2(rowClue.GetComponent<RectTransform>().sizeDelta.x, clueThickness);
			IndicesContainer rowIndices = rowClue.GetComponent<IndicesContainer>();
			rowIndices.CreateIndicesWithString(tableau.GetIndices(true, j, areIndicesInverted), j, dimensions, areIndicesInverted);
			rowIndices.JesterizeIndices(jesterizeIndice);
			if (shadowizeIndice)
			{
				rowIndices.ShadowizeIndices();
			}
			indiceRowList.Add(rowIndices);
		}
		// Against the Harpy boss, row clues start hidden unless the game has ended; column clues
		// stay visible.
		if (bossDock.IsBossDockActive() && bossDock.GetCurrentBossNode() == MNSO_Harpy && !bossDock.IsDefeated() && !main.IsGameEnd())
		{
			HideAllIndices(true, false);
		}
	}

	public void HideAllIndices(bool row, bool col)
	{
		if (row)
		{
			for (int i = 0; i < indiceRowList.Count; i++)
			{
				indiceRowList[i].HideAllIndices(true);
			}
		}
		if (col)
		{
			for (int j = 0; j < indiceColList.Count; j++)
			{
				indiceColList[j].HideAllIndices(true);
			}
		}
	}

	public List<TilePicross> GetHuntCasesList(bool isHunt)
	{
		// Collects every tile that is a hunt tile or is not filled.
		List<TilePicross> huntCases = new List<TilePicross>();
		for (int i = 0; i < casesList.Count; i++)
		{
			TilePicross tile = casesList[i];
			if (casesList[i].IsHunt())
			{
				huntCases.Add(tile);
			}
			else if (!casesList[i].IsFilled())
			{
				huntCases.Add(tile);
			}
		}
		return huntCases;
	}

	public void UnhideAllIndices(bool row, bool col)
	{
		if (row)
		{
			for (int i = 0; i < indiceRowList.Count; i++)
			{
				indiceRowList[i].HideAllIndices(false);
			}
		}
		if (col)
		{
			for (int j = 0; j < indiceColList.Count; j++)
			{
				indiceColList[j].HideAllIndices(false);
			}
		}
	}

	public void CheckIndicesCorrect(TableauClass solutionTableau, Vector2Int pos)
	{
		// Builds the row through pos as two strings, the solution as 1/0 and the player's state as
		// 1 for a block, 2 for a cross and 0 for empty. The row and column containers then use
		// these to grey their clues.
		string playerLine = "";
		string solutionLine = "";
		for (int i = 0; i < solutionTableau.GetDimensions().x; i++)
		{
			solutionLine += (solutionTableau.GetCase(i, pos.y) ? 1 : 0);
			if (casesList[i + solutionTableau.GetDimensions().x * pos.y].GetComponent<TilePicross>().block.activeSelf)
			{
				playerLine += "1";
			}
			else if (casesList[i + solutionTableau.GetDimensions().x * pos.y].GetComponent<TilePicross>().cross.activeSelf)
			{
				playerLine += "2";
			}
			else
			{
				playerLine += "0";
			}
		}
		// The column is checked only when a row container exists for pos.y, which means SetIndices
		// has already filled the lists.
		if (indiceRowList.Count - 1 >= pos.y)
		{
			indiceRowList[pos.y].CheckIndiceToGrey(playerLine, solutionLine);
			playerLine = "";
			solutionLine = "";
			for (int j = 0; j < solutionTableau.GetDimensions().y; j++)
			{
				solutionLine += (solutionTableau.GetCase(pos.x, j) ? 1 : 0);
				if (casesList[pos.x + solutionTableau.GetDimensions().x * j].GetComponent<TilePicross>().block.activeSelf)
				{
					playerLine += "1";
				}
				else if (casesList[pos.x + solutionTableau.GetDimensions().x * j].GetComponent<TilePicross>().cross.activeSelf)
				{
					playerLine += "2";
				}
				else
				{
					playerLine += "0";
				}
			}
			indiceColList[pos.x].CheckIndiceToGrey(playerLine, solutionLine);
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
			// Unity's Destroy takes effect at the end of the frame, so the tile can still be
			// handled by ReleaseInPool just after its row is marked.
			Destroy(casesList[i].transform.parent.gameObject);
			casesList[i].ReleaseInPool();
		}
		casesList.Clear();
		// The dock is emptied so the next CreateTableauUI registers the new tiles from scratch.
		selectableDock.ResetSelectable();
	}
}

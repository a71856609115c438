/*
 * Indexes puzzle textures under a Resources folder by difficulty. A texture's difficulty is the
 * first entry in difficultyClampArray whose size list holds its exact width and height; textures
 * matching no entry are skipped. Awake builds one list per difficulty and caches every matched
 * texture. GetRandomPuzzle picks uniformly from the chosen list and is served from that cache
 * before any fresh load.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
internal class PuzzleEntry
{
    /// <summary>
    /// Used both as the cache key and as the path handed to Resources.Load when the cache misses.
    /// </summary>
    public string resourcePath;
    public PuzzleEntry(string path) { resourcePath = path; }
}

public class PuzzleFileManager : MonoBehaviour
{
    [Header("Resources")]
    [SerializeField] private string pngDirectoryPath;

    [Header("Difficulty Settings")]
    [SerializeField] private DifficultyArray[] difficultyClampArray;
    private List<PuzzleList> puzzlesByDifficulty = new List<PuzzleList>();
    private Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D>();

    private void Awake()
    {
        BuildIndex();
    }

    public Texture2D GetRandomPuzzle(int difficulty)
    {
        // An out-of-range difficulty logs an error and returns null, as does a difficulty with no
        // puzzles.
        if (difficulty < 0 || difficulty >= puzzlesByDifficulty.Count)
        {
            Debug.LogError($"Difficulty invalide : {difficulty}");
            return null;
        }

        PuzzleList list = puzzlesByDifficulty[difficulty];
        if (list.entries.Count == 0)
        {
            Debug.LogError($"Aucun puzzle pour la difficulté : {difficulty}");
            return null;
        }

        // Integer Random.Range excludes the upper bound, so the index runs from 0 to Count-1.
        PuzzleEntry entry = list.entries[Random.Range(0, list.entries.Count)];

        return LoadTexture(entry.resourcePath);
    }

    public void ClearCache() { textureCache.Clear(); }

    public Vector2Int[] GetPuzzleDifficultySizeArray(int difficulty)
    {
        // A difficulty at or past the array length yields a single zero size instead of throwing.
        if (difficulty >= difficultyClampArray.Length)
            return new Vector2Int[] { Vector2Int.zero };

        return difficultyClampArray[difficulty].sizeArray;
    }

    #region Loading & Indexing
    // Détermine la difficulté d’une texture à partir de ses dimensions
    public int DetermineDifficulty(Texture2D tex)
    {
        Vector2Int size = new Vector2Int(tex.width, tex.height);

        for(int i = 0; i < difficultyClampArray.Length; i++)
        {
            // Order matters: a size listed under two entries resolves to the lower index, e.g.
            // 10x10 listed in entries 0 and 1 gives 0.
            if (System.Array.Exists(difficultyClampArray[i].sizeArray, s => s == size))
                return i;
        }

        return -1;
    }

    // Construit l’index des textures par difficulté
    private void BuildIndex()
    {
        // Cleared first so rebuilding does not append a second set of lists.
        puzzlesByDifficulty.Clear();

        // One list per difficulty entry keeps each list index equal to its difficulty index.
        for (int i = 0; i < difficultyClampArray.Length; i++)
            puzzlesByDifficulty.Add(new PuzzleList());

        LoadAllTexturesRecursive("PicrossPNG");
    }

    void LoadAllTexturesRecursive(string path)
    {
        // Charger toutes les textures dans ce dossier et ses sous-dossiers
        Texture2D[] allTextures = Resources.LoadAll<Texture2D>(path);

        foreach (Texture2D tex in allTextures)
        {
            int difficulty = DetermineDifficulty(tex);

            if (difficulty >= 0)
            {
                // The path is folder plus texture name, so it assumes texture names are unique
                // within the folder and its subfolders. A texture from a subfolder cannot be loaded
                // by that path, so the loaded texture is cached under it.
                string resourcePath = path + "/" + tex.name; // chemin complet pour Resources.Load
                puzzlesByDifficulty[difficulty].entries.Add(new PuzzleEntry(resourcePath));
                textureCache[resourcePath] = tex;
            }
        }
    }

    private int CountAllPuzzles()
    {
        int total = 0;
        foreach (var list in puzzlesByDifficulty)
            total += list.entries.Count;
        return total;
    }

    private Texture2D LoadTexture(string resourcePath)
    {
        // The cache is checked first; after ClearCache every request falls through to
        // Resources.Load with the stored path.
        if (textureCache.TryGetValue(resourcePath, out Texture2D cached))
            return cached;

        Texture2D tex = Resources.Load<Texture2D>(resourcePath);
        if (tex == null)
        {
            // A failed load logs and returns null without caching, so each later request tries
            // again.
            Debug.LogError($"Impossible de charger la texture : {resourcePath}");
            return null;
        }

        // Cache
        textureCache.Add(resourcePath, tex);
        return tex;
    }

    #endregion
}

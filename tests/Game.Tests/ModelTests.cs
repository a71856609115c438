/*
 * Checks how PuzzleFileManager sorts puzzle images by size into difficulties. Each test builds the
 * manager on an inactive object, injects a table of allowed sizes per difficulty, then activates
 * the object so the table is set before the component comes alive. A seeded random then draws many
 * puzzles per difficulty. The first test expects the drawn names to match, one for one, the
 * difficulty whose sizes hold each file's Name_WxH size; the second copies an image into a
 * subfolder and expects it among the draws.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

public class ModelTests : EngineTest
{
    /// <summary>
    /// Wraps size pairs into one difficulty's allowed sizes.
    /// </summary>
    private static DifficultyArray Sizes(params (int x, int y)[] sizes)
    {
        return new DifficultyArray { sizeArray = sizes.Select(s => new Vector2Int(s.x, s.y)).ToArray() };
    }

    [Fact]
    public void PuzzlesGoToTheDifficultyHoldingTheirSize()
    {
        DifficultyArray[] table =
        {
            Sizes((5, 5)),
            Sizes((5, 10), (10, 5)),
            Sizes((10, 10), (15, 10), (10, 15)),
            Sizes((15, 15)),
        };
        GameObject go = SceneKit.Obj("PuzzleFileManager", null);
        go.SetActive(false);
        PuzzleFileManager manager = SceneKit.Add<PuzzleFileManager>(go);
        SceneKit.Set(manager, "difficultyClampArray", table);
        go.SetActive(true);

        // The PNGs are named Name_WxH; the 20x20 ones fit no difficulty here.
        string[] files = Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Resources", "PicrossPNG"), "*.png");
        Dictionary<string, int> expected = new Dictionary<string, int>();
        foreach (string file in files)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            // For "Heart_20x20" the text after the last underscore, "20x20", splits into [20, 20].
            int[] size = name.Substring(name.LastIndexOf('_') + 1).Split('x').Select(int.Parse).ToArray();
            // FindIndex gives -1 when no difficulty lists the size, so such files are left out of
            // expected.
            int difficulty = System.Array.FindIndex(table, d => d.sizeArray.Contains(new Vector2Int(size[0], size[1])));
            if (difficulty >= 0)
            {
                expected[name] = difficulty;
            }
        }
        // At least one file must fit no difficulty, so the test also covers sizes being skipped.
        Assert.True(expected.Count < files.Length);

        // The fixed seed makes the 100 draws per difficulty repeatable; equal sorted pairs require
        // every fitting puzzle drawn at least once and none under a wrong difficulty.
        Random.InitState(3);
        Dictionary<string, int> drawn = new Dictionary<string, int>();
        for (int difficulty = 0; difficulty < table.Length; difficulty++)
        {
            for (int draw = 0; draw < 100; draw++)
            {
                drawn[manager.GetRandomPuzzle(difficulty).name] = difficulty;
            }
        }
        Assert.Equal(expected.OrderBy(e => e.Key), drawn.OrderBy(e => e.Key));
    }

    [Fact]
    public void APuzzleInASubfolderIsDrawnToo()
    {
        string folder = Path.Combine(System.AppContext.BaseDirectory, "Resources", "PicrossPNG", "Nested");
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(folder, "..", "Heart_20x20.png"), Path.Combine(folder, "NestedHeart_20x20.png"), true);
        try
        {
            GameObject go = SceneKit.Obj("PuzzleFileManager", null);
            go.SetActive(false);
            PuzzleFileManager manager = SceneKit.Add<PuzzleFileManager>(go);
            SceneKit.Set(manager, "difficultyClampArray", new[] { Sizes((20, 20)) });
            go.SetActive(true);

            Random.InitState(3);
            // The ?. keeps a null draw from throwing, so a missing puzzle fails only the Contains
            // check.
            Assert.Contains("NestedHeart_20x20", Enumerable.Range(0, 50).Select(_ => manager.GetRandomPuzzle(0)?.name));
        }
        finally
        {
            // Deletes the subfolder even when the assertion fails, so the copy does not reach
            // later tests' file lists.
            Directory.Delete(folder, true);
        }
    }
}

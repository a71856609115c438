using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

public class DataTests : EngineTest
{
    [Fact]
    public void TheGameLoadsItsArtifactsItemsPuzzlesAndPlacesWithLocalizedNames()
    {
        StartMainScene();
        List<ArtifactSO> artifacts = Object.FindFirstObjectByType<ArtifactManager>().GetAllDropableArtifacts();
        ItemSO[] items = Object.FindFirstObjectByType<InventoryDock>().GetAllItemSO();
        NodeMap nodeMap = Object.FindFirstObjectByType<NodeMap>();
        List<MapNodeSO> puzzlePlaces = (List<MapNodeSO>)SceneKit.Get(nodeMap, "MNSO_Picross_List");
        List<MapNodeSO> extraPlaces = (List<MapNodeSO>)SceneKit.Get(nodeMap, "MNSO_ExtraRandomPlacesList");

        Assert.NotEmpty(artifacts);
        Assert.NotEmpty(items);
        Assert.NotEmpty(extraPlaces);
        Assert.All(artifacts, a => Assert.DoesNotContain("ID_", a.GetName()));
        Assert.All(items, i => Assert.DoesNotContain("ID_", i.GetName()));
        Assert.All(extraPlaces, p => Assert.DoesNotContain("ID_", p.nodeName.GetLocalizedString()));
        PuzzleFileManager puzzles = Object.FindFirstObjectByType<PuzzleFileManager>();
        for (int difficulty = 0; difficulty < puzzlePlaces.Count; difficulty++)
        {
            Assert.NotNull(puzzles.GetRandomPuzzle(difficulty));
        }
    }
}

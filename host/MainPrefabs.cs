/*
 * Builds the shared prefabs of the Main scene through SceneKit and keeps each one in a public
 * static field for the scene builders to read, so Build must run before any of those fields is
 * used. Each prefab's components are created first, and their private fields are then filled by
 * name with SceneKit.Set. At the end, each prefab is passed to AutoWire on its own, which fills
 * only the references still empty. Gamepad input reaches Tile, Artifact and Item through a
 * SelectableCall whose manual handler flags are switched on.
 */
using EasyTextEffects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The shared prefabs of the "Main" scene, built once per scene build under SceneKit's prefab
    /// root. Sizes are world units (the tiles of a grid stand one tile apart).
    /// </summary>
    public static class MainPrefabs
    {
        /// <summary>
        /// These fields are null until Build runs, and each call to Build assigns them again.
        /// </summary>
        public static GameObject Tile;
        public static GameObject Row;
        public static GameObject IndiceH;
        public static GameObject IndiceV;
        public static GameObject IndicePart;
        public static GameObject MapNode;
        public static GameObject Path;
        public static GameObject Artifact;
        public static GameObject ArtifactCount;
        public static GameObject ArtifactSlot;
        public static GameObject Item;
        public static GameObject DamageText;
        public static GameObject InventoryCase;
        public static GameObject ArtifactCountVFX;

        public static void Build()
        {
            Tile = SceneKit.Prefab("Tile", typeof(Button), typeof(Image), typeof(Animator), typeof(TilePicross), typeof(SelectableCall), typeof(SelectableColorByScheme));
            TilePicross tile = Tile.GetComponent<TilePicross>();
            // Gamepad focus on a tile is the pointer over it (its Button would take the calls otherwise).
            SelectableCall focusCall = Tile.GetComponent<SelectableCall>();
            // The SelectableCall forwards to TilePicross, so the flags below decide which pointer
            // events it relays by hand.
            SceneKit.Set(focusCall, "monoBehaviourInterface", tile);
            SceneKit.Set(focusCall, "manualEnterHandler", true);
            SceneKit.Set(focusCall, "manualExitHandler", true);
            // Both delay ranges are stored as Vector2 pairs; TilePicross reads them at run time.
            SceneKit.Set(tile, "goldDelayRange", new Vector2(10f, 20f));
            SceneKit.Set(tile, "huntDelayRange", new Vector2(10f, 15f));

            // Each row places its tiles side by side; TableauUIManager sizes the row.
            Row = SceneKit.Prefab("Row", typeof(HorizontalLayoutGroup));
            HorizontalLayoutGroup row = Row.GetComponent<HorizontalLayoutGroup>();
            row.childControlWidth = true;
            row.childControlHeight = true;

            // IndicePart must be built before the IndicesContainer calls below, since that helper
            // reads this field; if it ran first, indicePartPrefab would be null.
            IndicePart = SceneKit.Prefab("Indice", typeof(TextMeshProUGUI), typeof(TextEffect), typeof(Indice));
            SceneKit.Set(IndicePart.GetComponent<Indice>(), "textMeshProUGUI", IndicePart.GetComponent<TextMeshProUGUI>());
            SceneKit.Set(IndicePart.GetComponent<Indice>(), "textEffect", IndicePart.GetComponent<TextEffect>());
            // This assigns a new list, so the TextEffect keeps only this one manually triggered
            // entry.
            SceneKit.Set(IndicePart.GetComponent<TextEffect>(), "effects", new System.Collections.Generic.List<TextEffectEntry>
            {
                new TextEffectEntry { tag = "Indices_Jester", effectType = TextEffectType.Global, triggerWhen = TextEffectEntry.TriggerWhen.Manual },
            });
            // The overlay starts hidden; GridView shows a clue as "?" only while this object is
            // active.
            GameObject hide = SceneKit.Obj("Hide", IndicePart.transform, typeof(Image));
            hide.SetActive(false);
            SceneKit.Set(IndicePart.GetComponent<Indice>(), "hideGO", hide);

            // A row's clues lie along x, a column's along y: IndicesContainer tells them apart by size
            // once TableauUIManager has set the short side (25 or 32).
            IndiceH = IndicesContainer("RowClues", new Vector2(100f, 1f));
            IndiceV = IndicesContainer("ColumnClues", new Vector2(1f, 100f));

            // At 0.5 by 0.5, a map node spans half the one-unit gap between tiles.
            MapNode = SceneKit.Prefab("MapNode", typeof(Button), typeof(Image), typeof(Animator), typeof(MapNodeButton));
            ((RectTransform)MapNode.transform).sizeDelta = new Vector2(0.5f, 0.5f);
            Path = SceneKit.Prefab("Path", typeof(LineRenderer));

            ArtifactCount = SceneKit.Prefab("ArtifactCount", typeof(Image), typeof(ArtifactCount));
            ((RectTransform)ArtifactCount.transform).sizeDelta = new Vector2(0.5f, 0.5f);
            ArtifactSlot = SceneKit.Prefab("ArtifactSlot");
            ((RectTransform)ArtifactSlot.transform).sizeDelta = new Vector2(0.5f, 0.5f);

            Artifact = SceneKit.Prefab("Artifact", typeof(Button), typeof(Image), typeof(Artifact), typeof(SelectableCall));
            ((RectTransform)Artifact.transform).sizeDelta = new Vector2(0.5f, 0.5f);
            Artifact artifact = Artifact.GetComponent<Artifact>();
            // Gamepad focus shows the artifact's info, and Submit takes it, as the pointer does.
            SelectableCall artifactCall = Artifact.GetComponent<SelectableCall>();
            SceneKit.Set(artifactCall, "monoBehaviourInterface", artifact);
            SceneKit.Set(artifactCall, "manualEnterHandler", true);
            SceneKit.Set(artifactCall, "manualExitHandler", true);
            SceneKit.Set(artifactCall, "manualDownHandler", true);
            TextMeshProUGUI newText = SceneKit.Text("NewText", Artifact.transform, "New");
            SceneKit.Set(artifact, "newTextGO", newText.gameObject);
            SceneKit.Set(artifact, "newText", newText);
            SceneKit.Set(artifact, "artifactCountPrefab", ArtifactCount);
            SceneKit.Set(artifact, "valueColor", new Color(1f, 0.8f, 0.2f));
            // Four colors in this order: white, green, blue, orange.
            SceneKit.Set(artifact, "rarityColor", new[] { Color.white, Color.green, new Color(0.3f, 0.5f, 1f), new Color(1f, 0.6f, 0f) });

            Item = SceneKit.Prefab("Item", typeof(Button), typeof(Image), typeof(InventoryItem), typeof(SelectableCall));
            ((RectTransform)Item.transform).sizeDelta = new Vector2(0.6f, 0.6f);
            // Gamepad focus and Submit/X reach the item as the pointer does (its Button would take the calls otherwise).
            SelectableCall itemCall = Item.GetComponent<SelectableCall>();
            SceneKit.Set(itemCall, "monoBehaviourInterface", Item.GetComponent<InventoryItem>());
            // Unlike Artifact, Item also turns on the up handler, so the item receives both the
            // press and the release.
            foreach (string handler in new[] { "manualEnterHandler", "manualExitHandler", "manualDownHandler", "manualUpHandler" })
            {
                SceneKit.Set(itemCall, handler, true);
            }

            DamageText = SceneKit.Prefab("DamageText", typeof(TextMeshProUGUI), typeof(DamageText));

            InventoryCase = SceneKit.Prefab("InventoryCase", typeof(Button), typeof(Image), typeof(SelectableDock), typeof(InventoryCase));
            ((RectTransform)InventoryCase.transform).sizeDelta = new Vector2(0.7f, 0.7f);
            // The case's dock is set by hand to its own SelectableDock, on the same object.
            SceneKit.Set(InventoryCase.GetComponent<InventoryCase>(), "selectableDock", InventoryCase.GetComponent<SelectableDock>());

            ArtifactCountVFX = SceneKit.Prefab("ArtifactCountVFX", typeof(ParticleSystem));
            SceneKit.Obj("Sparks", ArtifactCountVFX.transform, typeof(ParticleSystem));

            // Each prefab is wired on its own, with itself as prefabRoot. A missing game component
            // is looked for only inside that prefab, and if none is found it gets a new child,
            // never a link to a scene object.
            foreach (GameObject prefab in new[] { Tile, Row, IndicePart, IndiceH, IndiceV, MapNode, Path, ArtifactCount, ArtifactSlot, Artifact, Item, DamageText, InventoryCase, ArtifactCountVFX })
            {
                AutoWire.Wire(new[] { prefab }, true);
            }
        }

        /// <summary>
        /// The long side of 100 lies along the clue direction and the short side starts at 1;
        /// TableauUIManager later sets the short side, which is how IndicesContainer tells rows
        /// from columns.
        /// </summary>
        private static GameObject IndicesContainer(string name, Vector2 size)
        {
            GameObject container = SceneKit.Prefab(name, typeof(IndicesContainer));
            ((RectTransform)container.transform).sizeDelta = size;
            SceneKit.Set(container.GetComponent<IndicesContainer>(), "indicePartPrefab", IndicePart);
            return container;
        }
    }
}

/*
 * Builds the template GameObjects that the menu's scripts instantiate. Artifact, Item and MapNode
 * go through Cell, which pairs an Image, a Selectable and the given behaviour with a
 * SelectableCall pointed at that behaviour. Artifact, Item, MapNode and Lock then hand that
 * behaviour its child objects and values, and Wired runs AutoWire.Wire on the finished object.
 * Image and TextReward only create the bare object and skip the wiring.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>The prefabs the "Menu" scene's scripts Instantiate: reward and collection cells, nodes, locks.</summary>
    public static class MenuPrefabs
    {
        public static GameObject Artifact()
        {
            GameObject go = Cell("Artifact", typeof(Artifact));
            // The same "New" label is handed over twice: as the GameObject to switch on and off,
            // and as its text component.
            TextMeshProUGUI newText = SceneKit.Text("NewText", go.transform, "New");
            Artifact artifact = go.GetComponent<Artifact>();
            SceneKit.Set(artifact, "extraCopiesText", SceneKit.Text("CopiesText", go.transform));
            SceneKit.Set(artifact, "extraCopiesShade", SceneKit.Obj<Image>("CopiesShade", go.transform));
            SceneKit.Set(artifact, "newTextGO", newText.gameObject);
            SceneKit.Set(artifact, "newText", newText);
            SceneKit.Set(artifact, "valueColor", new Color(1f, 0.8f, 0.2f));
            return Wired(go);
        }

        public static GameObject Item()
        {
            GameObject go = Cell("Item", typeof(InventoryItem));
            SceneKit.Set(go.GetComponent<InventoryItem>(), "newTextGO", SceneKit.Text("NewText", go.transform, "New").gameObject);
            return Wired(go);
        }

        /// <summary>A place or boss cell of the collection.</summary>
        public static GameObject MapNode(string name, bool isBoss)
        {
            GameObject go = Cell(name, typeof(MapNodeCollection));
            SceneKit.Set(go.GetComponent<MapNodeCollection>(), "isBoss", isBoss);
            return Wired(go);
        }

        /// <summary>The lock laid over a locked collection cell; its fill shows the unlock progress.</summary>
        public static GameObject Lock()
        {
            // The lock is a plain Image plus LockCollection with no Selectable, so it cannot take
            // gamepad focus itself.
            GameObject go = SceneKit.Prefab("Lock", typeof(Image), typeof(LockCollection));
            SceneKit.Set(go.GetComponent<LockCollection>(), "lockFill", SceneKit.Obj<Image>("LockFill", go.transform));
            return Wired(go);
        }

        public static GameObject Image(string name)
        {
            // 2 by 2 units, an eighth of the 16-unit cells that Cell makes.
            GameObject go = SceneKit.Prefab(name, typeof(Image));
            ((RectTransform)go.transform).sizeDelta = Vector2.one * 2;
            return go;
        }

        public static GameObject TextReward()
        {
            return SceneKit.Prefab("TextReward", typeof(TextMeshProUGUI));
        }

        private static GameObject Cell(string name, System.Type type)
        {
            GameObject go = SceneKit.Prefab(name, typeof(Image), typeof(Selectable), type, typeof(SelectableCall));
            ((RectTransform)go.transform).sizeDelta = Vector2.one * 16;
            // Gamepad focus shows the entry's info, as the pointer does.
            SelectableCall focusCall = go.GetComponent<SelectableCall>();
            // The SelectableCall is given the cell's own component of the passed type, so its
            // calls reach that cell's Artifact, InventoryItem or MapNodeCollection.
            SceneKit.Set(focusCall, "monoBehaviourInterface", go.GetComponent(type));
            SceneKit.Set(focusCall, "manualEnterHandler", true);
            SceneKit.Set(focusCall, "manualExitHandler", true);
            return go;
        }

        private static GameObject Wired(GameObject go)
        {
            // Each prefab is wired on its own, as a one-object array, before a scene script
            // receives it.
            AutoWire.Wire(new[] { go }, true);
            return go;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The host's part of Unity: sets the save folder, builds the scenes, steps frames and plays the
    /// player's typed commands through the EventSystem and the input devices.
    /// </summary>
    public class Shell
    {
        public const string Help = "commands: click <object|cell:x,y|\"name with spaces\"|slider@0.4> [left|right|middle] | down <object> [button] | up [button] | "
            + "drag <from> <to> [button] | hover <object> | action <name> | hold <action> | release <action> | gamepad | mouse | move <up|down|left|right> | "
            + "wait <seconds> | frames <n> | show | list [text] | quit";

        private readonly TextWriter output;

        public Shell(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>Fresh engine, the save folder, a seeded Random and the game's scenes; loads "Menu".</summary>
        public static void Start(string saveFolder, int seed = 1)
        {
            Engine.Reset();
            PointerInput.Reset();
            Directory.CreateDirectory(saveFolder);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saveFolder);
            // A fixed seed makes Random.Range give the same choices each run, such as the shop's
            // stands, when the same commands are played.
            UnityEngine.Random.InitState(seed);
            SceneBuilders.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
            Engine.Step(2);
        }

        /// <summary>Runs one command line; false when the player quits.</summary>
        public bool Run(string line)
        {
            string[] words = Words(line);
            // A blank line does nothing and keeps the loop running.
            if (words.Length == 0)
            {
                return true;
            }
            // A missing argument is null: buttons then default to left, wait to one second and
            // frames to one, while Find refuses it with ArgumentException.
            string arg1 = words.Length > 1 ? words[1] : null;
            string arg2 = words.Length > 2 ? words[2] : null;
            switch (words[0].ToLowerInvariant())
            {
                case "click":
                    Click(Find(arg1), ParseButton(arg2));
                    break;
                case "down":
                    Down(Find(arg1), ParseButton(arg2));
                    break;
                case "up":
                    Up(ParseButton(arg1));
                    break;
                case "drag":
                    Drag(Find(arg1), Find(arg2), ParseButton(words.Length > 3 ? words[3] : null));
                    break;
                case "hover":
                    Hover(Find(arg1));
                    Engine.Step();
                    break;
                case "action":
                    PressAction(arg1);
                    break;
                case "hold":
                    HoldAction(arg1, true);
                    break;
                case "release":
                    HoldAction(arg1, false);
                    break;
                case "gamepad":
                    SwitchScheme("Gamepad");
                    break;
                case "mouse":
                    SwitchScheme("Keyboard&Mouse");
                    break;
                case "move":
                    Move(arg1);
                    break;
                case "wait":
                    // Invariant culture, so "0.5" means half a second whatever the machine's
                    // locale.
                    Engine.Advance(float.Parse(arg1 ?? "1", CultureInfo.InvariantCulture));
                    break;
                case "frames":
                    Engine.Step(int.Parse(arg1 ?? "1"));
                    break;
                case "show":
                    output.Write(Screen());
                    break;
                case "list":
                    output.Write(List(arg1));
                    break;
                case "quit":
                case "exit":
                    return false;
                default:
                    output.WriteLine(Help);
                    break;
            }
            // A game that asked to quit during the command ends the loop too.
            return !Application.quitRequested;
        }

        /// <summary>Splits a line on spaces; "double quotes" keep a name with spaces whole.</summary>
        private static string[] Words(string line)
        {
            List<string> words = new List<string>();
            // After splitting on quotes, the odd pieces were inside quotes: click "Crystal Orb"
            // right gives click, Crystal Orb, right. An unclosed quote runs to the line's end, and
            // "" yields an empty word.
            string[] parts = line.Trim().Split('"');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i % 2 == 1)
                {
                    words.Add(parts[i]);
                }
                else
                {
                    words.AddRange(parts[i].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
            }
            return words.ToArray();
        }

        private static PointerEventData.InputButton ParseButton(string word)
        {
            // Any word other than right or middle, or none, means left.
            switch ((word ?? "left").ToLowerInvariant())
            {
                case "right":
                    return PointerEventData.InputButton.Right;
                case "middle":
                    return PointerEventData.InputButton.Middle;
                default:
                    return PointerEventData.InputButton.Left;
            }
        }

        private static ButtonControl MouseButton(PointerEventData.InputButton button)
        {
            switch (button)
            {
                case PointerEventData.InputButton.Right:
                    return Mouse.current.rightButton;
                case PointerEventData.InputButton.Middle:
                    return Mouse.current.middleButton;
                default:
                    return Mouse.current.leftButton;
            }
        }

        /// <summary>
        /// Set by Find from an "@" suffix and cleared by the next Hover, which applies it to
        /// whatever object that Hover targets.
        /// </summary>
        private static float? pointerFraction;

        /// <summary>
        /// An active object by name: "Name", "Parent/Name" (a path's end) or "Name#2" (the third of that
        /// name, in hierarchy order). Objects that handle pointer events come first. "Name@0.4" puts
        /// the pointer at 40 % of the object's width (a slider).
        /// </summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("an object name is needed");
            }
            int at = name.LastIndexOf('@');
            // Only the last '@' counts, and only when it is not the first character.
            if (at > 0)
            {
                pointerFraction = float.Parse(name.Substring(at + 1), CultureInfo.InvariantCulture);
                name = name.Substring(0, at);
            }
            if (name.StartsWith("cell:"))
            {
                string[] xy = name.Substring(5).Split(',');
                if (xy.Length != 2)
                {
                    throw new ArgumentException("a cell is named cell:x,y");
                }
                return GridView.Cell(int.Parse(xy[0]), int.Parse(xy[1]));
            }
            int index = 0;
            int hash = name.LastIndexOf('#');
            if (hash > 0)
            {
                index = int.Parse(name.Substring(hash + 1));
                name = name.Substring(0, hash);
            }
            // Spaces in names may be left out: "CrystalOrb" finds "Crystal Orb".
            string bare = name.Replace(" ", "");
            // A match is the whole path or its end after a '/', case-sensitive: "Orb" finds
            // "Shelf/Orb" but not "Shelf/Crystal Orb".
            List<GameObject> matches = ActiveObjects().Select(g => (g, path: PathOf(g).Replace(" ", "")))
                .Where(m => m.path == bare || m.path.EndsWith("/" + bare)).Select(m => m.g).ToList();
            List<GameObject> handling = matches.Where(g => g.GetComponents<IEventSystemHandler>().Length > 0).ToList();
            // The index counts among pointer handlers when there are enough of them, else among
            // all matches: with two handlers and one other match, "Name#2" takes the third match
            // in hierarchy order.
            List<GameObject> pool = handling.Count > index ? handling : matches;
            if (pool.Count <= index)
            {
                throw new ArgumentException("no active object named " + name);
            }
            return pool[index];
        }

        private static IEnumerable<GameObject> ActiveObjects()
        {
            // Only root objects, each expanded depth-first; GetComponentsInChildren leaves out
            // inactive objects.
            List<GameObject> roots = Engine.FindAll(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null).ToList();
            foreach (GameObject root in roots)
            {
                foreach (Transform t in root.GetComponentsInChildren<Transform>())
                {
                    yield return t.gameObject;
                }
            }
        }

        private static string PathOf(GameObject go)
        {
            return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
        }

        private static void Hover(GameObject target)
        {
            Vector2 position = target.transform.position;
            if (pointerFraction.HasValue)
            {
                // A fraction needs a RectTransform target; the cast throws otherwise.
                RectTransform rt = (RectTransform)target.transform;
                // Offset from the pivot along the width: pivot 0.5, width 200, fraction 0.4 moves
                // x by (0.4 - 0.5) * 200 = -20.
                position.x += (pointerFraction.Value - rt.pivot.x) * rt.sizeDelta.x;
                pointerFraction = null;
            }
            Mouse.current.position.SetValue(Camera.main.WorldToScreenPoint(position));
            PointerInput.Enter(target);
        }

        public static void Down(GameObject target, PointerEventData.InputButton button)
        {
            Hover(target);
            // The device button is pressed and a frame run before the pointer-down event, so input
            // read in that frame already sees it held.
            MouseButton(button).Press();
            Engine.Step();
            PointerInput.Down(target, button);
            Engine.Step();
        }

        public static void Up(PointerEventData.InputButton button)
        {
            MouseButton(button).Release();
            Engine.Step();
            // Released over the hovered object, or the pressed one if none is hovered; with
            // nothing pressed only the device button goes up.
            if (PointerInput.Pressed != null)
            {
                PointerInput.Up(PointerInput.Hovered ?? PointerInput.Pressed, button);
            }
            Engine.Step();
        }

        public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            Down(target, button);
            Up(button);
        }

        /// <summary>Presses on one object, passes over the objects between in a straight line, releases on the other.</summary>
        public static void Drag(GameObject from, GameObject to, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            Down(from, button);
            Vector2 start = from.transform.position;
            Vector2 end = to.transform.position;
            // Only objects that handle pointer enter can be passed over.
            List<GameObject> candidates = ActiveObjects().Where(g => g.GetComponents<IPointerEnterHandler>().Length > 0).ToList();
            for (int step = 1; step <= 8; step++)
            {
                // Eight evenly spaced points, e.g. step 4 is the midpoint; each hovers the nearest
                // candidate, and one already hovered is not entered again.
                Vector2 point = Vector2.Lerp(start, end, step / 8f);
                GameObject nearest = candidates.OrderBy(g => ((Vector2)g.transform.position - point).sqrMagnitude).FirstOrDefault();
                if (nearest != null && nearest != PointerInput.Hovered)
                {
                    Hover(nearest);
                    Engine.Step();
                }
            }
            // The target is entered last even when it handles no pointer enter.
            Hover(to);
            Engine.Step();
            Up(button);
        }

        public static void PressAction(string actionName)
        {
            InputAction action = Action(actionName);
            action.Press();
            Engine.Step();
            action.Release();
            Engine.Step();
        }

        /// <summary>Holds an action down across the next commands (a gamepad drag: hold Submit, move), or lets it go.</summary>
        public static void HoldAction(string actionName, bool hold)
        {
            InputAction action = Action(actionName);
            if (hold)
            {
                action.Press();
            }
            else
            {
                action.Release();
            }
            Engine.Step();
        }

        /// <summary>The player's input action of that name; a name the actions asset lacks is refused.</summary>
        private static InputAction Action(string actionName)
        {
            try
            {
                // The asset's indexer throws KeyNotFoundException for an unknown name; it is
                // turned into ArgumentException like other bad command words.
                return UnityEngine.Object.FindFirstObjectByType<PlayerInput>().actions[actionName];
            }
            catch (KeyNotFoundException)
            {
                throw new ArgumentException("no action named " + (actionName ?? "(none)") + "; the actions are named in src/Resources/InputActions.json (Submit, Cancel, X, Y, Start...)");
            }
        }

        public static void SwitchScheme(string scheme)
        {
            foreach (PlayerInput playerInput in UnityEngine.Object.FindObjectsByType<PlayerInput>(FindObjectsSortMode.None))
            {
                playerInput.SwitchControlScheme(scheme);
            }
            Engine.Step();
        }

        /// <summary>Moves the gamepad focus: the dpad, for a frame.</summary>
        public static void Move(string direction)
        {
            ButtonControl control;
            // Any word other than up, down or left, or none, moves right.
            switch (direction)
            {
                case "up":
                    control = Gamepad.current.dpad.up;
                    break;
                case "down":
                    control = Gamepad.current.dpad.down;
                    break;
                case "left":
                    control = Gamepad.current.dpad.left;
                    break;
                default:
                    control = Gamepad.current.dpad.right;
                    break;
            }
            // Held for exactly one frame, so an action bound to the dpad triggers once per move.
            control.Press();
            Engine.Step();
            control.Release();
            Engine.Step();
        }

        /// <summary>What the screen shows: the active texts on screen, then the puzzle grid if one is up.</summary>
        public static string Screen()
        {
            StringWriter w = new StringWriter();
            foreach (TMP_Text text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
            {
                // Clues are drawn with the grid below.
                if (text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text) && text.GetComponentInParent<Indice>() == null
                    && StaticUIMethods.IsOnScreen(text.gameObject))
                {
                    // Line breaks become " | " so each text stays on one output line.
                    w.WriteLine(text.gameObject.name + ": " + text.text.Replace("\n", " | "));
                }
            }
            foreach (Toggle toggle in UnityEngine.Object.FindObjectsByType<Toggle>(FindObjectsSortMode.None).Where(t => StaticUIMethods.IsOnScreen(t.gameObject)))
            {
                w.WriteLine(toggle.gameObject.name + ": " + (toggle.isOn ? "on" : "off"));
            }
            foreach (Slider slider in UnityEngine.Object.FindObjectsByType<Slider>(FindObjectsSortMode.None).Where(t => StaticUIMethods.IsOnScreen(t.gameObject)))
            {
                // Rounded to a whole number: 7.6 prints as 8.
                w.WriteLine(slider.gameObject.name + ": " + slider.value.ToString("0", CultureInfo.InvariantCulture));
            }
            TableauUIManager tableau = UnityEngine.Object.FindFirstObjectByType<TableauUIManager>();
            if (tableau != null && tableau.casesList.Count > 0 && StaticUIMethods.IsOnScreen(tableau.gameObject))
            {
                w.WriteLine(GridView.Draw(tableau));
            }
            if (UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
            {
                w.WriteLine("focus: " + UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            }
            return w.ToString();
        }

        /// <summary>The active objects that take clicks or hovers, with their paths.</summary>
        public static string List(string filter)
        {
            StringWriter w = new StringWriter();
            foreach (GameObject go in ActiveObjects())
            {
                // The filter is a case-insensitive substring of the full path; no filter lists
                // every handler.
                if (go.GetComponents<IEventSystemHandler>().Length > 0 && (filter == null || PathOf(go).Contains(filter, StringComparison.OrdinalIgnoreCase)))
                {
                    Selectable selectable = go.GetComponent<Selectable>();
                    w.WriteLine(PathOf(go) + (selectable != null && !selectable.IsInteractable() ? " (not interactable)" : ""));
                }
            }
            return w.ToString();
        }
    }
}

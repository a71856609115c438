using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>Each test starts on a fresh engine with its own empty save folder.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string saveFolder;

    protected EngineTest()
    {
        Engine.Reset();
        PointerInput.Reset();
        saveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(saveFolder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saveFolder);
    }

    /// <summary>
    /// Starts the game and loads "Main" straight from the menu's scene (default class Soldier,
    /// tutorial off), then steps until the floor map takes clicks.
    /// </summary>
    protected void StartMainScene(int seed = 1)
    {
        Shell.Start(saveFolder, seed);
        SceneManager.LoadScene("Main");
        Engine.Step();
        while (!(bool)SceneKit.Get(UnityEngine.Object.FindFirstObjectByType<NodeMap>(), "isGenerationEnd"))
        {
            Engine.Advance(0.25f);
        }
    }

    /// <summary>The typed commands of the start program, as a player enters them.</summary>
    protected Shell shell = new Shell(new StringWriter());

    protected void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.True(shell.Run(line));
        }
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindFirstObjectByType<T>();
    }

    /// <summary>An animator parameter, as its state machine reads it.</summary>
    protected static bool AnimatorFlag(Animator animator, string name)
    {
        return ((Dictionary<string, bool>)SceneKit.Get(animator, "bools")).GetValueOrDefault(name);
    }

    /// <summary>Every gamepad move from an active control on screen keeps the focus where it is or leads to a control on screen.</summary>
    protected static void AssertNoPadMoveLeavesTheScreen()
    {
        foreach (Selectable from in UnityEngine.Object.FindObjectsByType<Selectable>(FindObjectsSortMode.None))
        {
            // A redirect with a target hands the focus on at once: no move starts from it.
            if (!from.IsActive() || !StaticUIMethods.IsOnScreen(from.gameObject)
                || (from.TryGetComponent(out RedirectNavigation redirect) && (Selectable)SceneKit.Get(redirect, "redirectSelectable") != null))
            {
                continue;
            }
            foreach (Selectable to in new[] { from.FindSelectableOnUp(), from.FindSelectableOnDown(), from.FindSelectableOnLeft(), from.FindSelectableOnRight() })
            {
                Assert.True(to == null || !to.IsActive() || StaticUIMethods.IsOnScreen(to.gameObject), from.name + " leads off screen to " + (to == null ? "" : to.name));
            }
        }
    }

    public void Dispose()
    {
        Directory.Delete(saveFolder, true);
    }
}

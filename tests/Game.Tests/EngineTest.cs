using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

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

    public void Dispose()
    {
        Directory.Delete(saveFolder, true);
    }
}

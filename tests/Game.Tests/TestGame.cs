using System;
using System.IO;
using IdleEngine.Modules;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the engine's part for a test through host/Program.cs: a fresh world with its own persistent
/// folder, and frames at 30 per second of game time.
/// </summary>
static class TestGame
{
    public const float FrameTime = 1f / 30f;

    /// <summary>Exceptions the engine logged since the last boot.</summary>
    public static readonly System.Collections.Generic.List<string> Exceptions = new System.Collections.Generic.List<string>();

    static TestGame()
    {
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Exception)
            {
                Exceptions.Add(message + "\n" + stack);
            }
        };
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Creates the game's first object in a fresh world and runs frames until every manager is up
    /// and the save has loaded.
    /// </summary>
    public static GameManager Boot(string folder = null)
    {
        EngineLoop.Reset();
        // A fresh process has no static caches; the game's own relaunch (ClearScene) empties them.
        ReusablePrefabContainer.ClearStatic();
        BottomMenuButton.ClearStatic();
        Exceptions.Clear();
        GameManager game = Program.Open(folder ?? NewFolder());
        RunUntil(() => game.ManagersAwoken == GameManager.ManagersTotal && SaveManager.instance.LoadingFinished);
        // LoadManagers goes on for a few frames after the save load, attaching the game's handlers.
        Frames(10);
        Assert.Empty(Exceptions);
        return game;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Frame(FrameTime);
        }
    }

    public static void Seconds(double seconds)
    {
        Frames((int)Math.Ceiling(seconds / FrameTime));
    }

    public static void RunUntil(Func<bool> done, double maxSeconds = 120)
    {
        for (int i = 0; i < maxSeconds / FrameTime && !done(); i++)
        {
            EngineLoop.Frame(FrameTime);
        }
        Assert.True(done(), "the game did not get there in " + maxSeconds + " s of game time");
    }

}

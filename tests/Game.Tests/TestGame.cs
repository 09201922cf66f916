using System;
using System.IO;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one process-wide world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the engine's part for a test, as host/Program.cs does for a run: a fresh world with its own
/// persistent folder, frames at 30 per second of game time, and taps on the ring.
/// </summary>
static class TestGame
{
    public const float FrameTime = 1f / 30f;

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
        Application.persistentDataPath = folder ?? NewFolder();
        // The engine opens the build's first scene, the loading scene, which holds the game's first objects.
        SceneManager.LoadScene("LoadingScene");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
        RunUntil(() => game.ManagersAwoken == GameManager.ManagersTotal && SaveManager.instance.LoadingFinished);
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

    /// <summary>One tap on the ring, delivered as the engine's input would.</summary>
    public static void Tap()
    {
        ExecuteEvents.ExecuteHierarchy(ClickReceiver.instance.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
    }
}

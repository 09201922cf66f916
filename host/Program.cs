// The start: does the Unity engine's part for the game's scripts. It sets the persistent folder,
// creates the game's first object (GameManager), runs frames at 30 per second of game time,
// delivers the player's taps to the ring's tap receiver as the engine's input would, and lets the
// game save on exit.
//
//   dotnet run --project host -- [folder] [--seconds N] [--taps N]
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        string folder = "./playerdata";
        double seconds = 60;
        double tapsPerSecond = 5;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--seconds")
            {
                seconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
            }
            else if (args[i] == "--taps")
            {
                tapsPerSecond = double.Parse(args[++i], CultureInfo.InvariantCulture);
            }
            else
            {
                folder = args[i];
            }
        }

        Directory.CreateDirectory(folder);
        Application.persistentDataPath = Path.GetFullPath(folder);
        // The engine opens the build's first scene, the loading scene, which holds the game's first objects.
        SceneManager.LoadScene("LoadingScene");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("GameManager").AddComponent<GameManager>();

        double taps = 0;
        int frames = (int)(seconds / FrameTime);
        for (int frame = 0; frame < frames; frame++)
        {
            EngineLoop.Frame(FrameTime);
            for (taps += tapsPerSecond * FrameTime; taps >= 1; taps--)
            {
                ExecuteEvents.ExecuteHierarchy(ClickReceiver.instance.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            }
        }
        EngineLoop.Quit();
        return 0;
    }
}

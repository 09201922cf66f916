// The start: does the Unity engine's part for the game's scripts. It sets the persistent folder,
// creates the game's first object (GameManager), runs frames at 30 per second of game time,
// delivers the player's taps to the ring's tap receiver as the engine's input would, and lets the
// game save on exit.
//
//   dotnet run --project host -- [folder] [--seconds N] [--taps N]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using IdleEngine.Modules;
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

        GameManager game = Open(folder);
        ReportProgress(game);

        bool loggedIn = false;
        double taps = 0;
        int frames = (int)(seconds / FrameTime);
        for (int frame = 0; frame < frames; frame++)
        {
            EngineLoop.Frame(FrameTime);
            if (!loggedIn && BackendManager.instance.loggedIn)
            {
                loggedIn = true;
                Console.WriteLine("Logged in as " + BackendManager.instance.playfabID);
            }
            for (taps += tapsPerSecond * FrameTime; taps >= 1; taps--)
            {
                Tap();
            }
        }
        EngineLoop.Quit();
        Console.WriteLine("Quit at stage " + OpponentManager.instance.Stage + ", match " + OpponentManager.instance.Match + ", cash " + InventoryManager.instance.InventoryOfItem("coin") + "; saved in " + Application.persistentDataPath);
        return 0;
    }

    /// <summary>
    /// Sets the persistent folder and opens the build's first scene, the loading scene, with the
    /// game's first object.
    /// </summary>
    public static GameManager Open(string folder)
    {
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = Path.GetFullPath(folder);
        SceneManager.LoadScene("LoadingScene");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        OpenAudio();
        return new GameObject("GameManager").AddComponent<GameManager>();
    }

    /// <summary>A tap on the ring, delivered to its tap receiver as the engine's input does.</summary>
    public static void Tap()
    {
        ExecuteEvents.ExecuteHierarchy(ClickReceiver.instance.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
    }

    /// <summary>What the loading screen would show, as lines on the console.</summary>
    static void ReportProgress(GameManager game)
    {
        game.OnManagerAwoken += () =>
        {
            if (game.ManagersAwoken == 1)
            {
                Console.WriteLine("Config loaded: " + ConfigManager.instance.MatchesPerStage + " matches a stage, a boss every " + ConfigManager.instance.StagesPerBoss + " stages");
            }
            Console.WriteLine("Managers awoken: " + game.ManagersAwoken + "/" + GameManager.ManagersTotal);
            if (game.ManagersAwoken == GameManager.ManagersTotal)
            {
                SaveManager.instance.OnSaveStateLoadFinished += state => Console.WriteLine("Save loaded: stage " + OpponentManager.instance.Stage + ", cash " + InventoryManager.instance.InventoryOfItem("coin"));
            }
        };
    }

    /// <summary>
    /// The loading scene's sound object, as the scene holds it: its audio sources, and in each
    /// clip list a clip. Scene files and sounds are not here, so the clips are blank.
    /// </summary>
    static void OpenAudio()
    {
        GameObject audio = new GameObject("AudioManager");
        audio.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            audio.AddComponent<AudioSource>();
        }
        AudioManager sounds = audio.AddComponent<AudioManager>();
        foreach (FieldInfo field in typeof(AudioManager).GetFields())
        {
            if (field.FieldType == typeof(List<AudioClip>))
            {
                field.SetValue(sounds, new List<AudioClip> { Resources.Load<AudioClip>("Audio/" + field.Name) });
            }
        }
        audio.SetActive(true);
    }
}

// The host's part: builds the Bootstrap scene and the MainMenu scene in code (scene files are not
// written), runs frames on the engine stand-in and feeds it input read from standard input, a line a
// frame: a key name taps that key, "click NAME" clicks the object of that name, "wait N" runs N frames.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

static class Program
{
    static int Main()
    {
        EngineHost.Reset(Path.Combine(Environment.CurrentDirectory, "save"));
        EngineHost.RegisterScene("Bootstrap", BuildBootstrap);
        EngineHost.RegisterScene("MainMenu", BuildMainMenu);
        EngineHost.LoadScene("Bootstrap");
        EngineHost.Step();

        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) { EngineHost.Step(); continue; }
            if (parts[0] == "wait" && parts.Length == 2 && int.TryParse(parts[1], out int frames))
            {
                for (int i = 0; i < frames && !EngineHost.QuitRequested; i++) EngineHost.Step();
                continue;
            }
            if (parts[0] == "click" && parts.Length == 2)
            {
                var target = GameObject.Find(parts[1]);
                if (target != null) EngineHost.Click(target);
                else Console.WriteLine($"[host] no object named '{parts[1]}'");
            }
            else if (Enum.TryParse(parts[0], true, out KeyCode key)) EngineHost.Tap(key);
            else Console.WriteLine($"[host] unknown input '{line}'");
            EngineHost.Step();
        }
        PlayerPrefs.Save();
        Console.WriteLine(EngineHost.QuitRequested ? "[host] the game quit" : "[host] input ended");
        return 0;
    }

    // The first scene: Bootstrap and the managers that live on with DontDestroyOnLoad.
    static void BuildBootstrap()
    {
        var mixer = new AudioMixer("MainMixer", "MasterVolume", "SFXVolume");
        var managers = new GameObject("Managers");
        managers.AddComponent<WorldState>();
        managers.AddComponent<InventoryManager>();
        managers.AddComponent<ItemDatabase>();
        managers.AddComponent<SettingsManager>().mixer = mixer;
        managers.AddComponent<AudioRouter>().sfxGroup = mixer.FindMatchingGroups("SFX")[0];
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
    }

    // The main menu: a canvas with a Quit button.
    static void BuildMainMenu()
    {
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        var quit = new GameObject("QuitButton");
        quit.transform.SetParent(canvas.transform, false);
        quit.AddComponent<Image>();
        var button = quit.AddComponent<Button>();
        var exit = quit.AddComponent<ExitGame>();
        button.onClick.AddListener(exit.QuitGame);
        quit.AddComponent<ButtonDebug>();
        Debug.Log("MainMenu loaded");
    }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs in a fresh world (the engine stand-in reset) and a fresh working directory,
/// where the saves and PlayerPrefs are kept.
/// </summary>
public abstract class World : IDisposable
{
    readonly string previousDirectory = Directory.GetCurrentDirectory();
    protected readonly string workDirectory = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected World()
    {
        Directory.CreateDirectory(workDirectory);
        Directory.SetCurrentDirectory(workDirectory);
        Debug.printLogs = false;
        Engine.Reset();
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previousDirectory);
        try { Directory.Delete(workDirectory, true); } catch (IOException) { }
    }

    protected static void Run(float seconds) => Engine.Run(seconds);

    /// <summary>Boots as the player does (its first scene holds the masterManager prefab), to the title screen.</summary>
    protected static void Boot()
    {
        UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager")).name = "masterManager";
        Run(3);
    }

    protected static MainCharacterControl Hero => MasterManager.playerControl;

    /// <summary>A new game from the title, into thiefGuild, with the tutorial marked finished before the level loads (as the debug keys F6 and Keypad0 mark it).</summary>
    protected static void NewGame()
    {
        Boot();
        Click("mainMenu/buttons/play");
        SavedGame.Get().story["tutorialFinished"] = string.Empty;
        Run(10);
    }

    /// <summary>An action pressed for one frame, then a little time.</summary>
    protected static void Tap(string action)
    {
        Rewired.ReInput.Press(action);
        Engine.Frame();
        Rewired.ReInput.Release(action);
        Run(0.2f);
    }

    /// <summary>A key pressed for one frame, then a little time, as Tap does an action.</summary>
    protected static void Tap(KeyCode key)
    {
        Input.Press(key);
        Engine.Frame();
        Input.Release(key);
        Run(0.2f);
    }

    /// <summary>Puts the hero at x, z facing +z and presses Fire1 there.</summary>
    protected static void ActAt(float x, float z)
    {
        Hero.SetPosition(new Vector3(x, 0.5f, z), Quaternion.identity);
        Run(0.2f);
        Tap("Fire1");
    }

    /// <summary>The object at a path under the UI, which the UIManager prefab puts under the master manager.</summary>
    protected static GameObject UI(string path) => GameObject.Find("masterManager/uiManager(Clone)/" + path);

    protected static void Click(string path) =>
        UI(path).GetComponent<UnityEngine.UI.Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));

    /// <summary>Waits for SaveLoadManager's writing thread to finish and close the file.</summary>
    protected static void WaitForSave(SaveLoadManager manager, string file)
    {
        for (int i = 0; i < 300; i++)
        {
            if (!manager.isSaving && File.Exists(file))
            {
                try { using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None)) return; }
                catch (IOException) { }
            }
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>A manager as the game finds it: an object with the manager's tag.</summary>
    protected static T Manager<T>(string tag) where T : Component
    {
        var go = new GameObject(tag) { tag = tag };
        return go.AddComponent<T>();
    }
}

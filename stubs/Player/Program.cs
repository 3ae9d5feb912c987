// Stand-in for Unity's player executable: boots the game as the player does its first scene
// (which holds the masterManager prefab), runs frames and reads typed commands, one a line, from
// standard input or from the file named as the argument. See DESIGN.md, "The start".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        Boot();
        string line;
        while (!Engine.quitRequested && (line = input.ReadLine()) != null)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            line = line.Trim();
            if (line == "") continue;
            Console.WriteLine("> " + line);
            try
            {
                if (!Command(line)) break;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
        Console.WriteLine("Bye");
        return 0;
    }

    /// <summary>The first scene: the masterManager prefab, as Unity's player loads it.</summary>
    public static void Boot()
    {
        // Unity's player starts by loading the first scene of the build. Here the masterManager
        // prefab is instead instantiated from Resources, and one frame is run.
        var master = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
        master.name = "masterManager";
        Engine.Frame();
    }

    static bool Command(string line)
    {
        string[] w = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string verb = w[0], rest = w.Length > 1 ? w[1].Trim() : "";
        switch (verb)
        {
            case "wait": Engine.Run(float.Parse(rest, Inv)); break;
            case "press": Press(rest, true); break;
            case "release": Press(rest, false); break;
            case "tap": Press(rest, true); Engine.Frame(); Press(rest, false); break;
            case "axis":
                {
                    int i = rest.LastIndexOf(' ');
                    Rewired.ReInput.SetAxis(rest.Substring(0, i), float.Parse(rest.Substring(i + 1), Inv));
                    break;
                }
            case "mouse":
                {
                    string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // This stub lets Input.mousePosition be assigned, unlike Unity, where the
                    // property is read-only.
                    Input.mousePosition = new Vector3(float.Parse(xy[0], Inv), float.Parse(xy[1], Inv), 0);
                    break;
                }
            case "click": Click(rest); break;
            case "set":
                {
                    int i = rest.IndexOf(' ');
                    Set(i < 0 ? rest : rest.Substring(0, i), i < 0 ? "" : rest.Substring(i + 1));
                    break;
                }
            case "screen": Console.Write(Screen()); break;
            case "quit": return false;
            default: Console.WriteLine("? unknown command " + verb); break;
        }
        return true;
    }

    static void Press(string name, bool down)
    {
        if (Rewired.ReInput.IsAction(name))
        {
            if (down) Rewired.ReInput.Press(name); else Rewired.ReInput.Release(name);
        }
        else if (Enum.TryParse(name, out KeyCode key))
        {
            // Input.Press and Input.Release exist only in this stub. Unity's Input class has no
            // methods for feeding in key presses.
            if (down) Input.Press(key); else Input.Release(key);
        }
        else Console.WriteLine("? no action or key " + name);
    }

    static GameObject FindPath(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go == null) Console.WriteLine("? no active object " + path);
        return go;
    }

    static void Click(string path)
    {
        GameObject go = FindPath(path);
        if (go == null) return;
        Button b = go.GetComponent<Button>();
        if (b == null) { Console.WriteLine("? no button at " + path); return; }
        if (!b.IsInteractable()) { Console.WriteLine("? button not interactable: " + path); return; }
        b.OnPointerClick(new PointerEventData(EventSystem.current) { pointerPress = go });
    }

    static void Set(string path, string value)
    {
        GameObject go = FindPath(path);
        if (go == null) return;
        if (go.GetComponent<Slider>() is Slider s) s.value = float.Parse(value, Inv);
        else if (go.GetComponent<Dropdown>() is Dropdown d) d.value = int.Parse(value, Inv);
        else if (go.GetComponent<InputField>() is InputField f) { f.text = value; f.onEndEdit.Invoke(value); }
        else Console.WriteLine("? nothing to set at " + path);
    }

    /// <summary>Hidden: under a panel faded out by its Animator, or a transparent CanvasGroup.</summary>
    static bool Shown(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            Animator a = t.GetComponent<Animator>();
            if (a != null && a.GetCurrentAnimatorStateInfo(0).IsName("FadeOut")) return false;
            CanvasGroup g = t.GetComponent<CanvasGroup>();
            if (g != null && g.alpha == 0) return false;
        }
        return true;
    }

    /// <summary>The key icon a help prompt shows beside its text (a mouse button), as "[lmb] ".</summary>
    static string KeyIcon(Text t)
    {
        Image icon = t.transform.parent != null ? t.transform.parent.Find("image")?.GetComponentsInChildren<Image>(true).FirstOrDefault() : null;
        return icon != null && icon.gameObject.activeSelf && icon.sprite != null ? "[" + icon.sprite.name + "] " : "";
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    /// <summary>What a player would see: states, scenes, the fade, the texts on screen, the hero.</summary>
    public static string Screen()
    {
        var o = new System.Text.StringBuilder();
        o.AppendLine("== screen at " + Time.time.ToString("F2", Inv) + " s");
        o.AppendLine("state: " + GameManager.GetGameState() + " / " + GameManager.GetInGameState()
            + (MasterManager.cutSceneManager != null && MasterManager.cutSceneManager.IsPlaying() ? ", cutscene playing" : "")
            + (MasterManager.dialogPlayer != null && MasterManager.dialogPlayer.IsPlaying() ? ", dialog playing" : "")
            + (GameObject.FindGameObjectWithTag("DayManager") is GameObject day ? ", time of day " + day.GetComponent<DayManager>().normalizedTime.ToString("F2", Inv)
                + " (night " + day.GetComponent<DayManager>().GetNightFactor().ToString("F2", Inv) + ", fog " + RenderSettings.fogColor + ")" : ""));
        var scenes = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++) scenes.Add(SceneManager.GetSceneAt(i).name);
        o.AppendLine("scenes: " + string.Join(", ", scenes) + " (active " + SceneManager.GetActiveScene().name + ")");
        UIManager ui = UnityEngine.Object.FindObjectOfType<UIManager>();
        if (ui != null) o.AppendLine("fade: " + ui.GetFadeAlpha().ToString("F2", Inv) + ", menu: " + ui.GetMenuState());
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            if (!string.IsNullOrEmpty(t.text) && Shown(t.transform)) o.AppendLine("  " + PathOf(t.transform) + ": " + KeyIcon(t) + t.text.Replace("\n", " / "));
        foreach (Image i in UnityEngine.Object.FindObjectsOfType<Image>())
            if (i.fillAmount < 1 && Shown(i.transform)) o.AppendLine("  " + PathOf(i.transform) + ": gauge " + i.fillAmount.ToString("F2", Inv));
            else if (i.name == "avatar" && i.sprite != null && i.GetComponentInParent<ScrollRect>() != null && Shown(i.transform)) o.AppendLine("  " + PathOf(i.transform) + ": [" + i.sprite.name + "]");
        // GUI.DrawnLabels is this stub's record of the labels drawn with GUI. Unity's GUI class
        // keeps no such list.
        foreach (string text in GUI.DrawnLabels.Select(l => l.text).Distinct()) o.AppendLine("  [gui] " + text.Replace("\n", " / "));
        GameObject musics = GameObject.FindGameObjectWithTag("MusicManager");
        AudioSource loudest = musics ? musics.GetComponentsInChildren<AudioSource>().OrderByDescending(a => a.volume).FirstOrDefault(a => a.volume > 0.01f) : null;
        if (loudest) o.AppendLine("music: " + loudest.name);
        var devices = SavedGame.Get().mechanics.Where(m => !m.Key.EndsWith("Powered")).Select(m => m.Key + " " + m.Value).ToArray();
        if (devices.Length > 0) o.AppendLine("devices: " + string.Join(", ", devices));
        foreach (LevelEditorManager editor in UnityEngine.Object.FindObjectsOfType<LevelEditorManager>())
            foreach (GameObject built in new[] { "Generated", "Colliders" }.Select(part => GameObject.Find(editor.levelFbx.name + part)).Where(g => g != null))
                o.AppendLine("built: " + built.name + ": " + string.Join(", ", built.transform.Cast<Transform>().Select(t => t.name + (t.CompareTag("Climbable") ? " (Climbable)" : ""))));
        foreach (BoatControl boat in UnityEngine.Object.FindObjectsOfType<BoatControl>()) o.AppendLine("boat: at " + boat.transform.position.ToString("F2"));
        foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
            if (!string.IsNullOrEmpty(t.text) && t.transform.lossyScale.x > 0.01f) o.AppendLine("  [bubble] " + t.text);
        foreach (Ia ia in UnityEngine.Object.FindObjectsOfType<Ia>()) o.AppendLine("enemy: " + ia.name + " at " + ia.transform.position.ToString("F2") + ", " + ia.GetState());
        foreach (MonoBehaviour m in UnityEngine.Object.FindObjectsOfType<WaterBombRobot>().Concat<MonoBehaviour>(UnityEngine.Object.FindObjectsOfType<PirateFleeingShip>()))
            o.AppendLine("enemy: " + m.name + " at " + m.transform.position.ToString("F2"));
        foreach (PausableMonoBehaviour b in UnityEngine.Object.FindObjectsOfType<PausableMonoBehaviour>().Where(b => b is LavaGuardian || b is CoralBoss || b is Griffin || b is FinalBoss || b is BossSparePart))
            o.AppendLine("boss: " + b.name + " at " + b.transform.position.ToString("F2") + ", " + b.GetType().GetField("state", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(b));
        foreach (Projectile p in UnityEngine.Object.FindObjectsOfType<Projectile>().Where(p => p.GetComponentInChildren<MeshRenderer>()?.enabled == true))
            o.AppendLine("shot: " + p.name + " at " + p.transform.position.ToString("F2"));
        OilPaint.OilPaint oil = Camera.main != null ? Camera.main.GetComponent<OilPaint.OilPaint>() : null;
        string[] debug = { Time.timeScale != 1 && Time.timeScale != 0 ? "time scale " + Time.timeScale.ToString("F1", Inv) : null,
            PlayerPrefs.GetFloat("MasterMusicVolume") == -80 ? "music off" : null, PlayerPrefs.GetFloat("MasterSoundVolume") == -80 ? "sound off" : null,
            MasterManager.playerControl != null && MasterManager.playerControl.invisible ? "hero invisible" : null, oil != null && oil.enabled ? "oil paint " + oil.customStrength : null };
        if (debug.Any(d => d != null)) o.AppendLine("debug: " + string.Join(", ", debug.Where(d => d != null)));
        GameObject hero = MasterManager.player;
        if (hero)
        {
            object state = typeof(MainCharacterControl).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(hero.GetComponent<MainCharacterControl>());
            HeroSaveData h = SavedGame.Get().hero;
            o.AppendLine("hero: at " + hero.transform.position.ToString("F2") + ", state " + state
                + (state?.ToString() == "Run" && hero.GetComponentInChildren<Animator>().GetBool("IsCrouching") ? " (crouching)" : "")
                + (state?.ToString() == "Run" && hero.GetComponentInChildren<Animator>().GetBool("IsFightIdle") ? " (guarding)" : "")
                + (state?.ToString() == "Slash" ? " (swing " + hero.GetComponentInChildren<Animator>().GetInteger("AttackNumber") + ")" : "")
                + ", swim force " + h.swimForce.ToString("F1", Inv) + ", climb force " + h.climbForce.ToString("F0", Inv) + "/" + h.climbForceMax.ToString("F0", Inv) + ", life " + SavedGame.Get().hero.life + "/" + SavedGame.Get().hero.lifeMax + ", money " + SavedGame.Get().hero.money);
        }
        else o.AppendLine("hero: none");
        return o.ToString();
    }
}

/*
 * Loads levels and triggers story content on arrival. Every LoadLevel overload starts
 * LoadLevelCoroutine, which runs these steps in order: fade out, load the scene, reactivate
 * generated and collider objects, and add a sub level chosen from story progress. It then spawns
 * the camera, hero and sea if they are missing, runs level-entry cutscenes, calls the caller's
 * callback, and fades back in. Progress is read from and written to the dictionaries and hero held
 * by SavedGame.Get(). The game is in the loading state during the transition and, when requested,
 * returns to the game state at the end.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;

public class StoryManager : MonoBehaviour
{
    public delegate void CallbackFinish();

    public void InitPlayerData()
    {
        // Resets SavedGame for a new game; story.Add below throws ArgumentException if
        // thiefGuildMap is already present, while the indexer assignments simply overwrite.
        SavedGame.Get().Clear();
        SavedGame.Get().playedTime = 0;
        SavedGame.Get().ReInitName();
        SavedGame.Get().story.Add("thiefGuildMap", "Found");
        SavedGame.Get().story["zephyrIslandMap"] = "found";
        SavedGame.Get().story["quackShackMap"] = "found";
        SavedGame.Get().level = MasterManager.firstLevel;
    }

    private Transform GetLastLoadedSpawn(string tag,string from)
    {
        // Picks a spawn from the tagged objects. Only spawns whose parent's name contains the
        // loaded scene name are considered: a name containing from wins at once, otherwise the
        // last one without '_' in its name is used. Example: under "zephyrIsland", with "spawn"
        // and "spawn_quackShack", from "quackShack" returns spawn_quackShack, and from null
        // returns spawn.
        GameObject[] spawns = GameObject.FindGameObjectsWithTag(tag);
        Debug.Log("Searching spawn " + from);
        GameObject currentSpawn = null;
        // Fallback when no spawn under the loaded level matches.
        if (spawns.Length >= 1) currentSpawn = spawns[0];

        foreach (GameObject spawn in spawns)
        {
            if ((spawn.transform.parent) && (spawn.transform.parent.name.Contains(Application.loadedLevelName)))
            {
                if ((from != null)&&(from!=String.Empty)&&(spawn.name.Contains(from))) // desert gen or quack shack
                {
                    return spawn.transform;
                }
                else if (spawn.name.Split('_').Length == 1)
                {
                    currentSpawn = spawn;
                }
            }
        }
        if (currentSpawn != null)
            return currentSpawn.transform;
        else
            return null;
    }
    //#########
    public void InstantiateMandatoryObjects(string from,string levelName)
    {
        Debug.Log("Instantiate mandatory from "+from+ " level "+levelName);
        //if we dont have our main camera we instantiate it
        GameObject res;
        // Each object created here is moved into the scene from MasterManager.GetMasterScene
        // instead of staying in the level scene.
        if (!GameObject.FindGameObjectWithTag("MainCamera"))
        {
            res = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/mainCamera"));
            SceneManager.MoveGameObjectToScene(res, MasterManager.GetMasterScene());
        }
        if (!GameObject.FindGameObjectWithTag("Player"))
        {
            Debug.Log("Instantiate Player");
            Transform spawnTransform = GetLastLoadedSpawn("PlayerSpawn",from);

            if (spawnTransform)
            {
                Vector3 resultPosition;
                RaycastHit hitInfo;
                // Casts from one unit above the spawn along -this.transform.up, with 0.3 and 1 as
                // size arguments. On a miss, resultPosition is the spawn plus 0.3 up, so after the
                // 0.3 subtraction below the hero stands exactly on the spawn point.
                bool hit = Utils.RaySphereCast(spawnTransform.position + Vector3.up, 0.3f, -this.transform.up, out hitInfo, out resultPosition, 1, Utils.utilsSafePlaceMask);
                if (!hit) resultPosition = spawnTransform.position + Vector3.up * 0.3f;
                Debug.Log("At "+spawnTransform.position+" = "+(resultPosition- Vector3.up * 0.3f)+" "+Utils.GetFullName(spawnTransform.gameObject));
               
                res = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Characters/Hero/heroRoot"), resultPosition - Vector3.up * 0.3f, spawnTransform.rotation);
                SceneManager.MoveGameObjectToScene(res, MasterManager.GetMasterScene());

                // Called only when a hero was spawned here.
                Camera.main.GetComponent<MouseCameraControl>().InitPosition();
            }
            else
            {
                Debug.Log("No spawn point found! Can't instantiate the player");
            }
        }
        else
        {
            Debug.Log("Player is "+Utils.GetFullName(GameObject.FindGameObjectWithTag("Player")));
        }
        // Runs whether or not a hero was created, so links also refresh when an existing hero is
        // reused.
        MasterManager.Get().UpdatePlayerLinks();
        // A child named noWaterPlan under the level root keeps the sea out of that level.
        if ((!GameObject.FindGameObjectWithTag("Sea")) && (!GameObject.Find(levelName+"/noWaterPlan")))
        {
            Debug.Log("Instantiate Sea");
            res = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Effects/waterPlan"));
            SceneManager.MoveGameObjectToScene(res, MasterManager.GetMasterScene());

        }
    }
    //#########
    public static StoryManager Get()
    {
        // Same lookup pattern as SaveLoadManager.Get: find by tag, else instantiate the prefab.
        GameObject sl = GameObject.FindGameObjectWithTag("StoryManager");
        if (sl == null)
        {
            sl = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/storyManager"));
        }
        StoryManager script = sl.GetComponent<StoryManager>();
        return script;
    }
    //#########
    private void LaunchDialog(string key)
    {
        // Plays a dialog once per save: the key+"Said" story flag is added on first play, and
        // later calls skip. LaunchDialogNoCheck always plays and adds the flag only when missing,
        // which avoids Add's duplicate-key exception.
        if (!SavedGame.Get().story.ContainsKey(key+"Said"))
        {
            MasterManager.dialogPlayer.Play(key);
            SavedGame.Get().story.Add(key + "Said", "Said");
        }
    }
    private void LaunchDialogNoCheck(string key)
    {
        MasterManager.dialogPlayer.Play(key);
        if (!SavedGame.Get().story.ContainsKey(key + "Said"))
            SavedGame.Get().story.Add(key + "Said", "Said");
    }
    
    private void LaunchCutscene(string key)
    {
        // Checks key+"Seen" but does not set it here.
        if (!SavedGame.Get().story.ContainsKey(key + "Seen"))
        {
            Debug.Log("Lauching "+key);
            CutSceneManager.Get().Play(key);
        }
    }
    private void InitSequences(string level)
    {
        // At most one branch runs for a given name; it is called with both the level name and its
        // sub level name.
        if (level=="thiefGuildTutorial000")
        {
            LaunchCutscene("scene000_Intro");
        }else
        if (level == "zephyrIsland0")
        {
            LaunchCutscene("scene001_chapter");
        }else
        if (level == "zephyrIsland1")
        {
            SavedGame.Get().hero.EnableMission("theBoDojo");
        }else
        if (level == "eagleIsland0")
        {
            LaunchCutscene("scene010_eagleIslandPresentation");
        }else
        if (level == "aqualums0")
        {
            LaunchCutscene("scene020_aqualumsContest");
        }else
        if (level == "zephyrIsland3")
        {
            if (   (SavedGame.Get().dialogs.ContainsKey("talKraken1"))
                && (!SavedGame.Get().story.ContainsKey("chapter3Seen")) )
            {
                // Calls CutSceneManager directly, so only chapter3Seen is checked, not a
                // "scene001_chapter3Seen" flag.
                CutSceneManager.Get().Play("scene001_chapter3");
            }
        }else
        if (level == "aqualums")
        {
            if (   (SavedGame.Get().story.ContainsKey("scene020_globalAqualumsContestSeen"))
                && (!SavedGame.Get().story.ContainsKey("chapter2Seen")) )
            {
                LaunchCutscene("scene001_chapter2");
            }
        }else
        if (level == "greenIsland")
        {
            // items is indexed by the ItemName value cast to int.
            if (SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].enabled)
            {
                LaunchCutscene("scene100_pirateFactoryRobbery");
            }
        }
    }
    //#########
    public string GetSubLevelName(string level)
    {
        // Chooses the additive sub level from progress, or null when none applies. For
        // zephyrIsland the first unmet condition wins: theEgg incomplete gives 0,
        // theStolenMagnetite incomplete gives 1, contest not seen gives 2, otherwise 3, so that
        // level always gets a sub level.
        if (level == "thiefGuild")
        {
            if (!SavedGame.Get().story.ContainsKey("tutorialFinished"))
            {
                return "thiefGuildTutorial000";
            }
        }else if (level == "zephyrIsland")
        {
            if (!SavedGame.Get().hero.IsMissionComplete("theEgg"))
            {
                return "zephyrIsland0";
            }else
           
            if (!SavedGame.Get().hero.IsMissionComplete("theStolenMagnetite"))
            {
                return "zephyrIsland1";
            }else
            if (!SavedGame.Get().story.ContainsKey("scene020_globalAqualumsContestSeen"))
            {
                return "zephyrIsland2";
            }
            else
                return "zephyrIsland3";
        }else if (level == "eagleIsland")
        {
            if (!SavedGame.Get().hero.IsMissionComplete("theEgg"))
                return "eagleIsland0";
        }else if (level == "aqualums")
        {
            if (!SavedGame.Get().story.ContainsKey("scene020_globalAqualumsContestSeen"))
                return "aqualums0";
        }
        else if (level == "desertFactory")
        {
            // ContainsKey guards the indexer against KeyNotFoundException; the sub level is added
            // only when that lever value is 0.
            if ((SavedGame.Get().mechanics.ContainsKey("desertTowerGenerated/sandLeverArmSwitch_stateOn"))
                    && (SavedGame.Get().mechanics["desertTowerGenerated/sandLeverArmSwitch_stateOn"] == 0))
            {
                if (SavedGame.Get().dialogs.ContainsKey("magneticHarmonicCore"))
                    return "desertFactoryAdd2";
                else
                    return "desertFactoryAdd1";
            }
        }
        return null;
    }
    //#########
    public string GetSpawnName(string level)
    {
        // Gives GetLastLoadedSpawn a from name when the caller passed none; null falls back to its
        // default choice.
        if (level == "thiefGuild")
        {
            if (!SavedGame.Get().story.ContainsKey("tutorial0"))
                return "guildYard";
            else
                return "earthShipPost";
        }else if (level == "zephyrIsland")
        {
            if (!SavedGame.Get().hero.IsMissionComplete("theEgg"))
                return "home";
        }
        return null;
    }
    //#########
    private void PreLoadHeavyObjects()
    {
        // Load prefabs out of the scene that take time at the first scene load
        Resources.Load("Prefabs/Effects/Particles/Smoke/zenSmoke");
        // The returned assets are discarded; only the loading matters.
        Resources.Load("Prefabs/Utils/punchSound");
        Resources.Load("Prefabs/Utils/SoundEcho");
        Resources.Load("Prefabs/Effects/Particles/Smoke/bombSmoke");
        Resources.Load("Prefabs/Effects/Particles/Explosion/explosionBurst");
        Resources.Load("Prefabs/Sounds/bombSound");
        Resources.Load("Prefabs/Animals/turtle");
    }
    //#########
    public void LoadLevel(string levelName, CallbackFinish callback,bool setGameState,bool initSequences, Color fadeColor, float fadeSpeed = 1f)
    {
        if ((levelName == null) || (levelName == string.Empty))
            Debug.LogError("Impossible to load Empty LevelName");
        StartCoroutine(LoadLevelCoroutine(levelName, callback, null,  setGameState, initSequences, fadeColor, fadeSpeed));
    }
    //#########
    public void LoadLevel(string levelName)
    {
        Debug.Log("LoadLEvel "+levelName);
        // Defaults: the game state is restored, entry sequences run, and a black fade lasts 1 s;
        // the spawn comes from GetSpawnName.
        StartCoroutine(LoadLevelCoroutine(levelName, null, null, true,true,Color.black,1f));
    }
    //#########
    public void LoadLevel(string levelName, string from)
    {
        // from selects the spawn whose name contains it.
        StartCoroutine(LoadLevelCoroutine(levelName, null, from, true, true, Color.black, 1f));
    }
    //#########
    IEnumerator LoadLevelCoroutine(string levelName, CallbackFinish callback, string from, bool setGameState, bool initSequences, Color fadeColor, float fadeSpeed)
    {
        Debug.Log("Start loadlevelCoroutine "+levelName);
        MusicManager.Get().RemoveMusic("introTheme");
        // fadeSpeed serves both as the UI fade speed and as the seconds waited before the scene
        // swap.
        GameManager.SetLoadingGameState();
        UIManager.Get().SetFadeGoal(fadeColor,fadeSpeed);
        yield return new WaitForSeconds(fadeSpeed);
        MusicManager.Get().StopAllMusics();
        GameManager.SetPlayInGameState();
        MasterManager.cutSceneManager.CleanAll();

        SceneManager.LoadScene(levelName);
        
        yield return null; // Wait for the level to be loaded
        PathFindingManager.Get().LoadLevelGraph(levelName);

        // reactivation of level physics : loaded but not active in load sb : Master,level (restGenerated), level last_spawnPoint(or 0), (for cloud :Level_Colliders : stairClimable)
        Debug.Log("Search for " + levelName + "Generated");
        {
            GameObject levelGenerated = GameObject.Find(levelName + "Generated"); // Warning manage all rest in the level generated
            if (levelGenerated != null)
            {
                // Only direct children are activated; GameObject.Find returns active objects only,
                // so the Generated root itself has to be active to be found.
                int childCount = levelGenerated.transform.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    levelGenerated.transform.GetChild(i).gameObject.SetActive(true);
                }
            }
        }
        Debug.Log("Search for " + levelName + "Colliders");
        {
            GameObject levelColliders = GameObject.Find(levelName + "Colliders");
            if (levelColliders != null)
            {
                // Two levels down: each child of the Colliders root is a group whose direct
                // children get activated.
                foreach (Transform typeColliders in levelColliders.transform)
                {
                    int childCount = typeColliders.childCount;
                    for (int i = 0; i < childCount; i++)
                    {
                        typeColliders.GetChild(i).gameObject.SetActive(true);
                    }
                }
            }
        }
        //After level Load :Load sub level
        string sublevel = GetSubLevelName(levelName);
        if (sublevel != null)
        {
            Debug.Log("Loading sub level " + sublevel);
            // The additive load takes effect on a later frame, so the yield below precedes the
            // spawn setup.
            Application.LoadLevelAdditive(sublevel);
        }
        yield return null;

        // After level is completely loaded
        PreLoadHeavyObjects();
        // An explicit from takes priority over GetSpawnName.
        string autoFrom = from;
        if (autoFrom == null) autoFrom = GetSpawnName(levelName);
        InstantiateMandatoryObjects(autoFrom, levelName);
        yield return null;
        GameObject nobackgroundLoad = GameObject.Find(levelName + "/noBackgroundLoad");
        Debug.Log("Checking noBackgroundLoad in " + levelName + " : " + nobackgroundLoad);
        // The loadingZones scene is added unless backgroundZoneLoad is off or the level has a
        // noBackgroundLoad child.
        if ((MasterManager.Get().backgroundZoneLoad) && (nobackgroundLoad == null))
        {
            Application.LoadLevelAdditive("loadingZones");
            yield return null;
        }

        // A noDayLight child marks the level as indoors for DayManager.
        GameObject noDayLight = GameObject.Find(levelName + "/noDayLight");
        if (noDayLight == null)
        {
            DayManager.Get().outside = true;
        }
        else
        {
            DayManager.Get().outside = false;
        }

        // The main level's sequences run first, then those of the sub level.
        if (initSequences)
        {
            Debug.Log("INIT SEQUENCES " + levelName+" sub "+sublevel);
            InitSequences(levelName);
            if (sublevel != null)
                InitSequences(sublevel);
        }
        yield return null;
        // The callback runs while the screen is still covered, before the fade-in.
        if (callback != null) callback();

        yield return new WaitForSeconds(1.5f);

        // After a 1.5 s hold, fades to the same color with zero alpha over 1 s, whatever fadeSpeed
        // was.
        UIManager.Get().SetFadeGoal(new Color(fadeColor.r, fadeColor.g, fadeColor.b,0f), 1f);
        // When false, the state from SetLoadingGameState is left in place.
        if (setGameState)
            GameManager.SetGameGameState();
    }
}

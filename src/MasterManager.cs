/*
 * Bootstraps and runs the game's global services from one persistent object. On Awake it destroys
 * any duplicate, creates a runtime master scene and moves itself into it, parents the singleton
 * managers under itself, writes default player preferences and starts loading either the menu
 * level or the scene that was active at launch. Static fields cache the player, camera, dialog and
 * cutscene references, and the pause predicates read them. Each frame Update refreshes the
 * frame-time readout, pushes volumes to the mixer, counts played time, handles debug keys and menu
 * buttons, reapplies the time scale and finally runs UpdateCheatCodes. The engine time scale is
 * the product of a gameplay scale and a master scale, and a freeze countdown overrides both while
 * it is positive.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using System.Collections;
using System.IO;

public class MasterManager : MonoBehaviour
{
	public GUISkin skin;
	public Texture2D cursor;
	public bool showDevNotif = true;

	public bool showMainMenu;
    public bool backgroundZoneLoad = true;
    /// <summary>
    /// Awake overwrites this with 1, so an inspector value never survives startup.
    /// </summary>
    public float masterVolume = 0.1f;

    [HideInInspector]
	public bool usingGamepad;
	[HideInInspector]
	public bool showMap;

    public static float fontFactor = 0.001015625f;

    /// <summary>
    /// Filled in Awake from Rewired player 0, after the input manager prefab exists; Update reads
    /// the Fire1, UIMenu, UICancel and HackBack buttons from it.
    /// </summary>
    [HideInInspector]
    public static Rewired.Player input;

    public static string firstLevel = "thiefGuild";
	/// <summary>
	/// Loaded by Awake when showMainMenu is set, with SetMainMenu as the callback.
	/// </summary>
	public static string menuLevel = "zephyrIsland";
	/// <summary>
	/// Chooses the short fps-only readout in Update instead of the last/peak frame-time line.
	/// </summary>
	public bool demoRelease = true;

	/// <summary>
	/// Toggled by the F cheat key.
	/// </summary>
	public static bool showHitbox = false;

	/// <summary>
	/// Debug multiplier on top of timeScale; the O and L cheat keys step it by 0.1 within [0.1, 3].
	/// </summary>
	private static float masterTimeScale = 1f;
	/// <summary>
	/// Gameplay time scale set through SetTimeScale; the engine receives timeScale *
	/// masterTimeScale.
	/// </summary>
	private static float timeScale = 1f;
	/// <summary>
	/// Seconds of freeze still left; while it is positive SetEngineTimeScale forces engine time to
	/// 0 and counts it down.
	/// </summary>
	public static float timeFreeze = 0f;

	/// <summary>
	/// Starts as a default Scene struct, which is not valid, so the first GetMasterScene call
	/// creates it.
	/// </summary>
	private static Scene masterScene;
	private static GameObject masterSceneDynamic;

	//mixer
	public AudioMixer masterMixer;


	[HideInInspector]
	public float currentMusicVolume;
	
	[HideInInspector]
	public bool hideGameHUD;
	public Material blackWaterMaterial;

	public bool allowCheats;

	/// <summary>
	/// Frame times are measured with realtimeSinceStartup, so they are unaffected by the time scale
	/// or by freezes.
	/// </summary>
	private float lastDeltaTime;
	private float lastUpdateTime;
	/// <summary>
	/// Peak frame time since startup or since the last F7 press.
	/// </summary>
	private float highestDeltaTime;

	/// <summary>
	/// Loaded in Awake from the Resources text asset; Update and the F6 cheat read lines from it.
	/// </summary>
	public Localization globalLocalization;

	/// <summary>
	/// These static references are filled by UpdatePlayerLinks and Awake; the pause predicates and
	/// cheats read them without null checks.
	/// </summary>
	public static GameObject player;
	public static MainCharacterControl playerControl;
	public static CharacterController playerCharacterController;
	public static GameObject mainCamera;
	public static MouseCameraControl mainCameraControl;
	public static DialogPlayer dialogPlayer;
	public static CutSceneManager cutSceneManager;

	private AsyncOperation async;

	/// <summary>
	/// Creates the scene only on the first call (or once it is no longer valid), together with a
	/// "dynamic" holder object moved into it; later calls return the cached scene.
	/// </summary>
	public static Scene GetMasterScene()
	{
		if (!masterScene.IsValid())
		{
			masterScene = SceneManager.CreateScene("masterScene");

			masterSceneDynamic = new GameObject("dynamic");
			SceneManager.MoveGameObjectToScene(masterSceneDynamic, masterScene);

			Debug.Log("Create master Scene");
		}
		return masterScene;
	}

	/// <summary>
	/// When no holder object exists yet, GetMasterScene creates it along with the scene.
	/// </summary>
	public static GameObject GetMasterSceneDynamic()
	{
		if (masterSceneDynamic)
		{
			return masterSceneDynamic;
		}
		GetMasterScene();
		return masterSceneDynamic;
	}

	// global timeScale management
	public static void SetTimeScale(float t)
	{
		timeScale = t;
		SetEngineTimeScale(timeScale * masterTimeScale);
	}

	public static float GetTimeScale()
	{
		return timeScale;
	}

	/// <summary>
	/// Only stores the value; it takes effect at the next SetEngineTimeScale call, which Update
	/// makes each frame.
	/// </summary>
	public static void SetTimeFreeze(float f)
	{
		timeFreeze = f;
	}

	/// <summary>
	/// Each call that sees a positive timeFreeze subtracts one unscaled frame delta, so the
	/// countdown advances once per frame from Update plus once for every SetTimeScale call.
	/// </summary>
	private static void SetEngineTimeScale(float f)
	{
		if (timeFreeze <= 0)
		{
			Time.timeScale = f;
			//http://docs.unity3d.com/ScriptReference/Time-fixedDeltaTime.html
			Time.fixedDeltaTime = 0.02F * Time.timeScale;
		}
		else
		{
			// fixedDeltaTime is left at its last value during the freeze.
			Time.timeScale = 0;
			// At a masterTimeScale of 2 the freeze runs out in half the real time; at 60 fps a
			// freeze of 0.2 lasts about 12 frames at scale 1.
			timeFreeze -= Time.unscaledDeltaTime * masterTimeScale;
		}

	}

	IEnumerator DelayedMainMenu()
	{
		yield return new WaitForSeconds(0.05f);
	}

	/// <summary>
	/// True only in Game state with the Play in-game state and no cutscene playing; this needs
	/// cutSceneManager, which Awake sets.
	/// </summary>
	public static bool CanDangersBeActive()
	{
		return GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.Play && !cutSceneManager.IsPlaying();
	}
	/// <summary>
	/// Indexer assignment overwrites existing keys, so a second Awake does not throw on the shared
	/// static dictionary the way Add would.
	/// </summary>
	void InitFlowerPrices()
	{
		flowerPrices["flower"] = 3;
		flowerPrices["tulip"] = 8;
		flowerPrices["viola"] = 5;
		flowerPrices["lilypad"] = 9;
		flowerPrices["whiteLilypad"] = 11;
	}

    void Awake()
    {

        // The search includes this object, so a count above 1 means another manager already
        // exists; the duplicate is removed at once and nothing else in Awake runs.
        if (GameObject.FindGameObjectsWithTag("MasterManager").Length > 1)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Application.targetFrameRate = 60;

        // Captured before SetActiveScene changes the active scene, so the non-menu branch can
        // reload the scene the game was launched from.
        Scene startScene = SceneManager.GetActiveScene();

        GetMasterScene();
        SceneManager.SetActiveScene(masterScene);
        SceneManager.MoveGameObjectToScene(gameObject, masterScene);

        // The input manager must exist before ReInput.players is queried below.
        GameObject inputManager = Utils.Instantiate("Prefabs/Utils/Managers/Rewired Input Manager");
        inputManager.transform.parent = transform;

        input = Rewired.ReInput.players.GetPlayer(0);
        globalLocalization = new Localization();
        globalLocalization.LoadFromString(((TextAsset)Resources.Load("Texts/globalLocalization")).text);
        // Parenting each manager under this object puts it in the master scene along with this
        // object.
        DayManager.Get().transform.parent = transform;
        ControlManager.Get().transform.parent = transform;
        SaveLoadManager.Get().transform.parent = transform;
        StoryManager.Get().transform.parent = transform;
        GameManager.Get().transform.parent = transform;
        LevelManager.Get().transform.parent = transform;
        NotificationManager.Get().transform.parent = transform;
        PathFindingManager.Get().transform.parent = transform;
        MusicManager.Get().transform.parent = transform;
        UIManager.Get().transform.parent = transform;

        UIManager.Get().gameObject.SetActive(true);
        // DialogPlayer and CutSceneManager are components on this same object.
        dialogPlayer = GetComponent<DialogPlayer>();
        dialogPlayer.Init();
        cutSceneManager = GetComponent<CutSceneManager>();
        // Seeds the timer so the first Update's delta is one frame and not the time since startup.
        lastUpdateTime = Time.realtimeSinceStartup;
        // Defaults are written only when a key is missing, so saved settings are kept; Save
        // flushes them to disk.
        if (!PlayerPrefs.HasKey("MasterMusicVolume"))
        {
            PlayerPrefs.SetFloat("MasterMusicVolume", 1);
        }
        if (!PlayerPrefs.HasKey("MasterSoundVolume"))
        {
            PlayerPrefs.SetFloat("MasterSoundVolume", 1);
        }
		if (!PlayerPrefs.HasKey("Language"))
		{
			PlayerPrefs.SetInt("Language", 1);
		}
		if (!PlayerPrefs.HasKey("CameraSensitivity"))
		{
			PlayerPrefs.SetFloat("CameraSensitivity", 1);
		}
		if (!PlayerPrefs.HasKey("vegetationLevel"))
		{
			PlayerPrefs.SetInt("vegetationLevel", 2);
		}
        PlayerPrefs.Save();

        masterVolume = 1f;

        Application.backgroundLoadingPriority = ThreadPriority.Low;
        // A camera prefab is spawned when none is tagged main, so UpdatePlayerLinks below can find
        // a MainCamera-tagged object.
        if (!Camera.main)
        {
            Instantiate(Resources.Load("Prefabs/Utils/mainCamera"));
        }


        // Menu path: load menuLevel and run SetMainMenu when it is ready. Otherwise: reset player
        // data and reload the launch scene.
        if (showMainMenu)
        {
            StoryManager.Get().LoadLevel(menuLevel, SetMainMenu, false, false, Color.black, 0.01f);
        }
        else
        {
            StoryManager.Get().InitPlayerData();
            StoryManager.Get().LoadLevel(startScene.name, null, true, true, Color.black, 0.01f);
        }
        // HUD starts hidden; the H cheat key toggles it.
        hideGameHUD = true;
        UpdatePlayerLinks();
        InitFlowerPrices();
    }

    /// <summary>
    /// Load callback for the menu level. It needs playerControl and mainCamera to be linked
    /// already, because it places both at named frames in the title scene.
    /// </summary>
    public void SetMainMenu()
    {
        Debug.Log("Main Menu Set");
        GameManager.SetMenuGameState();
        UIManager.Get().MainMenu();
        StoryManager.Get().InitPlayerData();
        playerControl.SetPosition("frame_playerTitle");
        Utils.MoveAtCameraFrame(mainCamera, "camera_title");
    }

    /// <summary>
    /// Looks the manager up by tag on first use and instantiates the prefab when none exists, which
    /// runs that instance's Awake; the result is cached in masterManager.
    /// </summary>
    public static MasterManager Get()
	{
		if (masterManager == null)
		{
			GameObject g = GameObject.FindGameObjectWithTag("MasterManager");
			if (g == null)
			{
				g = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
			}
			masterManager = g.GetComponent<MasterManager>();
		}
		return masterManager;
	}

	/// <summary>
	/// True while a dialog or cutscene plays, or while the cutscene camera is still in use.
	/// </summary>
	public static bool playerInGamePause()
	{
		return dialogPlayer.IsPlaying() || cutSceneManager.IsPlaying() || cutSceneManager.IsUsingCutsceneCamera();
	}

	/// <summary>
	/// The broadest pause: any state other than Game, any in-game state other than Play, or an
	/// in-game pause.
	/// </summary>
	public static bool playerMasterPause()
	{
		return GameManager.GetGameState() != GameManager.GameState.Game || GameManager.GetInGameState() != GameManager.InGameState.Play
			|| playerInGamePause();
	}
	/// <summary>
	/// Unlike playerMasterPause, dialogs and the other in-game menus do not count; only non-Game
	/// states, the link menu, the cutscene state and active cutscenes pause quests.
	/// </summary>
	public static bool playerQuestPause()
	{
		return GameManager.GetGameState() != GameManager.GameState.Game || GameManager.GetInGameState() == GameManager.InGameState.LinkMenu
		|| GameManager.GetInGameState() == GameManager.InGameState.Cutscene || cutSceneManager.IsPlaying() || cutSceneManager.IsUsingCutsceneCamera();
	}
	/// <summary>
	/// Checks game states only; dialogs and cutscenes do not pause bosses.
	/// </summary>
	public static bool playerBossPause()
	{
		return GameManager.GetGameState() != GameManager.GameState.Game || GameManager.GetInGameState() == GameManager.InGameState.FluteMenu || GameManager.GetInGameState() == GameManager.InGameState.LinkMenu
		|| GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu;
	}

	/// <summary>
	/// Each lookup runs only while its cached reference is null. Unity's null check is also true
	/// for destroyed objects, so a player or camera removed by a level change is found again on the
	/// next call.
	/// </summary>
	public void UpdatePlayerLinks()
	{
		if (player == null)
		{
			player = GameObject.FindGameObjectWithTag("Player");

			if (player != null)
			{
				playerControl = player.GetComponent<MainCharacterControl>();
			}
			if (player != null)
			{
				playerCharacterController = player.GetComponent<CharacterController>();
			}
		}

		if (mainCamera == null)
		{
			mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
			if (mainCamera != null)
			{
				mainCameraControl = mainCamera.GetComponent<MouseCameraControl>();
			}
		}
	}
	/// <summary>
	/// A squared curve scaled to -80: 0 stays 0, 0.5 gives -20 and 1 gives -80. Update feeds it the
	/// fade alpha, so a fully faded screen drives Master to -80.
	/// </summary>
	float MapFrom01ToAttenuation(float slider01)
	{
		return slider01 * slider01 * -80f;
	}

	void Update()
	{
		// Real-time delta between Update calls.
		lastDeltaTime = Time.realtimeSinceStartup - lastUpdateTime;
		lastUpdateTime = Time.realtimeSinceStartup;

		if (lastDeltaTime > highestDeltaTime)
		{
			highestDeltaTime = lastDeltaTime;
		}
		string result = string.Empty;
		// Produces text such as "0.016 (62.5 fps) - 0.050 (20.0 fps)", the last frame then the
		// peak.
		result += lastDeltaTime.ToString("f3") + " (" + (1 / lastDeltaTime).ToString("f1") + " fps) - ";
		result += highestDeltaTime.ToString("f3") + " (" + (1 / highestDeltaTime).ToString("f1") + " fps)";

		if (demoRelease)
		{
			UIManager.Get().SetAlwaysInfo((1 / lastDeltaTime).ToString("f1") + " fps\n" + globalLocalization.GetLine("gameUnderDev"));
		}
		else
		{
			UIManager.Get().SetAlwaysInfo(result + "\n" + globalLocalization.GetLine("gameUnderDev"));
		}

		// Mixer parameters are refreshed from PlayerPrefs every frame, so the F9 and F10 toggles
		// and menu changes apply on the next frame.
		masterMixer.SetFloat("Sound", PlayerPrefs.GetFloat("MasterSoundVolume"));
		masterMixer.SetFloat("Music", PlayerPrefs.GetFloat("MasterMusicVolume"));
		masterMixer.SetFloat("Master", MapFrom01ToAttenuation(UIManager.Get().GetFadeAlpha()));


		// Uses scaled deltaTime, so time spent with the time scale at 0 adds nothing; this runs
		// before the Loading return, so it still runs when the Loading check is reached.
		if (GameManager.GetGameState() == GameManager.GameState.Game)
		{
			SavedGame.Get().playedTime += Time.deltaTime;
		}

		// While loading, the rest of Update is skipped, including the time-scale reapply at the
		// end, so a freeze countdown does not advance during loads.
		if (GameManager.GetGameState() == GameManager.GameState.Loading)
		{
			return;

		}


		if (Input.GetKeyDown(KeyCode.Pause) || Input.GetKeyDown(KeyCode.Delete))
		{
			if (Debug.isDebugBuild || Application.isEditor)
			{
				Debug.Break();
			}
		}


		if (Input.GetKeyDown(KeyCode.F1))
		{
			System.DateTime now = System.DateTime.Now;
			string path = now.Year + now.Month.ToString("D2") + now.Day.ToString("D2") + "_" + now.Hour.ToString("D2") + now.Minute.ToString("D2") +
				now.Second.ToString("D2") + ".png";
		}

		// The name is a compact timestamp (year, two-digit month and day, underscore, HHMMSS); a
		// supersize of 2 writes the image at twice the screen resolution.
		if (Input.GetKeyDown(KeyCode.F2) && Debug.isDebugBuild)
		{
			System.DateTime now = System.DateTime.Now;
			string path = now.Year + now.Month.ToString("D2") + now.Day.ToString("D2") + "_" + now.Hour.ToString("D2") + now.Minute.ToString("D2") +
				   now.Second.ToString("D2") + ".png";
			ScreenCapture.CaptureScreenshot("E:\\tmp\\screenshots\\" + path, 2);
		}

		// Gameplay time is stopped while the camera renders at six times the screen size; the
		// finally block sets the scale back to 1 even if the write throws, not to whatever value
		// it had before.
		if (Input.GetKeyDown(KeyCode.F3) && Debug.isDebugBuild)
		{
            SetTimeScale(0);

            System.DateTime now = System.DateTime.Now;
			string path ="E:\\tmp\\screenshots\\" + now.Year + now.Month.ToString("D2") + now.Day.ToString("D2") + "_" + now.Hour.ToString("D2") + now.Minute.ToString("D2") +
				   now.Second.ToString("D2") + ".png";
			int scaleResolution = 6;
			mainCameraControl.TakeScreenshot(Screen.width * scaleResolution, Screen.height * scaleResolution);

			byte[] bytes = mainCameraControl.screenShot.EncodeToPNG();

			try
			{
				File.WriteAllBytes(path, bytes);
			}
			finally
			{
				SetTimeScale(1);
			}


			Debug.Log(string.Format("Took screenshot to: {0}", path));

        }

		if (Input.GetKeyDown(KeyCode.F7))
		{
			highestDeltaTime = 0;
		}

		// Toggles between -80 and 0; any other stored value, including the default 1, becomes -80
		// on the first press.
		if (Input.GetKeyDown(KeyCode.F9))
		{
			Debug.Log("NO MUSIC");
			if (PlayerPrefs.GetFloat("MasterMusicVolume") == -80)
			{
				PlayerPrefs.SetFloat("MasterMusicVolume", 0);
			}
			else
			{
				PlayerPrefs.SetFloat("MasterMusicVolume", -80);
			}
		}

		if (Input.GetKeyDown(KeyCode.F10))
		{

			if (PlayerPrefs.GetFloat("MasterSoundVolume") == -80)
			{
				PlayerPrefs.SetFloat("MasterSoundVolume", 0);
			}
			else
			{
				PlayerPrefs.SetFloat("MasterSoundVolume", -80);
			}
		}

		// Marks the level of every LoadingZone in the current scenes as visited in the story data.
		if (Input.GetKeyDown(KeyCode.Home))
        {
            if (Debug.isDebugBuild || allowCheats || Application.isEditor)
            {
                Debug.Log("Add world map zones");
                GameObject[] zones = GameObject.FindGameObjectsWithTag("LoadingZone");
                foreach (GameObject z in zones)
                {
                    string zName = z.GetComponent<LoadingZone>().levelName;
                    SavedGame.Get().story[zName + "Visited"] = "Visited";
                }
            }
        }

        // Clears menus and player data and creates a new save slot before loading the hub with a
        // white fade.
        if (Input.GetKeyDown(KeyCode.End))
		{
			if (Debug.isDebugBuild || allowCheats || Application.isEditor)
			{
				Debug.Log("PLAY HUB  !");
				UIManager.Get().CloseAllMenus();
				StoryManager.Get().InitPlayerData();
				SaveLoadManager.Get().CreateAndSaveNewSlot(false);
				StoryManager.Get().LoadLevel("hub", null, true, true, Color.white, 2f);
			}
		}

		// A cutscene is skipped only while its help prompt is visible and the cutscene allows
		// escaping.
		if (input.GetButtonDown("Fire1"))
		{
			if (UIManager.Get().IsCutSceneHelpVisible())
			{
				if (CutSceneManager.Get().IsCurrentSceneEscapable())
				{
					CutSceneManager.Get().EscapeCurrentCutscene();
				}
			}
		}

		// In Game it opens the in-game menu unless the link menu is up; in Menu state it goes back
		// one level.
		if (input.GetButtonDown("UIMenu"))
		{
			if (GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
			{
				UIManager.Get().InGameMenu();
			}
			else if (GameManager.GetGameState() == GameManager.GameState.Menu)
			{
				UIManager.Get().Back();
			}
		}
		if (input.GetButtonDown("UICancel") || input.GetButtonDown("HackBack"))
		{
			// Cancel goes back only from a non-empty menu other than Controls.
			if (GameManager.GetGameState() == GameManager.GameState.Menu && UIManager.Get().GetMenuState() != UIManager.MenuState.Empty &&
				UIManager.Get().GetMenuState() != UIManager.MenuState.Controls)
			{
				UIManager.Get().Back();
			}
		}

		// Runs every frame so the freeze countdown advances and O/L changes take hold; because
		// cheats run after this line, those changes apply on the next frame.
		SetEngineTimeScale(timeScale * masterTimeScale);
		// Tests the product of the scales, not timeFreeze, so during a freeze with nonzero scales
		// the camera is not updated here.
		if (masterTimeScale * timeScale == 0 && mainCameraControl != null)
		{
			mainCameraControl.UpdateCamera();
		}



		UpdateCheatCodes();
	}

	/// <summary>
	/// Skipped in Menu state, and unless this is a debug build, the editor or allowCheats is set.
	/// </summary>
	void UpdateCheatCodes()
	{
        if (GameManager.GetGameState() == GameManager.GameState.Menu)
        {
            return;
        }

        if (!Debug.isDebugBuild && !allowCheats && !Application.isEditor) {
			return;
		}

		//BIG coin purse
		if (Input.GetKeyDown(KeyCode.F4))
		{
			SavedGame.Get().hero.money += 1000;
		}

		//climb Max + all missions activated and done!
		if (Input.GetKeyDown(KeyCode.F5))
		{
            // Doubles the climb maximum and refills it, then enables three missions, completes one
            // and marks several story and dialog entries.
            SavedGame.Get().hero.climbForceMax *= 2;
			SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
			SavedGame.Get().hero.EnableMission("theStolenMagnetite");
			SavedGame.Get().hero.EnableMission("theEgg");
			SavedGame.Get().hero.EnableMission("theBoDojo");
			SavedGame.Get().story["redMagnetiteFound"] = string.Empty;
			SavedGame.Get().hero.MissionComplete("theStolenMagnetite");
			SavedGame.Get().story["aqualumsMap"] = "Found";
			SavedGame.Get().dialogs["lemonade"] = "Said";
			SavedGame.Get().dialogs["wedding"] = "Said";
			SavedGame.Get().dialogs["woofy"] = "Said";
		}

		//all items + all map!
		if (Input.GetKeyDown(KeyCode.F6))
		{
			// ContainsKey guards are needed where Add is used, since Add throws on an existing
			// key; indexer writes elsewhere just overwrite.
			if (!SavedGame.Get().story.ContainsKey("linkFound"))
			{
				SavedGame.Get().story.Add("linkFound", string.Empty);
			}
			if (!SavedGame.Get().inventory.ContainsKey("link"))
			{
				SavedGame.Get().inventory.Add("link", 1);
			}

			SavedGame.Get().story["linkUsed"] = "Used";
			SavedGame.Get().story["itemMenuOpened"] = "Opened";

			SavedGame.Get().hero.EnableItem(ItemName.Bo);
            SavedGame.Get().hero.EnableItem(ItemName.Arrow);
			SavedGame.Get().hero.EnableItem(ItemName.Stones);
			SavedGame.Get().hero.EnableItem(ItemName.Grapple);
			SavedGame.Get().hero.EnableItem(ItemName.Bomb);
			SavedGame.Get().hero.EnableItem(ItemName.RegenFruit);
			SavedGame.Get().hero.EnableItem(ItemName.Flute);
			SavedGame.Get().hero.EnableItem(ItemName.MagneticArrow);
			SavedGame.Get().hero.EnableItem(ItemName.Apple);
			SavedGame.Get().hero.EnableItem(ItemName.ConchShell);
			SavedGame.Get().hero.EnableItem(ItemName.MagneticGauntlet);
			SavedGame.Get().hero.EnableItem(ItemName.Fins);

			// Ammo increments stack on every press, and the grapple range doubles each time, so a
			// range r becomes 2r, then 4r.
			SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo += 10;
			SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo += 100;
			SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo += 50;
			SavedGame.Get().hero.items[(int)ItemName.Grapple].range *= 2;
			Debug.Log("Graple Range " + SavedGame.Get().hero.items[(int)ItemName.Grapple].range);


			SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo += 30;
			SavedGame.Get().hero.items[(int)ItemName.Apple].ammo += 10;
            SavedGame.Get().story["tutorialFinished"] = string.Empty;
            SavedGame.Get().controls.primary = ItemName.Bo;
			SavedGame.Get().story["animals"] = string.Empty;
			SavedGame.Get().story["flowers"] = string.Empty;
			SavedGame.Get().story["paintings"] = string.Empty;
			NotificationManager.Get().AddNotif(globalLocalization.GetLine("godMode"));
			SavedGame.Get().animals["turtle"] = 4;
			SavedGame.Get().animals["koi"] = 1;
			SavedGame.Get().animals["seagull"] = 1;
			SavedGame.Get().animals["sheep"] = 3;
			SavedGame.Get().paintings["painting1"] = 2;
			SavedGame.Get().paintings["painting2"] = 1;
			SavedGame.Get().paintings["painting4"] = 4;
			SavedGame.Get().paintings["painting7"] = 2;
			SavedGame.Get().paintings["painting10"] = 5;

			SavedGame.Get().flowers["lilypad"] = 1;
			// Tulips add 4 to any existing count, while the other flowers are set to fixed counts.
			if (SavedGame.Get().flowers.ContainsKey("tulip"))
			{
				SavedGame.Get().flowers["tulip"] += 4;
			}
			else
			{
				SavedGame.Get().flowers["tulip"] = 4;
			}
			SavedGame.Get().flowers["viola"] = 2;
			SavedGame.Get().flowers["whiteLilypad"] = 1;
			SavedGame.Get().story["scene020_globalAqualumsContestSeen"] = "Seen";

			SavedGame.Get().story["boDungeonMap"] = "Found";
			SavedGame.Get().story["greenIslandMap"] = "Found";
			SavedGame.Get().story["pirateIslandMap"] = "Found";
			SavedGame.Get().story["captainKeyFound"] = "Found";
			SavedGame.Get().story["captainKey2Found"] = "Found";
			SavedGame.Get().story["robotKeyFound"] = "Found";
			SavedGame.Get().story["collectionRoomKeyFound"] = "Found";
			SavedGame.Get().story["robotKey2Found"] = "Found";
			SavedGame.Get().story["prisonMap"] = "Found";
			SavedGame.Get().story["eagleIslandMap"] = "Found";
			SavedGame.Get().story["aqualumsMap"] = "Found";
			SavedGame.Get().story["aqualumsVillaMap"] = "Found";
			SavedGame.Get().story["desertMap"] = "Found";
			SavedGame.Get().story["desertFactoryMap"] = "Found";
			SavedGame.Get().story["fightDemoMap"] = "Found";
			SavedGame.Get().story["guardianWatersMap"] = "Found";
			SavedGame.Get().story["kisugiTowerMap"] = "Found";
			SavedGame.Get().story["oceanHeartMap"] = "Found";
			SavedGame.Get().story["pirateArenaMap"] = "Found";
			SavedGame.Get().story["pirateIslandMap"] = "Found";
			SavedGame.Get().story["pirateWarehouseMap"] = "Found";
			SavedGame.Get().story["villa1Map"] = "Found";
			SavedGame.Get().story["whaleShoreMap"] = "Found";
			SavedGame.Get().story["windGuardianTowerMap"] = "Found";
			SavedGame.Get().inventory["magnetiteCapsule"] = 2;
			SavedGame.Get().inventory["collectionRoomKey"] = 1;
			SavedGame.Get().inventory["leverArm"] = 2;
			SavedGame.Get().inventory["robotKey"] = 1;
			SavedGame.Get().inventory["robotKey2"] = 1;
			SavedGame.Get().inventory["musicLia"] = 1;
			SavedGame.Get().inventory["musicGrow"] = 1;
			SavedGame.Get().inventory["musicDayNight"] = 1;
			SavedGame.Get().inventory["musicSleep"] = 1;
			SavedGame.Get().inventory["musicHidden"] = 1;
			SavedGame.Get().inventory["animalDetector"] = 1;
			SavedGame.Get().inventory["flowerDetector"] = 1;

			// These counters increment when the key already exists, so repeated presses keep
			// adding.
			if (!SavedGame.Get().inventory.ContainsKey("flippyStatue"))
			{
				SavedGame.Get().inventory.Add("flippyStatue", 1);
			}
			else
			{
				SavedGame.Get().inventory["flippyStatue"]++;
			}

			SavedGame.Get().story["pirateArenaMap"] = "found";
			SavedGame.Get().story["slingshotDungeonMap"] = "found";

			SavedGame.Get().dialogs["talDontGoInWater"] = "Said";
			SavedGame.Get().dialogs["talTurtle1"] = "Said";
			SavedGame.Get().dialogs["apple"] = "Said";
			SavedGame.Get().dialogs["regenFruit"] = "Said";

			SavedGame.Get().dialogs["arrows"] = "Said";
			SavedGame.Get().dialogs["bomb"] = "Said";

			SavedGame.Get().dialogs["talTurtle1"] = "Said";
			SavedGame.Get().dialogs["talReno"] = "Said";

			if (SavedGame.Get().inventory.ContainsKey("desertIdol"))
			{
				SavedGame.Get().inventory["desertIdol"]++;
			}
			else
			{
				SavedGame.Get().inventory["desertIdol"] =1;
			}


			if (!SavedGame.Get().inventory.ContainsKey("guardKey"))
			{
				SavedGame.Get().inventory.Add("guardKey", 1);
			}
			else
			{
				SavedGame.Get().inventory["guardKey"]++;
			}

			SavedGame.Get().dialogs["magneticHarmonicCore"] = "Said";
		}


		if (Input.GetKeyDown(KeyCode.F8))
		{
			// Takes back three of the items granted by F6.
			SavedGame.Get().inventory.Remove("leverArm");
			SavedGame.Get().inventory.Remove("robotKey");
			SavedGame.Get().inventory.Remove("robotKey2");
		}

		if (Input.GetKeyDown(KeyCode.I))
		{
			playerControl.invisible = !playerControl.invisible;
		}

		if (Input.GetKeyDown(KeyCode.H))
		{
			hideGameHUD = !hideGameHUD;
		}

		//hitbox
		if (Input.GetKeyDown(KeyCode.F))
		{
			showHitbox = !showHitbox;
		}

		//flute
		if (Input.GetKeyDown(KeyCode.M))
		{
			SavedGame.Get().hero.EnableItem(ItemName.Flute);
			SavedGame.Get().inventory["musicLia"] = 1;
			SavedGame.Get().inventory["musicGrow"] = 1;
			SavedGame.Get().inventory["musicDayNight"] = 1;
			SavedGame.Get().inventory["musicSleep"] = 1;
			SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo += 100;
		}

		//o
		if (Input.GetKeyDown(KeyCode.O))
		{
			// For example 1.0 goes to 1.1; the clamp stops at 3, and the L key cannot go below
			// 0.1, so these keys never stop time entirely.
			masterTimeScale = Mathf.Clamp(masterTimeScale + 0.1f, 0.1f, 3);
			Debug.Log("Master Time Scale = " + masterTimeScale);
		}

		//l
		if (Input.GetKeyDown(KeyCode.L))
		{
			masterTimeScale = Mathf.Clamp(masterTimeScale - 0.1f, 0.1f, 3);
			Debug.Log("Master Time Scale = " + masterTimeScale);
		}

		//b
		if (Input.GetKeyDown(KeyCode.B))
		{
			// Cures the first BlackWater found; nothing happens when none exists.
			BlackWater blackWater = GameObject.FindObjectOfType<BlackWater>();
			if (blackWater) blackWater.SetCured();
		}

		//n
		if (Input.GetKeyDown(KeyCode.N))
		{
			SaveLoadManager.Get().CreateAndSaveNewSlot(true);
		}

		//c : double climb max
		if (Input.GetKeyDown(KeyCode.C))
		{
			// Repeated presses double again, so a maximum m becomes 2m, then 4m, and the current
			// force is refilled to the new maximum.
			SavedGame.Get().hero.climbForceMax *= 2;
			SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
		}






		//oilpass
		if (Input.GetKeyDown(KeyCode.U))
		{
			// These keys assume the main camera carries an OilPaint component; T and Y move the
			// strength by 1 with no bounds.
			mainCamera.GetComponent<OilPaint.OilPaint>().enabled = !mainCamera.GetComponent<OilPaint.OilPaint>().enabled;
		}
		if (Input.GetKeyDown(KeyCode.T))
		{
			mainCamera.GetComponent<OilPaint.OilPaint>().customStrength -= 1;
		}
		if (Input.GetKeyDown(KeyCode.Y))
		{
			mainCamera.GetComponent<OilPaint.OilPaint>().customStrength += 1;
		}

		//keypad 0 magnetic gauntlet
		if (Input.GetKeyDown(KeyCode.Keypad0))
		{
			// The first press enables the gauntlet; later presses double the climb maximum
			// instead.
			SavedGame.Get().story["tutorialFinished"] = string.Empty;
			if (!SavedGame.Get().hero.items[(int)ItemName.MagneticGauntlet].enabled)
			{
				SavedGame.Get().hero.EnableItem(ItemName.MagneticGauntlet);
			}
			else
			{
				SavedGame.Get().hero.climbForceMax *= 2;
				SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
			}
			NotificationManager.Get().AddNotif("Magnetic Gauntlet enabled with climb Force " + SavedGame.Get().hero.climbForceMax);
		}

		//keypad 1 bo
		if (Input.GetKeyDown(KeyCode.Keypad1))
		{
            NotificationManager.Get().AddNotif("Bo enabled");
            SavedGame.Get().hero.EnableItem(ItemName.Bo);
		}

		//keypad 2 regenFruit
		if (Input.GetKeyDown(KeyCode.Keypad2))
		{
			NotificationManager.Get().AddNotif("RegenFruit enabled");
            SavedGame.Get().hero.EnableItem(ItemName.RegenFruit);
			SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo += 30;
		}

		//keypad 3 stones
		if (Input.GetKeyDown(KeyCode.Keypad3))
		{
			NotificationManager.Get().AddNotif("Stones enabled");
			SavedGame.Get().hero.EnableItem(ItemName.Stones);
		}

		//keypad 4 fins
		if (Input.GetKeyDown(KeyCode.Keypad4))
		{
			NotificationManager.Get().AddNotif("Fins/swim enabled");
			SavedGame.Get().hero.EnableItem(ItemName.Fins);
		}

		//keypad 5 flute
		if (Input.GetKeyDown(KeyCode.Keypad5))
		{
			NotificationManager.Get().AddNotif("Flute enabled");
            SavedGame.Get().hero.EnableItem(ItemName.Flute);
			SavedGame.Get().inventory["musicLia"] = 1;
		}

		//keypad 6 arrow
		if (Input.GetKeyDown(KeyCode.Keypad6))
		{
			NotificationManager.Get().AddNotif("Arrow enabled");
            SavedGame.Get().hero.EnableItem(ItemName.Arrow);
			SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo += 10;
		}

		//keypad 7 magnetic arrow
		if (Input.GetKeyDown(KeyCode.Keypad7))
		{
			NotificationManager.Get().AddNotif("MagneticArrow enabled");
            SavedGame.Get().hero.EnableItem(ItemName.MagneticArrow);
			SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo += 100;
		}

		//keypad 8 bomb
		if (Input.GetKeyDown(KeyCode.Keypad8))
		{
			NotificationManager.Get().AddNotif("Bomb enabled");
			SavedGame.Get().hero.EnableItem(ItemName.Bomb);
			SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo += 10;
		}

		//keypad 9 x2 grapple range
		if (Input.GetKeyDown(KeyCode.Keypad9))
		{
			// The first press enables the grapple. Later presses double its range.
			if (!SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled)
			{
				SavedGame.Get().hero.EnableItem(ItemName.Grapple);
			}
			else
			{
				SavedGame.Get().hero.items[(int)ItemName.Grapple].range *= 2;
			}
			NotificationManager.Get().AddNotif("Graple Range " + SavedGame.Get().hero.items[(int)ItemName.Grapple].range);
		}

		//keypad plus apple
		if (Input.GetKeyDown(KeyCode.KeypadPlus))
		{
            NotificationManager.Get().AddNotif("Apple enabled");
			SavedGame.Get().hero.EnableItem(ItemName.Apple);
			SavedGame.Get().hero.items[(int)ItemName.Apple].ammo += 10;
		}

		//keypad enter conch turtle
		if (Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			NotificationManager.Get().AddNotif("Turtle enabled");
			SavedGame.Get().hero.EnableItem(ItemName.ConchShell);
		}

		//keypad multiply magneticHarmonicCore
		if (Input.GetKeyDown(KeyCode.KeypadMultiply))
		{
			NotificationManager.Get().AddNotif("magneticHarmonicCore enabled");
			SavedGame.Get().dialogs["magneticHarmonicCore"] = "Said";
		}

		//keypad period link
		if (Input.GetKeyDown(KeyCode.KeypadPeriod))
		{
			NotificationManager.Get().AddNotif("Link enabled");
			SavedGame.Get().inventory["link"] = 1;
			SavedGame.Get().story["linkFound"] = string.Empty;
		}
    }

    void OnLevelWasLoaded(int level)
    {
        // When the credits scene loads, the main camera is placed at a fixed position and given an
        // identity rotation.
        if (Application.loadedLevelName == "credits")
        {
            Camera.main.transform.position = new Vector3(14.59f, 29.6f, -13.83f);
            Camera.main.transform.rotation = Quaternion.identity;
        }
    }


    /// <summary>
    /// Static and shared by every instance; filled by InitFlowerPrices during Awake.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, int> flowerPrices = new System.Collections.Generic.Dictionary<string, int>();

	/// <summary>
	/// Cache used by Get; null until the first call.
	/// </summary>
	static MasterManager masterManager = null;
}

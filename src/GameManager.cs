/*
 * Keeps the game's global state in static fields: the top-level GameState, the InGameState within
 * play, and time and frame counters that each setter resets. Entering Menu saves cursor lock,
 * cursor visibility and time scale, and entering Game restores them. Loading first resets them to
 * locked, hidden and 1 and then saves that, so the next return to Game uses those defaults. Each
 * frame, Update advances the counters and, during Game and Play, eases the time scale back toward
 * 1 from any slow-down requested through SetTimeScaleGoal.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {
    private static float timeScale = 1.0f;

    public enum GameState
    {
        Game,
        Menu,
        Loading
    }

    public enum InGameState
    {
        Play,
        Dialog,
        Cutscene,
        WeaponMenu,
        LinkMenu,
        FluteMenu,
    }

    private static GameState gameState;

    public static float timeSinceGameStateStart = 0;
    public static int frameSinceGameStateStart = 0;

    private static InGameState inGameState;

    public static float timeSinceInGameStateStart = 0;
    public static int frameSinceInGameStateStart = 0;

    private static CursorLockMode lockCursor = CursorLockMode.Locked;
    private static bool showCursor = false;

    public static float timeSincePlay = 0.0f;

    /// <summary>
    /// A per-instance target for the time scale; Update drifts it back to 1, and SetTimeScaleGoal
    /// can only lower it.
    /// </summary>
    float timeScaleGoal = 1.0f;

    public GameManager()
    {
    }

    public void SetTimeScaleGoal(float t)
    {    
        // Only lower values are taken, so among several requests the strongest slow-down wins;
        // goals of 0.5 and then 0.8 leave 0.5.
        if(t < timeScaleGoal)
        {
            timeScaleGoal = t;
        }
    }

    private static void InitContext()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        MasterManager.SetTimeScale(1);
        
        Debug.Log("init lock " + lockCursor + " show " + showCursor + " time " + MasterManager.GetTimeScale());
    }

    private static void SaveContext()
    {
        showCursor = Cursor.visible;
        lockCursor = Cursor.lockState;
        timeScale = MasterManager.GetTimeScale();

        Debug.Log("save lock " + lockCursor + " show " + showCursor + " time " + MasterManager.GetTimeScale());
    }

    private static void LoadContext()
    {
        Cursor.lockState = lockCursor;
        Cursor.visible = showCursor;
        
        MasterManager.SetTimeScale(timeScale);

        Debug.Log("load lock " + lockCursor + " show " + showCursor + " time " + timeScale);
    }

    public static void SetDialogInGameState(bool pause)
    {
        Debug.Log("set dialog inGameState");

        inGameState = InGameState.Dialog;
        MasterManager.SetTimeScale(1.0f);
        timeSinceInGameStateStart = 0;
        frameSinceInGameStateStart = 0;
    }

    public static void SetDialogInGameState()
    {
        SetDialogInGameState(false);
    }

    public static void SetPlayInGameState()
    {
        inGameState = InGameState.Play;
        MasterManager.SetTimeScale(1.0f);
        timeSinceInGameStateStart = 0;
        frameSinceInGameStateStart = 0;
        // Entering Play also makes the MainCamera-tagged camera active again, which the other
        // in-game setters do not do.
        Utils.SetActiveCamera(GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>());
    }

    public static void SetCutSceneInGameState()
    {
        Debug.Log("set cutscene inGameState");

        inGameState = InGameState.Cutscene;
        timeSinceInGameStateStart = 0;
        frameSinceInGameStateStart = 0;

        MasterManager.SetTimeScale(1.0f);
    }

    public static void SetWeaponMenuInGameState()
    {
        Debug.Log("set weaponMenu inGameState");

        inGameState = InGameState.WeaponMenu;
        MasterManager.SetTimeScale(1.0f);
        timeSinceInGameStateStart = 0;
        frameSinceInGameStateStart = 0;

        // Records in the saved story that the item menu has been opened.
        SavedGame.Get().story["itemMenuOpened"] = "true";
    }

    public static void SetFluteMenuInGameState()
    {
        Debug.Log("set FluteMenu inGameState");

        inGameState = InGameState.FluteMenu;
        MasterManager.SetTimeScale(1.0f);
        timeSinceInGameStateStart = 0;
        frameSinceInGameStateStart = 0;
    }

    public static void SetLinkMenuInGameState()
    {
        Debug.Log("set linkMenu inGameState");

        Debug.Log("TimeScale 0!");

        inGameState = InGameState.LinkMenu;
        MasterManager.SetTimeScale(1.0f);
        timeSinceInGameStateStart = 0;
        frameSinceInGameStateStart = 0;
    }

    public static InGameState GetInGameState()
    {
        return inGameState;
    }

    public static GameState GetGameState()
    {
        return gameState;
    }

    public static void SetMenuGameState()
    {
        Debug.Log("set menu state");
        gameState = GameState.Menu;
        // Saving happens before the time scale is forced to 1, so the stored value is the scale
        // that was in effect during play.
        SaveContext();
        timeSinceGameStateStart = 0;
        frameSinceGameStateStart = 0;
        MasterManager.SetTimeScale(1.0f);
    }

    public static void SetGameGameState()
    {
        Debug.Log("set game state");
        gameState = GameState.Game;
        LoadContext();
        timeSinceGameStateStart = 0; 
        frameSinceGameStateStart = 0;   
    }

    public static void SetLoadingGameState()
    {
        Debug.Log("set loading state");
        gameState = GameState.Loading;
        timeSinceGameStateStart = 0;
        frameSinceGameStateStart = 0;
        // Init then save makes the stored context the default one, so a later SetGameGameState
        // starts with a locked, hidden cursor and a time scale of 1.
        InitContext();
        SaveContext();
    }

    public static GameManager Get()
    {
        GameObject obj = GameObject.FindGameObjectWithTag("GameManager");
        if (obj == null)
        {
            obj = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/gameManager"));
        }
        return obj.GetComponent<GameManager>();
    }

    void Awake()
    {
        gameState = GameState.Game;
        inGameState = InGameState.Play;
        // Saving at Awake gives LoadContext values to restore even if Game is entered before any
        // Menu or Loading state.
        SaveContext();
    }

	void Update () {
        timeSinceGameStateStart += Time.deltaTime;
        timeSinceInGameStateStart += Time.deltaTime;

        frameSinceGameStateStart++;
        frameSinceInGameStateStart++;

        

        // timeSincePlay restarts from zero on any frame where MasterManager.playerMasterPause
        // returns true.
        if(!MasterManager.playerMasterPause())
        {
            timeSincePlay += Time.deltaTime;
        }
        else
        {
            timeSincePlay = 0.0f;
        }

        if(GetGameState() == GameState.Game && GetInGameState() == InGameState.Play)
        {   
              // Both lerps move 4 percent per frame, so the easing speed depends on the frame
              // rate. The goal relaxes toward 1 and the scale follows the updated goal: a goal of
              // 0.5 becomes 0.52, and a scale of 1 then moves to 0.9808.
              timeScaleGoal = Mathf.Lerp(timeScaleGoal, 1.0f, 0.04f);
              MasterManager.SetTimeScale(Mathf.Lerp(MasterManager.GetTimeScale(), timeScaleGoal, 0.04f)); 
        }

        
	}
}

/*
 * Runs the thief guild tutorial one step at a time. Start picks the step from which tutorialN
 * story keys are missing, then from the Bo and Slingshot to-do/done pairs. It also registers
 * Callback with the dialog player, so dialog actions can teleport the instructor or unsettle the
 * guard. Each frame Update runs the current step's check, which limits the hero and plays success
 * or failure dialogs. tutorialState changes only in Start.
 */
using UnityEngine;
using Rewired;

public class TutorialManager : MonoBehaviour
{

    enum TutorialState { SimpleTalk, See, Run, RunAndSee, Jump, Climb, Bo, Slingshot };
    /// <summary>
    /// Stays SimpleTalk when every step is done, and Update then runs no check.
    /// </summary>
    TutorialState tutorialState = TutorialState.SimpleTalk;

    Transform target;
    GameObject mainCamera;
    GameObject player;
    GameObject master;
    GameObject bob;
    MainCharacterControl playerControl;
    /// <summary>
    /// Seconds the instructor has been in camera view without a break during See.
    /// </summary>
    float seenTime;
    /// <summary>
    /// Seconds the guard has been asleep without a break during Bo.
    /// </summary>
    float timer;
    

    // Use this for initialization
    void Awake()
    {

    }
    //#########
    void Start()
    {
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        player = GameObject.FindGameObjectWithTag("Player");
        // Refills the hero's life each time Start runs.
        SavedGame.Get().hero.life = SavedGame.Get().hero.lifeMax;
        master = GameObject.FindGameObjectWithTag("Instructor");
        master.transform.Find("trigger").gameObject.SetActive(false);
        
        // The guard may be absent; keepCalm is set only when it is found.
        bob = GameObject.FindGameObjectWithTag("Guard");
        if (bob)
        {
            bob.GetComponent<Ia>().keepCalm = true;
        }
        target = master.transform;
        if (player)
        {
            playerControl = player.GetComponent<MainCharacterControl>();
        }
        // The first missing key decides the step: with tutorial1 and tutorial2 present and
        // tutorial3 missing, the step is RunAndSee.
        if (!SavedGame.Get().story.ContainsKey("tutorial1"))
        {
            tutorialState = TutorialState.See;
        }
        else
        if (!SavedGame.Get().story.ContainsKey("tutorial2"))
        {
            tutorialState = TutorialState.Run;
        }
        else
        if (!SavedGame.Get().story.ContainsKey("tutorial3"))
        {
            tutorialState = TutorialState.RunAndSee;
        }
        else
        if (!SavedGame.Get().story.ContainsKey("tutorial4"))
        {
            tutorialState = TutorialState.Climb;
        }
        else
        if ((SavedGame.Get().story.ContainsKey("tutorialBoToDo")) && (!SavedGame.Get().story.ContainsKey("tutorialBoDone")))
        {
            tutorialState = TutorialState.Bo;
        }
        else
        if ((SavedGame.Get().story.ContainsKey("tutorialSlingshotToDo")) && (!SavedGame.Get().story.ContainsKey("tutorialSlingshotDone")))
        {
            tutorialState = TutorialState.Slingshot;
        }

        MasterManager.dialogPlayer.SetCallback(new DialogPlayer.Callback(Callback));
    }
    //#########
    // Each step sets the limits it needs every frame, and the hero outlives the level: its end lifts them.
    void OnDestroy()
    {
        if (playerControl)
        {
            playerControl.enableMove = true;
            playerControl.enableAct = true;
        }
    }
    //#########
    private void Callback(Dialog dialog)
    {
        Debug.Log("Callback " + dialog.GetAction());
        // Actions are matched with Contains, so any action containing "Move" triggers the
        // teleport.
        if (dialog.GetAction().Contains("Move"))
        {
            Debug.Log("perform move " + Utils.GetFullName(master));
            // Looked up again by tag before moving.
            master = GameObject.FindGameObjectWithTag("Instructor");
            Debug.Log("perform move " + Utils.GetFullName(master));
            // Five smoke puffs spaced 0.36 apart, from the instructor's position up to 1.44 above
            // it, then the teleport to the frame.
            for (int i = 0; i < 5; i++) Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/zenSmoke"), master.transform.position + i * 0.36f * Vector3.up, Quaternion.identity);
            Utils.MoveAtFrame(master, "thiefGuildTutorial001/frame_instructorTeleport");
            master.GetComponent<NPC>().ReInitOrientation();
        }
        else
        if (dialog.GetAction().Contains("EnableBob"))
        {
            bob.GetComponent<Ia>().keepCalm = false;
        }


    }
    //#########
    void TutorialSee()
    {
        // Each step check runs only in the Game state with the Play in-game state.
        if ((GameManager.GetGameState() == GameManager.GameState.Game) && (GameManager.GetInGameState() == GameManager.InGameState.Play))
        {
            // Reapplied every frame; OnDestroy lifts these limits.
            playerControl.enableMove = false;
            playerControl.enableAct = false;
            if (Utils.CameraSees(mainCamera, target, Utils.tutorialSeeMask))
            {
                seenTime += Time.deltaTime;
                // Needs more than 2 s of unbroken view; any frame without the instructor in view
                // resets the count to 0.
                if (seenTime > 2f)
                {
                    MasterManager.dialogPlayer.Play("tuto01WellDone");
                }
            }
            else
            {
                seenTime = 0f;
            }
            // Any move input plays the first fail dialog whose key is not yet in dialogs; once the
            // first three are there, tuto01Fail4 plays each time.
            if ((MasterManager.input.GetAxis("Horizontal") != 0) || (MasterManager.input.GetAxis("Vertical") != 0))
            {
                if (!SavedGame.Get().dialogs.ContainsKey("tuto01Fail1"))
                {
                    MasterManager.dialogPlayer.Play("tuto01Fail1");
                }
                else
                if (!SavedGame.Get().dialogs.ContainsKey("tuto01Fail2"))
                {
                    MasterManager.dialogPlayer.Play("tuto01Fail2");
                }
                else
                if (!SavedGame.Get().dialogs.ContainsKey("tuto01Fail3"))
                {
                    MasterManager.dialogPlayer.Play("tuto01Fail3");
                }
                else
                {
                    MasterManager.dialogPlayer.Play("tuto01Fail4");
                }
            }
            
        }
    }
    //#########
    void TutorialRun()
    {
        if ((GameManager.GetGameState() == GameManager.GameState.Game) && (GameManager.GetInGameState() == GameManager.InGameState.Play))
        {
            playerControl.enableAct = false;
            // Success when within 1.5 units of the instructor.
            if (Vector3.Distance(player.transform.position, target.position) < 1.5f)
            {
                MasterManager.dialogPlayer.Play("tuto02WellDone");
            }
        }
    }
    //#########
    void TutorialRunAndSee()
    {
        if ((GameManager.GetGameState() == GameManager.GameState.Game) && (GameManager.GetInGameState() == GameManager.InGameState.Play))
        {
            playerControl.enableAct = false;
            // Losing sight of the instructor is checked before distance, so both dialogs can be
            // triggered in the same frame.
            if (!Utils.CameraSees(mainCamera, target, Utils.tutorialSeeMask))
            {
                MasterManager.dialogPlayer.Play("tuto03Failed");
            }
            if (Vector3.Distance(player.transform.position, target.position) < 1.5f)
            {
                if (GameManager.GetGameState() == GameManager.GameState.Game)
                {
                    MasterManager.dialogPlayer.Play("tuto03WellDone");

                }
            }
        }
    }
    //#########
    void TutorialClimb()
    {
        if ((GameManager.GetGameState() == GameManager.GameState.Game) && (GameManager.GetInGameState() == GameManager.InGameState.Play))
        {
            if (Vector3.Distance(player.transform.position, target.position) < 1.5f)
            {
                MasterManager.dialogPlayer.Play("tuto04WellDone");
            }
        }
    }
    //#########
    void TutorialSlingshot()
    {
        if ((GameManager.GetGameState() == GameManager.GameState.Game) && (GameManager.GetInGameState() == GameManager.InGameState.Play))
        {
            // The guard entering Track counts as detection: the fail dialog plays and the guard is
            // calmed.
            if (bob.GetComponent<Ia>().GetState() == Ia.State.Track)
            {
                MasterManager.dialogPlayer.Play("tutoSlingshotFailed");
                bob.GetComponent<Ia>().keepCalm = true;

            }
            if (Vector3.Distance(player.transform.position, target.position) < 1.5f)
            {
                MasterManager.dialogPlayer.Play("tutoSlingshotWellDone");
                bob.GetComponent<Ia>().keepCalm = true;
            }
        }
    }
    //#########
    void TutorialBo()
    {
        if ((GameManager.GetGameState() == GameManager.GameState.Game) && (GameManager.GetInGameState() == GameManager.InGameState.Play))
        {
            if (bob.GetComponent<Ia>().GetState() == Ia.State.Sleep)
            {
                timer += Time.deltaTime;
            }
            else
            {
                timer = 0f;
            }
            // Success after more than 2 s of the guard asleep without a break; the hero's life
            // reaching 0 plays the fail dialog instead.
            if (timer > 2f)
            {
                MasterManager.dialogPlayer.Play("tutoBoWellDone");
            }
            if (player.GetComponent<MainCharacterControl>().GetLife() <= 0f)
            {
                MasterManager.dialogPlayer.Play("tutoBoFailed");
                bob.GetComponent<Ia>().keepCalm = true;
            }
        }
    }

    //#########
    void Update()
    {
        if (!player)
        {
            // Start runs again while no player exists; it finds the objects again, re-selects the
            // step and registers the callback again.
            Start();
        }
        if (!player)
        {
            return;
        }

        if (tutorialState == TutorialState.See)
        {
            TutorialSee();
        }
        else if (tutorialState == TutorialState.Run)
        {
            TutorialRun();
        }
        else if (tutorialState == TutorialState.RunAndSee)
        {
            TutorialRunAndSee();
        }
        else if (tutorialState == TutorialState.Climb)
        {
            TutorialClimb();
        }
        else if(tutorialState == TutorialState.Bo)
        {
            TutorialBo();
        }
        else if (tutorialState == TutorialState.Slingshot)
        {
            TutorialSlingshot();
        }
    }
}

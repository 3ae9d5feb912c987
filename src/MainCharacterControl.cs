/*
 * Drives the player character on a CharacterController through a state machine of running,
 * jumping, sliding, climbing, grappling, swimming, turtle riding, stun and attack states.
 * FixedUpdate calls CharacterUpdate, which carries the character with its platform and then calls
 * Move. Move runs the per-state method, which sets moveDirection, calls CharacterMove and tests
 * transitions into another state through a Set*State method; those reset animator flags and the
 * state clock in CleanState. OnControllerColliderHit fills contact frames during each
 * CharacterMove, and OnTriggerStay sets the contextual action and forces. Update latches button
 * presses and runs item actions. Life, climb force, swim force and items live in SavedGame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// animator, myTime, myLastTime and CheckPause are used here without being declared in this class,
/// so they come from the PausableMonoBehaviour base class.
/// </summary>
public class MainCharacterControl : PausableMonoBehaviour
{
    /// <summary>
    /// One candidate destination around the climb reference. The test* fields describe the probe:
    /// an offset in the reference's local space, a probe direction, a direction code (0 up, 1
    /// right, 2 down, 3 left, matching how ClimbWait queries it), a sub-state type, and a tag that
    /// marks corner flips. CheckNextClimbPoint writes the result fields, and
    /// GetBestIndexFromDirection writes projections.
    /// </summary>
    private class ClimbPointInfo
    {
        public ClimbPointInfo(Vector3 offset, Vector3 normal, int direction, ClimbState type, string tag)
        {
            this.testOffset = offset;
            this.testNormal = normal;
            this.testDirection = direction;
            this.testType = type;
            this.testTag = tag;
        }
        /// <summary>
        /// Sets the tag to an empty string rather than null, so the testTag.Contains("flip") check
        /// in CheckNextClimbPoint works on untagged entries.
        /// </summary>
        public ClimbPointInfo(Vector3 offset, Vector3 normal, int direction, ClimbState type)
        {
            this.testOffset = offset;
            this.testNormal = normal;
            this.testDirection = direction;
            this.testType = type;
            this.testTag = string.Empty;
        }

        /// <summary>
        /// Results of the last probe: contact is where the hands touch, point is the character
        /// pivot to move to, and normal is the surface normal there (Vector3.up for GetUp and
        /// GetDown probes).
        /// </summary>
        public Vector3 contact, normal, point;
        /// <summary>
        /// Filled by GetBestIndexFromDirection as (up alignment, right alignment, distance from the
        /// current objective contact, distance from the player).
        /// </summary>
        public Vector4 projections;
        /// <summary>
        /// True only when the last probe found a reachable spot; entries at or past climbIndex may
        /// still hold results from an earlier sweep.
        /// </summary>
        public bool ok;

        public Vector3 testOffset, testNormal;
        public int testDirection;
        public ClimbState testType;
        public string testTag;

        public GameObject info;
    }

    /// <summary>
    /// Sub-state used while state is Climb, and also set to Move by SetGrapleState. Wait reads
    /// input on the wall, Move and ToClimb interpolate to a wall point, GetUp climbs over a ledge,
    /// and GetDown drops to the ground below.
    /// </summary>
    private enum ClimbState
    {
        Wait,
        Move,
        GetUp,
        GetDown,
        Jump,
        ToClimb
    }

    private float climbTime;
    /// <summary>
    /// Distance travelled along the current climb interpolation; ClimbMove divides it by the
    /// start-to-objective distance to get the blend level.
    /// </summary>
    private float climbDist;
    private float climbSpeed;
    /// <summary>
    /// Top speed of a wall move. ClimbMove eases climbSpeed toward it, while the other climb
    /// sub-states use a fixed 8.
    /// </summary>
    private float climbSpeedMax = 5.0f;
    /// <summary>
    /// Index of the next climbPointInfo entry to probe. ReinitClimbPoints resets it to 0, and
    /// CheckNextClimbPoint advances it by one per probe, up to the list length.
    /// </summary>
    private int climbIndex;
    /// <summary>
    /// Index returned by GetBestIndexFromDirection in ClimbWait's conditions. It is assigned inside
    /// each condition and read in the matching branch body.
    /// </summary>
    private int bestI;
    
    private Vector3 climbStartContact, climbObjectiveContact;
    private string climbObjectiveTag;
    /// <summary>
    /// Helper object placed on the climb objective, with its forward facing horizontally into the
    /// wall. Every probe offset and direction is taken in its local space.
    /// </summary>
    private GameObject climbReference;
    private Transform climbReferenceTransform;
    /// <summary>
    /// Built once on the first ReinitClimbPoints call. The order of entries is the order of
    /// preference, because GetBestIndexFromDirection returns the first valid match.
    /// </summary>
    List<ClimbPointInfo> climbPointInfo = new List<ClimbPointInfo>();

    [HideInInspector]
    public bool enableMove = true;

    [HideInInspector]
    public bool enableAct = true;

    [HideInInspector]
    private float climbStartLimit = 0.5f; //ang_max atteignable
    private float climbEndLimit = -0.5f;  //toit

    /// <summary>
    /// Units of climb force regained per second by RefillClimbForce; the swim value below is used
    /// the same way by RefillSwimForce.
    /// </summary>
    private float climbForceReloadSpeed = 20f;
    private float swimForceReloadSpeed = 20f;

    /// <summary>
    /// Extra height that GroundAbove and RoofAboveHead add to their probes when checking whether
    /// the character can climb over a ledge.
    /// </summary>
    private float climbJump = 0.5f;

    /// <summary>
    /// Added to the downward sphere-cast length in Slide, so that ground slightly below the feet
    /// still counts as contact.
    /// </summary>
    private float marginValue = 0.1f;

    /// <summary>
    /// Largest drop under a wall that GroundBelow accepts as a GetDown landing, measured with the
    /// controller radius added.
    /// </summary>
    private float climbDownJumpToEarth = 1.5f;

    /// <summary>
    /// Minimum time in the current state, measured from timeAtStateStart, before a jump press is
    /// accepted by Run or Slide.
    /// </summary>
    private float timeBeforeJump = 0.1f;

    /// <summary>
    /// ClimbTransition and JumpToUpperRunTransition compare timeInAir against this value. At 0, any
    /// time spent airborne is enough.
    /// </summary>
    private float timeInAirBeforeClimb = 0.0f;

    /// <summary>
    /// Delay after entering a state before RefillClimbForce and RefillSwimForce start adding force.
    /// </summary>
    private float timeBeforeForceRefill = 0.2f;

    private float runSpeed = 6;
    private float crouchSpeed = 2;
    private float fluteSpeed = 2;

    /// <summary>
    /// Slerp factor applied on each CharacterSmoothOrient call. A value of 0.2 closes 20% of the
    /// remaining yaw angle on each call.
    /// </summary>
    private float smoothOrientSpeed = 0.2f;
    /// <summary>
    /// Initial slide speed set by SetSlideState, and the speed cap enforced on every Slide step.
    /// </summary>
    private float slidePower = 20f;

    /// <summary>
    /// Camera-relative horizontal input of length at most 1, recomputed at the start of every Move
    /// call from the smoothed axes.
    /// </summary>
    public Vector3 inputDirection;

    private float jumpSpeed = 5;
    /// <summary>
    /// SetRunSmokeRate multiplies its factor by this value. For example, a factor of 0.6 gives an
    /// emission rate of 24.
    /// </summary>
    public float runSmokeMasterRate = 40.0f;

    /// <summary>
    /// Extra time added after stunnedTime before Stunned returns the character to Run.
    /// </summary>
    private float stunnedDelay = 0.3f;
    /// <summary>
    /// Time in the air after which Slide and EndSlash treat the character as falling and switch to
    /// Jump.
    /// </summary>
    private float timeInAirBeforeJump = 0.5f;

    private float swimSpeed = 3;
    /// <summary>
    /// Fraction of the screen height below the top at which aiming rays are cast. The value 0.45
    /// puts the aim point at 55% of the height, measured from the bottom.
    /// </summary>
    private float targetHeightCoeff = 0.45f;

    /// <summary>
    /// Starts at -10 so that the first hit id always differs. A hit id of -1 bypasses this check in
    /// Damage.
    /// </summary>
    private int lastHitNumber = -10;
    /// <summary>
    /// Per-item hold timers, with 14 slots indexed by ItemName. lastTimeSinceDown holds the
    /// previous step's value, so ActionYes can detect the step on which the charge threshold is
    /// crossed.
    /// </summary>
    private float[] timeSinceDown = new float[14];
    private float[] lastTimeSinceDown = new float[14];
    /// <summary>
    /// Current eased opacity of the character's renderers. Refresh3DGUI moves it toward its goal
    /// and passes it to SetGlobalAlpha.
    /// </summary>
    private float globalAlphaFactor = 1.0f;
    private Vector3 speakingGoal = Vector3.zero;

    /// <summary>
    /// Set by CleanState on every state change. Per-state delays such as jump permission, force
    /// refill and impulse fading measure time from this value.
    /// </summary>
    private float timeAtStateStart = 0;
    /// <summary>
    /// Reset by the state setters. CharacterMove accumulates it while the controller is enabled and
    /// no ground is under the character.
    /// </summary>
    private float timeInAir = 0;

    /// <summary>
    /// Velocity in units per second. The state methods pass moveDirection times Time.deltaTime to
    /// CharacterMove.
    /// </summary>
    public Vector3 moveDirection = Vector3.zero;

    /// <summary>
    /// Cleared at the start of each CharacterMove and refilled by OnControllerColliderHit during
    /// controller.Move, so these lists hold only the current step's contacts.
    /// </summary>
    private List<ControllerColliderHit> contactHits = new List<ControllerColliderHit>();
    private List<Frame> contactFrames = new List<Frame>();
    /// <summary>
    /// Orthonormal basis at a contact point whose forward points into the surface, along with the
    /// hit data. ComputeContactFrame builds it.
    /// </summary>
    private struct Frame
    {
        public Vector3 forward, up, right;
        public Vector3 point;
        public bool contact;
        public Vector3 normal;
        public Collider collider;
    }

    /// <summary>
    /// Ground normal smoothed by CorrectDirection, which moves it 20% toward the measured ground
    /// normal on each call.
    /// </summary>
    private Vector3 runNormal;
    public enum State
    {
        Run,
        Climb,
        Slide,
        Jump,
        Eject,
        Slash,
        Stunned,
        Swim,
        Graple,
        GrapleBack,
        Drown,
        Turtle,
        Landing,
        CutsceneFullControl
    };

    /// <summary>
    /// Respawn pose, recorded by Run at most once every 0.5 s, and only when IsSafePosition holds.
    /// </summary>
    private Vector3 lastGroundPosition;
    private Quaternion lastGroundRotation;
    private float timeSinceLastGround = 0.0f;
    /// <summary>
    /// Set by OnTriggerStay for triggers whose name contains "unsafeZone", and cleared in each
    /// CharacterMove. While set, IsSafePosition is false.
    /// </summary>
    private bool isInUnsafeZone = false;
    private float lastStepEchoTime = 0.0f;

    /// <summary>
    /// Displacement of the active platform since the last recorded pose. CharacterMove suspends
    /// gravity while it is nonzero.
    /// </summary>
    private Vector3 platformMoveDistance = Vector3.zero;
    /// <summary>
    /// Horizontal launch velocity inherited when a jump starts from Slide. Jump fades it linearly
    /// to zero over the first second.
    /// </summary>
    private Vector3 moveDirectionImpulse = Vector3.zero;
    /// <summary>
    /// State before the current jump. Jump passes it to ClimbTransition, so a re-grab after leaving
    /// a wall happens only while falling.
    /// </summary>
    private State lastState = State.Run;
    /// <summary>
    /// Height at the start of the current jump or fall. SetLandingState compares it with the
    /// landing height to decide fall damage.
    /// </summary>
    private Vector3 jumpStartPosition = Vector3.zero;

    /// <summary>
    /// In Eject this is a duration, set by SetEjectState and added to timeAtStateStart. In Stunned
    /// it is a timestamp, set by SetStunnedState and compared with Time.time.
    /// </summary>
    private float stunnedTime = 0.0f;
    /// <summary>
    /// Time of the last hit that reached the life deduction. Damage ignores further hits for 1.5 s
    /// after it.
    /// </summary>
    private float lastHitTime = 0.0f;
    private State state = State.Run;
    private ClimbState climbState = ClimbState.Wait;
    /// <summary>
    /// The objective point is the pivot to reach, the normal is the wall normal there, and the
    /// contact is where the hands touch. The start values are captured at the beginning of each
    /// climb interpolation.
    /// </summary>
    private Vector3 climbObjectivePoint, climbObjectiveNormal,
        climbStartPoint, climbStartNormal,
        climbLastPosition;

    private float climbStartTime;

    /// <summary>
    /// Jump or crouch presses made while a climb move is in progress. ClimbWait consumes them when
    /// the move ends.
    /// </summary>
    private bool jumpInMove = false;
    private bool crouchInMove = false;
    /// <summary>
    /// Music zone object spawned while the flute plays. It follows the player, and ClearFlute or a
    /// tune change destroys it.
    /// </summary>
    private GameObject currentFluteMusicZone = null;

    /// <summary>
    /// Guard chosen by FindAutoTarget. autoAimDirection and autoAimPosition are the facing and
    /// destination that a slash moves toward.
    /// </summary>
    private Transform autoAimTarget;
    private Vector3 autoAimDirection, autoAimPosition;
    /// <summary>
    /// Set by SetNextSlash during the attack's follow-up window. EndSlash then starts another
    /// slash, and SetSlashState raises AttackNumber by one.
    /// </summary>
    private bool nextSlash = false;
    /// <summary>
    /// Weapon component of the held Bo. Its selected flag and hitNumber are driven by slash start,
    /// CleanState and Start.
    /// </summary>
    private Weapon boContact;
    /// <summary>
    /// Seconds since the Bo was last used. After 3 s of standing, Run raises the GetItem animator
    /// flag.
    /// </summary>
    private float timeSinceLastSlash = 0;
    private Transform swimRefTransform;
    private float timeSinceLastSwimSound = 0.0f;
    private WaterContact waterContact;
    /// <summary>
    /// Makes sure the backup coroutine and the life or bubble effects run only once per drowning
    /// episode. CleanState clears it.
    /// </summary>
    private bool hasDrown = false;
    /// <summary>
    /// Set by OnTriggerStay in zones named "noTurtleZone" and cleared in each CharacterMove. While
    /// set, Update does not offer the turtle action.
    /// </summary>
    private bool isInNoTurtleZone = false;
    private float lastAlpha;
    private float timeSinceLanding;

    /// <summary>
    /// When true, Refresh3DGUI targets an opacity of 0 unless the game is in its in-game pause.
    /// </summary>
    public bool invisible = false;

    //Platforms
    private Transform activePlatform;
    /// <summary>
    /// Pose of the character in the platform's local space and in world space, recorded after each
    /// move. CharacterUpdate turns the local pose back into world space to find how far the
    /// platform carried the character.
    /// </summary>
    private Vector3 activeLocalPlatformPoint;
    private Vector3 activeGlobalPlatformPoint;
    private Quaternion activeLocalPlatformRotation;
    private Quaternion activeGlobalPlatformRotation;
    /// <summary>
    /// Mesh local offset at start. Climbing shifts the mesh toward the wall, and jumping or
    /// crouching off a wall restores this value.
    /// </summary>
    private Vector3 initMeshLocalPosition;
    /// <summary>
    /// While true, Run turns the character toward speakingGoal. It is cleared whenever the in-game
    /// state is not Dialog.
    /// </summary>
    private bool speaking = false;

    [HideInInspector]
    public Action action = Action.None;

    [HideInInspector]
    public GameObject actionObject = null;

    ControllerColliderHit lastContactHit;
    Frame lastContactFrame;
    /// <summary>
    /// Number of contacts reported during the last CharacterMove. ClimbTransition and
    /// JumpToUpperRunTransition require at least one.
    /// </summary>
    int nbContacts;
    CollisionFlags contactFlags;
    /// <summary>
    /// Latest walkable contact at foot level (ground), latest climbable-slope contact (wall), and
    /// latest contact of any kind at foot level (under). CharacterMove clears their contact flags
    /// at the start of each move.
    /// </summary>
    Frame lastGroundFrame;
    Collider lastGroundCollider;
    Frame lastWallFrame;
    Collider lastWallCollider;
    Frame lastUnderFrame;
    Collider lastUnderCollider;
    /// <summary>
    /// Count of non-breakable BreakingGround triggers touched in the last physics step.
    /// CharacterMove resets it to 0 and OnTriggerStay counts up again.
    /// </summary>
    public int nbSafeGround = 0;

    CharacterController controller;
    GameObject mainCamera;
    LineRenderer lineRenderer;

    //Inside
    public Speaker speaker;
    [HideInInspector] public Transform meshTransform;
    Transform rightHandTransform;
    public Transform leftHandTransform, rightFootTransform, leftFootTransform;
    Transform leftHandWeaponTransform, rightHandWeaponTransform;
    [HideInInspector] public Transform boWeaponTransform;
    public Material blackWaterMaterial;

    //Outside
    private GameObject[] heldItem = new GameObject[14];
    private GameObject[] hungItem = new GameObject[14];
    public Texture[] targetTextures = new Texture[14];

    MeshRenderer[] renderers;
    SkinnedMeshRenderer[] skinnedMeshRenderers;

    ControlManager controlManager;
    GameObject ripples;
    GameObject runSplashes;
    ParticleSystem[] smokeParticleSystems, musicParticleSystems;
        
    GameObject autoAim;

    /// <summary>
    /// Latches set when a button press begins while play is active, and cleared during pause, so a
    /// press started in a menu does not trigger an action. jumpDown and crouchDown are one-shot
    /// presses consumed by the next CharacterUpdate.
    /// </summary>
    bool fire1DownDuringPlay, fire2DownDuringPlay, fire3DownDuringPlay,
        jumpDownDuringPlay,jumpDown;
    bool crouchDownDuringPlay, crouchDownDuringClimb, crouchDown;

    [HideInInspector]
    public ItemName selectedItem = ItemName.None;

    /// <summary>
    /// Object tagged Grapplable that the current aim ray hit. When it is set, a grapple release
    /// pulls this object toward the player instead of pulling the player.
    /// </summary>
    private GameObject targetGrappleObject = null;

    /// <summary>
    /// Aim data from Aim: the projectile spawn point, the unit direction to the target, and a
    /// grapple destination validated by CheckFinalClimbPosition. A zero weapon2target means there
    /// is no direction, and ActionUp refuses to fire.
    /// </summary>
    private Vector3 weapon = Vector3.zero,
            weapon2target = Vector3.zero,
            targetPoint = Vector3.zero,
            targetNormal = Vector3.zero,
            targetContact = Vector3.zero;
    private bool isOnExit = false;

	[HideInInspector]
	public float weaponDistance = 0;
    [HideInInspector]
    public bool showTarget = false;

    /// <summary>
    /// PlayFlute spawns a music echo at most once every musicDelay seconds, measured from
    /// lastMusicTime.
    /// </summary>
    private float lastMusicTime = -1;
    private float musicDelay = 0.2f;

    /// <summary>
    /// Start height used by CheckJumpRecordData. It is set when a jump begins, except when the jump
    /// comes from Eject.
    /// </summary>
    private Vector3 jumpStart = Vector3.zero;

    /// <summary>
    /// Counts CharacterMove calls. Its parity flips the sign of the tiny sideways nudge added to
    /// each move.
    /// </summary>
    private int nbMove = 0;

    public GameObject shieldPrefab;
    GameObject shield;

    /// <summary>
    /// Climb force at the end of the previous Move. The drop to zero is detected by comparing this
    /// value with the current one.
    /// </summary>
    private float lastClimbForce = 0.0f;

    /// <summary>
    /// globalForce collects trigger forces during a physics step. CharacterMove eases localForce
    /// toward it at a rate of 2 per second and then zeroes it. gravityPowerGoal is reset to 1 on
    /// every move, so a zero-gravity trigger must keep setting it.
    /// </summary>
    private Vector3 localForce = Vector3.zero;
    private Vector3 globalForce = Vector3.zero;
    private float gravityPower = 1f;
    private float gravityPowerGoal = 1f;

	// Use this for initialization
	void Start () {
		
		// The Animator and Speaker are looked up in children; the Animator is used by every state
		// method.
		controller = GetComponent<CharacterController>();
        animator = GetComponentInChildren<Animator>();
        speaker = GetComponentInChildren<Speaker>();
		
		// Gives animator layer 1 full weight from the start.
		animator.SetLayerWeight (1, 1f);
		
		mainCamera = GameObject.FindGameObjectWithTag ("MainCamera");

		GameObject cm = GameObject.FindGameObjectWithTag("ControlManager");
		if (cm)
			controlManager = cm.GetComponent<ControlManager>();

        // The mesh child "hero" is the rotated visual and is kept apart from the controller
        // transform. Its starting local position is kept so it can be restored after climbing.
        meshTransform = transform.Find("hero");
        initMeshLocalPosition = meshTransform.localPosition;

        // One LineRenderer is added at runtime and used for the grapple rail and the debug contact
        // display. It stays hidden until a state needs it.
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.material = (Material)Resources.Load("Materials/rail");
        lineRenderer.enabled = false;

        moveDirection = Vector3.zero;
        runNormal = Vector3.up;

        lastGroundPosition = transform.position;
        lastGroundRotation = transform.rotation;

        // Smoke starts at rate 0. The state methods raise the rate later.
        smokeParticleSystems = transform.Find("runSmoke").GetComponentsInChildren<ParticleSystem>();
        SetRunSmokeRate(0.0f);
        
        musicParticleSystems = transform.Find("musicNotes").GetComponentsInChildren<ParticleSystem>();
        DisableNotes();

        waterContact = GetComponent<WaterContact>();

        rightHandTransform = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r");
        leftHandTransform = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_l/upperArm_l/lowerArm_l/hand_l");
        leftHandWeaponTransform = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_l/upperArm_l/lowerArm_l/hand_l/weapon_l");
        rightHandWeaponTransform = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r/weapon_r");
        rightFootTransform = transform.Find("hero/heroArmature/root/spine1/hip_r/upperLeg_r/lowerLeg_r/foot_r");
        leftFootTransform = transform.Find("hero/heroArmature/root/spine1/hip_l/upperLeg_l/lowerLeg_l/foot_l");

        // Each item model is instantiated once and parented to a weapon bone in the right or left
        // hand. HideAllHeldItems hides all of them at the end of setup.
        heldItem[(int)ItemName.Bo] = Utils.Instantiate("Prefabs/Items/boRoot");
        Utils.SetBoneParent(heldItem[(int)ItemName.Bo].transform, rightHandWeaponTransform);
        boWeaponTransform = heldItem[(int)ItemName.Bo].transform;

        heldItem[(int)ItemName.Arrow] = Utils.Instantiate("Prefabs/Items/bowRoot");
        Utils.SetBoneParent(heldItem[(int)ItemName.Arrow].transform, leftHandWeaponTransform);

        heldItem[(int)ItemName.Stones] = Utils.Instantiate("Prefabs/Items/slingRoot");
        Utils.SetBoneParent(heldItem[(int)ItemName.Stones].transform, leftHandWeaponTransform);

        heldItem[(int)ItemName.Grapple] = Utils.Instantiate("Prefabs/Items/grapple");
        Utils.SetBoneParent(heldItem[(int)ItemName.Grapple].transform, rightHandWeaponTransform);

        heldItem[(int)ItemName.Bomb] = Utils.Instantiate("Prefabs/Items/bombInHand");
        Utils.SetBoneParent(heldItem[(int)ItemName.Bomb].transform, rightHandWeaponTransform);

        heldItem[(int)ItemName.RegenFruit] = Utils.Instantiate("Prefabs/Items/regenFruitInHand");
        Utils.SetBoneParent(heldItem[(int)ItemName.RegenFruit].transform, rightHandWeaponTransform);

        heldItem[(int)ItemName.Flute] = Utils.Instantiate("Prefabs/Items/flute");
        Utils.SetBoneParent(heldItem[(int)ItemName.Flute].transform, leftHandWeaponTransform);
        heldItem[(int)ItemName.Flute].SetActive(true);

        heldItem[(int)ItemName.MagneticArrow] = Utils.Instantiate("Prefabs/Items/magnetiteBow");
        Utils.SetBoneParent(heldItem[(int)ItemName.MagneticArrow].transform, leftHandWeaponTransform);
        
        // The Bo's Weapon starts with damage 1, impact 3 and unselected. Slash later rewrites
        // these values for each attack.
        boContact = heldItem[(int)ItemName.Bo].GetComponentInChildren<Weapon>();
        boContact.damage = 1;
        boContact.impactPower = 3;
        boContact.selected = false;

        // The Bo is the only item given a back-mounted copy. HideHeldItem shows that copy whenever
        // the held Bo is hidden and the item is enabled.
        Transform backItem = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/backBo");
        hungItem[(int)ItemName.Bo] = Utils.Instantiate("Prefabs/Items/backBoRoot");
        Utils.SetBoneParent(hungItem[(int)ItemName.Bo].transform, backItem);

        // Leaves every held item hidden, and the back Bo visible if the Bo is owned, before the
        // first state runs.
        HideAllHeldItems();

        GameObject rightHandAccessory;
        rightHandAccessory = Utils.Instantiate("Prefabs/Items/claw");
        Utils.SetBoneParent(rightHandAccessory.transform, leftHandTransform);

        rightHandAccessory = Utils.Instantiate("Prefabs/Items/rightclaw");
        Utils.SetBoneParent(rightHandAccessory.transform, rightHandTransform);

        // Marker placed over the auto-aim target. Scale zero keeps it hidden until Refresh3DGUI
        // has a target.
        autoAim = Utils.Instantiate("Prefabs/Utils/autoAim");
        autoAim.transform.localScale = Vector3.zero;

        renderers = transform.Find("hero").GetComponentsInChildren<MeshRenderer>();
        skinnedMeshRenderers = transform.Find("hero").GetComponentsInChildren<SkinnedMeshRenderer>();

        // myTime is the time counter from the base class. FixedUpdate advances it by the fixed
        // step.
        myTime = 0.0f;
	}

    /// <summary>
    /// A held item is shown only if its model exists and the save marks it enabled. The scale test
    /// below 0.99 makes repeated calls on an item already shown do nothing, so particles and
    /// logging run once per show. The hung copy is hidden even when the held one is not shown.
    /// </summary>
    private void ShowHeldItem(ItemName i)
    {
        if (heldItem[(int)i] && SavedGame.Get().hero.items[(int)i].enabled)
        {
            if (heldItem[(int)i].transform.localScale.x < 0.99f)
            {
                heldItem[(int)i].transform.localScale = Vector3.one;
                heldItem[(int)i].SetActive(true);

                ParticleSystem[] particles = heldItem[(int)i].GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem p in particles)
                    p.enableEmission = true;

                Debug.Log("Show Held Item " + i);
                Weapon w = heldItem[(int)i].GetComponent<Weapon>();
                if (w)
                    w.selected = true;
            }
        }

        if (hungItem[(int)i])
        {
            hungItem[(int)i].transform.localScale = Vector3.zero;
            hungItem[(int)i].SetActive(false);
        }
    }

    /// <summary>
    /// Shrinks and deactivates the held model, stops its particles, and deselects its Weapon. The
    /// back copy is then shown or hidden according to whether the item is enabled in the save.
    /// </summary>
    public void HideHeldItem(ItemName i)
    {
        if (heldItem[(int)i])
        {
            heldItem[(int)i].transform.localScale = Vector3.zero;
            heldItem[(int)i].SetActive(false);
            ParticleSystem[] particles = heldItem[(int)i].GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in particles)
                p.enableEmission = false;

            Weapon w = heldItem[(int)i].GetComponent<Weapon>();
            if (w)
                w.selected = false;
        }

        if (hungItem[(int)i] && SavedGame.Get().hero.items[(int)i].enabled)
        {
            hungItem[(int)i].transform.localScale = Vector3.one;
            hungItem[(int)i].SetActive(true);
        }
        else if(hungItem[(int)i])
        {
            hungItem[(int)i].transform.localScale = Vector3.zero;
            hungItem[(int)i].SetActive(false);
        }
    }

    private void HideAllHeldItems()
    {
        // 14 matches the sizes of the heldItem, hungItem and timer arrays.
        for (int i = 0; i < 14; i++)
        {
            HideHeldItem((ItemName)i);
        }
    }

    private void HideAllHeldItemsExcept(int item)
    {
        for (int i = 0; i < 14; i++)
        {
            if (i != item)
                HideHeldItem((ItemName)i);
        }
    }

    /// <summary>
    /// Puts the Bo back on the back by hiding all held items, and clears GetItem so the Run idle
    /// check can raise it again later.
    /// </summary>
    public void GetBackBo()
    {
        Debug.Log("Get Back Bo Event!!!");
        HideAllHeldItems();
        selectedItem = ItemName.None;
        animator.SetBool("GetItem", false);
    }

    /// <summary>
    /// Common reset called by each state setter. It clears climb, run, aim and swim animator flags,
    /// cancels item actions, keeps only the mesh's yaw, detaches the character from any parent such
    /// as the turtle, re-enables the controller that climb moves disable, stands the capsule up,
    /// and restarts the state clock. Callers set animator flags for the new state after this call.
    /// </summary>
    private void CleanState()
    {
        animator.SetBool("IsClimbing", false);
        animator.SetBool("IsClimbMoving", false);
        animator.SetBool("IsClimbMovingRight", false);
        animator.SetBool("IsClimbMovingLeft", false);
        animator.SetBool("IsClimbMovingDown", false);
        animator.SetBool("IsClimbMovingUp", false);
        animator.SetBool("IsJumping", false);
        animator.SetBool("IsStunned", false);
        animator.SetBool("IsRunning", false);
        animator.SetInteger("IsAimingNb", 0);
        animator.SetBool("IsGrapling", false);
        animator.SetBool("IsSwimming", false);
        animator.SetBool("IsFloating", false);
        animator.SetBool("IsBlocking", false);
        animator.SetBool("IsCrouching", false);
        animator.SetBool("IsLanding", false);
        animator.SetBool("IsSliding", false);
        animator.SetInteger("CutsceneAnim", 0);
        animator.SetBool("IsClimbClawing", false);
        animator.SetInteger("ClawMove", 0);

        // Cancels the hold timers and aiming of the Bo and of the two assigned items, so no charge
        // carries into the new state.
        ActionNo(ItemName.Bo);
        ActionNo(SavedGame.Get().controls.secondary);
        ActionNo(SavedGame.Get().controls.tertiary);

        Vector3 euler = meshTransform.rotation.eulerAngles;
        Quaternion orient = Quaternion.Euler(0, euler.y, 0);
        meshTransform.rotation = orient;

        // A parent here comes from riding the turtle. Its top ancestor is registered with
        // TeleportUtils before the character is detached.
        if (transform.parent != null)
        {
            TeleportUtils.AddToTeleportList(Utils.GetTopParent(transform.parent.gameObject));
            transform.parent = null;
        }
        ClearClimbInfoVisuals();

        lineRenderer.enabled = false;
        boContact.selected = false;
        controller.enabled = true;

        hasDrown = false;

        StandUp();

        SetRunSmokeRate(0.0f);
        DisableNotes();

        // Stops Bo trails in case a slash was interrupted by the state change.
        MeleeWeaponTrail[] trails = heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>();
        foreach (MeleeWeaponTrail t in trails)
        {
            t.Emit = false;
        }

        timeAtStateStart = Time.time;
    }

    /// <summary>
    /// Returns at once when already in Run, so CleanState and the landing effects run only on a
    /// real transition. The local lastState shadows the field, so the field keeps its older value.
    /// </summary>
    public void SetRunState()
    {   
        if (state == State.Run)
            return;

        // CheckJumpRecordData must run before state changes, while the jump start height is still
        // meaningful.
        if (state == State.Jump)
        {
             CheckJumpRecordData();
        }

        var lastState = state;
        state = State.Run;
        CleanState();
        animator.SetInteger("AttackNumber", 0);

        if (lastState == State.Jump)
        {
            CreateJumpSmoke(moveDirection.y);
        }

        timeInAir = 0;
        // Horizontal velocity is dropped and vertical velocity is kept, so gravity continues
        // smoothly into Run.
        moveDirection = Vector3.zero + Vector3.up * moveDirection.y;

        EnableRunSmoke();
        
        Debug.Log(Time.time + " Set Run");

        // If a 1.65-tall capsule does not fit at the landing spot, the character starts Run
        // crouched.
        bool crouchMandatory = IsCrouchMandatory(transform.position);
        if (crouchMandatory)
        {
            Crouch();
        }

        // Plays the first of the four fall dialogs that has not yet been played. It runs only
        // between the two tutorial dialog markers and after a reset flagged by "borisReinit",
        // which is removed right after.
        if (!SavedGame.Get().dialogs.ContainsKey("tuto04WellDone")
            && SavedGame.Get().dialogs.ContainsKey("intro009")
            && SavedGame.Get().story.ContainsKey("borisReinit"))
        {
            if (!SavedGame.Get().dialogs.ContainsKey("fall1"))
                MasterManager.dialogPlayer.Play("fall1");
            else if (!SavedGame.Get().dialogs.ContainsKey("fall2"))
                MasterManager.dialogPlayer.Play("fall2");
            else if (!SavedGame.Get().dialogs.ContainsKey("fall3"))
                MasterManager.dialogPlayer.Play("fall3");
            else if (!SavedGame.Get().dialogs.ContainsKey("fall4"))
                MasterManager.dialogPlayer.Play("fall4");
        }

        if (SavedGame.Get().story.ContainsKey("borisReinit"))
            SavedGame.Get().story.Remove("borisReinit");
        Debug.Log("End set run" + transform.position.ToString("f6"));
    }

    /// <summary>
    /// Puts the character into Run without the early return of SetRunState, so flags are cleared
    /// even if it is already running. It does nothing while airborne, stunned or on the turtle, so
    /// a cutscene cannot cut a jump or knockback short.
    /// </summary>
    public void SetCutSceneStartState()
    {
        if (state == State.Turtle || state == State.Eject || state == State.Jump || state == State.Stunned || state == State.Landing)
            return;

        state = State.Run;
        CleanState();
        animator.SetInteger("AttackNumber", 0);

        timeInAir = 0;
        moveDirection = Vector3.zero;

        EnableRunSmoke();
    }

    /// <summary>
    /// The platform link is dropped and the state is set after the Run reset. CharacterUpdate then
    /// only updates the camera and skips Move.
    /// </summary>
    public void SetCutsceneFullControlState()
    {
        SetCutSceneStartState();
        activePlatform = null;
        state = State.CutsceneFullControl;
    }

    public Animator GetAnimator()
    {
        return animator;
    }

    void SetClimbingState(Vector3 point, Vector3 normal, Vector3 contact)
    {
        SetClimbingState2(point, normal, contact,null);
    }
    /// <summary>
    /// Enters State.Climb in sub-state ToClimb, so ClimbMove interpolates from the current pose to
    /// the objective. The capsule shrinks to height 0.8 with center 0.8, which spans 0.4 to 1.2
    /// above the pivot. All velocities and the platform link are cleared.
    /// </summary>
    private void SetClimbingState2(Vector3 point, Vector3 normal, Vector3 contact, Transform t)
    {
        CleanState();
        if (state == State.Jump)
        {
            CheckJumpRecordData();
        }

        state = State.Climb;
        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsCrouching", true);
        animator.SetBool("IsClimbMoving", true);
        animator.SetBool("IsFightIdle", false);

        // The separate heroCollider capsule is sized together with the controller so both match
        // the climbing shape.
        controller.height = 0.8f;
        controller.center = 0.8f * Vector3.up;
        transform.Find("heroCollider").GetComponent<CapsuleCollider>().height = controller.height;
        transform.Find("heroCollider").GetComponent<CapsuleCollider>().center = controller.center;

        // The start normal is the reverse of the current facing, so the interpolation rotates from
        // the current orientation.
        climbState = ClimbState.ToClimb;
        climbStartPoint = transform.position;
        climbStartContact = transform.position;
        climbStartNormal = -transform.forward;
        climbObjectivePoint = point;
        climbObjectiveNormal = normal;
        climbObjectiveContact = contact;
        climbStartTime = Time.time;
        climbTime = 0;
        climbDist = 0;

        crouchInMove = false;
        jumpInMove = false;

        HideAllHeldItems();
        selectedItem = ItemName.None;

        // Resets the probe index so the next batches re-test candidates around the new reference.
        ReinitClimbPoints();

        if (climbReference == null)
        {
            climbReference = new GameObject("climbReference");
        }
        climbReferenceTransform = climbReference.transform;
        climbReferenceTransform.position = climbObjectivePoint;
        // -n + n.y·up equals (-n.x, 0, -n.z), the horizontal direction into the wall. For a normal
        // (0, 0.3, -0.95) the reference faces (0, 0, 0.95).
        climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);
        
        timeInAir = 0;
        moveDirection = Vector3.zero;
        localForce = Vector3.zero;
        globalForce = Vector3.zero;
        Debug.Log("Set Climb 2");

        activePlatform = null;
    }


    /// <summary>
    /// Same setup as SetClimbingState2, but it starts in GetUp. ClimbMove therefore moves straight
    /// to the ledge-top point and ends in a crouched Run. It is used when Jump finds standable
    /// ground above a Climbable contact.
    /// </summary>
    private void SetJumpToUpState(Vector3 point, Vector3 normal, Vector3 contact, Transform t)
    {
        CleanState();

        state = State.Climb;
        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsCrouching", true);
        animator.SetBool("IsClimbMoving", true);

        controller.height = 0.8f;
        controller.center = 0.8f * Vector3.up;
        transform.Find("heroCollider").GetComponent<CapsuleCollider>().height = controller.height;
        transform.Find("heroCollider").GetComponent<CapsuleCollider>().center = controller.center;

        climbState = ClimbState.GetUp;
        climbStartPoint = transform.position;
        climbStartContact = transform.position;
        climbStartNormal = -transform.forward;
        climbObjectivePoint = point;
        climbObjectiveNormal = normal;
        climbObjectiveContact = contact;
        climbStartTime = Time.time;
        climbTime = 0;
        climbDist = 0;

        crouchInMove = false;
        jumpInMove = false;

        HideAllHeldItems();
        selectedItem = ItemName.None;

        ReinitClimbPoints();

        if (climbReference == null)
        {
            climbReference = new GameObject("climbReference");
        }
        climbReferenceTransform = climbReference.transform;
        climbReferenceTransform.position = climbObjectivePoint;
        climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);

        timeInAir = 0;
        moveDirection = Vector3.zero;
        localForce = Vector3.zero;
        globalForce = Vector3.zero;
        Debug.Log("Set Climb 2");

        activePlatform = null;
    }

    /// <summary>
    /// Each call resets climbIndex so probing starts again from the first entry. The 40-entry list
    /// is built only the first time, using the controller radius at that moment. In order, the
    /// entries are: drop to ground, sideways moves, moves around outer and inner corners, two flips
    /// to the far face, up and down moves, and ledge climbs.
    /// </summary>
    private void ReinitClimbPoints()
    {
        climbIndex = 0;
        float r = controller.radius;

        if (climbPointInfo.Count == 0)
        {
            climbPointInfo = new List<ClimbPointInfo>() {
                new ClimbPointInfo(Vector3.zero,Vector3.zero,2,ClimbState.GetDown),
                new ClimbPointInfo(Vector3.zero,Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(Vector3.zero,-Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(-Vector3.forward*0.5f,Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(-Vector3.forward*1f,Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(-Vector3.forward*1.5f,Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(-Vector3.forward*0.5f,-Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(-Vector3.forward*1f,-Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(-Vector3.forward*1.5f,-Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(Vector3.right*0.25f,Vector3.forward,1,ClimbState.Move),
                new ClimbPointInfo(Vector3.right*0.5f,Vector3.forward,1,ClimbState.Move),
                new ClimbPointInfo(Vector3.right*1f,Vector3.forward,1,ClimbState.Move),
                new ClimbPointInfo(-Vector3.right*0.25f,Vector3.forward,3,ClimbState.Move),
                new ClimbPointInfo(-Vector3.right*0.5f,Vector3.forward,3,ClimbState.Move),
                new ClimbPointInfo(-Vector3.right*1f,Vector3.forward,3,ClimbState.Move),
                new ClimbPointInfo(new Vector3(1.5f+r,0,r+0.25f),-Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(new Vector3(1.5f+r,0,r+0.50f),-Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(new Vector3(1.5f+r,0,r+0.75f),-Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(new Vector3(1.5f+r,0,r+1.00f),-Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(new Vector3(1.5f+r,0,r+1.25f),-Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(new Vector3(1.5f+r,0,r+1.50f),-Vector3.right,1,ClimbState.Move),
                new ClimbPointInfo(new Vector3(-1.5f-r,0,r+0.25f),Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(new Vector3(-1.5f-r,0,r+0.50f),Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(new Vector3(-1.5f-r,0,r+0.75f),Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(new Vector3(-1.5f-r,0,r+1.00f),Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(new Vector3(-1.5f-r,0,r+1.25f),Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(new Vector3(-1.5f-r,0,r+1.50f),Vector3.right,3,ClimbState.Move),
                new ClimbPointInfo(Vector3.forward*2f,-Vector3.forward,1,ClimbState.Move,"flipr"),
                new ClimbPointInfo(Vector3.forward*2f,-Vector3.forward,3,ClimbState.Move,"flipl"),
                new ClimbPointInfo(Vector3.up*0.25f,Vector3.forward,0,ClimbState.Move),
                new ClimbPointInfo(Vector3.up*0.5f,Vector3.forward,0,ClimbState.Move),
                new ClimbPointInfo(Vector3.up*1f,Vector3.forward,0,ClimbState.Move),
                new ClimbPointInfo(-Vector3.up*0.25f,Vector3.forward,2,ClimbState.Move),
                new ClimbPointInfo(-Vector3.up*0.5f,Vector3.forward,2,ClimbState.Move),
                new ClimbPointInfo(-Vector3.up*1f,Vector3.forward,2,ClimbState.Move),
                new ClimbPointInfo(Vector3.zero,Vector3.zero,0,ClimbState.GetUp),
                new ClimbPointInfo(Vector3.forward*0.25f,Vector3.zero,0,ClimbState.GetUp),
                new ClimbPointInfo(Vector3.forward*0.5f,Vector3.zero,0,ClimbState.GetUp),
                new ClimbPointInfo(Vector3.forward*0.75f+Vector3.up*0.25f,Vector3.zero,0,ClimbState.GetUp),
                new ClimbPointInfo(Vector3.forward*1f+Vector3.up*0.5f,Vector3.zero,0,ClimbState.GetUp),
            };
        }
    }

    private void SetClimbInfo(int index, Vector3 t, Vector3 normal, float scale)
    {
    }

    /// <summary>
    /// Delegates to Utils.CapsuleBackCast with a capsule 1.25 times the controller radius and 1.6
    /// tall, masked by playerClimbMask. Callers snap the character to safePos when it leaves a wall
    /// by stun or ejection.
    /// </summary>
    private bool GetBackSafePosition(Vector3 position, Vector3 direction, out Vector3 safePos)
    {
        bool ok = Utils.CapsuleBackCast(position, direction,controller.radius*1.25f, 1.6f,0.1f, 8, out safePos, Utils.playerClimbMask);

        return ok;
    }

    private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal)
    {
        return CheckFinalClimbPosition(position, direction, out correctedPosition, out correctedNormal, true);
    }

    private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal, bool fromClimb)
    {
        Vector3 p;
        bool ok = CheckFinalClimbPosition(position, direction, out correctedPosition, out correctedNormal, out p, fromClimb);

        return ok;
    }

    private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal, out Vector3 contactPoint, bool fromClimb)
    {
        GameObject obj = null;
        bool ok = CheckFinalClimbPosition(position, direction, out correctedPosition, out correctedNormal, out contactPoint, out obj, fromClimb);

        return ok;
    }
    /// <summary>
    /// Checks whether position can hang from a Climbable surface in direction. Only the full
    /// overload does the work; the shorter ones discard outputs. All outputs are zero or null when
    /// it returns false, except after the contact checks, where partial values may remain.
    /// </summary>
    private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal, out Vector3 contactPoint, out GameObject contactObject, bool fromClimb)
    {
        float ch = controller.height;
        float r = controller.radius;

        correctedPosition = Vector3.zero;
        correctedNormal = Vector3.zero;
        contactPoint = Vector3.zero;
        contactObject = null;

        // Climbing of any kind, grapple targets included, requires the magnetic gauntlet.
        if (!SavedGame.Get().hero.items[(int)ItemName.MagneticGauntlet].enabled)
        {
            return false;
        }

        bool ok = false;

        RaycastHit hit;
        // The ray starts 0.8 above the pivot, the hand height used throughout climbing, and
        // reaches up to 4 units.
        ok = Physics.Raycast(position+0.8f*Vector3.up, direction, out hit,4,Utils.playerClimbMask);
        if(!ok || !hit.collider.CompareTag("Climbable"))
            return false;

        contactObject = hit.collider.gameObject;

        RaycastHit castHit;

        // sideN is the horizontal part of the normal and is not normalized. E is about 0.562, so
        // the lower probe starts at most that far out from the wall.
        Vector3 sideN = hit.normal - hit.normal.y * Vector3.up;
        float E = 0.8f / Mathf.Sqrt(3f) + 0.1f; //max moveToPosition em dehors
        // A second ray 0.55 below the hand contact, cast back toward the wall, checks that the
        // surface continues under the hands.
        ok = Physics.Raycast(hit.point - 0.55f * Vector3.up + sideN * E, -sideN,out castHit,4,Utils.playerClimbMask);
        if(!ok)
            return false;

        // Rejects spots where the lower surface lies more than E horizontally from the upper hit,
        // such as an overhang or a gap. For example, a face 0.3 further in passes, while a face
        // 0.7 away fails.
        Vector3 overDist = (hit.point - castHit.point);
        overDist -= overDist.y * Vector3.up;
        if(Mathf.Abs(overDist.magnitude)>E)
            return false;
                
        correctedNormal = hit.normal;

        Vector3 vec2 = new Vector3(hit.normal.x, 0f, hit.normal.z);
        vec2.Normalize();

        contactPoint = hit.point;
        // The pivot hangs 0.8 below the hand contact. The normal test happens here, before the
        // horizontal normal vec2 is used, so vec2 is nonzero: |n.y| < 0.5 leaves a horizontal
        // length of at least 0.866.
        correctedPosition = hit.point - 0.8f * Vector3.up;
        if (!IsClimbable(hit.normal))
            return false;

        Vector3 corrected;
        // Pushes the pivot back out from the wall along the horizontal normal to a place where the
        // capsule fits.
        ok = GetBackSafePosition(correctedPosition, vec2, out corrected);
        if(!ok)
            return false;
        correctedPosition = corrected;

        // Final overlap test at chest height. When fromClimb is true the sphere is 0.01 smaller,
        // so a spot that only grazes geometry still passes.
        if(Physics.CheckSphere(correctedPosition+Vector3.up*0.8f,fromClimb?r-0.01f:r,Utils.playerClimbWaterTest))
        {
            return false;
        }
            

        return true;
    }

    /// <summary>
    /// Looks for standable ground over a ledge. A sphere cast starts one radius in front and
    /// r·(2√3+1)+climbJump+0.1 above the position, then sweeps down that height plus 1. With r =
    /// 0.3 it starts about 1.94 up and reaches about 1 below the position. The result also needs a
    /// walkable normal and 0.85 of free height, the crouched size.
    /// </summary>
    private bool GroundAbove(Vector3 position, out Vector3 getUpPosition, out Vector3 normal)
    {
        getUpPosition = Vector3.zero;
        normal = Vector3.up;

        Vector3 p1 = position + transform.forward * controller.radius;
        p1 += (controller.radius * (2.0f * Mathf.Sqrt(3) + 1.0f) + (climbJump + 0.1f)) * Vector3.up;
        float D = controller.radius * (2.0f * Mathf.Sqrt(3) + 1.0f) + (climbJump + 0.1f) + 1f;

        Debug.DrawRay(p1, -1 * transform.up * (D), Color.green, 5);

        Vector3 collisionPos;
        RaycastHit hit;
        bool ok = Utils.RaySphereCast(p1, controller.radius, -1 * transform.up, out hit, out collisionPos, D,Utils.playerClimbMask);
        if (ok)
        {
            // The sphere center at impact minus one radius gives the foot point on the ledge.
            getUpPosition = collisionPos - Vector3.up * controller.radius;
            Debug.DrawRay(getUpPosition, transform.up * 0.1f, Color.black, 5);
            normal = hit.normal;
        }
        else
        {
            return false;
        }

        bool isOkPos = IsStandUpPosOK(getUpPosition, 0.85f);
        if(isOkPos)
            Debug.DrawRay(getUpPosition, transform.right * 0.1f, Color.red, 5);

        if (IsWalkable(hit.normal))
        {
            Debug.DrawRay(getUpPosition, transform.forward * 0.1f, Color.blue, 5);
        }

        return isOkPos && IsWalkable(hit.normal);
    }

    /// <summary>
    /// Casts along the mesh's up axis for a length of distY / up.y, so the vertical reach stays
    /// distY when the mesh is tilted. Only a surface with a roof normal counts.
    /// </summary>
    private bool RoofAboveHead(Vector3 position, float distY)
    {
        RaycastHit hit;

        bool ok = Physics.Raycast(position, meshTransform.up, out hit, distY / meshTransform.up.y,Utils.playerClimbMask);

        Debug.DrawLine(position, position + distY * transform.up, Color.magenta, 2);

        return ok && IsRoof(hit.normal);
    }

    /// <summary>
    /// The default reach is climbJump plus the current capsule height, 0.5 + 0.8 = 1.3 while
    /// climbing.
    /// </summary>
    private bool RoofAboveHead(Vector3 position)
    {
        return RoofAboveHead(position,climbJump + controller.height);
    }

    /// <summary>
    /// Backs away from the wall along the climb reference, then sphere-casts down by
    /// climbDownJumpToEarth plus one radius. belowPosition is written even when the cast misses;
    /// only the return value says whether it is usable.
    /// </summary>
    private bool GroundBelow(Vector3 position, out Vector3 belowPosition)
    {
        belowPosition = Vector3.zero;

        Vector3 safepos;
        bool ok = GetBackSafePosition(position, -climbReferenceTransform.forward, out safepos);
        if(!ok)
            return false;

        Vector3 collisionPos;
        RaycastHit hit;
        bool go;
        float D = climbDownJumpToEarth + controller.radius;

        Debug.DrawRay(safepos + controller.radius * Vector3.up, -Vector3.up * (D), Color.cyan, 10);
        go = Utils.RaySphereCast(safepos + controller.radius * Vector3.up, controller.radius, -transform.up, out hit, out collisionPos, D, Utils.playerClimbMask);

        belowPosition = collisionPos - controller.radius * Vector3.up;

        return (go && IsWalkable(hit.normal));
    }

    /// <summary>
    /// Probes the candidate at climbIndex relative to climbReference, stores the result in that
    /// entry, and advances the index. Move candidates must pass CheckFinalClimbPosition, need climb
    /// force above 0, and need a clear path. GetDown and GetUp candidates use the ground probes,
    /// and their contact equals their point.
    /// </summary>
    private void CheckNextClimbPoint()
    {
        if(climbIndex>=climbPointInfo.Count)
            return;

        Vector3 p = Vector3.zero, n = Vector3.zero, c = Vector3.zero;
        Vector3 overP = climbReferenceTransform.TransformPoint(climbPointInfo[climbIndex].testOffset);
        Vector3 dir = climbReferenceTransform.TransformDirection(climbPointInfo[climbIndex].testNormal);
        bool ok = false;

        if (climbPointInfo[climbIndex].testType == ClimbState.Move)
        {
            if(climbPointInfo[climbIndex].testDirection%2 == 1)
                Debug.DrawRay(overP, dir * 0.5f, Color.red, 5);

            ok = CheckFinalClimbPosition(overP, dir,out p,out n,out c,true);

            if (ok && climbPointInfo[climbIndex].testDirection % 2 == 1)
                Debug.DrawRay(overP+dir*0.5f, dir * 0.5f, Color.cyan, 5);

            
            ok = ok && SavedGame.Get().hero.climbForce > 0;

            // Up and down moves (even direction codes) are rejected if the target lies more than
            // 0.6 in front of or behind the current reference plane, which keeps vertical moves on
            // the same face.
            if (state == State.Climb && climbPointInfo[climbIndex].testType == ClimbState.Move && climbPointInfo[climbIndex].testDirection%2 == 0)
            {
                float depl = Vector3.Dot(climbReferenceTransform.forward, p - climbReferenceTransform.position);

                if (Mathf.Abs(depl) > 0.6f) ok = false;
            }
                
            // Flip candidates go round to the other side of the wall. The side offset
            // -0.3·(direction-2) is +0.3 for right (1) and -0.3 for left (3).
            if(climbPointInfo[climbIndex].testTag.Contains("flip"))
            {
                ok = ok && Utils.CheckFlipTrajectory(climbReferenceTransform.position, p, -0.3f * (climbPointInfo[climbIndex].testDirection - 2), Utils.playerClimbMask); 
            }
            else
            {
                ok = ok && Utils.CheckTrajectory(climbReferenceTransform.position, climbReferenceTransform.forward, p, Utils.playerClimbMask);
            }

            if(ok && climbPointInfo[climbIndex].testDirection % 2 == 1)
                Debug.DrawRay(overP + dir, dir * 0.5f, Color.white, 5);
        }
        else
        {
            n = Vector3.up;
            if (climbPointInfo[climbIndex].testType == ClimbState.GetDown)
            {
                ok = GroundBelow(overP, out p);                
            }
            else if (climbPointInfo[climbIndex].testType == ClimbState.GetUp)
            {
                
                // Climbing over a ledge needs no roof over the probe, standable ground above it,
                // and a clear trajectory from the reference to that ground.
                ok = !RoofAboveHead(overP) && GroundAbove(overP, out p, out n);
                ok = ok && Utils.CheckTrajectory(climbReferenceTransform.position, climbReferenceTransform.forward, p, Utils.playerClimbMask);
            }

            c = p;
        }

        climbPointInfo[climbIndex].point = p;
        climbPointInfo[climbIndex].normal = n;
        climbPointInfo[climbIndex].contact = c;
        climbPointInfo[climbIndex].ok = ok;

        climbIndex++;
    }

    /// <summary>
    /// Probes 14 candidates per call, so a full sweep of the 40 entries takes three calls (14, 28,
    /// then 40). Later calls return at once.
    /// </summary>
    private void CheckNextClimbPoints()
    {
        for (int i = 0; i < 14; i++)
            CheckNextClimbPoint();
    }

    private void ClearClimbInfoVisuals()
    {
        for (int i = 0; i < climbPointInfo.Count; i++)
            SetClimbInfo(i, Vector3.zero, Vector3.forward, 0);
    }

	private void UpdateClimbInfoVisuals()
	{
        
	}

	private void UpdateClimbInfoIHMVisuals()
	{
	}
		
	/// <summary>
	/// Returns the first candidate, in list order, among those probed since the last reinit, whose
	/// direction code equals d and whose result is ok. Sideways Move candidates must also touch
	/// within 0.9 of the current objective contact, which keeps horizontal steps short. Returns -1
	/// if none match.
	/// </summary>
	private int GetBestIndexFromDirection(int d)
	{       
        // Projections are refreshed for every entry, including ones not yet probed in this sweep,
        // which still hold older contacts.
        for (int i = 0; i < climbPointInfo.Count; i++)
        {
            Vector3 diff = climbPointInfo[i].contact - climbObjectiveContact;

            climbPointInfo[i].projections = new Vector4(Vector3.Dot(diff.normalized, transform.up),
                                                    Vector3.Dot(diff.normalized, transform.right),
                                                    diff.magnitude,
                                                    (climbPointInfo[i].point - transform.position).magnitude);
        }
        
        int par = d % 2;
        for (int i = 0; i < climbIndex; i++)
        {
            bool c = true;
            if (climbPointInfo[i].testType == ClimbState.GetUp || climbPointInfo[i].testType == ClimbState.GetDown)
            {
                c = true;
            }
            else if (par == 1)
            {
                c = climbPointInfo[i].projections[2] < 0.9f;
            }

            if (climbPointInfo[i].testDirection == d && climbPointInfo[i].ok && c)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Returns the index unchanged, so horizontal direction codes are in the wall's frame rather
    /// than the camera's.
    /// </summary>
    private int GetDirIndexFromCam(int i)
    {
        return i;
    }

    /// <summary>
    /// Runs each step while hanging still. It resets the start pose for the next move, probes a
    /// batch of candidates, and turns the dominant input into at most one action: eject, jump, drop
    /// down, a wall move, or a ledge climb.
    /// </summary>
    private void ClimbWait(float vertical, float horizontal, bool jump, bool crouch)
    {
        // Presses buffered during the previous move count as if made this step.
        jump = jump || jumpInMove;
        crouch = crouch || crouchInMove;
        jumpInMove = false;
        crouchInMove = false;

        animator.SetBool("IsClimbMoving", false);
        animator.SetBool("IsClimbMovingDown", false);
        animator.SetBool("IsClimbMovingUp", false);
        animator.SetBool("IsCrouching", true);
        animator.SetBool("IsClimbClawing", true);

        // The hand contact is taken 0.8 above the mesh position, which includes the mesh's lean
        // toward the wall.
        climbStartPoint = transform.position;
        climbStartNormal = -transform.forward;
        climbStartContact = meshTransform.position + 0.8f * Vector3.up;
        climbStartTime = Time.time;
        climbTime = 0;
        climbDist = 0;

        CheckNextClimbPoints();
        // Stays idle with no clear input. It also stays idle while Crouch is held without having
        // been pressed during this climb, so a Crouch held from the ledge that started the climb
        // does not drop the character off at once.
        if ((Mathf.Abs(horizontal)<0.5f && Mathf.Abs(vertical)<0.5f && !jump && !crouch) || (MasterManager.input.GetButton("Crouch") && !crouchDownDuringClimb))
        {
            animator.SetInteger("ClawMove", 0);
            climbSpeed = 0;
            return;        
        }
       
        // Without climb force there is no sideways input. Upward wall moves also require force, so
        // only dropping down or climbing over a ledge stay possible.
        if(SavedGame.Get().hero.climbForce == 0)
        {
            horizontal = 0; 
        }

        // Keeps only the dominant axis, and snaps values beyond 0.5 to ±1. For example, (0.7, 0.4)
        // becomes vertical 0, horizontal 1.
        if (Mathf.Abs(horizontal) >= Mathf.Abs(vertical))
            vertical = 0;
        else
            horizontal = 0;

        if (Mathf.Abs(horizontal) > 0.5f)
            horizontal = Mathf.Sign(horizontal);
        if (Mathf.Abs(vertical) > 0.5f)
            vertical = Mathf.Sign(vertical);

        if (jump || crouch)
        {
            // Crouch lets go: the mesh offset is restored and the character is ejected backward
            // with no upward impulse and a 0.2 s lock. Jump costs 2 climb force, clamped at 0, and
            // jumps with the 1.2× climb impulse.
            if (crouch)
            {
                meshTransform.localPosition = initMeshLocalPosition;
                SetEjectState( -transform.forward, false, 0.2f);
            }
            else
            {
                Debug.Log("Jump");
                SavedGame.Get().hero.climbForce = Mathf.Clamp(SavedGame.Get().hero.climbForce - 2f, 0, SavedGame.Get().hero.climbForceMax);
                SetJumpState(Vector3.zero);
            }

            animator.SetInteger("ClawMove", 0);
            climbSpeed = 0;
        }
        else if (vertical < 0 && (bestI = GetBestIndexFromDirection(2))!=-1 && climbPointInfo[bestI].testType == ClimbState.GetDown)
        {
            climbObjectiveNormal = -transform.forward;
            climbObjectivePoint = climbPointInfo[bestI].point;

            animator.SetInteger("ClawMove", 0);
            climbState = ClimbState.GetDown;
            // Climb moves set transform.position directly, so the controller is disabled until
            // ClimbMove finishes the move and re-enables it.
            controller.enabled = false;

            Debug.Log("down ground");
        }
        else if((SavedGame.Get().hero.climbForce>0 && horizontal > 0   && (bestI = GetBestIndexFromDirection(GetDirIndexFromCam(1)))!=-1 && climbPointInfo[bestI].testType == ClimbState.Move))
        {
            climbState = ClimbState.Move;
            ReinitClimbPoints();
            animator.SetInteger("ClawMove", 2);
            controller.enabled = false;
            
            climbObjectivePoint = climbPointInfo[bestI].point;
            climbObjectiveNormal = climbPointInfo[bestI].normal;
            climbObjectiveContact = climbPointInfo[bestI].contact;
            climbObjectiveTag = climbPointInfo[bestI].testTag;

            climbReferenceTransform.position = climbObjectivePoint;
            climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);
        }
        else if(SavedGame.Get().hero.climbForce>0 && horizontal < 0 && (bestI = GetBestIndexFromDirection(GetDirIndexFromCam(3)))!=-1 && climbPointInfo[bestI].testType == ClimbState.Move)
        {
            climbState = ClimbState.Move;
            ReinitClimbPoints();
            animator.SetInteger("ClawMove", 4);
            controller.enabled = false;
            
            climbObjectivePoint = climbPointInfo[bestI].point;
            climbObjectiveNormal = climbPointInfo[bestI].normal;
            climbObjectiveContact = climbPointInfo[bestI].contact;
            climbObjectiveTag = climbPointInfo[bestI].testTag;           
            climbReferenceTransform.position = climbObjectivePoint;
            climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);
        }
        else if(SavedGame.Get().hero.climbForce>0 && vertical < 0 && (bestI = GetBestIndexFromDirection(2))!=-1 && climbPointInfo[bestI].testType == ClimbState.Move)
        {
            climbState = ClimbState.Move;
            ReinitClimbPoints();
            
            climbObjectivePoint = climbPointInfo[bestI].point;
            climbObjectiveNormal = climbPointInfo[bestI].normal;
            climbObjectiveContact = climbPointInfo[bestI].contact;
            climbObjectiveTag = climbPointInfo[bestI].testTag;
            climbReferenceTransform.position = climbObjectivePoint;
            climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);

            animator.SetInteger("ClawMove", 3);
            controller.enabled = false;
        }
        else if(SavedGame.Get().hero.climbForce>0 && vertical > 0 && (bestI = GetBestIndexFromDirection(0))!=-1 && climbPointInfo[bestI].testType == ClimbState.Move)
        {
            climbState = ClimbState.Move;
            ReinitClimbPoints();
            
            climbObjectivePoint = climbPointInfo[bestI].point;
            climbObjectiveNormal = climbPointInfo[bestI].normal;
            climbObjectiveContact = climbPointInfo[bestI].contact;
            climbObjectiveTag = climbPointInfo[bestI].testTag;
            climbReferenceTransform.position = climbObjectivePoint;
            climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);

            animator.SetInteger("ClawMove", 1);
            controller.enabled = false;
        }
        else if (SavedGame.Get().hero.climbForce>0 && horizontal > 0 && (bestI = GetBestIndexFromDirection(GetDirIndexFromCam(1))) != -1 && climbPointInfo[bestI].testType == ClimbState.Move)
        {
            climbState = ClimbState.Move;
            ReinitClimbPoints();
            animator.SetInteger("ClawMove", 2);
            
            climbObjectivePoint = climbPointInfo[bestI].point;
            climbObjectiveNormal = climbPointInfo[bestI].normal;
            climbObjectiveContact = climbPointInfo[bestI].contact;
            climbObjectiveTag = climbPointInfo[bestI].testTag;
            climbReferenceTransform.position = climbObjectivePoint;
            climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);

            controller.enabled = false;
        }
        else if (SavedGame.Get().hero.climbForce>0 && horizontal < 0 && (bestI = GetBestIndexFromDirection(GetDirIndexFromCam(3))) != -1 && climbPointInfo[bestI].testType == ClimbState.Move)
        {
            climbState = ClimbState.Move;
            ReinitClimbPoints();
            animator.SetInteger("ClawMove", 4);
            
            climbObjectivePoint = climbPointInfo[bestI].point;
            climbObjectiveNormal = climbPointInfo[bestI].normal;
            climbObjectiveContact = climbPointInfo[bestI].contact;
            climbObjectiveTag = climbPointInfo[bestI].testTag;
            climbReferenceTransform.position = climbObjectivePoint;
            climbReferenceTransform.rotation = Quaternion.LookRotation(-climbObjectiveNormal + climbObjectiveNormal.y * Vector3.up);

            controller.enabled = false;
        }
        else if (vertical > 0 && (bestI = GetBestIndexFromDirection(0))!=-1 && climbPointInfo[bestI].testType==ClimbState.GetUp)
        {
            climbObjectiveNormal = -transform.forward;
            climbObjectivePoint = climbPointInfo[bestI].point;
            climbState = ClimbState.GetUp;
            ReinitClimbPoints();
            
            controller.enabled = false;
            animator.SetBool("IsCrouching", true);
            animator.SetBool("IsClimbClawing", false);
            animator.SetInteger("ClawMove", 0);
            climbSpeed = 0;

            Debug.Log("Remonte! :D");
        }
        else
        {
            animator.SetBool("IsClimbMoving", false);
            animator.SetInteger("ClawMove", 0);
            climbSpeed = 0;
        }
    }

    /// <summary>
    /// Advances the current climb interpolation. Position moves linearly from start to objective,
    /// yaw turns with it, and the mesh leans toward the wall. When the move ends it goes back to
    /// Wait and charges the distance against climb force, or hands over to Run for the ledge and
    /// drop sub-states.
    /// </summary>
    private void ClimbMove(float vertical, float horizontal, bool jump, bool crouch)
    {
        if (animator.GetInteger("ClawMove") != 0)
        {
            SetRunSmokeRate(1f);
        }
        else
        {
            SetRunSmokeRate(0);
        }

        if(climbState == ClimbState.Wait)
            return;

        // Keeps probing around the destination while moving, so ClimbWait has fresh candidates as
        // soon as the move ends.
        if (climbState == ClimbState.Move || climbState == ClimbState.ToClimb)
        {
            CheckNextClimbPoints();
        }

        if (jump) jumpInMove = true;
        if (crouch) crouchInMove = true;
        climbTime += Time.deltaTime;
        
        if (climbState == ClimbState.Move)
        {           
            // Wall moves ease toward climbSpeedMax by 15% of the remaining gap each step (0, 0.75,
            // 1.39, ...). Other sub-states move at a fixed 8.
            climbSpeed = Mathf.Lerp(climbSpeed, climbSpeedMax, 0.15f);
        }
        else
            climbSpeed = 8;
        climbDist += Time.deltaTime * climbSpeed;

        float dist = (climbStartPoint - climbObjectivePoint).magnitude;

        // The blend level is the share of the start-to-objective distance covered so far, clamped
        // to [0, 1].
        float level = climbDist / dist;
        level = Mathf.Clamp(level,0, 1);

        Vector3 climb2NormalVec2 = new Vector3(climbObjectiveNormal.x, 0, climbObjectiveNormal.z);
        climb2NormalVec2.Normalize();
        Vector3 climbNormalVec2 = new Vector3(climbStartNormal.x, 0, climbStartNormal.z);
        climbNormalVec2.Normalize();

        Quaternion climbStartOrient = Quaternion.LookRotation(-climbNormalVec2, Vector3.up), climbEndOrient = Quaternion.LookRotation(-climb2NormalVec2, Vector3.up);
        // A flip turns through a middle orientation perpendicular to the travel direction during
        // the first half, then turns to the final facing. "flipl" mirrors the middle orientation.
        if(climbObjectiveTag != null && climbObjectiveTag.Contains("flip"))
        {
            Vector3 rotationNormal = Vector3.Cross(climbObjectivePoint - climbStartPoint, Vector3.up);
            if(climbObjectiveTag == "flipl") rotationNormal *= -1;

            Quaternion climbMiddleOrient = Quaternion.LookRotation(rotationNormal,Vector3.up);
            if (level < 0.5)
                transform.rotation = Quaternion.Slerp(climbStartOrient, climbMiddleOrient, level * 2.0f);
            else
                transform.rotation = Quaternion.Slerp(climbMiddleOrient, climbEndOrient, (level-0.5f) * 2.0f);
        }
        else
        {
            transform.rotation = Quaternion.Slerp(climbStartOrient, climbEndOrient, level);
        }

        Vector3 climbStartForward = Vector3.zero;
        Vector3 climbEndForward = Vector3.zero;
        if (climbState == ClimbState.Move || climbState == ClimbState.ToClimb)
        {
            // The lean length is the distance from the pivot's chest point (0.8 up) to the hand
            // contact. The mesh is pushed forward by that amount at the start and end, blended
            // over the move.
            climbStartForward = (climbStartContact - climbStartPoint - Vector3.up * 0.8f).magnitude * Vector3.forward;
            climbEndForward = (climbObjectiveContact - climbObjectivePoint - Vector3.up * 0.8f).magnitude * Vector3.forward;
        }

        transform.position = climbStartPoint + (climbObjectivePoint - climbStartPoint) * level;
        
        meshTransform.localPosition = Vector3.Lerp(climbStartForward, climbEndForward, level);

        
        bool rep = level >= 1;

        // A wall move completes one step early, as soon as the next increment would pass the full
        // distance.
        if (climbState == ClimbState.Move)
            rep = (climbDist + Time.deltaTime * climbSpeed) > dist;

        if (rep)
        {
            controller.enabled = true;
            if (climbState == ClimbState.Move || climbState == ClimbState.ToClimb)
            {
                // Both the stored climbed distance and the force cost equal the length of the
                // move. For example, a 1.0 move with 10 force leaves 9.
                if(climbState == ClimbState.Move)
                    SavedGame.Get().hero.climbedDistance += (climbObjectivePoint - climbStartPoint).magnitude;


                climbState = ClimbState.Wait;
                SavedGame.Get().hero.climbForce = Mathf.Clamp(SavedGame.Get().hero.climbForce - (climbObjectivePoint - climbStartPoint).magnitude, 0, SavedGame.Get().hero.climbForceMax);
            }
            else if (climbState == ClimbState.Jump) 
            {
                Debug.Log("Jump");
                SavedGame.Get().hero.climbForce = Mathf.Clamp(SavedGame.Get().hero.climbForce - 2f, 0, SavedGame.Get().hero.climbForceMax);
                SetJumpState(Vector3.zero);
            }
            else
            {
                // GetUp and GetDown end standing in Run, then crouch, because the landing spot was
                // only checked for 0.85 of height.
                SetRunState();
                Crouch();
            }
        }
    }

    /// <summary>
    /// Entry point for the Climb state. It clamps negative climb force to 0 with an effect, and
    /// lets swim force refill. ClimbWait runs first, so a move it starts advances in the same step;
    /// ClimbMove runs only if the character is still climbing afterwards.
    /// </summary>
    private void Climb2(float vertical, float horizontal, bool jump, bool crouch)
    {
        if(SavedGame.Get().hero.climbForce<0)
        {
            SavedGame.Get().hero.climbForce = 0;
            GameObject o = Utils.Instantiate("Prefabs/Effects/Particles/zeroMagneticEnergy", leftHandTransform.position, Quaternion.identity);
            o.transform.parent = leftHandTransform;
            o.transform.localPosition = Vector3.zero;
        }

        RefillSwimForce();

        if (climbState == ClimbState.Wait)
            ClimbWait(vertical, horizontal, jump, crouch);

        if (state == State.Climb)
            ClimbMove(vertical, horizontal, jump, crouch);
    }

    private bool ClimbTransition(Vector3 point, Vector3 direction,
                    out Vector3 climbObjectivePoint, out Vector3 climbObjectiveNormal, out Vector3 climbObjectiveContact)
    {
        return ClimbTransition(point, direction, out climbObjectivePoint, out climbObjectiveNormal, out climbObjectiveContact, false); 
    }
    /// <summary>
    /// Tests whether an airborne character can grab the wall it touched. It needs a contact this
    /// step with a Climbable object, climb force, some time in the air, a climbable contact frame,
    /// and a valid hang spot. With fromClimb the character must also be falling, so a jump off a
    /// wall cannot re-grab on the way up.
    /// </summary>
    private bool ClimbTransition(Vector3 point, Vector3 direction,
                    out Vector3 climbObjectivePoint, out Vector3 climbObjectiveNormal, out Vector3 climbObjectiveContact, bool fromClimb)
    {
        climbObjectivePoint = Vector3.zero;
        climbObjectiveNormal = Vector3.zero;
        climbObjectiveContact = Vector3.zero;

        bool goodDirection = moveDirection.y < 0;

        if(!fromClimb)
        {
            goodDirection = true;
        }

        return (nbContacts > 0 && 
            lastContactHit.gameObject.tag == "Climbable" && 
            SavedGame.Get().hero.climbForce > 0 && goodDirection &&
            timeInAir > timeInAirBeforeClimb && 
            IsClimbable(-lastContactFrame.forward) && 
                CheckFinalClimbPosition(point, direction,
                    out climbObjectivePoint, out climbObjectiveNormal, out climbObjectiveContact, fromClimb));
    }

    /// <summary>
    /// Lets a crouching character walk off an edge onto the face below. The probe starts one unit
    /// below point and looks opposite to direction, back toward the face under the edge. From Run,
    /// direction is the facing; from Jump it is reversed. The 0·direction term adds nothing. The
    /// path is then checked with a 0.5 argument to CheckClimbDownTrajectory.
    /// </summary>
    private bool CrouchToClimbTransition(Vector3 point, Vector3 direction,
                   out Vector3 climbObjectivePoint, out Vector3 climbObjectiveNormal, out Vector3 climbObjectiveContact)
    {
        climbObjectivePoint = Vector3.zero;
        climbObjectiveNormal = Vector3.zero;
        climbObjectiveContact = Vector3.zero;
        Vector3 dec = point + 0.0f * direction.normalized - Vector3.up;
        Vector3 dir = -direction.normalized;
        bool basic = (SavedGame.Get().hero.climbForce > 0 &&
            CheckFinalClimbPosition(dec, dir,
                    out climbObjectivePoint, out climbObjectiveNormal, out climbObjectiveContact,false));
        if(!basic)
            return false;

        return Utils.CheckClimbDownTrajectory(point, direction, climbObjectivePoint, 0.5f,Utils.playerClimbMask);
    }

    /// <summary>
    /// While a jump touches a Climbable surface, probes three points straight ahead of reference,
    /// at distances 0, 0.25 and 0.5, for ground that is higher than the reference. The first point
    /// with no roof and a clear path wins, and pos holds its foot point.
    /// </summary>
    private bool JumpToUpperRunTransition(Transform reference,out Vector3 pos, out Vector3 normal)
    {
        pos = Vector3.zero;
        normal = Vector3.up;

        if (nbContacts == 0 || lastContactHit.gameObject.tag != "Climbable" || timeInAir < timeInAirBeforeClimb)
            return false;

        List<ClimbPointInfo> points = new List<ClimbPointInfo>() {
                new ClimbPointInfo(Vector3.zero,Vector3.zero,0,ClimbState.GetUp),
                new ClimbPointInfo(Vector3.forward*0.25f,Vector3.zero,0,ClimbState.GetUp),
                new ClimbPointInfo(Vector3.forward*0.5f,Vector3.zero,0,ClimbState.GetUp),
            };

        for (int i = 0; i < points.Count; i++)
        {
            Vector3 climbObjectivePoint = Vector3.zero;
            Vector3 overP = reference.TransformPoint(points[i].testOffset);
            Vector3 dir = reference.TransformDirection(points[i].testNormal);
            bool ok = false;

            normal = Vector3.up;
            ok = !RoofAboveHead(overP) && GroundAbove(overP, out pos, out normal) && (pos.y > reference.position.y);
            ok = ok && Utils.CheckTrajectory(reference.position, reference.forward, pos, Utils.playerClimbMask);

            if (ok)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True when the last physics step touched at least one BreakingGround trigger that is not
    /// breakable.
    /// </summary>
    public bool IsSafe()
    {
        return nbSafeGround > 0;
    }

    public float GetLife()
    {
        return SavedGame.Get().hero.life;
    }

    public float GetLifeMax()
    {
        return SavedGame.Get().hero.lifeMax;
    }

    public GameObject GetHeldItem(ItemName n)
    {
        return heldItem[(int)n];
    }

    public float GetClimbForce()
    {
        return SavedGame.Get().hero.climbForce;
    }

    public float GetClimbForceMax()
    {
        return SavedGame.Get().hero.climbForceMax;
    }

    public float GetSwimForce()
    {
        return SavedGame.Get().hero.swimForce;
    }

    public float GetSwimForceMax()
    {
        return SavedGame.Get().hero.swimForceMax;
    }

    public bool GetIsOnExit()
    {
        return isOnExit;
    }

    public State GetState()
    {
        return state;
    }

    public Vector3 GetLastGroundPosition()
    {
        return lastGroundPosition;
    }

    public Quaternion GetLastGroundRotation()
    {
        return lastGroundRotation;
    }

    /// <summary>
    /// Returns the live array rather than a copy, so the caller sees later updates.
    /// </summary>
    public float[] GetTimeSinceDown()
    {
        return timeSinceDown;
    }

    public void ReInitAction()
    {
        actionObject = null;
        action = Action.None;
    }

    /// <summary>
    /// Shield blocking is off while climbing, swimming, grappling, landing or drowning.
    /// </summary>
    private bool StateEnablesBlocking(State s)
    {
        return (s != State.Climb && s != State.Swim && s != State.Graple && s != State.Landing && s != State.Drown);
    }

	public void Damage(float damage, Vector3 impact, int hit, string origin)
	{
        Damage(damage, impact, hit, origin, true);
	}
    /// <summary>
    /// A hit is applied when its id differs from the last one or is -1, and when at least 1.5 s
    /// have passed since the last applied hit. A shield block, possible only for ordinary origins
    /// and when facing the impact, costs 6 climb force per damage point. It stuns and returns
    /// without touching lastHitTime, so blocked hits start no invulnerability window. Lava and boss
    /// hits still pass through the block.
    /// </summary>
    public void Damage(float damage, Vector3 impact, int hit, string origin, bool playStunnedAnim)
    {
        if (MasterManager.playerMasterPause())
            return;

        if (hit != lastHitNumber || hit == -1)
        {
            if (Time.time > lastHitTime + 1.5f)
            {
                MouseCameraControl cc = mainCamera.GetComponent<MouseCameraControl>();          
                MasterManager.mainCameraControl.SetBuzz(transform.position, 5, 0.1f, 0.25f, 0.25f);
                GameObject g = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position+Vector3.up, Quaternion.identity);
                g.GetComponent<SoundEcho>().radius = 5;
                Utils.Instantiate("Prefabs/Effects/Particles/hitBurst", transform.position + Vector3.up * controller.height, Quaternion.identity);

                if (MasterManager.input.GetButton("Block") && StateEnablesBlocking(state) && 
                    SavedGame.Get().hero.items[(int)ItemName.Shield].enabled && origin != "kraken" && origin != "super" && origin != "triggerDamage" &&
                    SavedGame.Get().hero.climbForce > 0 && shield!=null && Vector3.Dot(shield.transform.forward,impact)<0)
                {
                    Quaternion orient = Quaternion.LookRotation(-(impact-impact.y*Vector3.up));
                    Utils.Instantiate("Prefabs/Items/magneticShield", transform.position + Vector3.up, orient);
                    SavedGame.Get().hero.climbForce -= damage*6;
                    if (!origin.Contains("lava") && !origin.Contains("boss"))
                    {
                        SetStunnedState(impact, true);
                        StartCoroutine(MaterialRim(skinnedMeshRenderers[0].material, 1, 0.5f, 0.2f, 1, Color.blue));
                        return;
                    }
                }

                Debug.Log("Hit " + hit + " at " + Time.time);
                lastHitTime = Time.time;
                lastHitNumber = hit;

                cc.SetBlur(3);
                if (origin.Contains("anchorRoot") || origin.Contains("fistRoot"))
                {
                    Utils.Instantiate("Prefabs/Effects/Particles/Smoke/impactSmoke", transform.position + Vector3.up, Quaternion.identity);
                    Utils.Instantiate("Prefabs/Utils/megaHitSound", transform.position + Vector3.up, Quaternion.identity);
                }

                // Life is clamped at 0. Update then notices the death and loads the menu.
                SavedGame.Get().hero.life -= damage;
                StartCoroutine(MaterialRim(skinnedMeshRenderers[0].material, 1.5f, 0.7f, 0.5f, 1, Color.red));

                if (SavedGame.Get().hero.life <= 0)
                    SavedGame.Get().hero.life = 0;

                if (playStunnedAnim)
                    SetStunnedState(impact, false, origin);
            }
        }
    }

    /// <summary>
    /// Pulses the rim shader value. h = (sin(2πt/period)+1)·amplitude/2 · amplitude·(1 -
    /// t/duration), so the peak scales with amplitude squared and fades linearly to 0. For example,
    /// amplitude 1.5 gives 1.125 at t = 0. The value is reset to 0 when the coroutine ends.
    /// </summary>
    public IEnumerator MaterialRim(Material mat, float amplitude, float duration, float period, float power, Color color)
    {
        mat.SetFloat("_RimPower", power);
        mat.SetColor("_RimColor", color);
        float timeStart = Time.time;
        float t;
        while ((t = (Time.time - timeStart)) < duration)
        {
            float h = Mathf.Sin(t * 2 * Mathf.PI / period) + 1;
            h = h * amplitude * 0.5f;
            h *= (-t * amplitude / duration + amplitude);
            mat.SetFloat("_RimAmplitude", h);
            yield return null;
        }
        mat.SetFloat("_RimAmplitude", 0f);
    }

    public void SetPosition(string objectName)
    {
        GameObject g = GameObject.Find(objectName);
        SetPosition(g.transform.position, g.transform.rotation);
    }

    public void SetPosition(Vector3 newPos)
    {
        SetPosition(newPos, Quaternion.identity);
    }

    /// <summary>
    /// Teleports the character. It clears velocity and the platform link, resets the camera, enters
    /// Run, and runs one zero-input Move so contacts and grounding refresh at once. If the
    /// character is already in Run, SetRunState returns early and CleanState does not run.
    /// </summary>
    public void SetPosition(Vector3 newPos, Quaternion newOrient)
    {
        transform.position = newPos;
        transform.rotation = newOrient;

        Debug.Log("Set Player Pos To " + newPos);

        moveDirection = Vector3.zero;
        activePlatform = null;

        mainCamera.GetComponent<MouseCameraControl>().InitPosition();

        SetRunState();
        Move(0, 0, 0, 0, false, false, false, false, false);

        waterContact.ReinitDryTime();
    }

    public Collider GetLastGroundCollider()
    {
        return lastGroundCollider;
    }

    /// <summary>
    /// Reuses the climb fields. Grappling pulls the character toward climbObjectivePoint, then
    /// attaches to the wall with SetClimbingState. A call while already grappling is ignored.
    /// </summary>
    private void SetGrapleState(Vector3 point, Vector3 normal, Vector3 contact)
    {
        if (state == State.Graple)
            return;

        CleanState();
        state = State.Graple;
        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsGrapling", true);

        climbState = ClimbState.Move;
        climbStartPoint = transform.position;
        climbStartNormal = -transform.forward;
        climbObjectivePoint = point;
        climbObjectiveNormal = normal;
        climbObjectiveContact = contact;
        climbStartTime = Time.time;
        climbTime = 0;

        timeInAir = 0;
        moveDirection = Vector3.zero;
        Debug.Log("Set Graple");

        activePlatform = null;
    }

    private void SetGrapleBackState()
    {
        if (state == State.GrapleBack)
            return;

        CleanState();
        state = State.GrapleBack;
        animator.SetInteger("AttackNumber", 0);

        timeInAir = 0;
        moveDirection = Vector3.zero;
        Debug.Log("Set GrapleBack");

        activePlatform = null;
    }

    /// <summary>
    /// The slide starts at slidePower along gravity projected onto the wall plane. For a normal (0,
    /// 0.2, 0.98), -up + 0.2·n = (0, -0.96, 0.196), which normalizes to about (0, -0.98, 0.2) and
    /// gives roughly (0, -19.6, 4).
    /// </summary>
    private void SetSlideState()
    {
        if (state == State.Slide)
            return;

        if (state == State.Jump)
        {
            CheckJumpRecordData();
        }

        state = State.Slide;
        CleanState();
        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsSliding", true);

        timeInAir = 0;
        Vector3 slideDirection = -Vector3.up - Vector3.Dot(-Vector3.up, lastWallFrame.normal) * lastWallFrame.normal;
        moveDirection = slideDirection.normalized * slidePower;
        Debug.Log("Set Slide");
    }

    private void InitJumpRecordData()
    {
        jumpStart = transform.position;
    }

    /// <summary>
    /// Records drops, not rises: height is start minus current. A fall from y = 20 to y = 12 gives
    /// 8, which is stored and shown only if it exceeds 5 and the saved record.
    /// </summary>
    private void CheckJumpRecordData()
    {
        Debug.Log("Check Jump Record");
        float height = (jumpStart - transform.position).y;
        if (height > 5 && height > SavedGame.Get().hero.jumpRecord)
        {
            Debug.Log("NEX RECORD " + height);
            SavedGame.Get().hero.jumpRecord = height;
            UIManager.Get().SetNewJumpRecord(height);
        }
    }

    public void SetJumpState(Vector3 direction)
    {
        SetJumpState(direction, true);
    }

    public void SetJumpState(Vector3 direction, bool impulse)
    {
        SetJumpState(direction, impulse, jumpSpeed);
    }

    /// <summary>
    /// Ignored when already jumping. With impulse, the vertical speed is jumpSpeed, or 1.2× from
    /// water or a wall; for example 5 gives 6. Without impulse the current velocity is kept, which
    /// turns a walk off an edge into a fall. The jumpSpeed parameter shadows the field, so a caller
    /// can set the launch speed, as the Jumper trigger does with 20.
    /// </summary>
    public void SetJumpState(Vector3 direction, bool impulse, float jumpSpeed)
    {
        if (state == State.Jump)
            return;

        if (state != State.Eject)
            InitJumpRecordData();

        lastState = state;

        if (impulse)
        {
            if (state == State.Swim)
                moveDirection = new Vector3(direction.x, 1.2f * jumpSpeed, direction.z);
            else if (state == State.Climb)
                moveDirection = new Vector3(direction.x, 1.2f * jumpSpeed, direction.z);
            else
                moveDirection = new Vector3(direction.x, jumpSpeed, direction.z);
        }

        // Only a slide passes on its velocity as a fading horizontal impulse.
        if (state == State.Slide)
            moveDirectionImpulse = moveDirection;
        else
            moveDirectionImpulse = Vector3.zero;

        if (state == State.Run)
        {
            CreateJumpSmoke(moveDirection.y);
            Utils.Instantiate("Prefabs/Effects/Particles/jumpTriggerSpikes", transform.position, Quaternion.identity);
        }

        if (state == State.Swim)
        {
            // The splash is placed at the water surface height, under the character.
            Vector3 splashPosition = new Vector3(transform.position.x, swimRefTransform.position.y, transform.position.z);
            Utils.Instantiate("Prefabs/Effects/Particles/Water/littleWaterSplashDroplets", splashPosition, Quaternion.identity);
        }

        state = State.Jump;
        CleanState();
        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsJumping", true);
        meshTransform.localPosition = initMeshLocalPosition;

        timeInAir = 0;
        // Stored for every jump and fall, so SetLandingState measures the full drop.
        jumpStartPosition = transform.position;
        Debug.Log("Set Jump " + moveDirection.y);

        activePlatform = null;
    }

    /// <summary>
    /// Knockback without control. The vertical speed is jumpSpeed with impulse, otherwise
    /// direction.y. _stunTime is how long Eject waits before it allows climb, slide or fall
    /// transitions. Leaving a wall snaps the character to the safe spot behind it.
    /// </summary>
    public void SetEjectState(Vector3 direction, bool impulse, float _stunTime)
    {
        if (state == State.Eject)
            return;

        moveDirection = new Vector3(direction.x, impulse ? jumpSpeed : direction.y, direction.z);

        if (state == State.Run)
            CreateJumpSmoke(moveDirection.y);

        State previousState = state;
        state = State.Eject;
        CleanState();

        if (previousState == State.Climb)
        {
            Vector3 safePos;
            bool ok = GetBackSafePosition(transform.position, -transform.forward, out safePos);
            if (!ok)
            {
                Debug.DrawLine(transform.position, -transform.forward * 4, Color.red, 100);
                Debug.LogError("Eject from climb can't find safe pos! This shouldn't happen!");
            }
            transform.position = safePos;
        }

        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsJumping", true);

        timeInAir = 0;
        stunnedTime = _stunTime;
        Debug.Log("Set Eject");

        activePlatform = null;
    }

    public void SetEjectState(Vector3 direction)
    {
        SetEjectState(direction, true);
    }

    public void SetEjectState(Vector3 direction, bool impulse)
    {
        SetEjectState(direction, impulse, 1.2f);
    }

    /// <summary>
    /// A landing after a long or fast fall. With the Shield item, holding Fire1 spawns a hit zone,
    /// releasing Crouch makes a sound echo, and holding Crouch lands softly. Every touched
    /// Damageable takes 5 damage and a push of 15 away from the landing point. Vertical external
    /// force is removed. A drop above 12 without the Shield item costs 1 life.
    /// </summary>
    public void SetLandingState()
    {
        if (state == State.Landing)
            return;

        if (state == State.Jump)
        {
            CheckJumpRecordData();
        }

        state = State.Landing;
        Utils.Instantiate("Prefabs/Effects/Particles/Smoke/landingSmoke", transform.position + 0.7f * Vector3.up, Quaternion.identity);

        if (SavedGame.Get().hero.items[(int)ItemName.Shield].enabled)
        {
            Utils.Instantiate("Prefabs/Items/landingShield", transform.position, Quaternion.identity);
            if (MasterManager.input.GetButton("Fire1"))
            {
                Utils.Instantiate("Prefabs/Effects/Particles/Fight/megaSlashParticles", transform.position, Quaternion.identity);
                GameObject hitZone = Utils.Instantiate("Prefabs/Utils/hitZone", transform.position, Quaternion.identity);
                hitZone.transform.parent = transform;
            }
            else if (!MasterManager.input.GetButton("Crouch"))
            {
                CreateStepEcho(transform);
            }
            else
            {
                Debug.Log("Smooth Landing!");
                Utils.Instantiate("Prefabs/Effects/Particles/smoothLanding", transform.position, Quaternion.identity);
            }
        }

        MasterManager.mainCameraControl.SetBuzz(transform.position, 5, 0.1f, 0.25f, 0.25f);

        CleanState();
        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsLanding", true);
        CreateJumpSmoke(10);

        for (int i = 0; i < contactFrames.Count; i++)
        {
            Damageable dam = contactFrames[i].collider.GetComponentInParent<Damageable>();
            if (dam != null)
            {
                dam.SetDamage(5, (dam.transform.position - transform.position).normalized * 15, -1, "landing", Projectile.ProjectileType.Unknown);
            }
        }

        timeInAir = 0;
        timeSinceLanding = 0;
        localForce -= localForce.y * Vector3.up;

        Debug.Log("Set Landing - jump height " + (jumpStartPosition.y - transform.position.y));
        if (jumpStartPosition.y - transform.position.y > 12 && !SavedGame.Get().hero.items[(int)ItemName.Shield].enabled)
        {
            Damage(1, Vector3.zero, -1, "landing");
        }
    }

    /// <summary>
    /// Starts or continues a Bo combo. AttackNumber counts up while nextSlash was set, otherwise it
    /// restarts at 1. The swing heads for the auto-aim guard, or moves up to the selected item's
    /// range along the input or facing direction.
    /// </summary>
    public void SetSlashState()
    {
        state = State.Slash;
        CleanState();

        if (nextSlash)
            animator.SetInteger("AttackNumber", animator.GetInteger("AttackNumber") + 1);
        else
            animator.SetInteger("AttackNumber", 1);

        autoAimTarget = FindAutoTarget(MasterManager.input.GetAxis("Vertical"), MasterManager.input.GetAxis("Horizontal"));
        Vector3 direction = GetDirectionFromCamera(MasterManager.input.GetAxis("Vertical"), MasterManager.input.GetAxis("Horizontal"));

        if (autoAimTarget == null)
        {
            if (direction.magnitude > 0.1f)
                autoAimDirection = direction;
            else
                autoAimDirection = transform.forward;

            autoAimPosition = transform.position + autoAimDirection * SavedGame.Get().hero.items[(int)selectedItem].range;
        }
        else
        {
            autoAimDirection = (autoAimTarget.position - transform.position).normalized;
            autoAimPosition = autoAimTarget.position;
        }

        nextSlash = false;
        timeSinceLastSlash = 0;
        // Each swing gets a new hitNumber. The modulo wraps int.MaxValue back to 0 rather than
        // letting it overflow to negative.
        boContact.hitNumber = (boContact.hitNumber + 1) % int.MaxValue;
        boContact.selected = true;

        EnableRunSmoke();
        Utils.Instantiate("Prefabs/Utils/swooshSound", transform.position, Quaternion.identity);
    }

    /// <summary>
    /// AttackNumber 100 marks the charged attack. Slash checks it to enlarge the Bo hitbox and
    /// raise its damage.
    /// </summary>
    public void SetMegaAttackState()
    {
        state = State.Slash;
        CleanState();
        animator.SetInteger("AttackNumber", 100);
        Debug.Log("Mega Attack !");

        autoAimDirection = transform.forward;
        autoAimPosition = transform.position + transform.forward * SavedGame.Get().hero.items[(int)selectedItem].range;

        nextSlash = false;
        boContact.hitNumber = (boContact.hitNumber + 1) % int.MaxValue;
        boContact.selected = true;

        EnableRunSmoke();
        MasterManager.mainCameraControl.SetBuzz(transform.position, 5, 0.1f, 0.5f, 0.5f);
        Utils.Instantiate("Prefabs/Utils/swooshSound", transform.position, Quaternion.identity);
        Utils.Instantiate("Prefabs/Utils/fireSound", transform.position, Quaternion.identity);
        GameObject o = Utils.Instantiate("Prefabs/Effects/Particles/Fight/megaSlashParticles", transform.position, Quaternion.identity);
        o.transform.parent = transform;
    }

    public void SetNextSlash()
    {
        nextSlash = true;
    }

    public void SetStunnedState(Vector3 impactSpeed)
    {
        SetStunnedState(impactSpeed, false, string.Empty);
    }

    public void SetStunnedState(Vector3 impactSpeed, bool block)
    {
        SetStunnedState(impactSpeed, block, string.Empty);
    }

    /// <summary>
    /// Knocks the character back with upward speed 3, or 1.5 when blocking, 5 from lava, 30 from
    /// the kraken, 7 from a tentacle. Horizontal speed comes from the impact. A dead hero is thrown
    /// 1.5× harder. stunnedTime is a timestamp here, pushed 10 s or 5 s ahead for kraken hits, and
    /// Stunned ends 0.3 s after it.
    /// </summary>
    public void SetStunnedState(Vector3 impactSpeed, bool block, string origin)
    {
        State previousState = state;
        state = State.Stunned;
        CleanState();
        animator.SetInteger("AttackNumber", 0);

        // Leaving a wall snaps the character to a safe spot behind it before the knockback.
        if (previousState == State.Climb)
        {
            Vector3 safePos;
            bool ok = GetBackSafePosition(transform.position, -transform.forward, out safePos);
            if (!ok)
                Debug.LogError("Stunned from climb can't find safe pos! This shouldn't happen!");
            transform.position = safePos;
            animator.SetBool("IsStunned", true);
        }
        else
        {
            bool crouchMandatory = IsCrouchMandatory(transform.position);
            if (crouchMandatory)
            {
                Crouch();
            }
            else
            {
                animator.SetBool("IsStunned", !block);
                animator.SetBool("IsFightIdle", block);
                animator.SetBool("IsBlocking", true);
            }
        }

        timeInAir = 0;
        stunnedTime = Time.time;

        float impactHeight = 3;
        if (block)
            impactHeight = 1.5f;
        if (origin == "lavaZone" || origin == "lavaWave")
            impactHeight = 5;

        if (origin == "kraken")
        {
            stunnedTime = Time.time + 10;
            impactHeight = 30;
        }
        else if (origin == "krakenTentacle")
        {
            stunnedTime = Time.time + 5;
            impactHeight = 7;
        }

        moveDirection = new Vector3(impactSpeed.x, impactHeight, impactSpeed.z);
        if (SavedGame.Get().hero.life <= 0)
            moveDirection *= 1.5f;

        Debug.Log("Set Stunned");

        activePlatform = null;
    }

    /// <summary>
    /// Entering water while still rising in a jump, ejection or stun is ignored, so swimming starts
    /// only on the way down.
    /// </summary>
    public void SetSwimState(Transform reference)
    {
        if (state == State.Jump && moveDirection.y >= 0)
            return;
        if (state == State.Eject && moveDirection.y >= 0)
            return;
        if (state == State.Stunned && moveDirection.y >= 0)
            return;

        if (state == State.Jump)
        {
            CheckJumpRecordData();
        }

        // Without the fins the hero drowns instead of swimming. The same check diverts
        // SetTurtleState.
        if (!SavedGame.Get().hero.items[(int)ItemName.Swim].enabled)
        {
            SetDrownState(reference);
            return;
        }

        // Already swimming: nothing more to do. This check comes after the item test, so a missing
        // item still diverts to drowning.
        if (state == State.Swim)
            return;

        state = State.Swim;
        CleanState();
        animator.SetBool("IsFloating", true);
        animator.SetInteger("AttackNumber", 0);

        HideAllHeldItems();
        selectedItem = ItemName.None;

        swimRefTransform = reference;
        Debug.Log("Set Swim");

        activePlatform = null;
    }

    public void SetTurtleState(Transform reference)
    {
        if (!SavedGame.Get().hero.items[(int)ItemName.Swim].enabled)
        {
            SetDrownState(reference);
            return;
        }

        if (state == State.Turtle)
            return;

        state = State.Turtle;
        CleanState();
        animator.SetInteger("AttackNumber", 0);

        HideAllHeldItems();
        selectedItem = ItemName.None;

        swimRefTransform = reference;
        Debug.Log("Set Turtle");

        // Spawns the turtle slightly below the character in the master scene and parents the
        // character to its spine bone. CleanState detaches it again when another state starts.
        Instantiate(Resources.Load("Prefabs/Sounds/conchSound"), transform.position, Quaternion.identity);
        GameObject turtle = (GameObject)Instantiate(Resources.Load("Prefabs/Animals/turtle"), transform.position - Vector3.up * 0.45f, Quaternion.identity);
        SceneManager.MoveGameObjectToScene(turtle, MasterManager.GetMasterScene());
        transform.parent = turtle.transform.Find("turtle/turtleArmature/root/spine");

        activePlatform = null;

        if (!SavedGame.Get().dialogs.ContainsKey("talTurtle1"))
            MasterManager.dialogPlayer.Play("talTurtle1");
    }

    public void SetDrownState(Transform reference)
    {
        if (state == State.Drown)
            return;

        state = State.Drown;
        CleanState();
        animator.SetBool("IsFloating", true);
        animator.SetInteger("AttackNumber", 0);

        HideAllHeldItems();
        selectedItem = ItemName.None;

        swimRefTransform = reference;
        Debug.Log("Set Drown");

        activePlatform = null;
    }

    private void CreateJumpSmoke(float moveDirectionY)
    {
        Utils.Instantiate("Prefabs/Effects/Particles/Smoke/jumpSmoke", transform.position, Quaternion.identity);
    }

    public void EnableRunSmoke()
    {
        foreach (ParticleSystem p in smokeParticleSystems)
            p.enableEmission = true;
    }

    public void DisableRunSmoke()
    {
        foreach (ParticleSystem p in smokeParticleSystems)
            p.enableEmission = false;
    }

    /// <summary>
    /// The emission rate is runSmokeMasterRate × f. For example, f = 0.6 gives 24 particles per
    /// second.
    /// </summary>
    public void SetRunSmokeRate(float f)
    {
        foreach (ParticleSystem p in smokeParticleSystems)
            p.emissionRate = runSmokeMasterRate * f;
    }

    public void EnableNotes()
    {
        foreach (ParticleSystem p in musicParticleSystems)
            p.enableEmission = true;
    }

    public void DisableNotes()
    {
        foreach (ParticleSystem p in musicParticleSystems)
            p.enableEmission = false;
    }

    private void CreateStepEcho(Transform t)
    {
        CreateStepEcho(t, true);
    }

    /// <summary>
    /// The echo's first child is its visible part; it can be hidden while the echo's SoundEcho
    /// radius still applies. The echo is parented to t so it follows the character.
    /// </summary>
    private void CreateStepEcho(Transform t, bool activeRender)
    {
        GameObject echo = Utils.Instantiate("Prefabs/Utils/stepSoundEcho", t.position, Quaternion.identity);
        echo.transform.GetChild(0).gameObject.SetActive(activeRender);
        echo.GetComponent<SoundEcho>().radius = 4;
        echo.transform.parent = t;
    }

    /// <summary>
    /// Starts a slide when no walkable ground is close, the character is not rising, and the last
    /// wall contact faces slightly upward (0.01 &lt; normal.y &lt; 0.5), which is a steep slope
    /// rather than an overhang.
    /// </summary>
    private bool SlideTransition(Vector3 position)
    {
        if (RunTransition(position))
            return false;

        if (moveDirection.y > 0)
            return false;

        if (lastWallFrame.contact && lastWallFrame.normal.y > 0.01f)
        {
            Debug.Log("Slide transition ! " + lastWallFrame.normal.ToString("f7"));
            Debug.DrawRay(lastWallFrame.point, lastWallFrame.normal * 4, Color.magenta, 5);
            return true;
        }

        return false;
    }

    private bool SlideToRunTransition(Vector3 position)
    {
        if (moveDirection.y > 0)
            return false;

        if (lastGroundFrame.contact)
            return true;

        return false;
    }

    /// <summary>
    /// Standing counts either on a walkable contact frame, or on any foot-level contact with
    /// walkable ground found by the wider ray test.
    /// </summary>
    private bool RunTransition(Vector3 position)
    {
        if (lastGroundFrame.contact)
            return true;

        if (lastUnderFrame.contact && LargeRunTransition(position))
            return true;

        return false;
    }

    /// <summary>
    /// Casts down by 3 radii from one radius up, first at the center and then at four points one
    /// radius out: right, forward, left and back (angles 0°, 90°, 180°, 270°). It accepts the first
    /// walkable hit, so ground under the rim of the capsule also counts.
    /// </summary>
    private bool LargeRunTransition(Vector3 position)
    {
        RaycastHit hit;
        float distance = controller.radius * 3;

        if (Physics.Raycast(position + transform.up * controller.radius, -transform.up, out hit, distance, Utils.playerContactMoveMask) && IsWalkable(hit.normal))
            return true;

        float radiusCoeff = 1;
        int nbRays = 4;
        for (int i = 0; i < nbRays; i++)
        {
            float angle = i * 2 * Mathf.PI / nbRays;
            Vector3 offset = radiusCoeff * controller.radius * (transform.forward * Mathf.Sin(angle) + transform.right * Mathf.Cos(angle));
            Debug.DrawRay(position + transform.up * controller.radius + offset, -transform.up, Color.cyan, 3);
            if (Physics.Raycast(position + transform.up * controller.radius + offset, -transform.up, out hit, distance, Utils.playerContactMoveMask) && IsWalkable(hit.normal))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Builds an orthonormal basis with forward pointing into the surface. Walls use world up as
    /// the up hint. Walkable surfaces use the facing, because world up would be nearly parallel to
    /// -normal. For a flat floor with facing (0, 0, 1), right becomes (1, 0, 0) and up becomes (0,
    /// 0, 1). The caller fills in the collider.
    /// </summary>
    private void ComputeContactFrame(Vector3 point, Vector3 normal, out Frame frame)
    {
        if(!IsWalkable(normal))
            frame.up = Vector3.up;
        else
            frame.up = transform.forward;
                
        frame.forward = -normal;
        frame.right = Vector3.Cross(frame.up, frame.forward);
        frame.right.Normalize();
        frame.up = Vector3.Cross(frame.forward, frame.right);
        frame.up.Normalize();
        
        frame.point = point;
        frame.normal = normal;
        frame.contact = true;
        frame.collider = null;
    }

    private void DisplayContactFrame(Vector3 position, Vector3 right, Vector3 forward, Vector3 up)
    {
        lineRenderer.enabled = true;
        lineRenderer.SetVertexCount(5);
        lineRenderer.SetColors(Color.red, Color.green);
        lineRenderer.SetWidth(0.2f, 0.2f);
        lineRenderer.SetPosition(0, position + right);
        lineRenderer.SetPosition(1, position);
        lineRenderer.SetPosition(2, position - forward);
        lineRenderer.SetPosition(3, position);
        lineRenderer.SetPosition(4, position + up);
    }

    private void DisplayContactFrame(Frame frame)
    {
        DisplayContactFrame(frame.point, frame.right, frame.forward, frame.up);
    }

    /// <summary>
    /// Maps stick input onto the camera's flattened forward and right. Only lengths above 1 are
    /// normalized, so the diagonal (1, 1) becomes length 1 while half-stick input stays at 0.5.
    /// Without a camera it returns world forward.
    /// </summary>
    private Vector3 GetDirectionFromCamera(float vertical, float horizontal)
    {
        if(mainCamera==null)
            return Vector3.forward;
                                
        Vector3 v1 = new Vector3(mainCamera.transform.forward.x, 0f, mainCamera.transform.forward.z);
        v1.Normalize();
        Vector3 v2 = new Vector3(mainCamera.transform.right.x, 0f, mainCamera.transform.right.z);
        v2.Normalize();
        Vector3 d = vertical * v1 + horizontal * v2;
        if (d.sqrMagnitude > 1)
        {
            d.Normalize();
        }
    
        return d;
    }

    /// <summary>
    /// Moves the controller by direction plus external force for the step. It first clears all
    /// contact data so OnControllerColliderHit, which Unity calls during controller.Move, can
    /// rebuild it for this step. It also updates time in the air, gravity easing and distance
    /// statistics. It returns the flags of the last real move.
    /// </summary>
    private CollisionFlags CharacterMove(Vector3 direction)
    {
        Vector3 lastPos = transform.position;

        bool go = Physics.Raycast(transform.position, -Vector3.up, 0.2f, Utils.playerContactMoveMask);

        // Time in the air grows only while the controller is active, the previous step had no
        // ground contact, and no ground lies within 0.2 below.
        if (controller.enabled && !lastGroundFrame.contact && !go)
        {
            timeInAir += Time.deltaTime;
        }
        else
            timeInAir = 0;

        nbContacts = 0;

        lastContactFrame.contact = false;
        lastWallFrame.contact = false;
        lastGroundFrame.contact = false;
        lastUnderFrame.contact = false;
        contactHits.Clear();
        contactFrames.Clear();
        isInUnsafeZone = false;
        isInNoTurtleZone = false;
        
        // Gravity eases toward its goal at rate 2 per second. Riding a moving platform suspends it
        // entirely.
        gravityPower = Mathf.Lerp(gravityPower, gravityPowerGoal, 2.0f * Time.deltaTime);
        if (activePlatform && platformMoveDistance.sqrMagnitude > 0.000001f)
            gravityPower = 0;
        
        // With gravityPower 1 the target equals moveDirection. With 0 the vertical speed decays
        // toward zero, which is how vertical wind flows hold the character up.
        moveDirection = Vector3.Lerp(moveDirection, moveDirection - moveDirection.y * Vector3.up * (1 - gravityPower), 2.0f * Time.deltaTime);
        localForce = Vector3.Lerp(localForce, globalForce, 2.0f * Time.deltaTime);
        globalForce = Vector3.zero;
        gravityPowerGoal = 1;

        // A nudge of ±0.0001 along x, alternating each call, so two consecutive moves cancel out
        // while each single Move still gets a nonzero displacement.
        Vector3 D = (nbMove % 2 == 0 ? 1 : -1) * Vector3.right * 0.0001f;

        if (controller.enabled)
            contactFlags = controller.Move((direction + D) + localForce * Time.deltaTime);
        nbSafeGround = 0;
        
        nbMove++;

        Vector3 newPos = transform.position;
        Vector3 deplac = newPos - lastPos;
        // Steps under 0.002 are not counted, which filters out the nudge and jitter. Swimming
        // counts horizontal distance only.
        if (deplac.magnitude > 0.002f)
        {
            if (state == State.Run || state == State.Slide || state == State.Slash)
                SavedGame.Get().hero.walkedDistance += deplac.magnitude;

            if (state == State.Swim)
                SavedGame.Get().hero.swimmedDistance += (deplac - deplac.y * Vector3.up).magnitude;
        }
        
		return contactFlags;
    }

    /// <summary>
    /// Turns gradually toward the horizontal direction. It then strips pitch and roll, even when
    /// the direction is zero and no turn happens.
    /// </summary>
    private void CharacterSmoothOrient(Vector3 direction)
    {
        direction.Normalize();

        if (direction.x != 0f || direction.z != 0f)
        {
            Quaternion targetRotation;
            targetRotation = new Quaternion();
            targetRotation.SetLookRotation(direction);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, smoothOrientSpeed);
        }
        Vector3 euler = transform.rotation.eulerAngles;
        Quaternion orient = Quaternion.Euler(0, euler.y, 0);
        transform.rotation = orient;
    }

    bool IsWalkable(Vector3 normal)
    {
        return normal.y >= climbStartLimit;
    }

    bool IsClimbable(Vector3 normal)
    {
        return normal.y < climbStartLimit && normal.y >= climbEndLimit;
    }

    bool IsRoof(Vector3 normal)
    {
        return normal.y < climbEndLimit;
    }

    /// <summary>
    /// Bends a horizontal run direction to follow the smoothed ground normal. Going downhill keeps
    /// the full horizontal speed and adds a descent. Going uphill stays horizontal but shrinks. On
    /// a 30° slope with normal (0.5, 0.866, 0), input (1, 0, 0) becomes (1, -0.577, 0), and input
    /// (-1, 0, 0) becomes (-0.75, 0, 0).
    /// </summary>
    private Vector3 CorrectDirection(Vector3 direction)
    {
        RaycastHit hit;
        Vector3 realGround = Vector3.up;
        bool dontMove = Physics.Raycast(transform.position + Vector3.up * 0.1f, -Vector3.up, out hit, 0.5f, Utils.playerContactMoveMask);
        if(dontMove)
            realGround = hit.normal;
        
        runNormal = Vector3.Lerp(runNormal,realGround, 0.2f);
        runNormal.Normalize();
        Vector3 correctedDirection = direction;
        // A positive dot product with the normal means moving toward the downhill side. Only
        // walkable ground within 0.5 below counts.
        if (dontMove && Vector3.Dot(runNormal,direction) > 0.1f && IsWalkable(runNormal)) 
        {
            correctedDirection -= runNormal * Vector3.Dot(direction, runNormal);
            float m = direction.magnitude;
            float v = new Vector3(correctedDirection.x, 0, correctedDirection.z).magnitude;

            correctedDirection *= (m / v);
        }
        else if (dontMove && Vector3.Dot(runNormal, direction) < -0.1f && IsWalkable(runNormal))
        {
            Vector3 d = runNormal * Vector3.Dot(direction, runNormal);
            correctedDirection -= d;
            float m = direction.magnitude;
            float v = new Vector3(correctedDirection.x, 0, correctedDirection.z).magnitude;

            correctedDirection = direction * (v / m);
        }
       
        return correctedDirection;
    }

    /// <summary>
    /// True when a capsule of the controller's radius, from the point up to the given height,
    /// overlaps nothing in the crouch mask.
    /// </summary>
    private bool IsStandUpPosOK(Vector3 point)
    {
        Vector3 p1 = point + Vector3.up * (controller.radius);
        Vector3 p2 = point + Vector3.up * (controller.height - controller.radius);
        bool ok = Physics.CheckCapsule(p1, p2, controller.radius,Utils.playerContactCrouchMask);
        return !ok;
    }

    private bool IsStandUpPosOK(Vector3 point, float height)
    {
        Vector3 p1 = point + Vector3.up * (controller.radius);
        Vector3 p2 = point + Vector3.up * (height - controller.radius);
        bool ok = Physics.CheckCapsule(p1, p2, controller.radius, Utils.playerContactCrouchMask);
        return !ok;
    }

	/// <summary>
	/// Tests a 1.65-tall capsule starting 0.031 above the point, so its top reaches 1.681, which is
	/// above the 1.6 standing height.
	/// </summary>
	private bool IsCrouchMandatory(Vector3 point)
	{
		bool res = !IsStandUpPosOK(point + 0.031f * Vector3.up, 1.65f);
        return res;
	}

    /// <summary>
    /// True when a guard within 30 units is alerted and closer than 5, or is in its Shoot state.
    /// </summary>
    private bool IsFightMode()
    {
        GameObject[] guardians;
        guardians = GameObject.FindGameObjectsWithTag("Guard");
        foreach (GameObject g in guardians)
        {
            if (Vector3.Distance(g.transform.position, transform.position) < 30)
            {
                Ia guard = g.GetComponent<Ia>();
                if (guard == null)
                {
                    continue;
                }
                if (guard.IsAlerted() && Vector3.Distance(transform.position, g.transform.position) < 5)
                    return true;
                else if (guard.GetState() == Ia.State.Shoot)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Crouched, the head point is 0.05 under the top of the capsule; standing, it is 0.22 under,
    /// which is 1.38 for the 1.6 capsule.
    /// </summary>
    public Vector3 GetHeadPosition()
    {
        if (IsCrouching())
        {
            return transform.position + (controller.height - 0.05f) * Vector3.up;
        }

        return transform.position + (controller.height - 0.22f) * Vector3.up;
    }

	/// <summary>
	/// Reads the animator flag, so climbing, landing and Crouch all affect what this reports.
	/// </summary>
	public bool IsCrouching()
	{
	    return animator.GetBool("IsCrouching");
	}

    /// <summary>
    /// Shrinks the capsule to 0.8 with center 0.4, and lifts the character by 0.005. It returns
    /// true only when the height actually changed; Run then cancels movement for that step.
    /// </summary>
    private bool Crouch()
    {
        if (Mathf.Abs(controller.height - 0.8f) > 0.005f)
        {
            controller.height = 0.8f;
            controller.center = Vector3.up*controller.height*0.5f;
            transform.Find("heroCollider").GetComponent<CapsuleCollider>().height = controller.height;
            transform.Find("heroCollider").GetComponent<CapsuleCollider>().center = controller.center;
            animator.SetBool("IsCrouching", true);
            transform.position += 0.005f * Vector3.up;
            
            Debug.Log("Crouch !");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Restores the 1.6 capsule without checking headroom. Run first asks IsCrouchMandatory before
    /// choosing between this and Crouch.
    /// </summary>
    private bool StandUp()
    {
        if (Mathf.Abs(controller.height - 1.6f) > 0.005f)
        {
            controller.height = 1.6f;
            controller.center = Vector3.up * controller.height * 0.5f;
            transform.Find("heroCollider").GetComponent<CapsuleCollider>().height = controller.height;
            transform.Find("heroCollider").GetComponent<CapsuleCollider>().center = controller.center;
            animator.SetBool("IsCrouching", false);

            Debug.Log("Stand Up !");
            return true;
        }

        return false;
    }

    /// <summary>
    /// A spot is saved as a respawn point only on a static platform, with walkable ground within
    /// 0.2 below, outside unsafe zones, and with no external force acting.
    /// </summary>
    public bool IsSafePosition()
    {
        RaycastHit hit;
        return activePlatform && Utils.isStatic(activePlatform) && (Physics.Raycast(transform.position + transform.up * 0.1f, -transform.up, out hit, 0.2f, Utils.playerContactMoveMask) && IsWalkable(hit.normal)) && !isInUnsafeZone && globalForce.magnitude<0.01f;
    }

	/// <summary>
	/// Ground movement. It resets velocity, picks crouch, flute or run speed, updates run
	/// animations and smoke, moves along the slope-corrected input with one step of gravity, and
	/// then chooses between jumping, climbing down an edge, sliding and falling.
	/// </summary>
	private void Run (float verticalRaw, float horizontalRaw, bool jump, bool CrouchDown, bool block)
	{
        // On the ground the whole velocity, vertical included, is reset, so gravity adds only one
        // step's worth below.
        if (lastGroundFrame.contact)
        {
            moveDirection = Vector3.zero;
            if (IsSafePosition() && timeSinceLastGround>0.5f)
            {
                lastGroundPosition = transform.position;
                lastGroundRotation = transform.rotation;
                timeSinceLastGround = 0.0f;
            }

        }
        
        else
            moveDirection = new Vector3(0, moveDirection.y, 0);

        RefillSwimForce();

        Debug.DrawRay(lastGroundPosition, 2 * Vector3.up, Color.yellow, 3);
        bool isInFightMode = IsFightMode();

        bool crouchDown = CrouchDown;
        bool crouchMandatory = IsCrouchMandatory(transform.position);
        if (crouchMandatory)
        {
            crouchDown = true;
        }

        float speed = runSpeed;
        bool haveToSmoothOrient = false;

        // Crouching needs the Crouch input, no aiming and no Fire2 held, unless the ceiling forces
        // it.
        if ((crouchDown && animator.GetInteger("IsAimingNb") == 0 && !MasterManager.input.GetButton("Fire2")) || crouchMandatory)
        {
            haveToSmoothOrient = Crouch();
            speed = crouchSpeed;
        }
        else
        {
            haveToSmoothOrient = StandUp();
        }

        if (IsPlayingFlute())
        {
            speed = fluteSpeed;
            PlayFlute();
        }
        else
            ClearFlute();

        // IsFightIdle is set only while blocking with the Shield item and no forced crouch.
        animator.SetBool("IsFightIdle", block && !crouchMandatory && SavedGame.Get().hero.items[(int)ItemName.Shield].enabled);

        // After 3 s without a slash, standing still and upright with the Bo selected, GetItem is
        // raised. GetBackBo clears it again.
        if (!animator.GetBool("IsCrouching") 
            && selectedItem == ItemName.Bo
            && timeSinceLastSlash > 3
            && !animator.GetBool("IsRunning")
            )
        {
            animator.SetBool("GetItem", true);
        }

        if (verticalRaw != 0 || horizontalRaw != 0 || inputDirection.magnitude > 0.35f)
        {
            animator.SetBool("IsBlocking", false);
            animator.SetBool("IsRunning", true);
        }
        else if (block && !crouchMandatory && SavedGame.Get().hero.items[(int)ItemName.Shield].enabled)
        {
            animator.SetBool("IsBlocking", true);
            animator.SetBool("IsRunning", false);
        }
        else
        {
            animator.SetBool("IsBlocking", false);
            animator.SetBool("IsRunning", false);
        }

        if (!IsCrouching())
        {
            // Smoke scales with speed. Full input at run speed 6 with no external force gives 0.6,
            // a rate of 24.
            SetRunSmokeRate((inputDirection.magnitude * speed + localForce.magnitude) * 0.1f);
        }
        else
        {
            SetRunSmokeRate(0.0f);
        }

        // Step echoes only at speeds above 5, so running at 6 makes them every 0.8 s while
        // crouching at 2 never does.
        if (inputDirection.magnitude * speed > 5 && Time.time > lastStepEchoTime + 0.8f)
        {
            CreateStepEcho(transform, false);
            lastStepEchoTime = Time.time;
        }

        Vector3 correctedDirection = CorrectDirection(inputDirection);

        moveDirection += speed * correctedDirection;
        moveDirection += gravityPower * Physics.gravity * Time.deltaTime;

        // On a step where the capsule height changed, the character does not move.
        if (haveToSmoothOrient)
            moveDirection = Vector3.zero;

        Vector3 D = inputDirection;
        // While aiming any item except the flute, the character faces the target point
        // horizontally instead of the input.
        if (animator.GetInteger("IsAimingNb") != 0 && animator.GetInteger("IsAimingNb") != (int)ItemName.Flute)
        {
            D = GetCurrentTargetPosition() - transform.position;
            D -= D.y * Vector3.up;
        }

        if (GameManager.GetInGameState() != GameManager.InGameState.Dialog)
            speaking = false;
        if(speaking)
        {
            Vector3 RD = speakingGoal - transform.position;
            D = new Vector3(RD.x, 0, RD.z).normalized;
        }

        CharacterSmoothOrient(D);
        CharacterMove(moveDirection * Time.deltaTime);

        // Transitions are tested after the move, using the contacts it produced. Jumping needs 0.1
        // s in Run and headroom.
        if (lastUnderFrame.contact)
        {
            if (jump && Time.time - timeAtStateStart > timeBeforeJump && !crouchMandatory)
            {
                SetJumpState(moveDirection);
            }
            else if (crouchDown && CrouchToClimbTransition(transform.position, transform.forward, out climbObjectivePoint, out climbObjectiveNormal, out climbObjectiveContact))
            {
                SetClimbingState(climbObjectivePoint, climbObjectiveNormal, climbObjectiveContact);
            }
            else if (SlideTransition(transform.position) && !LargeRunTransition(transform.position))
            {
                SetSlideState();
            }
        }

        else
        {
            // With no foot contact but ground near the rim, only a jump can leave Run. With
            // nothing below, the character falls as a Jump without impulse.
            if (LargeRunTransition(transform.position))
            {
                 if (jump && Time.time - timeAtStateStart > timeBeforeJump && !crouchMandatory)
                {
                    SetJumpState(moveDirection);
                }
            }
            else
            {
                SetJumpState(moveDirection,false);
            }
        }
    }

    /// <summary>
    /// Slope sliding. A downward sphere cast finds the slope; gravity, minus its component into the
    /// wall, accelerates the slide; steering adds a little sideways speed; and speed is capped at
    /// slidePower. It then jumps, lands, or starts falling.
    /// </summary>
    private void Slide(float horizontal, bool jump)
    {
        RaycastHit hit;
        bool isContact;
        // The cast starts at the top sphere and reaches height - radius + margin + 0.5, which is
        // 0.6 below the feet with the 0.1 margin.
        float D = controller.height - controller.radius + marginValue+0.5f;

        isContact = Physics.SphereCast(transform.position + (controller.height - controller.radius) * Vector3.up, controller.radius, -Vector3.up, out hit, D, Utils.playerContactMoveMask);
        if (isContact)
        {
            // A short ray along the hit normal replaces the sphere-cast hit with the surface's own
            // normal.
            Physics.Raycast(hit.point + 0.1f * hit.normal,-hit.normal,out hit,0.2f, Utils.playerContactMoveMask);
            Debug.DrawRay(hit.point, hit.normal, Color.magenta, 10);
        }

        Vector3 gravity = gravityPower*Physics.gravity;
        if (lastWallFrame.contact)
        {
            gravity -= Vector3.Dot(gravityPower * Physics.gravity, hit.normal) * hit.normal;
        }
        moveDirection += gravity * Time.deltaTime;

        // On non-walkable ground the speed across the slope is taken out, nudged by 0.3 in the
        // steering direction, clamped to 30% of the remaining speed, decayed, and added back. The
        // sign flips when the camera's right points against the contact frame's right.
        if (isContact && !IsWalkable(hit.normal))
        {
            Vector3 v2 = new Vector3(mainCamera.transform.right.x, 0f, mainCamera.transform.right.z);
            float sign = -horizontal * Mathf.Sign(Vector3.Dot(v2, lastContactFrame.right));
            Vector3 up = Vector3.Cross(Vector3.up, hit.normal);
            up.Normalize();
            
            float tanSpeed = Vector3.Dot(up, moveDirection);
            moveDirection -= tanSpeed * up;
            float max = moveDirection.magnitude * 0.3f;
            tanSpeed += sign * 0.3f;
            tanSpeed = Mathf.Clamp(tanSpeed, -max, max);
            
            tanSpeed = Mathf.Lerp(tanSpeed, 0, 2 * Time.deltaTime);
            moveDirection = moveDirection+up*tanSpeed;

        }
        
        if (moveDirection.magnitude > slidePower)
        {
            moveDirection = moveDirection.normalized * slidePower;
        }

        SetRunSmokeRate(runSpeed * 0.5f);

        if (moveDirection.magnitude > 0.75 * slidePower && Time.time - timeAtStateStart > 0.5f)
        {
            Camera.main.GetComponent<MouseCameraControl>().SetFov(85, 0.1f);
        }


        CharacterSmoothOrient(moveDirection);
        CharacterMove(moveDirection * Time.deltaTime);

        // Touching walkable ground after more than 0.3 s of sliding is a landing; earlier it is a
        // plain return to Run.
        if (isContact && jump && Time.time - timeAtStateStart > timeBeforeJump)
        {
            SetJumpState(moveDirection);
        }
        else if (SlideToRunTransition(transform.position))
        {
            if (Time.time - timeAtStateStart > 0.3f)
                SetLandingState();
            else
                SetRunState();
        }
        else if (timeInAir > timeInAirBeforeJump && !isContact)
        {
            Debug.Log("Fall Jump");
            SetJumpState(moveDirection, false);
        }
    }

    /// <summary>
    /// Pulls the character toward the grapple point at 50 units per second. The body keeps a level
    /// facing while the mesh pitches along the line. Damageables within 0.5 take 15 damage with
    /// origin "super". When the step reaches the target point, the character attaches to the wall.
    /// </summary>
    private void Grappling()
    {
        Vector3 dir = climbObjectivePoint - climbStartPoint;
        float speed = 50;
        Vector3 f = dir.normalized;
        // u is horizontal and perpendicular to the travel direction, and r is perpendicular to
        // both, the up hint that keeps the pitched mesh upright.
        Vector3 u = Vector3.Cross(Vector3.up, f);
        Vector3 r = Vector3.Cross(f, u);

        Quaternion flatF = Quaternion.LookRotation((f - f.y * Vector3.up), r);
        transform.rotation = Quaternion.Slerp(transform.rotation, flatF, 0.5f);
        Quaternion grapleF = Quaternion.LookRotation(f, r);
        meshTransform.rotation = Quaternion.Slerp(meshTransform.rotation, grapleF, 0.5f);
        Vector3 pointPosition = Vector3.MoveTowards(transform.position, climbObjectivePoint, speed * Time.deltaTime);
        CharacterMove((pointPosition - transform.position));

        //Rail
        lineRenderer.enabled = true;
        lineRenderer.SetPosition(0, rightHandTransform.position);
        lineRenderer.SetPosition(1, climbObjectivePoint);
        lineRenderer.SetColors(Color.magenta, Color.blue);
        lineRenderer.SetVertexCount(2);
        lineRenderer.SetWidth(0.2f, 0.2f);
        lineRenderer.material.mainTextureScale = new Vector2((rightHandTransform.position - climbObjectivePoint).magnitude, 1f);

        // The overlap uses no layer mask, so any collider with a Damageable in its parents is hit.
        Collider[] cols = Physics.OverlapSphere(transform.position, 0.5f);

        for (int i = 0; i < cols.Length; i++)
        {
            Damageable dam = cols[i].gameObject.GetComponentInParent<Damageable>();

            if (dam != null)
            {
                Debug.Log("Contact damageable");
                if (state == State.Graple)
                {
                    Vector3 aim = (climbObjectivePoint - transform.position).normalized;
                    Vector3 hit = (cols[i].transform.position - transform.position).normalized;
                    dam.SetDamage(15.0f, (aim+hit).normalized * 10, 1, "super", Projectile.ProjectileType.Unknown);
                }
            }
        }

        if (Camera.main != null)
            Camera.main.GetComponent<MouseCameraControl>().SetFov(85, 0.1f);
        else
            Debug.LogError("Camera.main null? dans maincharacter.cs");

        // A speed-trail particle spawns with probability 5·deltaTime per step, about five per
        // second. For example, a 0.02 s step gives 10%.
        if (UnityEngine.Random.Range(0.0f, 1.0f) < Time.deltaTime * 5.0f)
        {
            Vector3 h = UnityEngine.Random.Range(-4f, 4f) * Vector3.up + UnityEngine.Random.Range(-4f, 4f) * Vector3.right +
                        UnityEngine.Random.Range(3f, 6f) * Vector3.forward;
            GameObject o = Utils.Instantiate(Resources.Load("Prefabs/Effects/speedTrailParticle"),
                                                transform.TransformPoint(h),
                                                Quaternion.identity);
            o.GetComponent<SpeedTrailParticle>().target = transform;
        }
        if (pointPosition == climbObjectivePoint)
        {
            controller.enabled = true;
            SetClimbingState(climbObjectivePoint, climbObjectiveNormal, climbObjectiveContact);
        }
    }

    /// <summary>
    /// Reels the grappled object toward a point 1 in front of and 0.8 above the character at 50
    /// units per second. On arrival it gives the object a Rigidbody with locked rotation if it has
    /// none, and returns to Run.
    /// </summary>
    private void GrapplingBack()
    {
        Vector3 p = transform.position + 0.8f * Vector3.up + 1.0f * transform.forward;
        float speed = 50;
        targetGrappleObject.transform.position = Vector3.MoveTowards(targetGrappleObject.transform.position, p, speed * Time.fixedDeltaTime);

        //Rail
        lineRenderer.enabled = true;
        lineRenderer.SetPosition(0, rightHandTransform.position);
        lineRenderer.SetPosition(1, targetGrappleObject.transform.position);
        lineRenderer.SetColors(Color.magenta, Color.blue);
        lineRenderer.SetVertexCount(2);
        lineRenderer.SetWidth(0.2f, 0.2f);
        lineRenderer.material.mainTextureScale = new Vector2((rightHandTransform.position - targetGrappleObject.transform.position).magnitude, 1f);

        if (targetGrappleObject.transform.position == p)
        {
            if (targetGrappleObject.GetComponent<Rigidbody>() == null)
            {
                Rigidbody rb = targetGrappleObject.AddComponent<Rigidbody>();
                rb.freezeRotation = true;
            }
            SetRunState();
        }
    }

    /// <summary>
    /// Airborne control. Horizontal velocity is rebuilt each step from camera input at run speed
    /// plus the fading slide impulse. Vertical velocity is clamped to ±30, or set to -0.5 under a
    /// ceiling, before gravity is added. It then lands, climbs onto a ledge, grabs a wall, or
    /// slides.
    /// </summary>
    private void Jump(float vertical, float horizontal)
    {
        Vector3 forward = GetDirectionFromCamera(vertical, horizontal);
        Vector3 horizontalMove = new Vector3(moveDirection.x, 0, moveDirection.z);
        
        Vector3 _impulse = moveDirectionImpulse - Vector3.up*moveDirectionImpulse.y;
        // The lerp factor is time since the jump began, so an inherited impulse of 15 drops to 7.5
        // after 0.5 s and to zero after 1 s.
        Vector3 impulse = Vector3.Lerp(_impulse, Vector3.zero, Time.time - timeAtStateStart);
        horizontalMove = impulse + forward * runSpeed;

        float horizontalImpulseMax = 30;

        // Exact equality, so only a ceiling contact with no side or floor contact in the same step
        // triggers this. The vertical trigger forces are removed only if no trigger force was
        // added in the last physics step.
        if (contactFlags == CollisionFlags.Above)
        {
            moveDirection = -0.5f * Vector3.up;
            if(globalForce == Vector3.zero)
            {
                globalForce -= globalForce.y * Vector3.up;
                localForce -= localForce.y * Vector3.up;
                gravityPower = 1;
                gravityPowerGoal = 1;
            }
            Debug.Log("up contact ");

        }
        else
        {
            moveDirection = new Vector3(0, Mathf.Clamp(moveDirection.y, -horizontalImpulseMax, horizontalImpulseMax), 0);
        }
        moveDirection += gravityPower*Physics.gravity * Time.deltaTime;
        moveDirection += horizontalMove;

        CharacterSmoothOrient(moveDirection);
        CharacterMove(moveDirection * Time.deltaTime);

        if (Time.time > timeAtStateStart + 1.0f)
        {
            if (Camera.main != null)
                Camera.main.GetComponent<MouseCameraControl>().SetFov(85, 0.1f);
            else
                Debug.LogError("Camera.main null? dans maincharacter.cs");
            
            if (Random.Range(0.0f, 1.0f) < Time.deltaTime * 5.0f && Mathf.Abs(moveDirection.y) > 2)
            {
                Vector3 h = Random.Range(-8.0f, 0.0f) * Vector3.up + Random.Range(-4.0f, 4.0f) * Vector3.right +
                            Random.Range(-4.0f, 4.0f) * Vector3.forward;
                GameObject o = Utils.Instantiate(Resources.Load("Prefabs/Effects/speedTrailParticle"),
                                                    transform.TransformPoint(h),
                                                    Quaternion.identity);
                o.GetComponent<SpeedTrailParticle>().target = transform;
            }
        }

        if (RunTransition(transform.position))
        {
            Debug.Log("Run Transition!");
            // Landing counts as hard after 1.5 s in the air or when falling faster than 10.
            if (Time.time - timeAtStateStart > 1.5f || moveDirection.y< -10)
                SetLandingState();
            else
                SetRunState();
        }
        else
        {
            Vector3 o,n;
            // A ledge climb is tried only while not falling.
            if (JumpToUpperRunTransition(transform,out o, out n) && moveDirection.y>=0)
            {
                Debug.Log("YEAH CA PASSE");
                SetJumpToUpState(o, -transform.forward, Vector3.zero, null);              
            }  
            else if (ClimbTransition(transform.position, transform.forward,
                        out climbObjectivePoint, out climbObjectiveNormal, out climbObjectiveContact,lastState==State.Climb))
            {
                SetClimbingState(climbObjectivePoint, climbObjectiveNormal, climbObjectiveContact);
            }               
            else if (SlideTransition(transform.position))
            {
                // Sliding from a jump first tries climbing down the face behind, with the probe
                // direction reversed relative to Run.
                if (CrouchToClimbTransition(transform.position, -transform.forward,out climbObjectivePoint, out climbObjectiveNormal, out climbObjectiveContact))
                {
                    SetClimbingState(climbObjectivePoint, climbObjectiveNormal, climbObjectiveContact);
                }
                else
                {
                    SetSlideState();
                }
            }
        }
    }
    /// <summary>
    /// Stands still for 0.8 s after a hard landing, then returns to Run. Crouch can still be held.
    /// </summary>
    private void Landing()
    {
        timeSinceLanding += Time.deltaTime;

        moveDirection = Vector3.zero;
        animator.SetBool("IsCrouching", MasterManager.input.GetButton("Crouch"));
        SetRunSmokeRate(localForce.magnitude * 0.2f);

        CharacterSmoothOrient(moveDirection);
        CharacterMove(moveDirection * Time.deltaTime);

        if(timeSinceLanding>0.8f)
        {
            SetRunState();
        }
    }
    /// <summary>
    /// Ballistic flight after a knockback. Climbing, sliding and falling wait until the lock time
    /// since the state start has passed; reaching ground returns to Run at any time.
    /// </summary>
    private void Eject()
    {
        moveDirection += gravityPower * Physics.gravity * Time.deltaTime;

        CharacterSmoothOrient(moveDirection);
        CharacterMove(moveDirection * Time.deltaTime);
        if (Time.time > timeAtStateStart + stunnedTime && ClimbTransition(transform.position, transform.forward, out climbObjectivePoint, out climbObjectiveNormal, out climbObjectiveContact))
        {
            SetClimbingState(climbObjectivePoint, climbObjectiveNormal, climbObjectiveContact);
        }
        else if(RunTransition(transform.position))
        {
            SetRunState();
        }
        else if (Time.time > timeAtStateStart + stunnedTime && SlideTransition(transform.position))
        {
            SetSlideState();
        }
        else if(Time.time > timeAtStateStart + stunnedTime)
        {
            SetJumpState(moveDirection, false);
        }
    }

    /// <summary>
    /// Runs each step of a Bo attack. It forces the Bo into the hand, moves toward the aimed spot
    /// at a speed proportional to the remaining horizontal distance, and sets the Bo's hitbox and
    /// damage from AttackNumber.
    /// </summary>
    private void Slash()
    {
        if (selectedItem != ItemName.Bo)
        {
            HideHeldItem(selectedItem);
            selectedItem = ItemName.Bo;
            ShowHeldItem(selectedItem);
        }

        if (lastUnderFrame.contact)
        {
            moveDirection = Vector3.zero;
        }
        
        Vector3 forward = new Vector3(autoAimDirection.x, 0f, autoAimDirection.z);
        SetRunSmokeRate(autoAimDirection.magnitude * 0.2f);
        forward.Normalize();

        Vector3 correctedDirection = CorrectDirection(forward);
        
        Vector3 V = transform.position - autoAimPosition;
        V -= V.y * Vector3.up;
        float speedComeback = 0.5f;
        // Speed is distance × the animator's AttackMoveSpeed × 0.5, along the slope-corrected aim
        // facing. For example, 2 units with a curve value of 1 gives 1 unit per second.
        if (V.magnitude > 0.05f)
            moveDirection = V.magnitude * animator.GetFloat("AttackMoveSpeed") * speedComeback * correctedDirection + moveDirection.y * Vector3.up;
        else
            moveDirection = new Vector3(0, moveDirection.y, 0);

        moveDirection += gravityPower * Physics.gravity * Time.deltaTime;
        CharacterSmoothOrient(forward);
        CharacterMove(moveDirection * Time.deltaTime);
        
        if (animator.GetInteger("AttackNumber") == 100)
        {
            // The charged attack uses a larger box, damage 5, impact 6 and the attack name
            // "super". Normal swings deal damage equal to their place in the combo: 1, 2, 3...
            heldItem[(int)ItemName.Bo].GetComponent<BoxCollider>().size = new Vector3(1.3f, 2.5f, 1.3f);

            Weapon w = heldItem[(int)ItemName.Bo].GetComponent<Weapon>();
            w.impactPower = 6;
            w.damage = 5;
            w.attackName = "super";

            MeleeWeaponTrail[] trails = heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>();
            foreach (MeleeWeaponTrail t in trails)
            {
                t.Emit = animator.GetFloat("AttackHitR") > 0;
            }
        }
        else
        {
            heldItem[(int)ItemName.Bo].GetComponent<BoxCollider>().size = new Vector3(0.9f, 1.2f, 0.9f);

            Weapon w = heldItem[(int)ItemName.Bo].GetComponent<Weapon>();
            w.impactPower = 2;
            w.damage = animator.GetInteger("AttackNumber");
            w.attackName = "defaut";

            heldItem[(int)ItemName.Bo].GetComponent<MeleeWeaponTrail>().Emit = animator.GetFloat("AttackHitR") > 0;

        }
    }

    /// <summary>
    /// Ends a swing. It stops the trails, then falls if airborne past the threshold, chains the
    /// queued swing, or returns to Run.
    /// </summary>
    public void EndSlash()
    {
        if (state == State.Slash)
        {
            MeleeWeaponTrail[] trails = heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>();
            foreach (MeleeWeaponTrail t in trails)
            {
                t.Emit = false;
            }
            if(timeInAir > timeInAirBeforeJump && moveDirection.y < 0){
                SetJumpState(moveDirection, false);
            }
            else if (nextSlash)
            {
                SetSlashState();
            }
            else
            {
                SetRunState();
            }
        }
    }

    /// <summary>
    /// Knockback flight. The character stops on landing and faces away from its motion. It returns
    /// to Run 0.3 s after stunnedTime while alive; at zero life it plays the sleeping animation
    /// instead.
    /// </summary>
    private void Stunned()
    {
        if (lastUnderFrame.contact && moveDirection.y <= 0)
        {
            moveDirection = Vector3.zero;
        }
        else
        {
            moveDirection += gravityPower*Physics.gravity * Time.deltaTime;
        }

        CharacterMove(moveDirection * Time.deltaTime);
        CharacterSmoothOrient(-moveDirection);

        if (Time.time > stunnedTime + stunnedDelay && SavedGame.Get().hero.life>0)
        {
            SetRunState();
        }
        else if (SavedGame.Get().hero.life == 0)
        {
            animator.SetBool("IsSleeping", true);
        }

    }

	/// <summary>
	/// After 0.2 s in the state, climb force grows at 20 per second. Reaching the maximum clamps it
	/// and shows a burst; otherwise each call has a 50% chance of a particle. From 0 to a maximum
	/// of 10 takes 0.5 s.
	/// </summary>
	private void RefillClimbForce()
	{
		if (Time.time - timeAtStateStart > timeBeforeForceRefill && SavedGame.Get().hero.climbForce < SavedGame.Get().hero.climbForceMax)
		{
			SavedGame.Get().hero.climbForce += climbForceReloadSpeed * Time.deltaTime;

		    if (SavedGame.Get().hero.climbForce > SavedGame.Get().hero.climbForceMax)
		    {
		        SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
		        GameObject o = Utils.Instantiate("Prefabs/Effects/Particles/fullMagneticEnergy", leftHandTransform.position, Quaternion.identity);
		        o.transform.parent = leftHandTransform;
		        o.transform.localPosition = Vector3.zero;
		    }
		    else
		    {
		        if(UnityEngine.Random.Range(0.0f,1.0f) < 0.5f)
				    Utils.Instantiate("Prefabs/Effects/Particles/magneticEnergyParticle", transform.position, Quaternion.identity);
		    }
		}
	}

	private void RefillSwimForce()
	{
		if (Time.time - timeAtStateStart > timeBeforeForceRefill)
		{
			SavedGame.Get().hero.swimForce = Mathf.Clamp(SavedGame.Get().hero.swimForce + swimForceReloadSpeed * Time.deltaTime,0,SavedGame.Get().hero.swimForceMax);
		}
	}

    /// <summary>
    /// Surface swimming. It drains swim force by 1 per second of play, applies buoyancy that holds
    /// the character near the surface, adds input at swim speed, and leaves by jumping, climbing
    /// ashore, or drowning when the force runs out.
    /// </summary>
    private void Swim(bool jump, float verticalRaw, float horizontalRaw)
    {
        if (lastUnderFrame.contact)
        {
            moveDirection = Vector3.zero;
        }
        else
        {
            moveDirection = new Vector3(0, moveDirection.y, 0);
        }

        float relativeHeight = transform.position.y - (swimRefTransform.position.y - 0.450f); 
        if(relativeHeight < -2)
        {
            moveDirection = Vector3.up * 0.5f;
        }

        if (GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.Play)
        {
            SavedGame.Get().hero.swimForce = Mathf.Clamp( SavedGame.Get().hero.swimForce - Time.deltaTime,0,SavedGame.Get().hero.swimForceMax);
        }

        // Without the swim item, the backup coroutine starts once and input and jumping are
        // cancelled.
        if (!SavedGame.Get().hero.items[(int)ItemName.Swim].enabled)
        {
            if (!hasDrown)
            {
                hasDrown = true;
                StartCoroutine(Utils.BackUp(string.Empty));
                Utils.Instantiate("Prefabs/Effects/Particles/bubbles", new Vector3(transform.position.x, swimRefTransform.position.y, transform.position.z), Quaternion.identity);                
            }

            inputDirection = Vector3.zero;
            jump = false;
        }

        //wave
        float maxWaveHeight = 4/3f;
        // After 0.2 s, the extra term g·dt·(4/3)·rh with rh in [-1, 0] opposes gravity. The two
        // cancel at rh = -0.75, so the character floats 1.2 below the water transform. Velocity is
        // damped by 7% per step.
        relativeHeight = Mathf.Clamp(relativeHeight, -1, 0);
        moveDirection += gravityPower*Physics.gravity * Time.deltaTime;
		if (Time.time - timeAtStateStart > 0.2f)
		{
			moveDirection += gravityPower*Physics.gravity * Time.deltaTime * (maxWaveHeight*relativeHeight);
			moveDirection *= 0.93f;
		}

		RefillClimbForce();
        
        bool b = verticalRaw != 0 || horizontalRaw != 0 || inputDirection.magnitude > 0.35f;
        animator.SetBool("IsSwimming", b);

        timeSinceLastSwimSound += Time.deltaTime;
        if (b && timeSinceLastSwimSound > 0.8f)
        {
            timeSinceLastSwimSound = 0;
        }


        moveDirection += swimSpeed * inputDirection;

        CharacterSmoothOrient(inputDirection);
        CharacterMove(moveDirection * Time.deltaTime);

        // Jumping out needs to be near the surface (rh > -0.9) and not sinking faster than 0.1.
        if (jump && relativeHeight> -0.9f && moveDirection.y>=-0.1f)
        {
            SetJumpState(moveDirection, true);
        }
        if (RunTransition(transform.position))
        {
            // Climbing ashore requires the body to be above water minus 0.65 of the capsule
            // height, which is 1.04 for the standing capsule.
            if(transform.position.y > swimRefTransform.position.y - controller.height*0.65f)
            {
                SetRunState();
            }
        }

        if (SavedGame.Get().hero.swimForce <= 0f)
        {
            SetDrownState(swimRefTransform);
        }
    }

	/// <summary>
	/// On the first call it starts the backup coroutine, costs one life, and shows bubbles if
	/// alive. The character then sinks until a full capsule height below the water and stops. It
	/// moves the transform directly, without controller collision.
	/// </summary>
	private void Drown(bool jump)
	{
        if (!hasDrown)
        {
            hasDrown = true;
            StartCoroutine(Utils.BackUp(string.Empty));
            SavedGame.Get().hero.life--;

            if (SavedGame.Get().hero.life > 0)
                Utils.Instantiate("Prefabs/Effects/Particles/bubbles", new Vector3(transform.position.x, swimRefTransform.position.y, transform.position.z), Quaternion.identity);
        }

		if (transform.position.y > swimRefTransform.position.y-controller.height)
		{
			moveDirection = new Vector3(0, moveDirection.y, 0);
			moveDirection += gravityPower*Physics.gravity * Time.deltaTime;
		}
		else
		{
		    moveDirection = Vector3.zero;
		}
		
		CharacterSmoothOrient(Vector3.zero);
		transform.position += moveDirection * Time.deltaTime;
	}

    /// <summary>
    /// While riding, the turtle moves the character as its child, so this only turns, plays the
    /// flute, and refills swim force. A jump leaves with half the turtle's velocity.
    /// </summary>
    private void Turtle(bool jump, float verticalRaw, float horizontalRaw)
    {
        if (IsPlayingFlute())
        {
            PlayFlute();
        }
        else
            ClearFlute();

        RefillSwimForce();
        animator.SetBool("IsCrouching", MasterManager.input.GetButton("Crouch"));

        TurtleControl t = Utils.GetTopParent(gameObject).GetComponent<TurtleControl>();

        Vector3 D = inputDirection;
        if (animator.GetInteger("IsAimingNb") != 0 || animator.GetBool("IsFightIdle"))
        {
            D = GetCurrentTargetPosition() - transform.position;
            D -= D.y * Vector3.up;
        }

        CharacterSmoothOrient(D);

        if (jump)
        {            
            SetJumpState(t.GetMoveDirection()/2);
        }
    }

	/// <summary>
	/// Per-step driver. It dispatches to the method for the current state, then updates the mesh
	/// facing, the shield, climb-force refill and its zero-crossing effect, teleport checks and
	/// water contact parameters. CutsceneFullControl has no branch here.
	/// </summary>
	private void Move (float vertical, float horizontal, 
        float verticalRaw, float horizontalRaw, 
        bool jumpDown, bool crouchDown,
        bool jump, bool crouch, bool block)
	{
        timeSinceLastSlash += Time.deltaTime;
		timeSinceLastGround += Time.deltaTime;

	    inputDirection = GetDirectionFromCamera(vertical, horizontal);

	    if (state == State.Slide)
	    {
	        Slide(horizontal, jump);
	    }

	    else if (state == State.Run)
	    {
	        Run (verticalRaw, horizontalRaw, jumpDown, crouch, block);
	    }

	    else if (state == State.Jump)
	    {
	        Jump(vertical, horizontal);
	    }

	    else if (state == State.Eject)
	    {
	        Eject();
	    }

        else if (state == State.Climb)
	    {
			Climb2(verticalRaw, horizontalRaw, jumpDown, crouchDown);
	    }

        else if (state == State.Graple)
        {
            Grappling();
        }

        else if (state == State.GrapleBack)
        {
            GrapplingBack();
        }

        else if (state == State.Slash)
        {
            Slash();
        }

        else if (state == State.Stunned)
        {
            Stunned();
        }

        else if(state == State.Swim)
        {
            Swim(jump, verticalRaw, horizontalRaw);
        }

        else if (state == State.Drown)
        {
            Drown(jump);
        }

        else if(state == State.Turtle)
        {
            Turtle(jump, verticalRaw, horizontalRaw);
        }
        else if (state == State.Landing)
        {
            Landing();
        }

        // The mesh follows the body's facing at 10% per step. Grappling sets the mesh orientation
        // itself.
        if(state != State.Graple)
        {
            Quaternion plyOrient = Quaternion.LookRotation(transform.forward);
            meshTransform.rotation = Quaternion.Slerp(meshTransform.rotation, plyOrient, 0.1f);
        }

        // The shield appears while blocking with the item, climb force and a state that allows
        // blocking. It is created once, grows toward full size at rate 10 per second, sits at the
        // left hand facing outward horizontally, and spins at -50° per second.
        if (block &&  
            SavedGame.Get().hero.items[(int)ItemName.Shield].enabled &&
            SavedGame.Get().hero.climbForce > 0 &&
            StateEnablesBlocking(state))
        {
            float delta = 6f;  
            if (shield == null)
            {
                shield = Utils.Instantiate(shieldPrefab);
                shield.transform.localScale = Vector3.zero;
            }
            if(!shield.activeSelf)
            {
                shield.transform.localScale = Vector3.zero;
                shield.SetActive(true);
            }
            shield.transform.localScale = Vector3.Lerp(shield.transform.localScale, Vector3.one, Time.deltaTime * 10);
            shield.transform.position = leftHandTransform.position;

            Vector3 up = leftHandTransform.position - transform.position;
            up -= Vector3.Dot(up, Vector3.up) * Vector3.up;
            shield.transform.rotation = Quaternion.LookRotation(up);
            shield.transform.rotation *= Quaternion.Euler(0, 0, Time.time * -50);
        }
        else if (shield != null && shield.activeSelf)
        {
            shield.SetActive(false);
        }

        if(state == State.Run || state == State.Swim || state == State.Turtle || state == State.Slide || state == State.GrapleBack || state == State.Slash)
        {
            // Climb force refills in these states only while Block is released.
            if (!(block && SavedGame.Get().hero.climbForce > 0.0f))
            {
                if (!block)
                {
                    RefillClimbForce();
                }
            }

            
        }

        // Fires once on the step when climb force drops from positive to zero or below: bursts on
        // both hands and a camera shake.
        if (lastClimbForce > 0 && SavedGame.Get().hero.climbForce <= 0)
        {
            GameObject o = Utils.Instantiate("Prefabs/Effects/Particles/zeroMagneticEnergy", leftHandTransform.position, Quaternion.identity);
            o.transform.parent = leftHandTransform;
            o.transform.localPosition = Vector3.zero;
            o = Utils.Instantiate("Prefabs/Effects/Particles/zeroMagneticEnergy", rightHandTransform.position, Quaternion.identity);
            o.transform.parent = rightHandTransform;
            o.transform.localPosition = Vector3.zero;

            MasterManager.mainCameraControl.SetBuzz(transform.position, 5, 0.1f, 0.25f, 0.25f);
        }

        lastClimbForce = SavedGame.Get().hero.climbForce;
        TeleportUtils.CheckTeleport();


        waterContact.SetParams(state == State.Run, state == State.Jump, moveDirection,inputDirection.magnitude);
	}
	
	/// <summary>
	/// Runs the contextual action under Fire1. The primary item's hold timer is reset, so the press
	/// that triggered the action does not start a charge. action holds a single value, so at most
	/// one branch below runs.
	/// </summary>
	private void ContextualAction ()
	{
	    Debug.Log("Contextual Action!");
	    timeSinceDown[(int)SavedGame.Get().controls.primary] = 0;
        if (action == Action.Save)
	    {
	        Debug.Log("Run Save Menu");
            if(!SavedGame.Get().story.ContainsKey("firstSaveDone"))
                SavedGame.Get().story.Add("firstSaveDone", "Done");                    
            mainCamera.GetComponent<MouseCameraControl>().TakeScreenshot();
            UIManager.Get().Save();
	    }

	    // The NPC component sits on the trigger's parent. The character then turns toward the NPC
	    // until the dialog ends.
	    if (action == Action.Speak)
	    {
	        NPC n = actionObject.transform.parent.gameObject.GetComponent<NPC>();
            
	        n.Speak();
	        n.SpeakToPlayer();
            speaking = true;
            speakingGoal = n.transform.position;
	    }

	    if (action == Action.Look)
	    {
	        TextLauncher n = actionObject.transform.parent.gameObject.GetComponent<TextLauncher>();
	        n.Look();
            speaking = true;
            speakingGoal = n.anchor != null ? n.anchor.position : n.transform.position;
	    }

	    if (action == Action.OpenDoor)
	    {
	        Door d = actionObject.GetComponent<Door>();
	        if (d.HasInputs()) //Quelque chose d'electronique ou de magnetique est mis d'un cote
	        {
	            MasterManager.Get().GetComponent<DialogPlayer>().Play("closedDoor");
	        }
	        else
	        {
	            d.Switch();
	        }
	    }

        if (action == Action.OpenDoorFromOtherSide)
        {
            Door d = actionObject.GetComponent<Door>();
            MasterManager.Get().GetComponent<DialogPlayer>().Play("closedDoorOpenOtherSide");            
        }

        // Arrow-triggered switches cannot be used by hand, and unpowered ones refuse. Otherwise a
        // switch needs either no key or its key in the inventory.
        if (action == Action.OpenSwitch)
        {
            Switch sw = actionObject.GetComponent<Switch>();
            if (sw.triggerType == Switch.TriggerType.Arrow)
            {
                MasterManager.dialogPlayer.Play("arrowSwitch");
            }
            else if (!sw.IsPowered())
            {
                MasterManager.dialogPlayer.Play("offSwitch");
            }
            else if (sw.key == string.Empty || SavedGame.Get().inventory.ContainsKey(sw.key))
            {
                sw.Switch();
            }
            else
            {               
                MasterManager.dialogPlayer.Play("keySwitch");
            }
        }

        if (action == Action.ActivateEnergySource)
        {
            EnergySource e = actionObject.GetComponent<EnergySource>();
            e.Action();
        }

        // Chests with a key are ignored here.
        if (action == Action.OpenChest)
        {
            Chest c = actionObject.transform.parent.gameObject.GetComponent<Chest>();
            if (c.key == string.Empty)
                c.Open();
        }

        if (action == Action.Turtle)
        {
            SetTurtleState(swimRefTransform);
        }

        if (action == Action.LoadLevel)
        {
            LevelLoader l = actionObject.GetComponent<LevelLoader>();
            StoryManager.Get().LoadLevel(l.levelName,l.id);
        }
	}

    /// <summary>
    /// Aiming and firing are allowed standing still in Run, on the turtle, or after 0.7 s of a
    /// jump.
    /// </summary>
    private bool IsAimingEnabled()
    {
        return ((state == State.Run && !animator.GetBool("IsRunning")) || state == State.Turtle || (state == State.Jump && Time.time - timeAtStateStart > 0.7f));
    }

    public bool IsAiming()
    {
        bool aim = false;
        if (fire2DownDuringPlay && MasterManager.input.GetButton("Fire2") && SavedGame.Get().controls.secondary != ItemName.None)
        {
            aim = true;
        }
        else if (fire3DownDuringPlay && MasterManager.input.GetButton("Fire3") && SavedGame.Get().controls.tertiary != ItemName.None)
        {
            aim = true;
        }

        return (animator.GetInteger("IsAimingNb") != 0 || aim);
    }

    /// <summary>
    /// Runs each step while the flute plays. It spawns music echoes every 0.2 s, keeps a music zone
    /// with the selected tune around the player, and applies the tune's effect.
    /// </summary>
    private void PlayFlute()
    {
        if(lastMusicTime+musicDelay < Time.time)
        {
            GameObject o = Utils.Instantiate("Prefabs/Utils/musicEcho", transform.position + controller.height * Vector3.up * 0.8f, Quaternion.identity);
            o.GetComponent<MusicEcho>().type = SavedGame.Get().controls.music.ToString();
            Utils.Instantiate("Prefabs/Effects/musicTrail", transform.position + controller.height * Vector3.up * 0.8f, Random.rotationUniform);
            lastMusicTime = Time.time;
        }

        bool changeZone = true;
        if (currentFluteMusicZone != null)
        {
            AudioClip c = currentFluteMusicZone.GetComponent<MusicZone>().music;
            // The zone is recreated when its clip name differs from "music" followed by the
            // selected tune's name. A zone with no clip is kept.
            changeZone = c != null && c.name != ("music" + SavedGame.Get().controls.music);
        }

        if (changeZone)
        {
            if (currentFluteMusicZone != null)
                DestroyImmediate(currentFluteMusicZone);
            currentFluteMusicZone = Utils.Instantiate("Prefabs/Utils/musicZone", transform.position, Quaternion.identity);
            currentFluteMusicZone.transform.localScale = Vector3.one * 10;
            MusicZone zone = currentFluteMusicZone.GetComponent<MusicZone>();
            Debug.Log("selected Music : " + SavedGame.Get().controls.music);
            zone.music = (AudioClip)Resources.Load("Musics/Flute/music" + SavedGame.Get().controls.music);
            zone.priority = 10;
        }

        currentFluteMusicZone.transform.position = transform.position;

        // The DayNight tune advances the day clock by 0.1 per second of playing. Other tunes act
        // every 60 frames on colliders within 10 units: Grow switches growing trees and Sleep puts
        // guards in their Normal state to sleep.
        if(SavedGame.Get().controls.music == MusicName.DayNight)
        {
            DayManager.Get().normalizedTime += Time.deltaTime * 0.1f;
        }
        else if (Time.frameCount % 60 == 0)
        {
            Collider[] cols = Physics.OverlapSphere(transform.position, 10, Utils.playerFluteMask);

            foreach (Collider c in cols)
            {
                if (SavedGame.Get().controls.music == MusicName.Grow && c.name.Contains("growingTree"))
                {
                    c.GetComponent<GrowingPlant>().Switch();
                }
                else if (SavedGame.Get().controls.music == MusicName.Sleep)
                {
                    GameObject g;
                    if ((g = Utils.GetGuard(c.gameObject)) != null)
                    {
                        Ia ia = g.GetComponent<Ia>();
                        if (ia.GetState() == Ia.State.Normal)
                        {
                            ia.SetSleepState(Vector3.zero);
                        }
                    }
                }
            }
        }
    }

    private void ClearFlute()
    {
        if (currentFluteMusicZone != null)
            DestroyImmediate(currentFluteMusicZone);
    }

    private bool IsPlayingFlute()
    {
        return (animator.GetInteger("IsAimingNb") == (int)ItemName.Flute);
    }

	/// <summary>
	/// Runs each step while an item button is held. It advances the hold timer in Run, Turtle or
	/// Jump and resets it elsewhere, drives the Bo charge animation and effects, aims ranged items,
	/// and shows the held item or puts it away.
	/// </summary>
	private void ActionYes (ItemName i)
	{
        if (IsCrouchMandatory(transform.position) && state != State.Jump)
            return;

        if (!SavedGame.Get().hero.items[(int)i].enabled)
            return;

	    lastTimeSinceDown[(int) i] = timeSinceDown[(int) i];
        if (state == State.Run || state == State.Turtle || state == State.Jump)
            timeSinceDown[(int)i] += Time.deltaTime;
        else
            timeSinceDown[(int)i] = 0;

        if (i == ItemName.Bo)
	    {
            if (state != State.Run && state != State.Slash)
                return;

            timeSinceLastSlash = 0.0f;
            // AttackNumber 99 marks an ongoing charge, so the crossfade happens once per hold. Its
            // start point is the charge fraction; for example, 0.5 s held on a 1.0 s charge starts
            // the charge animation halfway, and from 0.85 on the charged idle pose is used.
            if (timeSinceDown[(int) i] > 0.15f && state == State.Run && !animator.GetBool("IsRunning") && animator.GetInteger("AttackNumber") != 99)
            {
                float far = timeSinceDown[(int)i]/SavedGame.Get().hero.items[(int)i].charge;

                if (far < 0.85)
                {
                    animator.CrossFade("attackCharge", 0.1f, 5, far);
                    Debug.Log(Time.time + " set charge " + far);
                }
                else
                {
                    animator.CrossFade("attackChargeIdle", 0.1f, 5, 0.0f);
                    Debug.Log(Time.time + " set idle " + far);
                }
                
                animator.SetInteger("AttackNumber", 99);
            }
            else if(animator.GetBool("IsRunning"))
            {
                animator.SetInteger("AttackNumber", 0);	 
            }

            if (timeSinceDown[(int) i] > SavedGame.Get().hero.items[(int)i].charge)
            {
                heldItem[(int) ItemName.Bo].transform.Find("charge").GetComponent<ParticleSystem>().enableEmission = false;
                heldItem[(int) ItemName.Bo].transform.Find("charged").GetComponent<ParticleSystem>().enableEmission = false;

                // The radiance burst spawns only on the step where the timer crosses the charge
                // time, detected by comparing with the previous step's value.
                if (lastTimeSinceDown[(int) i] <= SavedGame.Get().hero.items[(int)i].charge)
	            {

	                GameObject o = Utils.Instantiate(
	                    "Prefabs/Effects/Particles/radianceParticles",
	                    heldItem[(int) ItemName.Bo].transform.position, Quaternion.identity);
	                o.transform.parent = heldItem[(int) ItemName.Bo].transform;
	            }

	            // Random.Range with integer bounds excludes the upper bound, so this is a 1-in-4
	            // chance per step, and the later one is 1-in-2.
	            if (Random.Range(0, 4) == 0)
	            {
	                Vector3 offset = Random.Range(-1.5f, 0.1f) * Vector3.forward;
	                GameObject o = Utils.Instantiate(
	                    "Prefabs/Effects/Particles/boEnergyParticle",
	                    heldItem[(int) ItemName.Bo].transform.TransformPoint(offset), Quaternion.identity);
	            }
	        }
	        else if (timeSinceDown[(int) i] > 0.15f)
	        {

	            ShowHeldItem(ItemName.Bo);

	            heldItem[(int) ItemName.Bo].transform.Find("charge").GetComponent<ParticleSystem>().enableEmission =
	                false;
	            heldItem[(int) ItemName.Bo].transform.Find("charged").GetComponent<ParticleSystem>().enableEmission =
	                false;

	            if (Random.Range(0, 2) == 0)
	            {
	                Vector2 offset = Random.insideUnitCircle * 10;
	                GameObject o = Utils.Instantiate(
	                    "Prefabs/Effects/Particles/boEnergyParticle",
	                    MasterManager.playerControl.transform.position + new Vector3(offset.x, 0, offset.y) -
	                    2 * Vector3.up,
	                    Quaternion.Euler(Random.Range(0f, 360f) * Vector3.up));
	            }
	        }
	        else
	        {
	            heldItem[(int) ItemName.Bo].transform.Find("charge").GetComponent<ParticleSystem>().enableEmission = false;
	            heldItem[(int) ItemName.Bo].transform.Find("charged").GetComponent<ParticleSystem>().enableEmission =
	                false;
	        }
	    }

	    if (i != ItemName.None && i != ItemName.Flute)
	    {
            if(i != ItemName.Bo)
                Aim(i);

	        // The Bo must be held for 0.1 s before it counts as aiming. Any other item needs
	        // nonzero ammo.
	        if (IsAimingEnabled() && (i == ItemName.Bo ? timeSinceDown[(int) i] > 0.1f : true) &&
	            SavedGame.Get().hero.items[(int) i].ammo != 0)
	        {
	            // IsAimingNb is set to the item's number, which selects the aim animation; it
	            // stays 0 for the Bo and during jumps.
	            if (i != ItemName.Bo && state != State.Jump)
	            {
	                animator.SetInteger("IsAimingNb", (int) i);
	            }
	            else
	            {
	                animator.SetInteger("IsAimingNb", 0);
	            }
	            selectedItem = i;

	            HideAllHeldItemsExcept((int) i);
	            ShowHeldItem(i);

	            if (i != ItemName.Bo && i != ItemName.Flute)
	            {
	                showTarget = true;
	            }
	            if (i == ItemName.Flute)
	            {
	                EnableNotes();
	            }
	        }
	        else
	        {
	            animator.SetInteger("IsAimingNb", 0);
	            showTarget = false;
                if(i != ItemName.Bo)
                {
	                HideHeldItem(i);
	                selectedItem = ItemName.None;

	                // While running, an item with ammo stays selected with its target shown, even
	                // though its aim animation is off.
	                if (animator.GetBool("IsRunning") && SavedGame.Get().hero.items[(int)i].ammo != 0)
	                {
	                    showTarget = true;
	                    selectedItem = i;
	                }
                }
                DisableNotes();
	        }
	    }
	}

	/// <summary>
	/// Cancels an item: resets its timer, stops Bo particles, and puts away a selected non-Bo item.
	/// </summary>
	public void ActionNo(ItemName i)
	{
	    timeSinceDown[(int)i] = 0;
        if(i == ItemName.Bo)
        {
            ParticleSystem[] particles = heldItem[(int)ItemName.Bo].GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in particles)
                p.enableEmission = false;
        }
	    if (i == selectedItem && i != ItemName.None && i != ItemName.Bo)
	    {
	        animator.SetInteger("IsAimingNb", 0);
	        HideHeldItem(i);
	        selectedItem = ItemName.None;
	        showTarget = false;
	        weapon2target = Vector3.zero;
            DisableNotes();
	    }
	}

	/// <summary>
	/// Resets the hold timer on a fresh press. For the flute, in Run or Turtle, each press toggles
	/// playing.
	/// </summary>
	private void ActionDown (ItemName i)
	{
        if (IsCrouchMandatory(transform.position) && state != State.Jump)
            return;

        timeSinceDown[(int)i] = 0;

	    if (i == ItemName.Flute)
	    {
	        if(state == State.Run || state == State.Turtle)
	        {
	            if (!IsPlayingFlute())
	            {
	                animator.SetInteger("IsAimingNb", (int) i);
	                selectedItem = i;

	                HideAllHeldItemsExcept((int) i);
	                ShowHeldItem(i);

	                showTarget = false;
	                EnableNotes();
	            }
	            else if (i == selectedItem && i != ItemName.None && i != ItemName.Bo)
	            {
	                animator.SetInteger("IsAimingNb", 0);
	                HideHeldItem(i);
	                selectedItem = ItemName.None;
	                showTarget = false;
	                weapon2target = Vector3.zero;
	                DisableNotes();
	            }
	        }
	    }
	}

	/// <summary>
	/// Fires on release. The Bo does a charged attack when held past its charge time, a normal
	/// slash otherwise, or queues the next swing during an attack's follow-up window. Ranged items
	/// fire only when aiming is allowed.
	/// </summary>
	private void ActionUp (ItemName i)
	{
        if (IsCrouchMandatory(transform.position) && state != State.Jump)
            return;

        if (!SavedGame.Get().hero.items[(int)i].enabled)
            return;

	    if (i == ItemName.Bo)
	    {
            if (state == State.Run && timeSinceDown[(int)i] > SavedGame.Get().hero.items[(int)i].charge)
            {
                SetMegaAttackState();
            }
            else if(state == State.Run)
            {
                SetSlashState();
            }
            else if (state == State.Slash && animator.GetFloat("AttackNext") > 0)
            {
                SetNextSlash();
            }

            timeSinceDown[(int)i] = 0;
	    }
	    else
	    {
            if (!IsAimingEnabled())
                return;
            if (i == ItemName.Arrow || i == ItemName.Stones || i == ItemName.Bomb ||
                i == ItemName.RegenFruit || i == ItemName.MagneticArrow)
            {
                if (SavedGame.Get().hero.items[(int)i].ammo != 0)
                {
                    // A shot needs the item's controlCharge hold time and a valid aim direction.
                    if(timeSinceDown[(int)i] > SavedGame.Get().hero.items[(int)i].controlCharge && weapon2target != Vector3.zero)
                    {
                        GameObject p;
                        ItemName iname = i;
                        if (i == ItemName.MagneticArrow && SavedGame.Get().dialogs.ContainsKey("magneticHarmonicCore"))
                        {
                            iname = ItemName.MagneticArrow2;
                        }
                        p = Utils.Instantiate(SavedGame.Get().hero.items[(int)iname].prefab,
                            weapon, Quaternion.identity);
                        TeleportUtils.AddToTeleportList(p);
                        p.transform.LookAt(weapon + weapon2target);
                        Debug.Log("w2t " + weapon2target);
                        // Spread shrinks with charge: a random offset of up to 0.2 × (1 -
                        // hold/charge). Half a charge gives 0.1, and a full charge gives none.
                        Vector3 finalDir = weapon2target + UnityEngine.Random.insideUnitSphere * 0.2f * (1-Mathf.Clamp(timeSinceDown[(int)i]/SavedGame.Get().hero.items[(int)i].charge,0,1));
                        p.GetComponent<Projectile>().v0 = finalDir.normalized * SavedGame.Get().hero.items[(int)iname].v0;
                        p.GetComponent<Projectile>().origin = this.gameObject;
                        p.GetComponent<Projectile>().range = SavedGame.Get().hero.items[(int)iname].range;
                        SavedGame.Get().hero.items[(int) i].ammo--;
                        timeSinceDown[(int)i] = 0;
                    }
                }
            }
	        else if (i == ItemName.Grapple && weapon2target != Vector3.zero && weaponDistance < SavedGame.Get().hero.items[(int)i].range && weaponDistance > 0 
                && timeSinceDown[(int)i] > SavedGame.Get().hero.items[(int)i].charge)
	        {
	            if (targetGrappleObject == null)
	            {
                    SetGrapleState(targetPoint, targetNormal, targetContact);
	            }
	            else
	            {
	                SetGrapleBackState();
	            }
                timeSinceDown[(int)i] = 0;
            }
	    }
	}

	private bool HeroHasItem()
	{
	    return (SavedGame.Get().hero.items[(int)ItemName.Apple].enabled || SavedGame.Get().hero.items[(int) ItemName.Stones].enabled ||
	            SavedGame.Get().hero.items[(int) ItemName.Arrow].enabled || SavedGame.Get().hero.items[(int) ItemName.RegenFruit].enabled ||
	            SavedGame.Get().hero.items[(int) ItemName.Bomb].enabled || SavedGame.Get().hero.items[(int) ItemName.MagneticArrow].enabled ||
	            SavedGame.Get().hero.items[(int)ItemName.Flute].enabled || SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled);
	}

    // Update is called once per frame
    void Update()
    {
        if(SavedGame.Get().hero.life == 1)
        {
            Utils.GetMainCamera().GetComponent<MouseCameraControl>().SetBlur(2);
        }
        if (SavedGame.Get().hero.life == 0)
        {
            // At zero life, time slows toward 0.1 of normal speed.
            MasterManager.SetTimeScale(Mathf.Lerp(MasterManager.GetTimeScale(), 0.1f, Time.deltaTime * 10));
        }

        // During pause all latches are cleared, so buttons must be pressed again once play
        // resumes.
        if (MasterManager.playerMasterPause())
        {
            fire1DownDuringPlay = false;
            fire2DownDuringPlay = false;
            fire3DownDuringPlay = false;
            jumpDownDuringPlay = false;
            crouchDownDuringClimb = false;
            crouchDownDuringPlay = false;
        }

        if (state != State.Climb)
            crouchDownDuringClimb = false;

        if (GameManager.GetGameState() != GameManager.GameState.Game)
            return;

        if (MasterManager.cutSceneManager.IsPlaying() || MasterManager.dialogPlayer.IsPlaying())
            return;

        if (MasterManager.input.GetButtonDown("Item Menu") && HeroHasItem())
        {
            if ((GameManager.GetInGameState() == GameManager.InGameState.Play))
            {
                if (IsPlayingFlute())
                {
                    GameManager.SetFluteMenuInGameState();
                }
                else
                {
                    GameManager.SetWeaponMenuInGameState();
                }
            }
            else if (GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu
                     || GameManager.GetInGameState() == GameManager.InGameState.FluteMenu)
            {
                GameManager.SetPlayInGameState();
            }
        }

        if (MasterManager.input.GetButtonDown("Inventory") && SavedGame.Get().story.ContainsKey("linkFound"))
        {
            if ((GameManager.GetInGameState() == GameManager.InGameState.Play))
            {


                GameManager.SetLinkMenuInGameState();
                SavedGame.Get().story["linkUsed"] = "true";
            }
            else if (GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
            {
                GameManager.SetPlayInGameState();
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape) && SavedGame.Get().story.ContainsKey("linkFound"))
        {
            if (GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
            {
                GameManager.SetPlayInGameState();
            }
        }

        if (GameManager.GetInGameState() != GameManager.InGameState.Play)
            return;

        if (GameManager.timeSincePlay < 0.1f)
            return;
        
        // A Jump press is ignored on the first frame of a new in-game state, so the press that
        // closed a menu does not make the character jump.
        if (MasterManager.input.GetButtonDown("Jump") && GameManager.frameSinceInGameStateStart > 1)
        {
            jumpDownDuringPlay = true;
            jumpDown = true;
        }
        if (MasterManager.input.GetButtonDown("Crouch"))
        {
            crouchDownDuringPlay = true;
            crouchDown = true;
            if (state == State.Climb)
                crouchDownDuringClimb = true;
        }

        if (!enableAct)
            return;

        if (MasterManager.input.GetButtonDown("Fire1"))
            fire1DownDuringPlay = true;

        if (MasterManager.input.GetButtonDown("Fire2"))
            fire2DownDuringPlay = true;

        if (MasterManager.input.GetButtonDown("Fire3"))
            fire3DownDuringPlay = true;
        
        //Hero Dies
        if (SavedGame.Get().hero.life <= 0)
        {
            SavedGame.Get().hero.life = 0;
            StoryManager.Get().LoadLevel(MasterManager.menuLevel, MasterManager.Get().SetMainMenu, false, false, Color.black);
        }
        
        if (state == State.Swim && SavedGame.Get().hero.items[(int)ItemName.Turtle].enabled
                && TurtleControl.IsSpawnable(transform.position) && !isInNoTurtleZone)
        {
            action = Action.Turtle;
        }

        // The frame Fire2 is pressed: cancel the Bo and the other item, then start the secondary
        // item. A duplicate assignment is not cancelled twice.
        if (fire2DownDuringPlay && MasterManager.input.GetButtonDown("Fire2") && SavedGame.Get().controls.secondary != ItemName.None)
        {
            ActionNo(ItemName.Bo);
            if(SavedGame.Get().controls.tertiary != SavedGame.Get().controls.secondary)
                ActionNo(SavedGame.Get().controls.tertiary);
            ActionDown(SavedGame.Get().controls.secondary);
            return;
        }
        else if (IsPlayingFlute())
        {
            return;
        }
        else if (fire2DownDuringPlay && SavedGame.Get().controls.secondary != ItemName.None && (MasterManager.input.GetButton("Fire2") || MasterManager.input.GetButtonUp("Fire2")))
        {
            ActionNo(ItemName.Bo);
            if (MasterManager.input.GetButton("Fire2"))
            {
                if (SavedGame.Get().controls.tertiary != SavedGame.Get().controls.secondary)
                    ActionNo(SavedGame.Get().controls.tertiary);
                ActionYes(SavedGame.Get().controls.secondary);
            }
            else if (MasterManager.input.GetButtonUp("Fire2"))
            {
                ActionUp(SavedGame.Get().controls.secondary);
                ActionNo(SavedGame.Get().controls.secondary);
            }
            return;
        }
        else if (fire3DownDuringPlay && MasterManager.input.GetButton("Fire3") && SavedGame.Get().controls.tertiary != ItemName.None)
        {
            ActionNo(ItemName.Bo);
            if (SavedGame.Get().controls.tertiary != SavedGame.Get().controls.secondary)
                ActionNo(SavedGame.Get().controls.secondary);
            ActionYes(SavedGame.Get().controls.tertiary);

            if (fire1DownDuringPlay && MasterManager.input.GetButtonUp("Fire1"))
            {
                ActionUp(SavedGame.Get().controls.tertiary);
            }
            return;
        }
        // Neither aim button is active, so both assigned items are cancelled before Fire1 is
        // handled.
        ActionNo(SavedGame.Get().controls.secondary);
        ActionNo(SavedGame.Get().controls.tertiary);

        // Fire1 runs the contextual action when one is available; otherwise it drives the Bo
        // (press, hold and release).
        if (fire1DownDuringPlay && MasterManager.input.GetButtonDown("Fire1") && action != Action.None)
        {
            fire1DownDuringPlay = false;
            ContextualAction();
        }
        else if (fire1DownDuringPlay && MasterManager.input.GetButtonDown("Fire1"))
        {
            ActionDown(ItemName.Bo);
        }

        if (fire1DownDuringPlay && MasterManager.input.GetButtonUp("Fire1"))
        {
            ActionUp(ItemName.Bo);
        }
        if (fire1DownDuringPlay && MasterManager.input.GetButton("Fire1") && action == Action.None)
        {
            ActionYes(ItemName.Bo);
        }
        else
        {
            ActionNo(ItemName.Bo);
        }
    }

    /// <summary>
    /// Stores the current pose in both world and platform-local space, so the next CharacterUpdate
    /// can measure how far the platform carried the character.
    /// </summary>
    private void UpdatePlatformParameters()
    {
        activeGlobalPlatformPoint = transform.position;
        activeLocalPlatformPoint = activePlatform.InverseTransformPoint(transform.position);
        activeGlobalPlatformRotation = transform.rotation;
        activeLocalPlatformRotation = Quaternion.Inverse(activePlatform.rotation) * transform.rotation;

        CheckSpecialFloors(activePlatform.gameObject);
    }

    /// <summary>
    /// Runs the physics-rate update. A slash while a menu or pause is active freezes the character
    /// here; the pause flag is passed to CheckPause. action is cleared after the update, so
    /// OnTriggerStay, which Unity calls after the physics step, must set it again every step.
    /// </summary>
    public override void FixedUpdate()
    {
        bool pauseEvenInSlash = state == State.Slash && (GameManager.GetGameState() == GameManager.GameState.Menu || GameManager.GetInGameState() != GameManager.InGameState.Play 
            || MasterManager.playerInGamePause());
        CheckPause(pauseEvenInSlash);

        if (pauseEvenInSlash)
            return;

        myLastTime = myTime;
        myTime += Time.fixedDeltaTime;

        CharacterUpdate();
        ReInitAction();
    }

    /// <summary>
    /// Carries the character with its platform, then runs Move with live input only during play
    /// with input enabled, and with zero input otherwise. It then consumes the one-shot presses,
    /// records the platform pose, picks an auto-aim target, applies black-water damage, and updates
    /// the camera and visuals.
    /// </summary>
    private void CharacterUpdate()
    {
		if (controlManager == null)
		{
		    Debug.Log("Alaaarm pas de controlManager!");
			controlManager = ControlManager.Get();
		}

        if (activePlatform)
        {
            // The platform's displacement is the recorded local pose transformed again, minus the
            // recorded world pose, so the controller moves by exactly the platform's motion.
            Vector3 newGlobalPlatformPoint = activePlatform.TransformPoint(activeLocalPlatformPoint);
            platformMoveDistance = newGlobalPlatformPoint - activeGlobalPlatformPoint;
            if (platformMoveDistance != Vector3.zero && controller.enabled)
                controller.Move(platformMoveDistance);

            Quaternion newGlobalPlatformRotation = activePlatform.rotation * activeLocalPlatformRotation;
            Quaternion rotationDiff = newGlobalPlatformRotation * Quaternion.Inverse(activeGlobalPlatformRotation);

            {
                // The platform's rotation is corrected so it maps the character's up onto itself,
                // leaving only the turn about that axis. A platform turning 10° about y turns the
                // character 10°.
                rotationDiff = Quaternion.FromToRotation(rotationDiff * transform.up, transform.up) * rotationDiff;
            }

            transform.rotation = rotationDiff * transform.rotation;
        }
        
        if (state == State.CutsceneFullControl)
        {
            mainCamera.GetComponent<MouseCameraControl>().UpdateCamera();
            return;
        }

		if (!(GameManager.GetGameState() == GameManager.GameState.Game) || MasterManager.dialogPlayer.IsPlaying() || MasterManager.cutSceneManager.IsPlaying())
		{
		    Move(0, 0, 0, 0, false, false, false, false, false);
		}
        else if (!(GameManager.GetInGameState() == GameManager.InGameState.Play) || controlManager == null)
		{
		    Move(0, 0, 0, 0, false, false, false, false, false);
		}

        else if (enableMove)
		{
			Move (MasterManager.input.GetAxis("Vertical"), MasterManager.input.GetAxis("Horizontal"), MasterManager.input.GetAxisRaw("Vertical"), MasterManager.input.GetAxisRaw("Horizontal"),
                jumpDown && jumpDownDuringPlay, crouchDown && crouchDownDuringPlay, MasterManager.input.GetButton("Jump") && GameManager.frameSinceInGameStateStart>0, MasterManager.input.GetButton("Crouch"), MasterManager.input.GetButton("Block"));
		}
		else
		    Move(0, 0, 0, 0, false, false, false, false, false);

        // Cleared after Move, so each press affects one physics step only.
        jumpDown = false;
	    crouchDown = false;

		if (activePlatform != null)
		{
			UpdatePlatformParameters();
		}

        autoAimTarget = FindAutoTarget(MasterManager.input.GetAxis("Vertical"), MasterManager.input.GetAxis("Horizontal"));

        Vector3 safePos;
        // Black water deals 2 damage with id -1 and no stun animation. Damage's 1.5 s window
        // limits it to one hit per 1.5 s.
        if (Utils.CheckBlackWater(transform.position + Vector3.up * controller.height, controller.height, blackWaterMaterial, false, out safePos))
        {
            Damage(2.0f, Vector3.zero, -1, "triggerDamage", false);
        }

        if (mainCamera != null)
            mainCamera.GetComponent<MouseCameraControl>().UpdateCamera();

        Refresh3DGUI();
	}

	private void CheckSpecialFloors(GameObject g)
	{
		if (g.name.Contains("sinkingBlock"))
		{
			SinkingBlock s = g.GetComponent<SinkingBlock>();
			s.SetSink();
		}
	}

    /// <summary>
    /// Called by Unity for each collision during controller.Move. It records the hit, gets the
    /// surface normal from a short ray, builds a contact frame, and classifies the contact as
    /// ground, wall and/or under. Ground contacts also become the active platform.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        contactHits.Add(hit);
        lastContactHit = hit;
        Frame frame = new Frame();
        RaycastHit h;
        Vector3 n = hit.normal;

        // Coral comments are queued only when the speaker has nothing to say. Range(0, 2) gives 0
        // or 1.
        if(hit.collider.name.Contains("coral") && speaker.GetSentencesCount() == 0)
        {
            int r = UnityEngine.Random.Range(0, 2);
            if (r == 0)
            {
                speaker.ReplaceSentence("coral is very fragile.");
            }
            else if (r == 1)
            {
                speaker.AddSentence("I don't want to get too close to it.");
            }
        }

        // A ray from 0.1 outside the hit, 0.2 long, against the frame mask gives the surface's own
        // normal. Hits it misses are discarded completely.
        bool c = Physics.Raycast(hit.point + 0.1f * n, -n, out h, 0.2f, Utils.playerCollisionFrameMask);
        if (c)
        {
            n = h.normal;
        }
        else
        {
            Debug.Log("No Ray ! " + Utils.GetFullName(hit.collider.gameObject));
            return;
        }

        Debug.DrawRay(h.point, h.normal, Color.white, 1.0f, false);
        Debug.DrawRay(h.point, h.normal * 0.1f, Color.red, 3.0f, false);
        if (h.point == Vector3.zero)
        {
            Debug.Log("NO HIT POINT with "+Utils.GetFullName(hit.collider.gameObject));
            Debug.DrawRay(hit.point, hit.normal * 3, Color.green, 5);
            Debug.Break();
        }
        ComputeContactFrame(h.point, n, out frame);
        frame.collider = h.collider;
        contactFrames.Add(frame);

        lastContactFrame = frame;
        nbContacts++;
        
        if (IsWalkable(h.normal))
        {
            // Ground and under contacts must be at most one radius above the feet, so touching the
            // side of a step does not count as standing.
            if (h.point.y <= transform.position.y + controller.radius)
            {
                lastGroundFrame = frame;
                lastGroundCollider = h.collider;
                Debug.DrawRay(transform.position, Vector3.up, Color.red, 3);
                activePlatform = lastGroundCollider.transform;
                UpdatePlatformParameters();
                CheckSpecialFloors(hit.gameObject);
            }
        }
        else if(IsClimbable(h.normal))
        {
            lastWallFrame = frame;
            lastWallCollider = h.collider;
        }

        if (h.point.y <= transform.position.y + controller.radius)
        {
            lastUnderFrame = frame;
            lastUnderCollider = h.collider;

            if (h.collider.name.Contains("lavaZone"))
            {
                // Time.frameCount as the hit id changes every frame, so only Damage's 1.5 s window
                // spaces out lava damage.
                Damage(1, transform.forward,Time.frameCount, "lavaZone");
            }
        }

        if(h.collider.name.Contains("damage"))
        {
            Damage(1, -3f*transform.forward, Time.frameCount, "damageZone");
        }
    }

    void OnCollisionEnter(Collision c)
    {
        Debug.Log("Player Contact with " + Utils.GetFullName(c.gameObject));
        Debug.Log("Rigidbody Collision !");
    }

    /// <summary>
    /// Called by Unity for each trigger the character is in, after each physics step. In Run or
    /// Climb it picks the contextual action through a priority chain; an earlier trigger in the
    /// same step can be replaced by a later one. It also handles direct level loads, water entry,
    /// wind, jump pads, flow forces and zone flags.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if(GameManager.GetGameState()!= GameManager.GameState.Game || !enableAct)
        {
            action = Action.None;
        }        
        else if (state != State.Run && state != State.Climb)
        {
            action = Action.None;
        }        
        else if (other.CompareTag("SavePoint"))
        {
            action = Action.Save;
            actionObject = other.gameObject;
        }
        else if (other.CompareTag("NPC") && other.transform.parent.GetComponent<NPC>().IsSpeakable())
        {
            action = Action.Speak;
            actionObject = other.gameObject;
        }
        else if (other.CompareTag("Door") && action != Action.OpenSwitch && !other.gameObject.GetComponentInParent<Door>().IsOpened())
        {
            if (other.gameObject.name == "otherSide")
            {
                action = Action.OpenDoorFromOtherSide;
                actionObject = other.transform.parent.gameObject;
            }
            else
            {
                action = Action.OpenDoor;
                actionObject = other.gameObject;
            }
        }
        else if (other.CompareTag("Switch"))
        {
            Switch s = other.gameObject.GetComponent<Switch>();
            if (s.IsActionnable())
            {
                action = Action.OpenSwitch;
                actionObject = other.gameObject;
            }
        }
        else if (other.CompareTag("EnergySource"))
        {
            EnergySource s = other.gameObject.GetComponent<EnergySource>();
            if (s.IsActionnable())
            {
                action = Action.ActivateEnergySource;
                actionObject = other.gameObject;
            }
        }
        else if (other.CompareTag("Chest") && other.transform.parent.GetComponent<Chest>().IsOpenable())
        {
            action = Action.OpenChest;
            actionObject = other.gameObject;
        }
        else if (other.CompareTag("Lookable"))
        {
            TextLauncher t = other.gameObject.GetComponentInParent<TextLauncher>();
            if (t == null || t.IsReadable())
            {
                action = Action.Look;
                actionObject = other.gameObject;
            }
        }
        else if(other.CompareTag("LevelLoader"))
        {
            LevelLoader l = other.GetComponent<LevelLoader>();
            if (l && !l.directLoad)
            {
                action = Action.LoadLevel;
                actionObject = other.gameObject;
            }
        }

        if (GameManager.GetGameState() == GameManager.GameState.Game)
        {
            if (other.CompareTag("LevelLoader"))
            {
                LevelLoader l = other.GetComponent<LevelLoader>();
                if (l && l.directLoad)
                {
                    StoryManager.Get().LoadLevel(l.levelName, l.id);
                }
            }
        }

        if (other.CompareTag("Water"))
        {
            // Swimming starts once the character is 1.28 below the water trigger's transform,
            // close to the 1.2 depth at which Swim floats.
            if (transform.position.y < other.transform.position.y - 1.2800001f && state != State.Swim && state!=State.Turtle)
            {
                swimRefTransform = other.transform;
                SetSwimState(other.transform);
            }
        }

        // Wind pushes along the flow's forward at maxVelocity × coeff. If the ray from the flow
        // source hits something other than the hero, coeff comes from the free space behind the
        // hero: clamp(dist - 0.5, 0, 2.5)/2.5, so 1.75 gives 0.5. Vertical flows cancel gravity,
        // and wind pulls the character off walls.
        if (other.name.Contains("windFlow"))
        {
            Flow flow = other.GetComponentInParent<Flow>();

            RaycastHit rh;
            Vector3 h = transform.position + controller.height / 2 * Vector3.up;
            Vector3 f = flow.transform.position;
            float coeff = 1;
            if(Physics.Raycast(f, h - f, out rh, (h - f).magnitude, Utils.projectileTargetMask))
            {
                if(rh.collider.name.Contains("heroCollider"))
                {
                    coeff = 1;
                }
                else if (Physics.Raycast(h, -flow.transform.forward, out rh, 3, Utils.projectileTargetMask))
                {
                    float dist = (rh.point - h).magnitude;
                    coeff = Mathf.Clamp(dist - 0.5f, 0, 2.5f) / 2.5f;
                }
            }

            globalForce += other.transform.forward*flow.maxVelocity*coeff;
            if (flow.verticalFlow)
                gravityPowerGoal = 0;

            if(state == State.Climb)
            {
                SetJumpState(Vector3.zero);
            }
        }

        // A jump pad launches only from above at speed 20. state is forced to Run first, so
        // SetJumpState does not return early during a jump and the Run launch effects play.
        if (other.name.Contains("Jumper"))
        {
            if (other.transform.position.y<transform.position.y)
            {
                Debug.Log("Jumper jump");
                other.GetComponent<Animation>().Play();
                state = State.Run;
                SetJumpState(moveDirection, true, 20);
            }

        }
        if (other.name.Contains("moveFlow"))
        {
            Flow flow = other.GetComponentInParent<Flow>();

            // Assignment, so a moveFlow replaces the forces added earlier in this step instead of
            // adding to them.
            globalForce = other.transform.forward*flow.maxVelocity;
        }

        if(other.name.Contains("unsafeZone"))
        {
            isInUnsafeZone = true;
        }

        if (other.name.Contains("noTurtleZone"))
        {
            isInNoTurtleZone = true;
        }

        BreakingGround b = other.GetComponent<BreakingGround>();
        if(b != null)
        {
            if (!b.isBreakable)
                nbSafeGround++;
        }
    }

    private void SetGlobalAlpha(float a)
    {
        SetGlobalAlpha(a, false);
    }

    public void UpdateGlobalAlpha()
    {
        SetGlobalAlpha(lastAlpha, true);
    }

    /// <summary>
    /// The shader is swapped only when opacity crosses 0.99 in either direction, or when forced.
    /// Colors get the new alpha on every call. For example, going from 1.0 to 0.98 switches to the
    /// transparent shaders. Equipment materials for items not owned are hidden every call.
    /// </summary>
    private void SetGlobalAlpha(float a, bool forceUpdate)
    {
        bool doCh = ((a > 0.99f && (lastAlpha <= 0.99f || forceUpdate)) || (a <= 0.99f && (lastAlpha > 0.99f || forceUpdate)));
        
        if (a > 0.99f)
        {
            foreach (MeshRenderer r in renderers)
            {
                foreach (Material m in r.materials)
                {
                    if (m.name == "magneticSpear (Instance)" || m.name == "hitbox (Instance)")
                        continue;

                    if (doCh)
                        m.shader = Shader.Find("Diffuse");
                    if (m.HasProperty("_Color"))
                        m.color = new Color(m.color.r, m.color.g, m.color.b, 1);
                }
            }
            foreach (SkinnedMeshRenderer s in skinnedMeshRenderers)
            {
                foreach (Material m in s.materials)
                {
                    if ((m.name == "gauntlet (Instance)" && !SavedGame.Get().hero.items[(int)ItemName.Shield].enabled) || (m.name == "grapleArmlet (Instance)" && !SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled)
                            || (m.name == "boHolster (Instance)" && !SavedGame.Get().hero.items[(int)ItemName.Bo].enabled))
                    {
                        m.shader = Shader.Find("Custom/Utils/Invisible");
                        continue;
                    }

                    if (doCh)
                        m.shader = Shader.Find("Custom/Characters/LightedWindToon");
                    if (m.HasProperty("_Color"))
                        m.color = new Color(m.color.r, m.color.g, m.color.b, 1);
                }
            }
        }
        else
        {           
            foreach (MeshRenderer r in renderers)
            {
                foreach (Material m in r.materials)
                {
                    if (m.name == "magneticSpear (Instance)" || m.name == "hitbox (Instance)")
                        continue;

                    if (doCh)
                        m.shader = Shader.Find("Custom/Transparent/TransparentZPass");
                    if (m.HasProperty("_Color"))
                        m.color = new Color(m.color.r, m.color.g, m.color.b, a);
                }
            }
            foreach (SkinnedMeshRenderer s in skinnedMeshRenderers)
            {
                foreach (Material m in s.materials)
                {
                    if ((m.name == "gauntlet (Instance)" && !SavedGame.Get().hero.items[(int)ItemName.Shield].enabled) || (m.name == "grapleArmlet (Instance)" && !SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled) 
                        || (m.name == "boHolster (Instance)" && !SavedGame.Get().hero.items[(int)ItemName.Bo].enabled))
                    {
                        m.shader = Shader.Find("Custom/Utils/Invisible");
                        continue;
                    }
                    
                    if (doCh)
                        m.shader = Shader.Find("Custom/Characters/TransparentLightedToon");
                    if (m.HasProperty("_Color"))
                        m.color = new Color(m.color.r, m.color.g, m.color.b, a);
                }
            }
        }
        
        lastAlpha = a;
    }

    /// <summary>
    /// Aims at the auto-target's chest while Block is held. Otherwise it returns the point 100
    /// units ahead through the screen center at 55% height.
    /// </summary>
    public Vector3 GetCurrentTargetPosition()
    {
        Vector3 targetAdd;
        if (autoAimTarget != null && MasterManager.input.GetButton("Block"))
        {
            targetAdd = autoAimTarget.position + Vector3.up;
        }
        else
        {
            targetAdd = mainCamera.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 1 - targetHeightCoeff, 100.0f));
        }
        return targetAdd;
    }

    /// <summary>
    /// Picks the non-KO guard within the selected item's range whose direction best matches the
    /// input, or the facing when there is no input, by the largest cosine. The flute and grapple
    /// never get a target.
    /// </summary>
    private Transform FindAutoTarget(float vertical, float horizontal)
    {
        if (selectedItem == ItemName.Flute || selectedItem == ItemName.Grapple)
        {
            return null;
        }

        Collider[] cols = Physics.OverlapSphere(transform.position, SavedGame.Get().hero.items[(int)selectedItem].range);
        Collider t = null;
        Vector3 v1;
        Vector3 diff = Vector3.zero;
        Vector3 direction = GetDirectionFromCamera(vertical, horizontal);

        if (direction.magnitude > 0)
        {
            direction.Normalize();
        }
        else
            direction = transform.forward;

        foreach (Collider c in cols)
        {
            if (c.gameObject.tag == "Guard")
            {
                Ia ia = c.GetComponent<Ia>();
                if (ia != null && !ia.IsKO())
                {
                    v1 = c.transform.position - transform.position;
                    if (t == null)
                    {
                        t = c;
                        diff = t.transform.position - transform.position;
                    }
                    else if(Vector3.Dot(v1.normalized,direction) > Vector3.Dot(diff.normalized,direction))
                    {
                        t = c;
                        diff = t.transform.position - transform.position;
                    }
                }
            }
        }

        if (t != null)
        {
            return t.transform;
        }
        return null;
    }

    private bool CheckGrapplable()
    {
        return true;
    }

	/// <summary>
	/// Updates the aim for a held item. It computes the spawn point and the direction to the
	/// target, either the auto-target when Block is held or whatever the screen-center ray hits. It
	/// then checks the line of sight from the weapon and sets weaponDistance, -1 marking a blocked
	/// shot or an unusable grapple spot. For the grapple it also validates the wall spot and the
	/// path.
	/// </summary>
	private void Aim (ItemName item)
	{
	    Item[] items = SavedGame.Get().hero.items;
	    Transform pointT = heldItem[(int) item].transform.Find("ammoPoint");
	    if (pointT == null)
	        weapon = heldItem[(int) item].transform.position;
	    else
	        weapon = pointT.position;

	    Vector3 targetAdd = Vector3.zero;
	    GameObject targetObject = null;
	    Vector3 worldPoint;
	    RaycastHit hit;
	    bool didHit = false;

        if(state != State.GrapleBack)
            targetGrappleObject = null;

        if (MasterManager.input.GetButton("Block") && autoAimTarget != null)
        {
	        didHit = true;
            targetAdd = autoAimTarget.position + Vector3.up;
            targetObject = autoAimTarget.gameObject;
            weapon2target = targetAdd - weapon;
            weapon2target.Normalize();
        }
        else
        {
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height * (1.0f-targetHeightCoeff), 0));
            LayerMask castMask = Utils.playerAimMask;

            if(item == ItemName.Grapple)
                castMask = Utils.playerGrapleCastMask;
            didHit = Physics.Raycast(ray, out hit, 3000, castMask);
            

            // Hits behind the weapon along the camera's view are discarded, so the camera ray
            // cannot pick something between the camera and the character.
            if (didHit && Vector3.Dot(hit.point - weapon, Camera.main.transform.forward) < 0)
                didHit = false;
            if (didHit)
            {
                weapon2target = hit.point - weapon;
                weapon2target.Normalize();

                targetAdd = hit.point;
                targetObject = hit.collider.gameObject;
            }
            else
            {
                weapon2target = ray.origin + ray.direction * 1000 - weapon;
                weapon2target.Normalize();
                weaponDistance = items[(int) item].range;
            }
        }

	    if (didHit)
	    {
	        LayerMask castMask = Utils.playerAimMask;

            if (item == ItemName.Grapple)
                castMask = Utils.playerGrapleCastMask;

	        if (Physics.Raycast(weapon, weapon2target, out hit,
				    items[(int) item].range,castMask))
	        {
	            worldPoint = hit.point;

                weaponDistance = hit.distance;
                // If something other than the aimed object blocks the line from the weapon, and
                // the blocking point is more than 0.05 from the aimed point, the shot is marked
                // blocked.
                if (item != ItemName.Grapple && Utils.GetUpperTaggedObject(targetObject) != Utils.GetUpperTaggedObject(hit.collider.gameObject))
	            {
	                if ((targetAdd - worldPoint).magnitude > 0.05f)
	                {
	                    weaponDistance = -1;
	                }
	            }

                
                if (item == ItemName.Grapple)
                {
                    Vector3 p = hit.point - 0.8f * Vector3.up;
                    if (hit.collider.gameObject.CompareTag("Grapplable"))
                    {
                        targetGrappleObject = hit.collider.gameObject;
                        Debug.Log("Grapplable! " + Utils.GetFullName(targetGrappleObject));
                    }
                    else if (!CheckFinalClimbPosition(p + hit.normal * (1.0f), -hit.normal,
                        out targetPoint, out targetNormal, out targetContact,false) || hit.collider.tag != "Climbable")
                    {
                        weaponDistance = -1;
                    }
                    else
                    {
                        RaycastHit h;
                        Vector3 b = targetPoint - transform.position;
                        float ratio = 0.5f;
                        // A half-height capsule is swept toward the spot. For height 1.6 and
                        // radius 0.3 its centers sit at 0.7 and 0.9. D = √((h/4)² + 2r²), about
                        // 0.583 here; a hit farther than that from the target's center marks the
                        // path blocked.
                        Vector3 c1 = transform.position + (controller.height * (0.5f - ratio * 0.5f) + controller.radius) * Vector3.up;
                        Vector3 c2 = transform.position + (controller.height * (0.5f + ratio * 0.5f) - controller.radius) * Vector3.up;
                        float D = Mathf.Sqrt(controller.height * ratio * 0.5f * (controller.height * ratio * 0.5f) + 2 * controller.radius * controller.radius);
                        bool test = Physics.CapsuleCast(c1, c2, controller.radius, b, out h, b.magnitude, Utils.playerGrapleCastMask);
                        if (test)
                        {
                            Debug.DrawLine(h.point, h.point + h.normal, Color.red);
                            Debug.DrawLine(targetPoint, targetPoint + targetNormal, Color.yellow);
                            float dist = (h.point -
                                          (targetPoint +
                                           controller.height / 2 * Vector3.up))
                                .magnitude;
                            if (dist > D)
                            {
                                weaponDistance = -1;
                            }
                        }
                    }
                }
	        }
	        else
	        {
	            weaponDistance = items[(int) item].range;
	        }
	    }
	}

    /// <summary>
    /// Places the auto-aim marker 2.5 above the target, scaled by camera distance × 0.1 so its
    /// on-screen size stays steady. It then eases the character's opacity toward its goal: opaque
    /// in pause, 0 when invisible, and at most 0.4 while aiming with more than 20% charge.
    /// </summary>
    private void Refresh3DGUI()
    {
        if (autoAimTarget != null)
        {
            autoAim.transform.position = autoAimTarget.position + Vector3.up * 2.5f;
            autoAim.transform.localScale = Vector3.one * Vector3.Distance(mainCamera.transform.position,
                autoAim.transform.position) * 0.1f;
        }
        else
        {
            autoAim.transform.localScale = Vector3.zero;
        }

        ItemName showedItem = ItemName.None;
        if (MasterManager.input.GetButton("Fire2"))
        {
            showedItem = SavedGame.Get().controls.secondary;
        }
        else if (MasterManager.input.GetButton("Fire3"))
        {
            showedItem = SavedGame.Get().controls.tertiary;
        }

        // With neither aim button held, showedItem is None and its slot in the item arrays is
        // read.
        float far = timeSinceDown[(int) showedItem]/SavedGame.Get().hero.items[(int) showedItem].charge;
        far = Mathf.Clamp(far, 0, 1);

        float invisi = 1;
        if (MasterManager.mainCameraControl != null)
            invisi = MasterManager.mainCameraControl.proximityFactor;

        if (MasterManager.playerInGamePause())
            invisi = 1;
        else if (invisible)
            invisi = 0;
        else if (showTarget && far > 0.2f && invisi > 0.4f)
            invisi = 0.4f;
        
        globalAlphaFactor = Mathf.Lerp(globalAlphaFactor, invisi, Time.deltaTime * 15);

        SetGlobalAlpha(globalAlphaFactor);
    }

	private void OnGUI()
	{
		int screenW = UnityEngine.Screen.width;
		int screenH = UnityEngine.Screen.height;
        if (GameManager.GetGameState() != GameManager.GameState.Game || GameManager.GetInGameState() != GameManager.InGameState.Play)
			return;
							
		if (state == State.Climb)
		{
            UpdateClimbInfoIHMVisuals();
		}
	}
}

/*
 * Runs one enemy character as a state machine that advances once per physics step. FixedUpdate
 * updates whether the player is visible and the seen and not-seen timers, then calls the handler
 * for the current State. The handlers move the rigidbody along paths from the Seeker and switch
 * state through the Set...State methods. Each of those methods first calls InitState, which clears
 * animator flags, the current path and stateStartTime, so a state's own setup must come after that
 * call. SetDamage receives hits and leads to blocking, stunned or sleep states. Knocked-out
 * positions go into the saved story dictionary, and OnEnable reads them back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Gets animator, myTime and myLastTime, pause handling, CheckPause and IsSensitive from
/// Damageable. Behaviour only advances in steps where FixedUpdate gets past its player, distance
/// and pause checks.
/// </summary>
public class Ia : Damageable {
	/// <summary>
	/// IsKO groups Sleep and Float, and IsAlerted groups Track, Shoot, Stunned, Fight, Block,
	/// Attack and MegaAttack. Normal, Wonder and Off are in neither group, which matters to
	/// SetDamage and CheckSurroundings.
	/// </summary>
	public enum State {
		Normal,
		Shoot,
		Track,
		Wonder,
		Sleep,
		Fight,
		Attack,
		MegaAttack,
		Stunned,
		Float,
		Block,
		Off
	}

	/// <summary>
	/// The values index heldWeapon, hungWeapon and both shoot-origin arrays, so Max must stay last
	/// because it is their length. None (0) is the fist slot. The integer values are also written
	/// to the animator parameters GetWeaponNb, GetBackWeaponNb and IsShooting.
	/// </summary>
	public enum WeaponType{
		None,
		Anchor,
		Cimetar,
		Sword,
		Crossbow,
		RobotLaser,
		Cannon,
		LaunchArrow,
		Max
	}

	public enum IAType {
		Pirate,
		Robot,
		GuildWarrior
	}

	public float lifeMax = 5;

	/// <summary>
	/// A shot takes ammo only while it is positive. The negative value Start sets for lookOut never
	/// reaches zero, so shooting is unlimited, while zero rules out Shoot.
	/// </summary>
	public int ammo = 10;
	/// <summary>
	/// When true, Start makes ammo unlimited and raises visibilityDistance by 30%. FixedUpdate then
	/// counts the player as seen only if the ranged weapon also has a clear line of fire.
	/// </summary>
	public bool lookOut = false;

	public WeaponType rangePref = WeaponType.Anchor;
	public WeaponType meleePref = WeaponType.Anchor;

    /// <summary>
    /// Seconds of steady sight needed before Normal switches to Track, given for a player at the
    /// full visibilityDistance. Normal scales it linearly with distance.
    /// </summary>
    float seenDelay = 2.0f;
	float meleeDistance = 2;
    public float visibilityDistance = 30.0f;
	/// <summary>
	/// FindClosestPath compares squared distances against the square of this value (25), so only
	/// Path objects closer than 5 units count.
	/// </summary>
	float normalPathMaxDistance = 5.0f;
	float normalSpeed = 1;
	float trackSpeed = 5;
	/// <summary>
	/// How many times Wonder may count a timeout before giving up; see Wonder for the trace with
	/// the value 2.
	/// </summary>
	int trackMaxTimes = 2;
	/// <summary>
	/// Seconds in Track without seeing the player before the character starts Wonder at its current
	/// position.
	/// </summary>
	public float trackMaxDelay = 20;

	/// <summary>
	/// IsInFieldOfView requires the absolute dot product of the biased view direction with head.up
	/// to stay below horizontalFov, and with head.right to stay below verticalFov.
	/// </summary>
	float horizontalFov = 0.86f;
	float verticalFov = 0.86f;

	/// <summary>
	/// Fixed upward speeds given on knockback: SetStunnedState and SetSleepState use 3, and a
	/// blocked hit uses 2.
	/// </summary>
	float stunnedVerticalSpeed = 3;
	float blockedVerticalSpeed = 2;

	/// <summary>
	/// While walking, Wonder holds timeNotSeen at wonderMaxDelay - wonderWaitDelay = 6. After
	/// arriving, the character waits about 4 more unseen seconds, until the timer passes 10.
	/// wonderRadius bounds each axis of the next random search point.
	/// </summary>
	float wonderMaxDelay = 10;
	float wonderRadius = 10;
	float wonderWaitDelay = 4;

	public State initState = State.Normal;
    
    public float fixedUpdateTime;

	/// <summary>
	/// SetDamage ignores a hit whose id equals the stored one, so repeated calls with one id deal
	/// damage once. An id of -1 always counts.
	/// </summary>
	int lastHitNumber = -10;

	/// <summary>
	/// Fight and Block start an attack with a per-step chance of deltaTime / attackPeriod. For a
	/// 0.02 s step that is 1%, which averages about 2 s.
	/// </summary>
	float attackPeriod = 2;

	float reinitDistanceCoeff = 8;

	private float height;
	private float radius;
	private bool isGrounded;

	private Vector3 lastPos;
	private Vector3 lastImpact;

	/// <summary>
	/// hungWeapon is the copy worn on the back, and heldWeapon is the copy in the hand. For
	/// Crossbow, RobotLaser and LaunchArrow both slots hold one object, and GetWeapon switches
	/// those at once with no animation. A weapon is shown at scale one and hidden at scale zero.
	/// </summary>
	private GameObject[] heldWeapon = new GameObject[(int)WeaponType.Max];
	private GameObject[] hungWeapon = new GameObject[(int)WeaponType.Max];
	/// <summary>
	/// weaponShootOrigin holds each weapon's "origin" child, where Shoot spawns projectiles. Every
	/// created slot of cachedWeaponShootOrigin points to the character's own "cachedWeaponOrigin"
	/// child, which IsPlayerShootable uses as the start of its ray.
	/// </summary>
	private Transform[] weaponShootOrigin = new Transform[(int)WeaponType.Max];
	private Transform[] cachedWeaponShootOrigin = new Transform[(int)WeaponType.Max];

	/// <summary>
	/// When true, FixedUpdate forces Normal every step and clears the sighting state.
	/// </summary>
	[HideInInspector]
	public bool keepCalm = false;

	public Texture2D attackIcon;

	public IAType iaType = IAType.Pirate;
	WeaponType selectedWeapon = WeaponType.Anchor;

	/// <summary>
	/// While MasterManager.timeFreeze is positive, Update shakes the animator transform by up to
	/// buzzScale on each axis.
	/// </summary>
	bool buzzOn;
	Vector3 buzzInitPosition;
	float buzzScale;

	/// <summary>
	/// FixedUpdate keeps these. nbTimesSeen counts changes from unseen to seen. timeSeen grows
	/// while seen and resets when sight is lost, and timeNotSeen does the opposite.
	/// </summary>
	int nbTimesSeen = 0;
	float timeSeen = 0;
	float timeNotSeen = 0;
	bool seen = false;
	bool lastSeen = false;
	
	/// <summary>
	/// Set in Start to 0–59. Normal runs the costly CheckSurroundings only on frames where
	/// frameCount mod 60 equals this value, which spreads the checks across characters.
	/// </summary>
	int randomFrameOffset;

	public bool Seen(){
		return seen;
	}

	public int NbTimesSeen(){
		return nbTimesSeen;
	}

	/// <summary>
	/// Starts the local shake and asks MasterManager for a global time freeze of delay seconds.
	/// Update stops the shake once the freeze has run out.
	/// </summary>
	void SetBuzz(float delay, float s){
		buzzOn = true;
		buzzInitPosition = transform.position;
		buzzScale = s;

		MasterManager.SetTimeFreeze(delay);

		Debug.Log("Buzz " + delay + " " + s);
	}

	/// <summary>
	/// Applies a hit of d damage with knockback speed. Sleeping robots and origins that IsSensitive
	/// rejects are ignored. Any hit that gets past the id check shakes the camera and spawns a
	/// sound echo before the blocked or damaging branch is chosen.
	/// </summary>
	public override void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t, Collider c){
		if(state == State.Sleep && iaType == IAType.Robot){
			return;
		}

		if(!IsSensitive(origin)){
			return;
		}

		Debug.Log("Set Damage IA! " + origin);
		if(hit != lastHitNumber || hit == -1){
			lastHitNumber = hit;

		    MasterManager.mainCameraControl.SetBuzz(transform.position, 5.0f, 0.2f, 0.25f, 0.25f);

			GameObject obj = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + Vector3.up, Quaternion.identity);
			obj.GetComponent<SoundEcho>().radius = 5;
            obj.GetComponent<SoundEcho>().unscaledTime = true;


		    // A blocking character shrugs off every origin except "super" and "bomb". A
		    // GuildWarrior shrugs off everything except "bomb" even when not blocking, and first
		    // enters Block. A shrugged-off hit only knocks the character back in a blocking stun
		    // and costs no life.
		    if ((animator.GetBool("IsBlocking") && origin != "super" && origin != "bomb") ||
                (iaType == IAType.GuildWarrior && origin != "bomb")
            ) {
                if (iaType == IAType.GuildWarrior){
                    SetBlockState();

                    // A one-in-ten chance of a taunt, picked from three localized lines.
                    if(Random.Range(0, 10) == 0){
                        string line = "warriorCantBeatMe" + Random.Range(0, 3);
                        GetComponent<Speaker> ().ReplaceSentence (MasterManager.Get ().globalLocalization.GetLine (line), Color.red);
                    }
                }
                Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/clingParticles"), transform.position + Vector3.up, Quaternion.identity);
		        Utils.Instantiate(Resources.Load("Prefabs/Sounds/woodSound"), transform.position+Vector3.up, Quaternion.identity);
		        SetStunnedState(speed, true);
		    }else{
		        Utils.Instantiate("Prefabs/Effects/Particles/hitBurst", transform.position + Vector3.up, Quaternion.identity);

				if(origin == "super"){
					SetBuzz(0.25f, 0.05f);
				}else{
					SetBuzz(0.15f, 0.05f);
				}
				// Robots take triple damage from "magneticArrow". "stone" deals nothing but still
				// stuns. Any other hit on a character that is not alerted (Normal, Wonder, Off or
				// KO) removes all remaining life at once.
				if(iaType == IAType.Robot && origin == "magneticArrow"){
					d *= 3;
				}
				if(origin == "stone"){
					d = 0;
				}
				else if(!IsAlerted()){
					d = life;
				}
		        life -= d;
		        // At zero life or below the character goes to Sleep, and a magnetic arrow that
		        // finishes a robot gives no knockback. Robots drop their item after 1.9 s, just
		        // before the 2 s Destroy in SetSleepState. Others drop it at once.
		        if(life <= 0 ) {
					if(iaType == IAType.Robot && origin == "magneticArrow"){
						speed = Vector3.zero;
					}
		            SetSleepState(speed);

                    float x = 0;
		            if(iaType == IAType.Robot){
                        x = 1.9f;
                    }
                    if(enableDrop)
		                StartCoroutine(DropItems(x));
		        }else{
		            SetStunnedState(speed);
		        }

				// Spawns one star per point of damage, coloured by the life that point stood for.
				// With lifeMax 5 and a hit of 2 that takes life from 5 to 3: i=0 gives 3, between
				// yellow and green at t=0.2; i=1 gives 4, at t=0.6. A fractional d rounds the
				// count up, so 1.5 gives two stars.
				for(int i=0;i<d;i++){
					obj = Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/starParticle"), transform.position + 2 * Vector3.up, Quaternion.identity);

					ParticleSystem particle = obj.GetComponent<ParticleSystem>();
					float value = life + i;
					particle.startColor = value > lifeMax / 2 ? Color.Lerp(Color.yellow, Color.green, (value / lifeMax - 0.5f) * 2) : Color.Lerp(Color.red, Color.yellow, value / lifeMax * 2);
				}

				Utils.Instantiate(Resources.Load("Prefabs/Utils/megaHitSound"), transform.position + Vector3.up, Quaternion.identity);
		    }
		}
	}

	/// <summary>
	/// stateStartTime is the myTime value when the current state began. Attack measures MegaAttack
	/// timing from it.
	/// </summary>
	State state;
	float stateStartTime;

	float life;

	int trackedTimes;

	/// <summary>
	/// The y of the water trigger stored by SetFloatState, which Float uses as the surface height.
	/// </summary>
	Vector3 floatingRef;
	Vector3 wonderPosition;

	/// <summary>
	/// Prefabs spawned as children during MegaAttack, 0.25 s and 2.1 s after the state starts.
	/// </summary>
	public GameObject preHitZone, hitZone;

	/// <summary>
	/// Full names of knocked-out characters this one has already reacted to, so each body leads to
	/// Wonder only once.
	/// </summary>
	Dictionary<string, string> alreadySeen;

	public State GetState () {
		return state;
	}

	/// <summary>
	/// Shared reset for every state change. It clears the movement, attack and block flags, drops
	/// the path, removes the drag Float sets, puts the Speaker offset at head height and stamps
	/// stateStartTime. Callers must set their own flags after this call, or it would clear them.
	/// </summary>
	void InitState () {
		animator.SetBool ("IsWalking", false);
		animator.SetBool ("IsRunning", false);
		animator.SetBool ("IsStunned", false);
		animator.SetInteger ("IsShooting", 0);
		animator.SetBool ("IsFalling", false);
		animator.SetInteger ("AttackNumber", 0);
		animator.SetBool ("IsBlocking", false);

		currentPath = null;
		rigidbody.drag = 0;

		GetComponent<Speaker> ().localOffset = height * Vector3.up;

		stateStartTime = myTime;
	}

	/// <summary>
	/// Goes back to patrolling. The idle animation starts at a random phase, and a path is
	/// requested to patrol point transforms[index]. The path starts from the ground found by a
	/// downward ray of up to 10 units, or from the current position if the ray hits nothing.
	/// </summary>
	void SetNormalState () {
		state = State.Normal;
		InitState ();
		animator.Play ("idle", 0, Random.Range (0.0f, 1.0f));

		RaycastHit hit;
		bool b = Physics.Raycast(transform.position + 0.1f * Vector3.up, -Vector3.up, out hit, 10, Utils.iaContactAwareMoveMask);

		Vector3 start = transform.position;
		if(b){
			start = hit.point;
		}

		ComputePath (start, transforms [index].position);
    }

	void SetShootState () {
		state = State.Shoot;
		InitState ();
		lineRenderer.enabled = false;
		Debug.Log ("Shooooooooot State");
	}

	/// <summary>
	/// Does nothing while KO. Targets a random point within one unit of position and resets the
	/// search counters. The wondering line is spoken only when coming from Normal.
	/// </summary>
	public void SetWonderState (Vector3 position) {
		if(IsKO(state))
			return;

		if(state == State.Normal){
			string line = "pirateWonder" + Random.Range(0,3);
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(line), new Color(1,0.5f,0));
		}

		state = State.Wonder;
		InitState ();
		lineRenderer.enabled = false;

		Vector2 r = Random.insideUnitCircle;
		wonderPosition = position + new Vector3(r.x, 0, r.y);

		trackedTimes = 0;
		timeNotSeen = 0;

		ComputePath (transform.position, wonderPosition);
		Debug.Log ("Set Wonder");
	}

	/// <summary>
	/// Returns early when KO or already tracking, so calls made every step do not restart the path.
	/// Clears pending weapon swaps and paths toward the player from the ground below.
	/// </summary>
	public void SetTrackState () {
		if(IsKO(state) || state == State.Track){
			return;
		}

		if(state == State.Normal || state == State.Wonder){
			string line = "pirateTrack" + Random.Range(0,3);
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(line), Color.red);
		}

		state = State.Track;

		InitState ();
		animator.SetInteger ("GetWeaponNb", 0);
		animator.SetInteger ("GetBackWeaponNb", 0);

		trackedTimes = 0;
		timeNotSeen = 0;

		lineRenderer.enabled = false;

		RaycastHit hit;
		bool b = Physics.Raycast(transform.position + 0.1f * Vector3.up, -Vector3.up, out hit, 10, Utils.iaContactAwareMoveMask);

		Vector3 start = transform.position;
		if(b){
			start = hit.point;
		}

		ComputePath (start, player.transform.position);
	}

	/// <summary>
	/// Stops horizontal movement. The Fight handler then chooses random attacks and blocks.
	/// </summary>
	public void SetFightState () {
		state = State.Fight;
		InitState ();
		lineRenderer.enabled = false;
		Move (Vector3.zero, 0);
	}

	public void SetBlockState () {
		state = State.Block;
		InitState ();
		animator.SetBool ("IsBlocking", true);
		Move (Vector3.zero, 0);
		lineRenderer.enabled = false;
	}

	/// <summary>
	/// Half the time this is a normal attack: AttackNumber goes up by one, from the 0 InitState
	/// left, to 1. Otherwise it becomes MegaAttack with AttackNumber 100. It also raises the held
	/// weapon's hitNumber and needs heldWeapon[selectedWeapon] to exist.
	/// </summary>
	public void SetAttackState () {
		state = State.Attack;
		InitState ();

		if (Random.Range(0.0f, 1.0f) < 0.5f) {
			animator.SetInteger ("AttackNumber", animator.GetInteger ("AttackNumber") + 1);
		} else {
			state = State.MegaAttack;
			animator.SetInteger ("AttackNumber", 100);
		}

		lineRenderer.enabled = false;

		Weapon weapon = heldWeapon [(int)selectedWeapon].GetComponent<Weapon> ();
		if (weapon) {
			++weapon.hitNumber;
		}
	}

	/// <summary>
	/// Changes only the enum, with no InitState call and no animator changes.
	/// </summary>
	public void SetMegaAttackState () {
		state = State.MegaAttack;
	}

	public void SetStunnedState (Vector3 impactSpeed) {
		SetStunnedState(impactSpeed, false);
	}

	/// <summary>
	/// Knocks the character along the impact's horizontal velocity at a fixed upward speed. The
	/// Stunned handler returns to Fight once isGrounded is set. block chooses the blocking pose
	/// over the stunned pose and skips the pain line.
	/// </summary>
	public void SetStunnedState (Vector3 impactSpeed, bool block) {
		state = State.Stunned;
		InitState ();
		animator.SetBool ("IsStunned", !block);
		animator.SetBool ("IsBlocking", block);
		lineRenderer.enabled = false;

		lastImpact = impactSpeed;
		rigidbody.velocity = new Vector3 (impactSpeed.x, block ? blockedVerticalSpeed : stunnedVerticalSpeed, impactSpeed.z);

		if(!block){
			string line = "pirateOuch" + Random.Range(0,3);
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(line), Color.red);
		}
	}

	/// <summary>
	/// Final knockout. Pirates play the falling animation and stay, with their capsule turned off.
	/// Robots explode and are destroyed after 2 s. The position is saved under the object's full
	/// name, and OnEnable uses it to restore a sleeping pirate or remove a robot.
	/// </summary>
	public void SetSleepState (Vector3 impactSpeed) {
		state = State.Sleep;
		InitState ();
		if(iaType == IAType.Pirate)
			animator.SetBool ("IsFalling", true);
        else{
            GameObject explosion = Utils.Instantiate("Prefabs/Effects/Particles/Explosion/robotExplosion",transform.position, Quaternion.identity);
            explosion.GetComponent<TrackTransform>().target = transform;

            Destroy(gameObject, 2.0f);
        }
		lineRenderer.enabled = false;

		lastImpact = impactSpeed;
		rigidbody.velocity = new Vector3 (impactSpeed.x, stunnedVerticalSpeed, impactSpeed.z);

		if(iaType != IAType.Robot){
			CapsuleCollider capsule = GetComponent<CapsuleCollider> ();

			capsule.enabled = false;

		}
		life = 0;

        if(iaType != IAType.Robot){
		    GetComponent<Speaker> ().localOffset = new Vector3(0, 1, -1.2f);
		}

        if(iaType == IAType.Robot)
		    GetComponent<Speaker> ().ReplaceSentence (MasterManager.Get().globalLocalization.GetLine ("robotSleep"), Color.white);
        else
            GetComponent<Speaker> ().ReplaceSentence (MasterManager.Get().globalLocalization.GetLine ("pirateSleep"), Color.white);
		Dictionary<string, string> story = SavedGame.Get().story;
		// Three values separated by spaces, each with five decimals, which OnEnable reads back
		// with float.Parse.
		story[Utils.GetFullName(gameObject)] = "" + transform.position.x.ToString("f5") + " " + transform.position.y.ToString("f5") + " " + transform.position.z.ToString("f5");

	}

	/// <summary>
	/// FixedUpdate has no handler for Off, so the character stays where it is. Off is not alerted,
	/// so any damaging hit other than "stone" removes its remaining life.
	/// </summary>
	public void SetOffState () {
		state = State.Off;
		InitState ();
		lineRenderer.enabled = false;
		life = 1;

	}

	/// <summary>
	/// The early return stops OnTriggerStay from starting the state again on every step in the
	/// water. drag is set to 5 after InitState has cleared it, and the Float handler relies on that
	/// drag for its buoyancy.
	/// </summary>
	public void SetFloatState (Vector3 reference) {
		if(state == State.Float)
			return;

		state = State.Float;
		InitState ();
		if(iaType == IAType.Pirate){
			animator.SetBool ("IsFloating", true);
			GetComponent<Speaker>().localOffset = new Vector3(0, 1, -1.2f);
		}
        else{
            GameObject explosion = Utils.Instantiate("Prefabs/Effects/Particles/Explosion/robotExplosion",transform.position, Quaternion.identity);
            explosion.GetComponent<TrackTransform>().target = transform;
            Destroy(gameObject, 2.0f);
        }
		life = 0;

		rigidbody.drag = 5;

		// Needs the character's first Collider to be a CapsuleCollider, because the as-cast gives
		// null otherwise.
		CapsuleCollider capsule = (GetComponent<Collider> () as CapsuleCollider);

		capsule.enabled = false;
		capsule.radius = 0.3f;
		capsule.height = 0.6f;
		capsule.center = Vector3.up * 0.3f;

		lineRenderer.enabled = false;
		floatingRef = reference;
		
		HideAllHeldWeapons();
	}

	/// <summary>
	/// Moves w from the back to the hand by scale. For any w other than None it also hides the fist
	/// and marks it not selected.
	/// </summary>
	void ShowHeldWeapon(WeaponType w){
		if (heldWeapon [(int)w]) {
			heldWeapon [(int)w].transform.localScale = Vector3.one;
			heldWeapon [(int)w].GetComponent<Weapon>().selected = true;
		}
		if (hungWeapon [(int)w]) {
			hungWeapon [(int)w].transform.localScale = Vector3.zero;
		}

		if (w != WeaponType.None && heldWeapon [0]) {
			heldWeapon [0].transform.localScale = Vector3.zero;
			heldWeapon [0].GetComponent<Weapon>().selected = false;
		}
	}

	/// <summary>
	/// The reverse of ShowHeldWeapon: w goes back to its hung copy, and the fist is shown and
	/// selected again.
	/// </summary>
	void HideHeldWeapon(WeaponType w){
		if (heldWeapon [(int)w]) {
			heldWeapon [(int)w].transform.localScale = Vector3.zero;
			heldWeapon [(int)w].GetComponent<Weapon>().selected = false;
		}
		if (hungWeapon [(int)w]) {
			hungWeapon [(int)w].transform.localScale = Vector3.one;
		}

		if (heldWeapon [0]) {
			heldWeapon [0].transform.localScale = Vector3.one;
			heldWeapon [0].GetComponent<Weapon>().selected = true;
		}
	}

	/// <summary>
	/// Covers every slot, including None. Each call shows the fist again, so the fist ends up
	/// visible.
	/// </summary>
	void HideAllHeldWeapons() {
		for (int w = 0; w < (int)WeaponType.Max; ++w) {
			HideHeldWeapon((WeaponType)w);
		}
	}

	/// <summary>
	/// Called every step by the handlers, and returns true once w is in hand. A switch has two
	/// phases: first the current weapon is put away through GetBackWeaponNb, then w is drawn
	/// through GetWeaponNb. Example from Anchor to None: GetBackWeaponNb becomes 1, and once the
	/// animator float "GetWeapon" turns negative the anchor is hidden and selectedWeapon becomes
	/// None, so the call returns true.
	/// </summary>
	bool GetWeapon(WeaponType w){
		if(selectedWeapon != w && selectedWeapon != WeaponType.None){
			if(heldWeapon[(int)selectedWeapon] != hungWeapon[(int)selectedWeapon])
				animator.SetInteger ("GetBackWeaponNb", (int)selectedWeapon);
			else{
				selectedWeapon = WeaponType.None;
				animator.SetInteger ("GetBackWeaponNb", 0);
			}
		}else if(selectedWeapon != w){
			if(heldWeapon[(int)w] != hungWeapon[(int)w])
				animator.SetInteger ("GetWeaponNb", (int)w);
			else{
				selectedWeapon = w;
				animator.SetInteger ("GetWeaponNb", 0);
			}
		}

		// The actual swap happens only when the animator's "GetWeapon" float changes sign.
		// Positive means the drawn weapon appears, and negative means the current weapon is put
		// away.
		if(animator.GetFloat ("GetWeapon") > 0 && animator.GetInteger ("GetWeaponNb") != 0) {
			selectedWeapon = (WeaponType)animator.GetInteger ("GetWeaponNb");
			ShowHeldWeapon (selectedWeapon);
			animator.SetInteger ("GetWeaponNb", 0);
		} else if(animator.GetFloat ("GetWeapon") < 0 && animator.GetInteger ("GetBackWeaponNb") != 0) {
			HideHeldWeapon (selectedWeapon);
			animator.SetInteger ("GetBackWeaponNb", 0);
			selectedWeapon = WeaponType.None;
		}
		
		return selectedWeapon == w;
	}

	/// <summary>
	/// Creates weapons only for the types rangePref and meleePref ask for. Back copies go under
	/// "backWeapon", and hand copies go under the first bone found among handWeapon_r, hand_r and
	/// arm_r. Back copies lose their physics components, and hand copies start at scale zero. The
	/// fist is always created and shown, and selectedWeapon starts at None.
	/// </summary>
	void InitWeapons () {
		Transform p = Utils.FindTransform (transform, "backWeapon");
		Transform q = Utils.FindTransform (transform, "handWeapon_r");
		if (q == null)
			q = Utils.FindTransform (transform, "hand_r");
		if (q == null)
			q = Utils.FindTransform (transform, "arm_r");

		if (rangePref == WeaponType.Anchor || meleePref == WeaponType.Anchor) {
			hungWeapon[(int)WeaponType.Anchor] = Utils.Instantiate (Resources.Load ("Prefabs/Items/anchorRoot"));
			hungWeapon[(int)WeaponType.Anchor].transform.parent = p;
			hungWeapon[(int)WeaponType.Anchor].transform.localRotation = Quaternion.Euler (0, 90, 90);
			hungWeapon[(int)WeaponType.Anchor].transform.localPosition = Vector3.zero;
			DestroyImmediate (hungWeapon[(int)WeaponType.Anchor].GetComponent<Rigidbody> ());
			DestroyImmediate (hungWeapon[(int)WeaponType.Anchor].GetComponentInChildren<Collider> ());

			heldWeapon[(int)WeaponType.Anchor] = Utils.Instantiate (Resources.Load ("Prefabs/Items/anchorRoot"));
			heldWeapon[(int)WeaponType.Anchor].transform.parent = q;
			heldWeapon[(int)WeaponType.Anchor].transform.localPosition = new Vector3(0, 0, 0);
			heldWeapon[(int)WeaponType.Anchor].transform.localRotation = Quaternion.Euler (0, 90, 90);
			heldWeapon[(int)WeaponType.Anchor].transform.localScale = Vector3.zero;
		}

		if (rangePref == WeaponType.Cannon || meleePref == WeaponType.Cannon) {
			hungWeapon[(int)WeaponType.Cannon] = Utils.Instantiate (Resources.Load ("Prefabs/Items/cannonWeapon"));
			hungWeapon[(int)WeaponType.Cannon].transform.parent = p;
			hungWeapon[(int)WeaponType.Cannon].transform.localRotation = Quaternion.Euler (0, 90, 90);
			hungWeapon[(int)WeaponType.Cannon].transform.localPosition = Vector3.zero;
			DestroyImmediate (hungWeapon[(int)WeaponType.Cannon].GetComponent<Collider> ());

			heldWeapon[(int)WeaponType.Cannon] = Utils.Instantiate (Resources.Load ("Prefabs/Items/cannonWeapon"));
			heldWeapon[(int)WeaponType.Cannon].transform.parent = q;
			heldWeapon[(int)WeaponType.Cannon].transform.localPosition = new Vector3(0, 0, 0);
			heldWeapon[(int)WeaponType.Cannon].transform.localRotation = Quaternion.Euler (0, 90, 90);
			heldWeapon[(int)WeaponType.Cannon].transform.localScale = Vector3.zero;
		}

		if (meleePref == WeaponType.Sword) {
			hungWeapon[(int)WeaponType.Sword] = Utils.Instantiate (Resources.Load ("Prefabs/Items/guardSword"));
			hungWeapon[(int)WeaponType.Sword].transform.parent = p;
			hungWeapon[(int)WeaponType.Sword].transform.localRotation = Quaternion.Euler (0, 90, 90);
			hungWeapon[(int)WeaponType.Sword].transform.localPosition = Vector3.zero;
			DestroyImmediate (hungWeapon[(int)WeaponType.Sword].GetComponent<Collider> ());

			heldWeapon[(int)WeaponType.Sword] = Utils.Instantiate (Resources.Load ("Prefabs/Items/guardSword"));
			heldWeapon[(int)WeaponType.Sword].transform.parent = q;
			heldWeapon[(int)WeaponType.Sword].transform.localPosition = new Vector3(0, 0, 0);
			heldWeapon[(int)WeaponType.Sword].transform.localRotation = Quaternion.Euler (0, 90, 90);
			heldWeapon[(int)WeaponType.Sword].transform.localScale = Vector3.zero;
		}

		if (rangePref == WeaponType.Crossbow) {
			hungWeapon [(int)WeaponType.Crossbow] = Utils.Instantiate (Resources.Load ("Prefabs/Items/crossbow"));
			hungWeapon [(int)WeaponType.Crossbow].transform.parent = Utils.FindTransform (transform, "lowerArm_l");
			hungWeapon [(int)WeaponType.Crossbow].transform.localRotation = Quaternion.Euler (0, 90, 90);
			hungWeapon [(int)WeaponType.Crossbow].transform.localPosition = Vector3.zero;
			DestroyImmediate (hungWeapon [(int)WeaponType.Crossbow].GetComponent<Collider> ());

			heldWeapon [(int)WeaponType.Crossbow] = hungWeapon [(int)WeaponType.Crossbow];
		}

		if (rangePref == WeaponType.RobotLaser) {
			hungWeapon [(int)WeaponType.RobotLaser] = Utils.Instantiate (Resources.Load ("Prefabs/Items/robotLaser"));
			hungWeapon [(int)WeaponType.RobotLaser].transform.parent = Utils.FindTransform (transform, "arm_l");
			hungWeapon [(int)WeaponType.RobotLaser].transform.localRotation = Quaternion.Euler (0, 90, 90);
			hungWeapon [(int)WeaponType.RobotLaser].transform.localPosition = Vector3.zero;

			heldWeapon [(int)WeaponType.RobotLaser] = hungWeapon [(int)WeaponType.RobotLaser];
		}

		if (rangePref == WeaponType.LaunchArrow) {
			hungWeapon [(int)WeaponType.LaunchArrow] = Utils.Instantiate (Resources.Load ("Prefabs/Items/handArrows"));
			hungWeapon [(int)WeaponType.LaunchArrow].transform.parent = Utils.FindTransform (transform, "lowerArm_r");
			hungWeapon [(int)WeaponType.LaunchArrow].transform.localRotation = Quaternion.Euler (0, 90, 90);
			hungWeapon [(int)WeaponType.LaunchArrow].transform.localPosition = Vector3.zero;
			
			heldWeapon [(int)WeaponType.LaunchArrow] = hungWeapon [(int)WeaponType.LaunchArrow];
		}

		heldWeapon[(int)WeaponType.None] = Utils.Instantiate (Resources.Load ("Prefabs/Items/fistRoot"));
		heldWeapon[(int)WeaponType.None].transform.parent = q;
		heldWeapon[(int)WeaponType.None].transform.localPosition = new Vector3(-0.25f, 0, 0);
		heldWeapon[(int)WeaponType.None].transform.localEulerAngles = Vector3.zero;
		heldWeapon[(int)WeaponType.None].transform.localScale = Vector3.one;

		// Slots that were not created get null origins. Shoot and IsPlayerShootable index these
		// arrays with rangePref.
		for (int w = 0; w < (int)WeaponType.Max; ++w) {
			if (heldWeapon [w] != null) {
				weaponShootOrigin [w] = heldWeapon [w].transform.Find ("origin");
				cachedWeaponShootOrigin [w] = transform.Find ("cachedWeaponOrigin");
			} else {
				weaponShootOrigin [w] = null;
				cachedWeaponShootOrigin [w] = null;
			}
		}


		selectedWeapon = WeaponType.None;
		ShowHeldWeapon (WeaponType.None);
	}
	
	
	/// <summary>
	/// optim is true while the player is farther than optimDistance. FixedUpdate then returns early
	/// and skips all behaviour.
	/// </summary>
	bool optim = false;
	float optimDistance = 70f;
	
	/// <summary>
	/// Rechecks the distance once a second. The first wait of (offset mod 60)/60 s spreads
	/// characters by instance id, so id 125 waits 5/60 s.
	/// </summary>
	IEnumerator CheckOptim(int offset){
		yield return new WaitForSeconds((offset % 60) / 60.0f);
		while(true){
			if(MasterManager.player != null){
				float dist = Vector3.Distance(transform.position, MasterManager.player.transform.position);
				if(optim && dist <= optimDistance){
					optim = false;
				}else if(!optim && dist > optimDistance){
					optim = true;
				}
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	bool itemDropped = false;
	public bool enableDrop = true;
	/// <summary>
	/// itemDropped allows at most one drop per character, even if more than one of these coroutines
	/// is started.
	/// </summary>
	IEnumerator DropItems(float delay){
		yield return new WaitForSeconds(delay);
		if(!itemDropped){
			Utils.GenerateItem(transform.position);
			
			itemDropped = true;
		}
	}

	/// <summary>
	/// Seeker callback. currentPathPoint starts at 1, skipping the first point of vectorPath. After
	/// an error the path is null, so the handlers stand still. currentPathFoundTime is set only on
	/// success, and Track uses it to limit how often it recomputes.
	/// </summary>
	void onPathComplete (Path p) {
		if (p.error) {
			currentPath = null;
			Debug.Log ("Path Finding Error : " + p.errorLog);
		} else {
			currentPath = p;
			currentPathFoundTime = Time.time;
		}
		currentPathPoint = 1;
	}

	/// <summary>
	/// A new request is made only when the Seeker has nothing pending. Otherwise it is dropped, and
	/// the pending result is used instead.
	/// </summary>
	void ComputePath (Vector3 start, Vector3 end) {
		if (seeker.IsDone ()) {
			seeker.StartPath (start, end, new OnPathDelegate (onPathComplete));
		}
	}




	//Path
	public GameObject path;

	/// <summary>
	/// The current patrol point in transforms. Normal advances it in a cycle.
	/// </summary>
	[HideInInspector]
	public int index = 0;
	public Transform[] transforms;
	[HideInInspector]
	public int size = 0;

	/// <summary>
	/// Does anything only when no route is assigned. It finds the nearest Path-tagged object within
	/// normalPathMaxDistance, and if that object's parent is also tagged Path, the parent becomes
	/// the route. index is set to the object's position in the route's GetComponentsInChildren
	/// order, which begins with the root. ComputePathTransforms uses that same order, so index
	/// lines up with transforms.
	/// </summary>
	void FindClosestPath (){
		index = 0;
		if (!path) {
			GameObject[] obj = GameObject.FindGameObjectsWithTag("Path");
			GameObject p = null;
			float curDistance = normalPathMaxDistance * normalPathMaxDistance;
			Vector3 iaPosition = transform.position;
			foreach (GameObject go in obj) {
				Vector3 diff = go.transform.position - iaPosition;
				float curDistanceSqr = diff.sqrMagnitude;
				if (curDistanceSqr < curDistance) {
					p = go.gameObject;
					curDistance = curDistanceSqr;
				}
			}

			if (p) {

				if (p.transform.parent != null && p.transform.parent.tag == "Path") {
					path = p.transform.parent.gameObject;
				} else {
					path = p;
				}

				Transform[] transforms = path.GetComponentsInChildren<Transform>();
				int i = 0;
				foreach(Transform t in transforms){
					if(t.gameObject == p.gameObject){
						index = i;
					}
					++i;
				}
			}
		}
	}

	/// <summary>
	/// A route's transforms include its root, so the root's position is a patrol point too. Without
	/// a route, one path point is spawned at the character's position under its root transform.
	/// size is then 1, so Normal stands and faces that point's forward.
	/// </summary>
	void ComputePathTransforms () {
		if (path) {
			transforms = path.GetComponentsInChildren<Transform>();
			size = transforms.Length;
		} else {
			GameObject pathPoint = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Utils/path"), transform.position, transform.rotation) as GameObject;
			pathPoint.transform.parent = transform.root;
			Transform tr = pathPoint.transform;
			
			transforms = new Transform[1];
			transforms [0] = tr;
			size = transforms.Length;
			index = 0;
		}
	}

	void InitPaths () {
		FindClosestPath ();
		ComputePathTransforms ();
	}

	/// <summary>
	/// Sets a route from outside, starting at its first transform, which is the root.
	/// </summary>
	public void InitPath (GameObject p) {
		path = p;
		index = 0;
		ComputePathTransforms ();
	}

	/// <summary>
	/// Start never builds the route, so transforms must be filled here, through InitPath or in the
	/// inspector before SetNormalState runs.
	/// </summary>
	public void LevelEditorInit () {
		InitPaths ();
	}

	Seeker seeker;

	bool navOK = false;
	float timeMoveOK = 0;

	Vector3 positionInit;
	GameObject player;
	CharacterController controller;
	new Rigidbody rigidbody;
	Path currentPath;
	int currentPathPoint = 0;
	float currentPathFoundTime;

	Transform head;

	LineRenderer lineRenderer;

	WaterContact waterContact;

	/// <summary>
	/// nextWayPointDistance is the horizontal radius for reaching a waypoint.
	/// trackingComputePathPeriod is the minimum time between path refreshes in Track.
	/// </summary>
	float nextWayPointDistance = 0.1f;
	float trackingComputePathPeriod = 0.5f;

	Material mainMaterial;

	/// <summary>
	/// Lifts the character 0.1 units and stores positionInit. It caches components and the head
	/// bone, then sets life to lifeMax. InitWeapons must run before the starting state is set,
	/// because states read heldWeapon.
	/// </summary>
	void Start () {
		transform.position += Vector3.up * 0.1f;
		positionInit = transform.position;

		if (!player) {
			player = MasterManager.player;
		}

		lineRenderer = gameObject.AddComponent<LineRenderer> ();
		lineRenderer.material = (Material)Resources.Load("Materials/sightLine");
		mainMaterial = GetComponentInChildren<SkinnedMeshRenderer> ().material;

		alreadySeen = new Dictionary<string, string> ();

		height = 2;
		radius = 0.6f;

		rigidbody = GetComponent<Rigidbody> ();
		rigidbody.freezeRotation = true;
		animator = GetComponentInChildren<Animator> ();
	    head = Utils.FindTransform (transform, "head");
        // Set to +1 or -1 by whether the head bone's forward points with or against the body.
        // IsInFieldOfView multiplies head.forward by it, so the view still faces ahead on rigs
        // with a reversed head.
        headForwardCorrectionFactor = Mathf.Sign(Vector3.Dot(head.forward, transform.forward));

		waterContact = GetComponent<WaterContact> ();

		randomFrameOffset = Random.Range (0, 60);
		life = lifeMax;

		if (lookOut) {
			ammo = -1;
			visibilityDistance *= 1.3f;
		}

		seeker = GetComponent<Seeker> ();

		InitWeapons ();

		// Only Normal, Track, Sleep and Off are applied here. Any other initState leaves state at
		// its default value, Normal, and SetNormalState is not called.
		if (initState == State.Normal) {
			SetNormalState ();
		}
		if (initState == State.Track) {
			SetTrackState ();
		}
		if (initState == State.Sleep){
			SetSleepState(Vector3.zero);
		}
		if(initState == State.Off){
			SetOffState ();
		}

	}

	/// <summary>
	/// Unity runs OnEnable before the first Start. A saved entry therefore turns initState into
	/// Sleep, and Start applies it at the restored position. A robot with a saved entry is
	/// destroyed instead. This also starts the distance coroutine, which stops when the object is
	/// deactivated.
	/// </summary>
	void OnEnable(){
		if(SavedGame.Get().story.ContainsKey(Utils.GetFullName(gameObject))){
		    if(iaType == IAType.Robot){
		        Destroy(gameObject);
		    }else{
                string s = SavedGame.Get().story[Utils.GetFullName(gameObject)];
                string[] splited = s.Split(' ');
                transform.position = new Vector3(float.Parse(splited[0]), float.Parse(splited[1]), float.Parse(splited[2]));
                initState = State.Sleep;
            }
		}

		StartCoroutine(CheckOptim(GetInstanceID()));
	}

    float headForwardCorrectionFactor = 1.0f;

	/// <summary>
	/// Adds three units of head-forward to the direction before normalizing. Near targets are
	/// therefore accepted over a wide angle, and far ones only inside the dot limits, and the
	/// target must also be strictly in front. Example: a target 1 unit right and 0.1 ahead passes
	/// (dot with right about 0.31), but one 20 right and 1 ahead gives (20,0,4)/20.4, dot 0.98, and
	/// fails.
	/// </summary>
	bool IsInFieldOfView (Vector3 pos) {
		Vector3 dir = (pos - head.position);
		Vector3 viewDir = dir + headForwardCorrectionFactor * head.forward * 3;
		viewDir.Normalize();

		bool b = Mathf.Abs(Vector3.Dot(viewDir, head.up)) < horizontalFov && Mathf.Abs(Vector3.Dot(viewDir, head.right)) < verticalFov && Vector3.Dot (dir, headForwardCorrectionFactor * head.forward) > 0;
		return b;
	}

	/// <summary>
	/// Casts a ray on iaShootMask from the shared cached origin toward 90% of the player's
	/// controller height, up to the weapon's range. It is true only if the first thing hit is on
	/// the player layer, and it needs heldWeapon[weapon] to exist.
	/// </summary>
	bool IsPlayerShootable (int weapon) {
		Vector3 middle = player.GetComponent<CharacterController>().height * Vector3.up * 0.9f;
		Vector3 playerPosition = player.transform.position + middle;
		Vector3 start = cachedWeaponShootOrigin[weapon].position;

		Vector3 dir = playerPosition - start;
		dir.Normalize ();

		RaycastHit hit;
		float range = heldWeapon [weapon].GetComponent<Weapon> ().range;
		bool b = Physics.Raycast (start, dir, out hit, range, Utils.iaShootMask);
		if (b) {
			Debug.DrawLine (hit.point, hit.point + 10 * hit.normal, Color.magenta, 2);
		}
		bool res = b && hit.collider.gameObject.layer == Utils.playerLayerNumber;
		return res;
	}

	/// <summary>
	/// The eye point is 0.1 below the top of the character's collider bounds, and the target is at
	/// 75% of the player's height. Crouching cuts the range by a quarter, from 30 to 22.5. The
	/// first thing hit must be on the player layer, and the target must be in view.
	/// </summary>
	bool IsPlayerVisible () {
		if (MasterManager.playerControl.invisible) {
			return false;
		}

		RaycastHit hit;

		Vector3 start = GetComponent<Collider> ().bounds.center + Vector3.up * (GetComponent<Collider> ().bounds.extents.y - 0.1f);
		Vector3 end = player.transform.position + MasterManager.playerCharacterController.height * 0.75f * Vector3.up;

		Debug.DrawLine (start, end, Color.red);

		Vector3 rayDirection = end - start;

		float visibilityDistance = this.visibilityDistance;

		if (MasterManager.playerControl.IsCrouching ()) {
			visibilityDistance = this.visibilityDistance * 0.75f;
		}

		bool b = Physics.Raycast (start, rayDirection, out hit, visibilityDistance, Utils.iaPlayerVisibilityMask);
		if (b) {
			return hit.collider.gameObject.layer == Utils.playerLayerNumber && IsInFieldOfView(end);
		} else {
			return false;
		}
	}

	/// <summary>
	/// True within meleeDistance (1.5 while in Normal) when the player is in the half-space in
	/// front of the body.
	/// </summary>
	bool IsPlayerTooNear () {
		float distance = meleeDistance;
		if(state == State.Normal)
			distance = 1.5f;

		float dist = Vector3.Distance (transform.position, player.transform.position);
		return dist < distance && Vector3.Dot(player.transform.position - transform.position, transform.forward) > 0;
	}

	public bool IsKO () {
		return IsKO (state);
	}

	public bool IsAlerted () {
		return IsAlerted (state);
	}

	bool IsKO (State state) {
		return state == State.Sleep || state == State.Float;
	}

	bool IsAlerted (State state) {
		return state == State.Track || state == State.Shoot || state == State.Stunned || state == State.Fight || state == State.Block || state == State.Attack || state == State.MegaAttack;
	}

	/// <summary>
	/// Looks for another character within visibilityDistance that is KO or alerted, whose own
	/// collider is the first ray hit and which is in view. A KO body is reported only the first
	/// time, recorded in alreadySeen, while an alerted one is reported every time. If none is
	/// found, goState keeps the last state examined.
	/// </summary>
	bool CheckSurroundings (out GameObject go, out State goState) {
		go = null;
		goState = State.Normal;

		Collider[] c = Physics.OverlapSphere (transform.position, visibilityDistance, Utils.iaCheckSurroundingsDetectMask);
		
		Vector3 start = GetComponent<Collider> ().bounds.center + Vector3.up * (GetComponent<Collider> ().bounds.extents.y - 0.1f);
		foreach (Collider col in c) {
			Ia ia = col.GetComponent<Ia> ();
			goState = ia.GetState ();
			if (!IsKO (goState) && !IsAlerted (goState)) {
				continue;
			}

			RaycastHit hit;

			Vector3 target = col.bounds.center;
			Vector3 end = target - start;
			bool b = Physics.Raycast (start, end, out hit, visibilityDistance, Utils.iaCheckSurroundingsVisibilityMask);

			if (b && hit.collider == col && IsInFieldOfView(target)) {
				if (IsKO (goState) && !alreadySeen.ContainsKey (Utils.GetFullName (col.gameObject))) {
					go = col.gameObject;
					alreadySeen.Add (Utils.GetFullName (col.gameObject), "seen");
					return true;
				} else if (IsAlerted (goState)) {
					go = col.gameObject;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Horizontal only. Each call turns halfway toward the target rotation, so repeated calls close
	/// in quickly. Directions shorter than 0.01 are ignored, so LookRotation never gets a zero
	/// vector.
	/// </summary>
	void SmoothOrient (Vector3 direction) {
		direction = new Vector3(direction.x, 0, direction.z);

		if(direction.magnitude > 0.01f) {
			Quaternion newRotation = Quaternion.LookRotation(direction);
			rigidbody.MoveRotation(Quaternion.Slerp(transform.rotation, newRotation, 0.5f));
		}
	}

	bool IsNear (Vector3 point) {
		return IsNear (point, nextWayPointDistance);
	}

	/// <summary>
	/// Needs horizontal distance under radius and vertical distance under 2 units, so a point on
	/// another floor does not count.
	/// </summary>
	bool IsNear (Vector3 point, float radius) {
		Vector3 d = transform.position - point;
		bool b = new Vector3(d.x, 0, d.z).magnitude < radius && Mathf.Abs(d.y) < 2;
		return b;
	}

	bool IsNearXZ (Vector3 point) {
		return IsNearXZ (point, nextWayPointDistance);
	}

	bool IsNearXZ (Vector3 point, float radius) {
		Vector3 direction = transform.position - point;

		direction = new Vector3 (direction.x, 0, direction.z);
		return direction.magnitude < radius;
	}

	/// <summary>
	/// Sets horizontal velocity to speed along dir while keeping vertical velocity, and turns
	/// toward the motion. It returns whether the body moved more than 10% of the expected step
	/// since the previous Move call, using the shared lastPos. With speed 5 and a 0.02 s step the
	/// threshold is 0.01, so a blocked character stops its walk or run animation.
	/// </summary>
	bool Move (Vector3 dir, float speed) {
		Vector3 motion = new Vector3(dir.x, 0, dir.z);
		motion = motion.normalized * speed;

		rigidbody.velocity = new Vector3 (motion.x, GetComponent<Rigidbody>().velocity.y, motion.z);

		if(motion.magnitude > 0) {
			Quaternion newRotation = Quaternion.LookRotation(motion);
			transform.rotation = Quaternion.Slerp(transform.rotation, newRotation, 5 * Time.deltaTime);
		}

		bool b = (transform.position - lastPos).magnitude > 0.1f * speed * Time.deltaTime;
		lastPos = transform.position;
		return b;
	}

	void CheckReinit () {
		if (Vector3.Distance (transform.position, player.transform.position) > visibilityDistance * reinitDistanceCoeff && Vector3.Dot (Camera.main.transform.forward, transform.position - Camera.main.transform.position) < 0 && Vector3.Dot (Camera.main.transform.forward, positionInit - Camera.main.transform.position) < 0) {
			Destroy (gameObject);
		}
	}

	
	/// <summary>
	/// Patrol handler. It puts weapons away, follows the path to the current patrol point and then
	/// decides whether to raise the alert.
	/// </summary>
	void Normal () {
		GetWeapon (WeaponType.None);

		// && binds tighter than ||. The character stands facing the point's forward when a
		// one-point route has been reached, or while a weapon is still being put away.
		if(size == 1 && IsNear(transforms[index].position) || selectedWeapon != WeaponType.None){
			SmoothOrient(transforms[index].forward);
			animator.SetBool("IsWalking", false);	
		}else{
			if(currentPath == null){
				animator.SetBool("IsWalking", false);
			}else if (currentPathPoint < currentPath.vectorPath.Count) {
				animator.SetBool("IsWalking", Move(currentPath.vectorPath[currentPathPoint] - transform.position, normalSpeed));

				if(IsNearXZ(currentPath.vectorPath[currentPathPoint])){
					currentPathPoint++;

					// At the end of a leg the next point wraps around, so with size 3 the order is
					// 0, 1, 2, 0.
					if(currentPathPoint >= currentPath.vectorPath.Count) {
						index = (index + 1) % size;
						ComputePath(transform.position, transforms[index].position);
					}
				}
			}

			if(currentPath != null){
				for(int i=0; i < currentPath.vectorPath.Count-1; i++){
					Debug.DrawLine(currentPath.vectorPath[i] + Vector3.up * 0.2f, currentPath.vectorPath[i+1] + Vector3.up * 0.2f, Color.cyan);
				}
			}
		}
		
		
		// Time needed scales with distance. At the default 2 s over 30 units, a player 15 units
		// away is tracked after 1 s of sight.
		float delay = seenDelay / visibilityDistance * Vector3.Distance(player.transform.position, transform.position);
		
		// While the timer runs, a sight line from the eyes to the player shifts from green to red
		// as timeSeen approaches delay.
		if (seen && timeSeen < delay) {
			Color color = Color.red;
			color = Color.Lerp(Color.green, Color.red, (timeSeen / delay));

			Vector3 start = GetComponent<Collider>().bounds.center + new Vector3(0, GetComponent<Collider>().bounds.extents.y - 0.1f, 0);
			Vector3 end = player.transform.position + MasterManager.playerCharacterController.height * 0.75f * Vector3.up;

			lineRenderer.enabled = true;
			lineRenderer.SetVertexCount(2);
			lineRenderer.SetColors(color, color);
			lineRenderer.SetWidth(0.1f, 0.1f);
			lineRenderer.SetPosition (0, start);
			lineRenderer.SetPosition (1, end);
		} else {
			lineRenderer.enabled = false;
		}

		// Priority order: enough sight time leads to Track, a player too close leads to Fight, and
		// otherwise the surroundings are checked on this character's frame slot. A KO body leads
		// to Wonder at that body, and an alerted ally leads to Track.
		if(timeSeen > delay){
			SetTrackState();
		}else if(IsPlayerTooNear()){
			SetFightState();
		}else{
			GameObject go;
			State goState;

			if(Time.frameCount % 60 == randomFrameOffset && CheckSurroundings(out go, out goState)){
				if(IsKO(goState)){
					SetWonderState(go.transform.position);
				}else{
					SetTrackState();
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing until the melee weapon is drawn. A path shorter than 0.1 counts as no path.
	/// When the last waypoint is passed the path is requested again. A character standing still
	/// within 10 units of the player blocks.
	/// </summary>
	void Track () {
		if (GetWeapon (meleePref)) {
			if (currentPath == null || currentPath.GetTotalLength() < 0.1f){
				animator.SetBool("IsRunning", false);	
			}else if (currentPathPoint < currentPath.vectorPath.Count) {
				animator.SetBool("IsRunning", Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed));


				if(IsNearXZ(currentPath.vectorPath[currentPathPoint])){
					currentPathPoint++;

					if(currentPathPoint == currentPath.vectorPath.Count) {
						Move(Vector3.zero, 0);
					}
				}
			} else {
				ComputePath(transform.position, player.transform.position);
			}

			if(!animator.GetBool("IsRunning")){
				SmoothOrient(player.transform.position - transform.position);
			}

			if(!animator.GetBool("IsRunning") && Vector3.Distance(player.transform.position, transform.position) < 10){
				animator.SetBool("IsBlocking", true);
			}else{
				animator.SetBool("IsBlocking", false);
			}

			if (seen) {
				// While seen, a clear shot with ammo left leads to Shoot, melee range leads to
				// Fight, and otherwise the path is refreshed at most every 0.5 s while more than 2
				// units away.
				if (ammo != 0 && IsPlayerShootable((int)rangePref)) {
					SetShootState ();
				} else if (IsNear (player.transform.position, meleeDistance)) {
					SetFightState ();
				} else {
					if (Vector3.Distance (transform.position, player.transform.position) > 2 && Time.time > currentPathFoundTime + trackingComputePathPeriod) {
						ComputePath (transform.position, player.transform.position);
					}
				}
			}

			if (timeNotSeen > trackMaxDelay) {
				SetWonderState (transform.position);
			}
		}
	}
	
	/// <summary>
	/// Waits until the ranged weapon is in hand, and sets IsShooting to its type number. It keeps
	/// the body level while facing the player. Losing sight or the line of fire leads back to
	/// Track. Ammo is spent only when Weapon.Shoot reports that it fired.
	/// </summary>
	void Shoot () {
		if (GetWeapon (rangePref)) {
			animator.SetInteger ("IsShooting", (int)rangePref);

			if (seen) {
				transform.LookAt (new Vector3 (player.transform.position.x, transform.position.y, player.transform.position.z));
			} else {
				SetTrackState ();
			}

			if (seen && ammo != 0 && IsPlayerShootable((int)rangePref)) {
				Vector3 origin = weaponShootOrigin [(int)selectedWeapon].position;

				float v = player.GetComponent<CharacterController>().height * 0.8f;

				bool t = heldWeapon [(int)selectedWeapon].GetComponent<Weapon> ().Shoot (origin, player.transform.position + Vector3.up * v);
				if (ammo > 0 && t) {
					--ammo;
				}
			} else {
				SetTrackState ();
			}
		} else {
			Debug.Log ("No Get Weapon rangePref " + rangePref);
		}
	}
	
	/// <summary>
	/// Search behaviour. Trace with trackMaxTimes 2: after the first point, more than 10 unseen
	/// seconds raises trackedTimes to 1 and a new point up to 10 units off on each axis is tried.
	/// After that point times out too, trackedTimes reaches 2, no new path is requested and the
	/// checks below return to Normal.
	/// </summary>
	void Wonder () {
		if(currentPath == null){
			animator.SetBool("IsRunning", false);

		}else if (currentPathPoint < currentPath.vectorPath.Count) {
			timeNotSeen = wonderMaxDelay - wonderWaitDelay;

			animator.SetBool("IsRunning", Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed));

			if(IsNearXZ(currentPath.vectorPath[currentPathPoint])){
				currentPathPoint++;
				
				if(currentPathPoint == currentPath.vectorPath.Count) {
					Move(Vector3.zero, 0);
				}
			}
			
		} else if(timeNotSeen <= wonderMaxDelay){
			animator.SetBool("IsRunning", false);

		} else {
			
			trackedTimes++;
			if (trackedTimes < trackMaxTimes) {
				float r1 = Random.Range(-wonderRadius,wonderRadius);
				float r2 = Random.Range(-wonderRadius,wonderRadius);
				ComputePath(transform.position, wonderPosition + new Vector3(r1,0,r2));
				
				timeNotSeen = wonderMaxDelay - wonderWaitDelay;
			}
		}
		
		// Ways out, in priority order: a shot leads to Shoot, nearness leads to Fight, sight leads
		// to Track, and a timeout or finished search leads to Normal. keepCalm sets timeNotSeen to
		// 100, which ends any search.
		if (seen && ammo != 0 && IsPlayerShootable((int)rangePref)) {
			SetShootState ();
		} else if (IsPlayerTooNear()) {
			SetFightState();
		} else if(seen){
			SetTrackState();
		} else if (timeNotSeen > wonderMaxDelay || trackedTimes >= trackMaxTimes) {
			SetNormalState ();
		}
	}

	/// <summary>
	/// With a 0.02 s step, the attack chance is 1% and the block chance about 6.7% per step. Both
	/// can happen in one step, and then Block wins because it is set last.
	/// </summary>
	void Fight () {
		if (GetWeapon (meleePref)) {
			if (!IsNear (player.transform.position, meleeDistance)) {
				SetTrackState ();
			}else{
				SmoothOrient(player.transform.position - transform.position);

				if (selectedWeapon == meleePref && Random.Range(0.0f, 1.0f) < Time.deltaTime / attackPeriod) {
					SetAttackState ();
				}
				if(selectedWeapon == meleePref && Random.Range(0.0f, 1.0f) < Time.deltaTime / 0.3f)
					SetBlockState();
			}
		}
	}

	/// <summary>
	/// Unlike Fight, this runs even before the weapon is drawn. It returns to Fight with a per-step
	/// chance of deltaTime/2, about every 2 s on average, and may attack.
	/// </summary>
	void Block () {
		GetWeapon (meleePref);

		if (!IsNear (player.transform.position, meleeDistance)) {
			SetTrackState ();
		}else{
			SmoothOrient(player.transform.position - transform.position);
			if (selectedWeapon == meleePref && Random.Range(0.0f, 1.0f) < Time.deltaTime / attackPeriod) {
				SetAttackState ();
			}
			if(selectedWeapon == meleePref && Random.Range(0.0f, 1.0f) < Time.deltaTime / 2.0f)
				SetFightState();
		}
	}

	/// <summary>
	/// For MegaAttack, HasReachedValue gets the elapsed state time of this step and the last one,
	/// with thresholds 0.25 s for the warning zone and 2.1 s for the hit zone. The hit zone also
	/// shakes the camera and spawns a sound echo 3 units ahead.
	/// </summary>
	void Attack () {
		if (GetWeapon (meleePref)) {
			SmoothOrient(player.transform.position - transform.position);

			if(state == State.MegaAttack){
				if(Utils.HasReachedValue(myTime - stateStartTime, myLastTime - stateStartTime, 0.25f)){
					GameObject hit = Instantiate(preHitZone, transform.position, transform.rotation);
					hit.transform.parent = transform;
                }

				if(Utils.HasReachedValue(myTime - stateStartTime, myLastTime - stateStartTime, 2.1f)){
					GameObject hit = Instantiate(hitZone, transform.position, transform.rotation);
					hit.transform.parent = transform;

			        MasterManager.mainCameraControl.SetBuzz(transform.position, 12.0f, 0.1f, 0.5f, 0.5f);

					GameObject obj = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + 3 * transform.forward, Quaternion.identity);
					obj.GetComponent<SoundEcho>().radius = 5;
		            obj.GetComponent<SoundEcho>().unscaledTime = true;
				}
			}

			// Returns to Fight when the animator float AttackEnd turns positive or the melee
			// weapon is no longer selected.
			if (selectedWeapon != meleePref || animator.GetFloat ("AttackEnd") > 0) {
				SetFightState ();
			}

		}
	}

	/// <summary>
	/// Faces away from the impact direction. isGrounded comes from OnCollisionStay and is cleared
	/// at the end of each FixedUpdate, so landing is seen one physics step later.
	/// </summary>
	void Stunned () {
		SmoothOrient(-lastImpact);

		if (isGrounded) {
			SetFightState ();
		}
	}

	/// <summary>
	/// Speaks a sleep line about every 10 s on average. It also saves the position once per 60
	/// frames on a frame picked by instance id, where the double modulo keeps negative ids in
	/// range: -7 gives -7, then 53, then 53.
	/// </summary>
	void Sleep () {
		SmoothOrient(-lastImpact);

		if (Random.Range(0.0f, 1.0f) < Time.deltaTime / 10.0f) {
            if(iaType == IAType.Robot){
			    GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("robotSleep"), Color.white);
            } else {
            	GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"), Color.white);
            }
		}

		int f = Time.frameCount % 60;
		if (f == (GetInstanceID() % 60 + 60) % 60) {
			Dictionary<string, string> story = SavedGame.Get().story;
			story[Utils.GetFullName(gameObject)] = "" + transform.position.x.ToString("f5") + " " + transform.position.y.ToString("f5") + " " + transform.position.z.ToString("f5");
		}
	}

	/// <summary>
	/// Buoyancy: delta is how far the body sits below 0.2 above the water reference, clamped to
	/// [-1, 0]. Gravity times delta/0.5 then points upward. At 0.5 below it matches gravity's size,
	/// at 1 or more below it doubles, and above the line it is zero.
	/// </summary>
	void Float () {
		float delta = transform.position.y - (floatingRef.y + 0.2f);
		delta = Mathf.Clamp(delta, -1.0f, 0.0f);
		rigidbody.AddForce(Physics.gravity * delta / 0.5f);

		if (Random.Range(0.0f, 1.0f) < Time.deltaTime / 10.0f) {
			string str = "robotFloat";
			if(iaType == IAType.Pirate){
				str = "pirateFloat" + Random.Range(0,3);
			}
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(str), new Color(0.5f,0.5f,1));
		}
	}

	/// <summary>
	/// Freezes the animation and physics, keeping the velocity so Unpause can restore it after
	/// switching kinematic mode off.
	/// </summary>
	protected override void Pause(){
		animator.speed = 0;
		beforePauseVelocity = rigidbody.velocity;
		rigidbody.isKinematic = true;
	}

	protected override void Unpause(){
		animator.speed = 1;
		rigidbody.isKinematic = false;
		rigidbody.velocity = beforePauseVelocity;
	}

	/// <summary>
	/// Runs every frame so the hit shake keeps moving while time is frozen. It resets the offset
	/// once the freeze ends.
	/// </summary>
	void Update (){
		if(MasterManager.timeFreeze > 0){
			if(buzzOn){
				animator.transform.localPosition = new Vector3(Random.Range(-buzzScale, buzzScale), Random.Range(-buzzScale, buzzScale), Random.Range(-buzzScale, buzzScale));
			}
		}else{
			animator.transform.localPosition = Vector3.zero;
			buzzOn = false;
		}
	}

	/// <summary>
	/// Step order: return if there is no player, in distant mode or paused, then advance myTime,
	/// update sight, apply keepCalm, run the state handler, update the water contact, clear
	/// isGrounded and record timing. The robot glow is blended last.
	/// </summary>
	public override void FixedUpdate () {
        float lastAioTime = Time.realtimeSinceStartup;                
        
		if (MasterManager.player == null) {
			return;
		}

		player = MasterManager.player;

		if (optim) {
			return;
		}

		bool paused = GameManager.GetGameState () == GameManager.GameState.Menu ||
		    GameManager.GetInGameState () != GameManager.InGameState.Play || MasterManager.playerInGamePause ();
		CheckPause(paused);
		if (paused) {
			return;
		}

		myLastTime = myTime;
		myTime += Time.fixedDeltaTime;

		// Marks the held weapon as selected only while attacking or shooting, overriding what Show
		// and Hide set.
		heldWeapon[(int)selectedWeapon].GetComponent<Weapon>().selected = state == State.Attack || state == State.Shoot;

		if (!IsKO ()) {
			seen = IsPlayerVisible ();
		
			if(lookOut){
				seen = seen && IsPlayerShootable((int)rangePref);
			}
		
			if(seen){
				// Counts a sighting only on the change from unseen to seen.
				if (!lastSeen)
					nbTimesSeen++;
				timeSeen += Time.deltaTime;
				timeNotSeen = 0;
			} else {
				timeSeen = 0;
				timeNotSeen += Time.deltaTime;
			}
			lastSeen = seen;
		}

		// keepCalm forces Normal. A timeNotSeen of 100 keeps later searches from lingering.
		if(keepCalm){
			if (state != State.Normal) SetNormalState ();
			seen = false;
			lastSeen = false;
			timeSeen = 0;
			timeNotSeen = 100;
		}

		if (state == State.Normal) {
			Normal ();
		} else if (state == State.Track) {
			Track ();
		} else if (state == State.Shoot) {
			Shoot ();
		} else if (state == State.Wonder) {
			Wonder ();
		} else if (state == State.Fight) {
			Fight ();
		} else if (state == State.Block) {
			Block ();
		} else if (state == State.Attack || state == State.MegaAttack) {
			Attack ();
		} else if (state == State.Stunned) {
			Stunned ();
		} else if (state == State.Sleep) {
			Sleep ();
		} else if (state == State.Float) {
			Float ();
		}

		// WaterContact gets 0 as its last value while sleeping and 1 otherwise. Its first flag is
		// false only while floating.
		float im = 1;
		if (state == State.Sleep)
			im = 0;
		if (waterContact) {
				waterContact.SetParams (state != State.Float, false, rigidbody.velocity, im);
		}

		// Cleared after the handlers have used it. OnCollisionStay sets it again during the
		// physics step before the next FixedUpdate.
		isGrounded = false;

        float thisIaTime = Time.realtimeSinceStartup;
        
        // Real time spent in this step, not set on the early returns above.
        fixedUpdateTime = (thisIaTime - lastAioTime);

	    // A robot's emissive colour moves 5% per step toward blue for Normal or Float, black for
	    // Sleep or Off, orange for Wonder, and red otherwise.
	    if(iaType == IAType.Robot){
		    Color color = Color.red;
		    if(state == State.Normal || state == State.Float){
		        color = Color.blue;
		    }else if(state == State.Sleep || state == State.Off){
		        color = Color.black;
		    }else if(state == State.Wonder){
		        color = new Color(1.0f, 0.5f, 0.0f, 1.0f);
		    }
		    Color cur = mainMaterial.GetColor("_EmissiveColor");
		    cur = Color.Lerp(cur, color, 0.05f);
		    mainMaterial.SetColor("_EmissiveColor", cur);
		}
	}

	/// <summary>
	/// Starts floating once the character's position is more than half its height, 1 unit, below
	/// the water object's position.
	/// </summary>
	void OnTriggerStay (Collider other){
		if (other.tag == "Water") {
			if(transform.position.y < other.transform.position.y - height/2){
				SetFloatState(other.transform.position);
			}
		}
	}

	/// <summary>
	/// A body that drifts out of the water while floating becomes a sleeping body.
	/// </summary>
	void OnTriggerExit (Collider other){
		if (other.tag == "Water") {
			if(state == State.Float){
				SetSleepState(Vector3.zero);
			}
		}
	}

	/// <summary>
	/// Grounded if a contact is no higher than radius above the character's origin, faces upward,
	/// happens while the body is not rising, and is not on the player. Standing on the player
	/// therefore never counts as landing.
	/// </summary>
	void OnCollisionStay (Collision collision) {
		foreach (ContactPoint coll in collision.contacts) {
			if (coll.point.y <= transform.position.y + radius) {
				if (coll.normal.y > 0) {
					if (rigidbody.velocity.y <= 0.01f && Utils.GetPlayer(collision.collider.gameObject) == null) {
						isGrounded = true;
					}
				}
			}

			Debug.DrawRay(coll.point, 2 * coll.normal, Color.red, 2);
		}
	}
}

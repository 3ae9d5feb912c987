/*
 * Runs a boss made of separately spawned body-part objects that follow an animated armature,
 * driven by a state machine stepped in FixedUpdate. Each slot in the bones dictionary holds a
 * Bone, or null while that part is missing. Each step, CopyTransform places every part between its
 * armature bone and a player-tracking target, weighted by animCoeff. The Set* methods switch
 * state, animation and blend goals, and the per-state methods pick the next state on timers.
 * Damage removes arms or takes a life, and losing the last life runs SetFall, which records the
 * death in the saved story so OnEnable removes the boss on later loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoralBoss : BossDamageable
{
	public GameObject head;
	public GameObject torso;
	public GameObject armLeft;
	public GameObject armRight;
	public GameObject footLeft;
	public GameObject footRight;
	public GameObject wingLeft1;
	public GameObject wingLeft2;
	public GameObject wingRight1;
	public GameObject wingRight2;
	public GameObject subWingLeft;
	public GameObject subWingRight;

	public GameObject coralWindFlow;

	/// <summary>
	/// Value of myTime when the current state was entered; every state timer below is measured from
	/// it.
	/// </summary>
	private float timeStateStart;
	private State state = State.Sleep;

	/// <summary>
	/// Lives left. Damage lowers it, and it sets the part colour, how many parts respawn, whether
	/// wing flaps are allowed and how many spare parts Stomp throws.
	/// </summary>
	private int life = 3;
	private int nbArms = 6;

	/// <summary>
	/// Keyed by slot name. Every key is added in Start and never removed, so the indexer lookups
	/// elsewhere rely on it; a null value means the part is absent.
	/// </summary>
	private Dictionary<string, Bone> bones = new Dictionary<string, Bone>();

	private Transform armature;

	/// <summary>
	/// FixedUpdate eases mainColor toward mainColorGoal and pushes it to every part's emissive
	/// colour, so life changes fade in rather than snap.
	/// </summary>
	private Color mainColor = Color.blue;
	public Color mainColorGoal = Color.blue;

	public GameObject sparePart;
	public GameObject explosion;

	AudioSource audio;

	private Speaker speaker;

	/// <summary>
	/// Falls from 1 to 0 during Fall and drives the _TattooPower of all part materials.
	/// </summary>
	private float illFactor = 1f;

	/// <summary>
	/// Stomp clip time seen on the previous AttackBlockStomp step, used to detect threshold
	/// crossings.
	/// </summary>
	private float lastTimeAnim;

	/// <summary>
	/// Two hit kinds count: a MagneticArrow2 on an arm collider removes that arm, and a Fruit on
	/// the collider named "damage" costs a life.
	/// </summary>
	public override void Damage(Collider c, Vector3 position, Projectile.ProjectileType p)
	{
		Debug.Log("Coral Boss Damage ! ");
		if (c.name.Contains("Arm") && p == Projectile.ProjectileType.MagneticArrow2)
		{
			Utils.Instantiate(explosion, c.transform.position, Quaternion.identity);
			// Destroy only takes effect at the end of the frame, so the reference comparison below
			// can still match this object.
			Destroy(c.gameObject);
			int nbArmsTmp = 0;
			// The keys are copied so that slots can be set to null inside the loop without
			// enumerating the dictionary being written.
			List<string> boneNames = new List<string>(bones.Keys);
			for (int b = 0; b < boneNames.Count; b++)
			{
				if (boneNames[b].Contains("arm"))
				{
					if (bones[boneNames[b]] != null && bones[boneNames[b]].boneGo == c.gameObject)
					{
						bones[boneNames[b]] = null;
					}
					if (bones[boneNames[b]] != null)
					{
						nbArmsTmp++;
					}
				}
			}
			// With no arm slot left filled and lives remaining, the boss stops attacking to regrow
			// arms.
			if (nbArmsTmp == 0 && life > 0)
			{
				SetLookForParts();
			}
		}
		else if (c.name == "damage" && p == Projectile.ProjectileType.Fruit)
		{
			life--;
			if (life == 2)
				mainColorGoal = new Color(1, 0.5f, 0);

			if (life == 1)
				mainColorGoal = Color.red;

			if (life == 0)
				mainColorGoal = Color.black;

			// Eight dark trails per hit, fifty for the killing hit.
			int n = 8;
			if (life == 0) n = 50;

			for (int i = 0; i < n; i++)
			{
				GameObject go = Utils.Instantiate("Prefabs/Effects/darkTrail", position, Random.rotationUniform);
				go.GetComponent<DarkTrail>().scale = 2;
			}

			if (life > 0)
			{
				// Respawns parts in SpawnParts order: level 4 at two lives and level 6 at one, so
				// the boss grows stronger as it weakens.
				if (life == 2)
					SpawnParts(4);

				if (life == 1)
					SpawnParts(6);

				SetAttackBlockStomp();
			}
			else if (life == 0)
			{
			SetFall();
			}
		}
	}

	/// <summary>
	/// A goal of 0 makes a part follow its armature bone and 1 makes it follow its target from
	/// UpdateTargets; CopyTransform eases toward it, so this does not snap.
	/// </summary>
	private void SetArmAndHeadAnimGoals (float f)
	{
		if (bones["arm1_r"] != null) bones["arm1_r"].animCoeffGoal = f;
		if (bones["arm1_l"] != null) bones["arm1_l"].animCoeffGoal = f;
		if (bones["arm2_r"] != null) bones["arm2_r"].animCoeffGoal = f;
		if (bones["arm2_l"] != null) bones["arm2_l"].animCoeffGoal = f;
		if (bones["arm3_r"] != null) bones["arm3_r"].animCoeffGoal = f;
		if (bones["arm3_l"] != null) bones["arm3_l"].animCoeffGoal = f;
		if (bones["head"] != null) bones["head"].animCoeffGoal = f;
	}

	private void SetWingAnimGoals(float f)
	{
		if (bones["wing2_r"] != null) bones["wing2_r"].animCoeffGoal = f;
		if (bones["wing2_l"] != null) bones["wing2_l"].animCoeffGoal = f;
	}

	/// <summary>
	/// Plays turnBack backwards under the fall animation, then makes the death permanent: the story
	/// entry written here is what OnEnable checks on later loads.
	/// </summary>
	private void SetFall()
	{
		legacyAnimation.CrossFade("coralBoss_007_turnBack");
		legacyAnimation["coralBoss_007_turnBack"].speed = -0.3f;
		legacyAnimation.CrossFade("coralBoss_006_fall");
		legacyAnimation["coralBoss_006_fall"].speed = 0.35f;

		SetArmAndHeadAnimGoals(0f);

		state = State.Fall;
		timeStateStart = myTime;

		SavedGame.Get().story.Add("coralBoss", "dead");
		FindObjectOfType<BlackWater>().SetCured();
		GameObject.Find("desertFactoryGenerated/switch").GetComponent<Switch>().Switch();
	}

	public void SetRise ()
	{
		Debug.Log("I RIIIIIISE ! " + lastPause);
		legacyAnimation.Play("coralBoss_005_getUp");
		legacyAnimation.CrossFadeQueued("coralBoss_001_idle");

		SetArmAndHeadAnimGoals(0f);
		bones["head"].animCoeffGoal = 0.5f;

		state = State.Rise;
		timeStateStart = myTime;
	}

	public void SetSleep()
	{
		legacyAnimation.Play("coralBoss_008_sleep");
		SetArmAndHeadAnimGoals(0f);
		state = State.Sleep;
		timeStateStart = myTime;
	}

	private void SetLookForParts()
	{
		legacyAnimation.CrossFade("coralBoss_007_turnBack");
		legacyAnimation.CrossFadeQueued("coralBoss_004_lookForParts");
		int rand = UnityEngine.Random.Range(0, 3);
		if (rand == 0)
			speaker.ReplaceSentence("Mumble mumble...", Color.red);
		else if (rand == 1)
			speaker.ReplaceSentence("Find more arms...", Color.red);
		else
			speaker.ReplaceSentence("Kaï kaï...", Color.red);

		state = State.LookForParts;
		SetArmAndHeadAnimGoals(0f);
		bones["head"].animCoeff = 0f;
		timeStateStart = myTime;
	}

	public void SetAttackBlockStomp()
	{
		legacyAnimation.CrossFade("coralBoss_003_stomp");
		state = State.AttackBlockStomp;
		SetArmAndHeadAnimGoals(0f);
		bones["head"].animCoeffGoal = 0.5f;
		timeStateStart = myTime;
	}

	private void SetAttackWingFlap()
	{
		state = State.AttackWingFlap;
		SetArmAndHeadAnimGoals(0f);
		bones["head"].animCoeffGoal = 1f;
		legacyAnimation.CrossFade("coralBoss_002_wingFlap_1_140");
		legacyAnimation.CrossFadeQueued("coralBoss_001_idle");
		timeStateStart = myTime;
	}

	private void SetAttackShoot()
	{
		state = State.AttackShoot;
		SetArmAndHeadAnimGoals(1f);
		legacyAnimation.CrossFade("coralBoss_001_idle");
		timeStateStart = myTime;
	}

	// Use this for initialization
	public override void Start()
	{
		base.Start();

		armature = transform.Find("coralBoss/Armature");

		// Head, torso, feet and first wings exist from the start; the arm, torso and extra-wing
		// slots pass this boss, so their targets start behind it (see Bone).
		bones.Add("head", new Bone(head, armature.Find("root/body/head"), 0f));
		bones.Add("torso", new Bone(torso, armature.Find("root/body"), 0f, this));
		// Null slots are placed so the keys exist for later lookups; SpawnParts and LookForParts
		// fill them.
		bones.Add("arm1_r", null);
		bones.Add("arm2_r", null);
		bones.Add("arm3_r", new Bone(armRight, armature.Find("arm3_r"), 1f, this));
		bones.Add("arm1_l", null);
		bones.Add("arm2_l", null);
		bones.Add("arm3_l", new Bone(armLeft, armature.Find("arm3_l"), 1f, this));
		// Both left foot slots instantiate the same prefab, giving two separate objects.
		bones.Add("foot1_l", new Bone(footLeft, armature.Find("root/foot1_l"), 0f));
		bones.Add("foot2_l", new Bone(footLeft, armature.Find("root/foot2_l"), 0f));
		bones.Add("foot1_r", new Bone(footRight, armature.Find("root/foot1_r"), 0f));
		bones.Add("foot2_r", new Bone(footRight, armature.Find("root/foot2_r"), 0f));
		bones.Add("wing1_r", new Bone(wingRight1, armature.Find("wing_r"), 0f));
		bones.Add("wing1_l", new Bone(wingLeft1, armature.Find("wing_l"), 0f));
		bones.Add("wing2_r", null);
		bones.Add("wing2_l", null);
		bones.Add("wing_r_001", new Bone(subWingRight, armature.Find("wing_r_001"), 0f));
		bones.Add("wing_l_001", new Bone(subWingLeft, armature.Find("wing_l_001"), 0f));

		// legacyAnimation must be set before SetSleep plays an animation on it. SetSleep also needs
		// the bone slots added above.
		legacyAnimation = GetComponentInChildren<Animation>();
		audio = GetComponent<AudioSource>();
		speaker = GetComponent<Speaker>();

		SetSleep();
	}

	/// <summary>
	/// Writes the factor to every present part material that has _TattooPower; missing parts and
	/// destroyed objects are skipped.
	/// </summary>
	private void SetIll(float f)
	{
		foreach (string bn in bones.Keys)
		{
			if (bones[bn] != null && bones[bn].boneGo != null)
			{
				for (int i = 0; i < bones[bn].materials.Length; i++)
				{
					if (bones[bn].materials[i] != null && bones[bn].materials[i].HasProperty("_TattooPower"))
						bones[bn].materials[i].SetFloat("_TattooPower", f);
				}
			}
		}
	}

	private void SetIllumColor (Color c)
	{
		foreach (string bn in bones.Keys)
		{
			if (bones[bn] != null && bones[bn].boneGo != null)
			{
				for (int i = 0; i < bones[bn].materials.Length; i++)
				{
					if (bones[bn].materials[i] != null && bones[bn].materials[i].HasProperty("_EmissiveColor"))
						bones[bn].materials[i].SetColor("_EmissiveColor", c);
				}
			}
		}
	}

	/// <summary>
	/// animCoeff eases toward its goal, and the part eases toward a point blended between its
	/// armature bone and its target. In FixedUpdate, Time.deltaTime is the fixed step; at 0.02 s,
	/// animCoeff closes 2% of its gap per step and the part 40% (20 × 0.02) of its gap.
	/// </summary>
	private void CopyTransform()
	{
		foreach (string bn in bones.Keys)
		{
			if (bones[bn] == null)
				continue;

			bones[bn].animCoeff = Mathf.Lerp(bones[bn].animCoeff, bones[bn].animCoeffGoal, Time.deltaTime);

			// Checked separately because an arm destroyed by Damage can leave a Bone whose object
			// is gone.
			if (bones[bn].boneGo)
			{
				float speed = 20f;
				Vector3 p = Vector3.Lerp(bones[bn].bone.transform.position, bones[bn].boneTargetGo.transform.position, bones[bn].animCoeff);
				bones[bn].boneGo.transform.position = Vector3.Lerp(bones[bn].boneGo.transform.position, p, Time.deltaTime * speed);
				// The armature bone's right and forward axes are mapped to the part's forward and
				// up, matching how the part meshes are oriented relative to the armature.
				Quaternion r = Quaternion.Slerp(Quaternion.LookRotation(bones[bn].bone.transform.right, bones[bn].bone.transform.forward), bones[bn].boneTargetGo.transform.rotation, bones[bn].animCoeff);
				bones[bn].boneGo.transform.rotation = Quaternion.Slerp(bones[bn].boneGo.transform.rotation, r, Time.deltaTime * speed);
			}
		}
	}

	private void UpdateTargets()
	{
		// Aim point is the player's position raised by half the character controller height.
		Vector3 posPlayer = MasterManager.player.transform.position + MasterManager.playerCharacterController.height / 2f * Vector3.up;

		if (bones["arm1_r"] != null)
		{
			// The six arm targets orbit 10 units above the player on a radius-20 circle, 60
			// degrees apart (17.3 ≈ 20·sin 60°), bobbing with sin(myTime). Each eases toward its
			// point with factor deltaTime.
			bones["arm1_r"].boneTargetGo.transform.position = Vector3.Lerp(bones["arm1_r"].boneTargetGo.transform.position, MasterManager.player.transform.position + new Vector3(20f, 10f + Mathf.Sin(myTime), 0f), Time.deltaTime);
			Vector3 forward = posPlayer - bones["arm1_r"].boneTargetGo.transform.position;
			// -forward makes the target's back face the player, which matches AttackShoot firing
			// along -forward. The up vector is forward turned 90° in the ground plane; left arms
			// use the opposite sign, mirroring their roll.
			bones["arm1_r"].boneTargetGo.transform.rotation = Quaternion.LookRotation(-forward, new Vector3(-forward.z, 0, forward.x));
		}

		if (bones["arm2_r"] != null)
		{
			bones["arm2_r"].boneTargetGo.transform.position = Vector3.Lerp(bones["arm2_r"].boneTargetGo.transform.position, MasterManager.player.transform.position + new Vector3(-10f, 10f + Mathf.Sin(myTime), -17.3f), Time.deltaTime);
			Vector3 forward = posPlayer - bones["arm2_r"].boneTargetGo.transform.position;
			bones["arm2_r"].boneTargetGo.transform.rotation = Quaternion.LookRotation(-forward, new Vector3(-forward.z, 0, forward.x));
		}

		if (bones["arm3_r"] != null)
		{
			bones["arm3_r"].boneTargetGo.transform.position = Vector3.Lerp(bones["arm3_r"].boneTargetGo.transform.position, MasterManager.player.transform.position + new Vector3(10f, 10f + Mathf.Sin(myTime), 17.3f), Time.deltaTime);
			Vector3 forward = posPlayer - bones["arm3_r"].boneTargetGo.transform.position;
			bones["arm3_r"].boneTargetGo.transform.rotation = Quaternion.LookRotation(-forward, new Vector3(-forward.z, 0, forward.x));
		}

		if (bones["arm1_l"] != null)
		{
			bones["arm1_l"].boneTargetGo.transform.position = Vector3.Lerp(bones["arm1_l"].boneTargetGo.transform.position, MasterManager.player.transform.position + new Vector3(-10f, 10f + Mathf.Sin(myTime), 17.3f), Time.deltaTime);
			Vector3 forward = posPlayer - bones["arm1_l"].boneTargetGo.transform.position;
			bones["arm1_l"].boneTargetGo.transform.rotation = Quaternion.LookRotation(-forward, new Vector3(forward.z, 0, -forward.x));
		}

		if (bones["arm2_l"] != null)
		{
			bones["arm2_l"].boneTargetGo.transform.position = Vector3.Lerp(bones["arm2_l"].boneTargetGo.transform.position, MasterManager.player.transform.position + new Vector3(-20f, 10f + Mathf.Sin(myTime), 0f), Time.deltaTime);
			Vector3 forward = posPlayer - bones["arm2_l"].boneTargetGo.transform.position;
			bones["arm2_l"].boneTargetGo.transform.rotation = Quaternion.LookRotation(-forward, new Vector3(forward.z, 0, -forward.x));
		}

		if (bones["arm3_l"] != null)
		{
			bones["arm3_l"].boneTargetGo.transform.position = Vector3.Lerp(bones["arm3_l"].boneTargetGo.transform.position, MasterManager.player.transform.position + new Vector3(10f, 10f + Mathf.Sin(myTime), -17.3f), Time.deltaTime);
			Vector3 forward = posPlayer - bones["arm3_l"].boneTargetGo.transform.position;
			bones["arm3_l"].boneTargetGo.transform.rotation = Quaternion.LookRotation(-forward, new Vector3(forward.z, 0, -forward.x));
		}

		if (bones["head"] != null)
		{
			// The head target sits on the armature head and only turns: its z axis gets the
			// computed up and its y axis faces the player.
			bones["head"].boneTargetGo.transform.position = bones["head"].bone.transform.position;
			Vector3 forward = (posPlayer - bones["head"].boneTargetGo.transform.position).normalized;
			Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;
			Vector3 up = Vector3.Cross(right,forward).normalized;
			bones["head"].boneTargetGo.transform.rotation = Quaternion.LookRotation(up,forward);
		}
	}

	private void AttackShoot()
	{
		// Each arm fires once per 120 frames, at offsets 0, 40, 20, 60, 80 and 100, so shots are
		// spread 20 frames apart. Missing or destroyed arms are skipped.
		if ((Time.frameCount % 120) == 0 && bones["arm1_r"] != null && bones["arm1_r"].boneGo)
		{
			bones["arm1_r"].boneGo.GetComponent<Weapon>().PureShoot(bones["arm1_r"].boneGo.transform.position, bones["arm1_r"].boneGo.transform.position - bones["arm1_r"].boneGo.transform.forward);
		}
		if ((Time.frameCount % 120) == 40 && bones["arm2_r"] != null && bones["arm2_r"].boneGo)
			bones["arm2_r"].boneGo.GetComponent<Weapon>().PureShoot(bones["arm2_r"].boneGo.transform.position, bones["arm2_r"].boneGo.transform.position - bones["arm2_r"].boneGo.transform.forward);
		if ((Time.frameCount % 120) == 20 && bones["arm3_r"] != null && bones["arm3_r"].boneGo)
			bones["arm3_r"].boneGo.GetComponent<Weapon>().PureShoot(bones["arm3_r"].boneGo.transform.position, bones["arm3_r"].boneGo.transform.position - bones["arm3_r"].boneGo.transform.forward);

		if ((Time.frameCount % 120) == 60 && bones["arm1_l"] != null && bones["arm1_l"].boneGo)
			bones["arm1_l"].boneGo.GetComponent<Weapon>().PureShoot(bones["arm1_l"].boneGo.transform.position, bones["arm1_l"].boneGo.transform.position - bones["arm1_l"].boneGo.transform.forward);
		if ((Time.frameCount % 120) == 80 && bones["arm2_l"] != null && bones["arm2_l"].boneGo)
			bones["arm2_l"].boneGo.GetComponent<Weapon>().PureShoot(bones["arm2_l"].boneGo.transform.position, bones["arm2_l"].boneGo.transform.position - bones["arm2_l"].boneGo.transform.forward);
		if ((Time.frameCount % 120) == 100 && bones["arm3_l"] != null && bones["arm3_l"].boneGo)
			bones["arm3_l"].boneGo.GetComponent<Weapon>().PureShoot(bones["arm3_l"].boneGo.transform.position, bones["arm3_l"].boneGo.transform.position - bones["arm3_l"].boneGo.transform.forward);

		// After 10 s the boss switches; wing flaps are allowed only from two lives down, otherwise
		// it stomps.
		if (myTime > timeStateStart + 10f)
		{
			if (Random.Range(0, 2) == 0 && life <= 2)
			{
				SetAttackWingFlap();
			}
			else
			{
				SetAttackBlockStomp();
			}
		}
	}

	private void AttackWingFlap ()
	{
		// The wind is spawned once, when myTime passes 3.2 s into the state (checked with this and
		// the previous step's time).
		if (Utils.HasReachedValue(myTime, myLastTime, timeStateStart + 3.2f))
		{
			GameObject go = Utils.Instantiate(coralWindFlow, transform.position, transform.rotation);
			// Half-size wind at two lives and full size at one; this state is only entered with
			// two lives or fewer.
			if (life == 2)
			{
				go.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			}
			else if (life == 1)
			{
				go.transform.localScale = Vector3.one;
			}
			Destroy(go, 5f);
		}
		if (myTime > timeStateStart + 8f)
		{
			if (Random.Range (0, 2) == 0)
			{
				SetAttackShoot();
			}
			else
			{
				SetAttackBlockStomp();
			}
		}
	}

	/// <summary>
	/// Fills empty slots in a fixed order, one more part per level: level 4 fills arm3_r, arm3_l,
	/// arm2_r, arm2_l and wing2_r, and level 6 adds arm1_r, arm1_l and wing2_l. Parts that exist
	/// are kept. New parts start at animCoeff 1, so they appear at their target behind the boss and
	/// slide onto the armature as the goals set below pull animCoeff to 0.
	/// </summary>
	private void SpawnParts(int level)
	{
		if (level >= 1 && bones["arm3_r"] == null)
		{
			bones["arm3_r"] = new Bone(armRight, armature.Find("arm3_r"), 1f, this);
		}
		if (level >= 2 && bones["arm3_l"] == null)
		{
			bones["arm3_l"] = new Bone(armLeft, armature.Find("arm3_l"), 1f, this);
		}
		if (level >= 3 && bones["arm2_r"] == null)
		{
			bones["arm2_r"] = new Bone(armRight, armature.Find("arm2_r"), 1f, this);
		}
		if (level >= 4 && bones["arm2_l"] == null)
		{
			bones["arm2_l"] = new Bone(armLeft, armature.Find("arm2_l"), 1f, this);
		}
		if (level >= 4 && bones["wing2_r"] == null)
		{
			bones["wing2_r"] = new Bone(wingRight2 , armature.Find("wing_r/wing2_r"), 1f, this);
		}
		if (level >= 5 && bones["arm1_r"] == null)
		{
			bones["arm1_r"] = new Bone(armRight, armature.Find("arm1_r"), 1f, this);
		}
		if (level >= 6 && bones["arm1_l"] == null)
		{
			bones["arm1_l"] = new Bone(armLeft, armature.Find("arm1_l"), 1f, this);
		}
		if (level >= 6 && bones["wing2_l"] == null)
		{
			bones["wing2_l"] = new Bone(wingLeft2, armature.Find("wing_l/wing2_l"), 1f, this);
		}
		SetArmAndHeadAnimGoals(0f);
		SetWingAnimGoals(0f);
	}

	/// <summary>
	/// Regrows arms one by one on a timer while the boss looks behind itself. The life checks
	/// decide how far it gets: with three lives only arm3_r and arm3_l, at 1.5 s and 3 s; with two,
	/// also arm2_r, wing2_r and arm2_l by 6 s; with one, all six arms and both extra wings by 9.75
	/// s.
	/// </summary>
	private void LookForParts ()
	{
		float curTime = myTime;
		// curTime holds myTime in one local for all the crossing checks of this step.
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 1.5f) && life <= 3)
		{
			bones["arm3_r"] = new Bone(armRight, armature.Find("arm3_r"), 1f, this);

		}
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 3f) && life <= 3)
		{
			bones["arm3_l"] = new Bone(armLeft, armature.Find("arm3_l"), 1f, this);
		}
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 4.5f) && life <= 2)
		{
			bones["arm2_r"] = new Bone(armRight, armature.Find("arm2_r"), 1f, this);
		}
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 5.25f) && life <= 2 && bones["wing2_r"] == null)
		{
			bones["wing2_r"] = new Bone(wingRight2, armature.Find("wing_r/wing2_r"), 1f, this);
		}
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 6f) && life <= 2)
		{
			bones["arm2_l"] = new Bone(armLeft, armature.Find("arm2_l"), 1f, this);
		}
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 7.5f) && life <= 1)
		{
			bones["arm1_r"] = new Bone(armRight, armature.Find("arm1_r"), 1f, this);
		}
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 9f) && life <= 1)
		{
			bones["arm1_l"] = new Bone(armLeft, armature.Find("arm1_l"), 1f, this);
		}
		if (Utils.HasReachedValue(curTime, myLastTime, timeStateStart + 9.75f) && life <= 1 && bones["wing2_l"] == null)
		{
			bones["wing2_l"] = new Bone(wingLeft2, armature.Find("wing_l/wing2_l"), 1f, this);
		}
		// Goals are forced to 0 on every step, so regrown parts stay on the armature during this
		// state; FixedUpdate also skips UpdateTargets here.
		SetArmAndHeadAnimGoals(0f);
		SetWingAnimGoals(0f);

		// After 11 s, with all timed spawns past, the boss goes back to stomping.
		if (myTime > timeStateStart + 11f)
		{
			SetAttackBlockStomp();
		}
	}

	/// <summary>
	/// Public, so it can be called from outside this class. It shakes the camera, plays the sound
	/// and throws 6 − life spare parts: 3 at full life, 5 at one life.
	/// </summary>
	public void Stomp()
	{
		MasterManager.mainCameraControl.SetBuzz(transform.position, 60f, 0.3f, 0.5f, 0.5f);
		audio.Play();
		for (int i = 0; i < (6 - life); i++)
		{
			// Parts spawn 25 units behind the boss and are thrown forward, upward and slightly
			// sideways; speed only bounds the random spin.
			GameObject go = Utils.Instantiate(sparePart, transform.position - transform.forward*25f, Quaternion.identity);
			Rigidbody rb = go.GetComponent<Rigidbody>();
			float speed = 10f;
			rb.velocity = transform.forward*Random.Range(8f,14f) + Vector3.up * Random.Range(20f, 25f) + transform.right * Random.Range(-5f, 5f);
			rb.angularVelocity = new Vector3(Random.Range(-speed, speed), Random.Range(-speed, speed), Random.Range(-speed, speed));
		}
	}

	private void AttackBlockStomp()
	{
		// normalizedTime grows past 1 as the clip repeats, so 0.625, 1.625 and 2.625 are the same
		// point in its first three plays. Each crossing triggers one Stomp, and at 2.8 the boss
		// blends back to idle.
		float normTime = legacyAnimation["coralBoss_003_stomp"].normalizedTime;

		if (Utils.HasReachedValue(normTime, lastTimeAnim, 0.625f))
		{
			Stomp();
		}
		if (Utils.HasReachedValue(normTime, lastTimeAnim, 1.625f))
		{
			Stomp();
		}
		if (Utils.HasReachedValue(normTime, lastTimeAnim, 2.625f))
		{
			Stomp();
		}
		if (Utils.HasReachedValue(normTime, lastTimeAnim, 2.8f))
		{
			legacyAnimation.CrossFade("coralBoss_001_idle");
		}

		// After 10 s the boss may flap its wings (two lives or fewer, by coin flip) and otherwise
		// shoots.
		if (myTime > timeStateStart + 10f)
		{
			if (Random.Range(0, 2) == 0 && life <= 2)
			{
				SetAttackWingFlap();
			}
			else
			{
				SetAttackShoot();
			}
		}

		// Stored last so the next step's crossing checks compare against this step's clip time.
		lastTimeAnim = normTime;
	}

	private void Fall()
	{
		// At 0.2 per second the factor goes from 1 to 0 in five seconds, the same length as the
		// trail burst below.
		illFactor -= Time.deltaTime * 0.2f;
		illFactor = Mathf.Clamp(illFactor, 0f, 1f);

		if (myTime < timeStateStart + 5f)
		{
			// Every other frame a dark trail appears at a random slot; null or destroyed slots
			// yield nothing that frame.
			if ((Time.frameCount % 2) == 0)
			{
				List<string> boneNames = new List<string>(bones.Keys);
				int rand = Random.Range(0, boneNames.Count);
				if (bones[boneNames[rand]] != null && bones[boneNames[rand]].boneGo != null)
				{
					GameObject go = Utils.Instantiate("Prefabs/Effects/darkTrail", bones[boneNames[rand]].boneGo.transform.position, Random.rotationUniform);
					go.GetComponent<DarkTrail>().scale = 2;
				}
			}
		}

		SetIll(illFactor);
	}

	private void Rise ()
	{
		// Camera shake and sound play once, five seconds into the get-up; at 12 s the fight starts
		// with a stomp.
		if (Utils.HasReachedValue(myTime, myLastTime, timeStateStart + 5f))
		{
			MasterManager.mainCameraControl.SetBuzz(transform.position, 60f, 0.3f, 0.5f, 0.5f);
			audio.Play();
		}
		if (myTime > timeStateStart + 12f)
		{
			SetAttackBlockStomp();
		}
	}

	override public void FixedUpdate()
	{
		base.FixedUpdate();

		// Colour, targets and part following run before the pause check, so parts keep settling
		// while the game is paused.
		mainColor = Color.Lerp(mainColor, mainColorGoal, Time.deltaTime * 0.5f);
		SetIllumColor(mainColor);

		if (state != State.LookForParts && MasterManager.player != null)
		{
			UpdateTargets();
		}

		CopyTransform();

		if (MasterManager.playerMasterPause()) return;
		if (MasterManager.player == null) return;

		// The boss turns only about the vertical axis: the vertical part of the direction to the
		// player is removed before building the rotation.
		Vector3 forward = MasterManager.player.transform.position - transform.position;
		forward = forward - forward.y * Vector3.up;
		transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(forward), Time.deltaTime * 0.5f);

		// While asleep the boss still turns to face the player, but no state logic runs until
		// SetRise is called.
		if (state == State.Sleep)
		{
			return;
		}

		if (state == State.Rise)
		{
			Rise();
		}
		else if (state == State.AttackShoot)
		{
			AttackShoot();
		}
		else if (state == State.AttackWingFlap)
		{
			AttackWingFlap();
		}
		else if (state == State.AttackBlockStomp)
		{
			AttackBlockStomp();
		}
		else if (state == State.LookForParts)
		{
			LookForParts();
		}
		else if (state == State.Fall)
		{
			Fall();
		}
	}

	private void OnEnable()
	{
		// The key is written by SetFall, so a boss already beaten removes itself when enabled.
		if (SavedGame.Get().story.ContainsKey("coralBoss"))
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// One body part: a spawned copy of a prefab, the armature transform it follows, a target
	/// object it can follow instead, and the blend between them.
	/// </summary>
	private class Bone
	{
		public string name;
		public GameObject boneGo;
		public Transform bone;
		public GameObject boneTargetGo;
		public float animCoeff;
		public float animCoeffGoal;
		public Material[] materials;

		public Bone (GameObject go, Transform t, float c) : this(go, t, c, null)
		{
		}
		public Bone (GameObject go, Transform t, float c, CoralBoss boss)
		{
			// Material copies from the first MeshRenderer found under the spawned part; SetIll and
			// SetIllumColor write to these, so only that renderer is tinted.
			boneGo = Utils.Instantiate(go);
			materials = boneGo.GetComponentInChildren <MeshRenderer> ().materials;
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i].HasProperty("_TattooPower"))
					materials[i].SetFloat("_TattooPower", 1);
			}
			bone = t;
			boneTargetGo = new GameObject("target" + go.name);
			// With a boss given, the target starts 5 units below, 15 behind and up to 15 to either
			// side of it, so the part rises into view; otherwise it starts on its armature bone.
			if (boss)
				boneTargetGo.transform.position = boss.transform.position - Vector3.up * 5f - boss.transform.forward * 15f + boss.transform.right * Random.Range (-15f, 15f);
			else
				boneTargetGo.transform.position = bone.transform.position;

			boneTargetGo.transform.rotation = bone.transform.rotation;
			boneGo.transform.position = boneTargetGo.transform.position;

			BossPart bp = boneGo.GetComponentInChildren<BossPart>();
			// The boss (or null) is handed to the part's BossPart component, if there is one.
			if (bp) bp.masterBoss = boss;

			animCoeff = c;
			animCoeffGoal = c;
		}
	}

	private enum State
	{
		AttackBlockStomp,
		AttackShoot,
		AttackWingFlap,
		LookForParts,
		Rise,
		Fall,
		Idle,
		Sleep,
		Dead
	}
}

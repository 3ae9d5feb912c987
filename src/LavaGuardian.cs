/*
 * Runs a lava boss through a timed cycle from FixedUpdate: it fights, dives, hides while lobbing
 * stones, and rises again. Each Set*State method resets waitingTime, and the matching state method
 * counts it down. The boss starts in CutsceneWait, which FixedUpdate does not advance, so it stays
 * there until SetRiseState or SetHideState is called from outside. Each hit on its damage collider
 * costs one of three lives and forces a stunned dive; the last hit switches to Happy and plays the
 * fall cutscene. A separate right-arm object follows its bone and reaches toward the stored attack
 * point by the animator's IKPower.
 */
using System;
using UnityEngine;

public class LavaGuardian : BossDamageable {
	private int life = 3;
	public enum State
	{
		Fight,
		Dive,
		Hide,
		Rise,
		Happy,
		CutsceneWait
	};

	private State state;

	private Animator animator;
	GameObject player;

	Vector4 offset;
	Vector4 offsetMove;
	float waitingTime = 7f;
	float distancePlayerMax = 30f;

	public float globalIKPower = 0.5f;

	Material material;
	Material materialArm;

	float tattooPower = 1f;

	public Animator GetAnimator()
	{
		return animator;
	}

	public State GetState()
	{
		return state;
	}

	GameObject lavaPlan;

	void Start ()
	{
		animator = GetComponentInChildren<Animator>();
		player = GameObject.FindGameObjectWithTag("Player");
		lavaPlan = GameObject.Find("sleepingLava");

		SetCutsceneWaitState();

		offset = new Vector4(UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f,1f));
		// Scrolls the shader offset by (0.05, 0.085, 0, -0.1) per second.
		offsetMove = new Vector4(10, 17, 0, -20)*0.005f;

		material = GetComponentInChildren<SkinnedMeshRenderer>().materials[1];
		rightArmBone = transform.Find("lavaGuardian/Armature/arm2_r");
		rightArm = Utils.Instantiate("Prefabs/Bosses/lavaGuardianRightArm2", rightArmBone.transform.position, rightArmBone.transform.rotation);
		rightArm.transform.parent = transform;
		materialArm = rightArm.GetComponentInChildren<MeshRenderer>().material;

	}

	void SetCutsceneWaitState()
	{
		state = State.CutsceneWait;
		animator.SetBool("IsDiving", true);
	}
	void SetFightState()
	{
		state = State.Fight;
		waitingTime = 10f;
	}

	void SetDiveState()
	{
		SetDiveState(false);
	}

	void SetDiveState(bool stunned)
	{
		state = State.Dive;
		waitingTime = 1.5f;
		if (stunned)
			animator.SetTrigger("IsStunned");
		animator.SetBool("IsDiving", true);
	}

	public void SetRiseState()
	{
		state = State.Rise;
		waitingTime = 1.5f;
		animator.SetBool("IsDiving", false);
	}

	public void SetHideState()
	{
		state = State.Hide;
		waitingTime = 7f;
	}
	float lastStoneTime;
	Transform rightArmBone;
	GameObject rightArm;

	Vector3 targetPosition;

	/// <summary>
	/// Attacks start with chance deltaTime/5 per step, only while IKPower is 0, and freeze the
	/// player's position as the arm's target. The body turns 2% of the way toward the player's
	/// horizontal direction each step, and dives once the player is more than distancePlayerMax
	/// away or the 10-second timer runs out.
	/// </summary>
	void Fight()
	{
		if (UnityEngine.Random.Range(0f,1f) < Time.deltaTime/5 && animator.GetFloat("IKPower") == 0f)
		{
			animator.SetTrigger("Attack1");
			targetPosition = player.transform.position;
		}

		Vector3 toPlayer = player.transform.position - transform.position;
		float distance = toPlayer.magnitude;
		toPlayer  = toPlayer - toPlayer.y*Vector3.up;

		Quaternion rot = Quaternion.LookRotation(toPlayer, Vector3.up);
		transform.rotation = Quaternion.Lerp(transform.rotation, rot, 0.02f);
		
		waitingTime -= Time.deltaTime;

		if (distance > distancePlayerMax)
			SetDiveState();

		if (waitingTime < 0f)
			SetDiveState();
	}

	void Dive()
	{
		waitingTime -= Time.deltaTime;

		if (waitingTime < 0f)
			SetHideState();
	}

	void Hide()
	{
		Vector3 toPlayer = player.transform.position - transform.position;
		float distance = toPlayer.magnitude;

		// While the player is over 60 units away nothing happens, not even the countdown.
		if (distance > 60f)
			return;

		// Every 0.7 s a stone spawns 1 unit below the lava surface, within 10 units of the boss
		// horizontally.
		if (Time.time > lastStoneTime + 0.7f)
		{
			lastStoneTime = Time.time;

			GameObject stone;
			Vector3 v = new Vector3(transform.position.x, lavaPlan.transform.position.y - 1f, transform.position.z);
			Vector2 v2 = UnityEngine.Random.insideUnitCircle;
			v = v + new Vector3(v2.x, 0, v2.y)*10f;

			if (UnityEngine.Random.Range(0f,1f) > 0.5f) {
				stone = Utils.Instantiate("Prefabs/Items/lavaStone", v, Quaternion.identity);
			} else {
				stone = Utils.Instantiate("Prefabs/Items/lavaStone2", v, Quaternion.identity);
			}

			stone.transform.localScale = UnityEngine.Random.Range(0.5f, 1f)*Vector3.one;

			Vector3 velocity = new Vector3(UnityEngine.Random.Range(-15f, 15f), UnityEngine.Random.Range(15f, 20f), UnityEngine.Random.Range(-15f, 15f));
			Vector3 velocityH = velocity - velocity.y*Vector3.up;
			Vector3 v3 = player.transform.position - stone.transform.position;
			v3 = v3 - v3.y*Vector3.up;
			// Turns 90% of the random horizontal velocity toward the player while keeping its
			// speed: (15,0,0) with the player along +z becomes (1.5,0,13.5).
			velocityH = Vector3.Lerp(velocityH, v3.normalized * velocityH.magnitude,0.9f);

			velocity = velocityH + velocity.y*Vector3.up;
			stone.GetComponent<Rigidbody>().velocity = velocity;
			stone.GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range(-10f, 10f);

			stone.GetComponent<Rock>().yRef = lavaPlan.transform.position.y;


		}


		waitingTime -= Time.deltaTime;

		// The timer keeps running below zero, so rising waits for the player to come within
		// distancePlayerMax, and stones keep coming in the meantime.
		if (waitingTime < 0f && distance < distancePlayerMax) {
			SetRiseState();}

	}

	void Rise()
	{
		waitingTime -= Time.deltaTime;

		if (waitingTime < 0f)
			SetFightState();
	}

	/// <summary>
	/// Fades the tattoo on body and arm toward 0 at rate 1.2 per second.
	/// </summary>
	void Happy () {
		tattooPower = Mathf.Lerp(tattooPower, 0f, 1.2f*Time.deltaTime);
		material.SetFloat("_TattooPower", tattooPower);
		materialArm.SetFloat("_TattooPower", tattooPower);
	}
	
	void SetHappyState () {
		state = State.Happy;
		animator.CrossFade("lavaGuardian_008_fallAndThanks", 0.2f);
	}	

	void FixedUpdate ()
	{
		// Until a Player-tagged object exists, each step only retries the lookup.
		if (player == null) {
			player =  GameObject.FindGameObjectWithTag("Player");
			return;
		}

		if (state == State.Fight)
			Fight();

		else if (state == State.Dive)
			Dive();

		else if (state == State.Hide)
			Hide();

		else if (state == State.Rise)
			Rise();

		else if (state == State.Happy) {
			Happy();
		}

		offset = offset + offsetMove*Time.deltaTime;
		material.SetVector("_Offset", offset);

		// At IKPower 0 the arm stays on its bone; at IKPower 1 it moves globalIKPower (0.5 by
		// default) of the way to targetPosition.
		rightArm.transform.position = Vector3.Lerp(rightArmBone.transform.position, targetPosition, globalIKPower*animator.GetFloat("IKPower"));
		rightArm.transform.rotation = Quaternion.LookRotation(rightArmBone.right, rightArmBone.forward);
	}

	/// <summary>
	/// Only a collider named exactly "damage" counts, and none once Happy; each hit spawns eight
	/// dark trails.
	/// </summary>
	public override void Damage(Collider c, Vector3 position, Projectile.ProjectileType p)
	{
		Debug.Log("Lava Guardian Damage ! ");


		if (c.name == "damage" && state != State.Happy) {
			life--;

			for(int i = 0; i < 8; i++) {
				GameObject go = Utils.Instantiate("Prefabs/Effects/darkTrail", position, UnityEngine.Random.rotationUniform);
				go.GetComponent<DarkTrail>().scale = 2f;
			}

			if (life == 0) {
				SetHappyState();
				CutSceneManager.Get().Play("scene051_lavaGuardianFall", true);
			} else {
				SetDiveState(true);
			}
		}


	}

	/// <summary>
	/// Touching the hero's collider deals 1 damage and a knockback of 5 along the direction from
	/// the boss to the hero.
	/// </summary>
	void OnTriggerEnter (Collider c) {
		if (c.name != "heroCollider") {
			return;
		}

		Vector3 k = (c.transform.position - transform.position).normalized;

		Utils.GetPlayer(c.gameObject).GetComponent<MainCharacterControl>().Damage(1, k * 5f, Time.renderedFrameCount, "lavaGuardian");
	}
}

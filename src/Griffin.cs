/*
 * Drives a flying boss as a timed state machine run from FixedUpdate. Start builds anchor points
 * and a bone map, then SetArrival begins the sequence. The Set* methods switch the state, goal
 * position and timeStart, and the per-state methods read these to time their transitions. Each
 * step moves the body toward moveGoal, turns it toward targetGoal, aims the head, sizes the ray,
 * and finally copies the sampled animation pose onto the displayed skeleton. SetDamage counts
 * qualifying hits, shifts the body color and anchor, and then picks the mega attack, a fall or a
 * move.
 */
using System.Collections.Generic;
using UnityEngine;

public class Griffin : Damageable {
	private enum State {
		Idle, 
		Arrival,
		Ray,
		Move,
		Fall,
		MegaAttack,
		PanAttack
	};

	/// <summary>
	/// Pairs a bone of the animated source skeleton with its same-named bone on the displayed
	/// skeleton; weight 1 copies the source pose fully each step, 0 leaves the displayed bone as it
	/// is.
	/// </summary>
	private class SkeletonMap {
		public Transform from;
		public Transform to;
		public string name;
		public float weight;
	}

	private State state;
	private Vector3 moveGoal;
	private Vector3 toPlayer;
	private Vector3 toPlayerH;
	private float toPlayerMagnitude;

	private Vector3 toTarget;
	private Vector3 toTargetH;
	private float toTargetMagnitude;
	private Transform targetGoal;

	public float rayStateDuration = 10f;
	private float headRotSpeedXMax = 10f;
	private float headRotSpeedX = 0f;

	public Transform head;
	private GameObject ray;
	private GameObject rayParticles;
	private ParticleSystem[] rayParticleSystems;
	private Vector3[] griffinPositions;

	private Vector3 moveSpeed;
	private float moveSpeedMax;

	private float timeStart;
	private int life;
	public int lifeMax = 3;

	private Vector3 statePos;
	private Transform damage;

	private float bodyAngularSpeedMax = 0f;
	private float bodyAngularSpeed;

	private GameObject[] islandExplosion;

	private Material mat;
	public Color mainColorGoal;
	private Color mainColor;

	private Dictionary<string, SkeletonMap> skeletonMap = new Dictionary<string, SkeletonMap>();

	/// <summary>
	/// Walks the source hierarchy depth first, looking up each child by name under the matching
	/// destination bone. Every source bone name must be unique, since Dictionary.Add throws on a
	/// repeated key, and must also exist under the destination parent.
	/// </summary>
	public void CreateSkeletonMap (Transform to, Transform from) {
		SkeletonMap skeleton = new SkeletonMap();
		skeleton.from = from;
		skeleton.to = to;
		skeleton.name = from.name;
		skeleton.weight = 1f;
		skeletonMap.Add(from.name, skeleton);
		foreach (Transform bone in from.transform) {
			CreateSkeletonMap(to.Find(bone.name), bone);
		}
	}

	/// <summary>
	/// Sample evaluates the current animation state onto the source skeleton first, so the blend
	/// below reads this step's pose.
	/// </summary>
	public void CopySkeletonTransforms () {
		legacyAnimation.Sample();
		foreach (SkeletonMap skeleton in skeletonMap.Values) {
			skeleton.to.localPosition = Vector3.Lerp(skeleton.to.localPosition, skeleton.from.localPosition, skeleton.weight);
			skeleton.to.localRotation = Quaternion.Slerp(skeleton.to.localRotation, skeleton.from.localRotation, skeleton.weight);
		}
	}

	public float projectileScanSphereRadius = 5f;
	public float projectileAvoidCorridorRadius = 2f;
	public float projectileAvoidMoveLength = 3f;
	public float zoneAvoidRadius = 25f;

	public float bodyPerimeterLinerSpeedMax = 7f;

	/// <summary>
	/// Only Bomb and MagneticArrow2 hits on a collider whose name contains "damage" count; anything
	/// else is ignored.
	/// </summary>
	public override void SetDamage (float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType type, Collider c) {
		Debug.Log("Boss Damage from " + origin);
		if (type == Projectile.ProjectileType.Bomb || type == Projectile.ProjectileType.MagneticArrow2) {
			if (c.name.Contains("damage")) {
				life -= 1;
				
				if (life == 2) {
					mainColorGoal = new Color(1f, 0.5f, 0f);	
				} else if (life == 1) {
					mainColorGoal = Color.red;
				} else if (life == 0) {
					mainColorGoal = Color.black;
				}
			
				StartCoroutine(MaterialRim(mat, 2f, 1f, 0.2f));

				// With lifeMax 3, life 2, 1 and 0 pick anchors 2, 3 and 4; a negative life is
				// clamped to the last anchor.
				statePos = griffinPositions[Mathf.Clamp(4 - life, 0, griffinPositions.Length - 1)];

				// A later hit during the mega attack ends it, and its charge with it.
				if (life != 2 && state == State.MegaAttack) {
					Destroy(megaAttack);
				}
				// At life 2, the first hit when lifeMax is 3, the mega attack aims at the main
				// griffin collider object; at 0 or below the boss falls; otherwise it moves to the
				// new anchor.
				if (life == 2) {
					SetMegaAttack(GameObject.Find("collider_griffinMain").transform);
				} else if (life <= 0) {
					SetFall();
				} else {
					SetMove();
				}
			}
		}
	}

	/// <summary>
	/// Returns the horizontal distance from `from` to the line through `to` that follows
	/// toDirection's horizontal part, ignoring heights. Example: from at the origin, to at (3,5,4)
	/// and direction (0,0,1) give a flattened offset of (3,0,4), a projection of 4 and a result of
	/// 3.
	/// </summary>
	private float OrthoHDistance (Vector3 from, Vector3 to, Vector3 toDirection) {
		Vector3 diff = (to - from);
		Vector3 arrowToPath = diff - diff.y * Vector3.up;
		Vector3 flattenedDirection = toDirection - toDirection.y * Vector3.up;
		float projectionMagnitude = Vector3.Dot(diff, flattenedDirection.normalized);

		return (arrowToPath - projectionMagnitude * flattenedDirection.normalized).magnitude;
	}

	/// <summary>
	/// Tries up to five random points exactly projectileAvoidMoveLength away on the horizontal
	/// plane. It keeps the first one that is still within zoneAvoidRadius of the anchor and outside
	/// the projectile's corridor; if all five fail, the boss keeps its goal.
	/// </summary>
	private void AvoidProjectile (Projectile p) {
		Debug.Log("Avoid! " + Time.time);
		Vector3 moveGoal;
		bool valid = false;
	 	int maxTry = 0;

		do {
			Vector2 v = Random.insideUnitCircle.normalized * projectileAvoidMoveLength;
			moveGoal = transform.position + new Vector3(v.x, 0f, v.y);
			valid = (moveGoal - statePos).magnitude < zoneAvoidRadius && OrthoHDistance(moveGoal, p.transform.position, p.v0) > projectileAvoidCorridorRadius;
			maxTry += 1;
		} while (!valid && maxTry < 5);

		if (valid) {
			SetMove(moveGoal);
		}
	}

	/// <summary>
	/// Checks colliders around the damage point and dodges only the first player-fired projectile
	/// whose horizontal path passes within the corridor of the body while the player is more than
	/// 10 units away; the break stops further dodges this step.
	/// </summary>
	private void ScanProjectile () {
		Collider[] colliders = Physics.OverlapSphere(damage.position, projectileScanSphereRadius);

		foreach (Collider c in colliders) {
			Projectile p = c.GetComponent<Projectile>();

			if (p == null) {
				continue;
			}

			if (p.origin == MasterManager.player && OrthoHDistance(transform.position, p.transform.position, p.v0) < projectileAvoidCorridorRadius && toPlayerMagnitude > 10f) {
				AvoidProjectile(p);
				break;
			}
		}		
	}
	
	public override void Start () {
		base.Start();

		life = lifeMax;
		ray = Utils.Instantiate("Prefabs/Effects/griffinRay", head.transform.position, head.transform.rotation);
		ray.transform.parent = head;
		rayParticles = Utils.Instantiate("Prefabs/Effects/Particles/Explosion/rayParticles");
		rayParticleSystems = rayParticles.GetComponentsInChildren<ParticleSystem>();

		// Anchor 0 lies 60 units above the spawn point and is where the arrival climbs to; anchors
		// 1 to 4 come from named scene objects.
		griffinPositions = new Vector3[5];
		griffinPositions[0] = transform.position + Vector3.up * 60f;
		griffinPositions[1] = GameObject.Find("griffinPos1").transform.position;
		griffinPositions[2] = GameObject.Find("griffinPos2").transform.position;
		griffinPositions[3] = GameObject.Find("griffinPos3").transform.position;
		griffinPositions[4] = GameObject.Find("griffinPos4").transform.position;
		statePos = griffinPositions[0];

		moveGoal = statePos;
		targetGoal = MasterManager.player.transform;
		
		damage = Utils.FindTransform(transform, "damage");

		legacyAnimation["griffin_002_fly"].speed = 1.5f;
		// The mouth clip is limited to the head bone and runs on layer 1, so it plays over the fly
		// animation without replacing the body pose.
		legacyAnimation["griffin_003_openMouth"].AddMixingTransform(transform.Find("griffinSkeleton/Armature/root/masterHead/head"));
		legacyAnimation["griffin_003_openMouth"].blendMode = AnimationBlendMode.Blend;
		legacyAnimation["griffin_003_openMouth"].layer = 1;

		CreateSkeletonMap(transform.Find("griffin/Armature"), transform.Find("griffinSkeleton/Armature"));
		// The displayed masterHead bone starts excluded from the pose copy, so it keeps whatever
		// rotation it is given.
		skeletonMap["masterHead"].weight = 0f;

		islandExplosion = new GameObject[3];
		islandExplosion[0] = GameObject.Find("collider_bossExplode");

		mat = transform.Find("griffin").GetComponentInChildren<SkinnedMeshRenderer>().material;
		mainColor = mainColorGoal;

		// The shield must be found before SetArrival, which scales it.
		shield = transform.Find("shield").gameObject;

		SetArrival();
	}

	/// <summary>
	/// Emission follows the beam's thickness: scale 1 gives 50, and scale 0 stops emission.
	/// </summary>
	private void SetRayExplosionRate (float f) {
		for (int i = 0; i < rayParticleSystems.Length; i++) {
			rayParticleSystems[i].emissionRate = f * 50;
		}
	}
	
	private void SetRay () {
		state = State.Ray;
		timeStart = myTime;
	}

	private GameObject shield;

	/// <summary>
	/// Returns to the current anchor and collapses the shield to zero scale; the overload that
	/// takes a goal leaves the shield untouched.
	/// </summary>
	private void SetMove () {
		state = State.Move;
		moveGoal = statePos;
		timeStart = myTime;
		shield.transform.localScale = Vector3.zero;
	}

	private void SetArrival () {
		state = State.Arrival;
		moveGoal = statePos;
		timeStart = myTime;
		shield.transform.localScale = Vector3.one;
	}

	private void SetMove (Vector3 goal) {
		state = State.Move;
		moveGoal = goal;
		timeStart = myTime;
	}

	private void SetFall () {
		state = State.Fall;
		moveGoal = statePos;
		timeStart = myTime;
		legacyAnimation.CrossFade("griffin_004_fall");
	}

	private GameObject megaAttack;

	/// <summary>
	/// Re-entry is ignored, so a second trigger cannot spawn a second charge. The charge is
	/// parented to the displayed masterHead bone, 8 units along its negative local x, so it follows
	/// the head until MegaAttack releases it.
	/// </summary>
	private void SetMegaAttack (Transform t) {
		if (state == State.MegaAttack) {
			return;
		}

		targetGoal = t;
		state = State.MegaAttack;
		timeStart = myTime;
		moveGoal = statePos;

		megaAttack = Utils.Instantiate("Prefabs/Effects/Particles/Fight/griffinMegaShootCharge", skeletonMap["masterHead"].to.position, Quaternion.identity);
		megaAttack.transform.parent = skeletonMap["masterHead"].to;
		megaAttack.transform.localPosition = -8f * Vector3.right;

		legacyAnimation["griffin_003_openMouth"].speed = 1.5f;
		legacyAnimation["griffin_003_openMouth"].normalizedTime = 0f;
		legacyAnimation.Play("griffin_003_openMouth");
	}

	/// <summary>
	/// Standing on a griffin collider in front of the boss (normalized dot above 0.3, within about
	/// 72.5 degrees of its forward axis) starts the mega attack on that collider. Otherwise the ray
	/// starts with chance deltaTime/10 per step: at a 0.02 s step that is 0.002, on average once
	/// every 500 steps, about 10 seconds.
	/// </summary>
	private void Move () {
		Collider c = MasterManager.playerControl.GetLastGroundCollider();
		
		if (c != null && c.name.Contains("collider_griffin")) {
			if (Vector3.Dot((c.transform.position - transform.position).normalized, transform.forward) > 0.3f) {
				SetMegaAttack(c.transform);
				return;
			}
		}

		if (Random.Range(0f, 1f) < Time.deltaTime / 10f) {
			SetRay();
		}
	}

	/// <summary>
	/// Casts from the head along -head.right, which LookAtGoal aligns with the gaze, for up to 200
	/// units. The hit distance, when there is one, sets the beam's x scale and places the impact
	/// particles at its end.
	/// </summary>
	private void Ray () {
		Vector3 dir = head.forward;
		Vector3 rayDir = -head.right;
		RaycastHit hit;
		float length = 200f;
		bool result = Physics.Raycast(head.position, rayDir, out hit, length, Utils.laserMask);

		if (result) {
			length = hit.distance;
		} 

		if (rayParticles != null) {
			rayParticles.transform.position = head.position + rayDir * length;
		}
		
		ray.transform.localScale = new Vector3(length, ray.transform.localScale.y, ray.transform.localScale.z);

		if (myTime > timeStart + rayStateDuration) {
			SetMove();
		}
	}

	/// <summary>
	/// Camera shakes fire at 0, 2, 4, 6 and 8 seconds. Climbing 60 units at the arrival speed of 4
	/// units per second takes 15 seconds, so the boss reaches anchor 0 before the 17-second switch
	/// to anchor 1.
	/// </summary>
	private void Arrival () {
		for (int i = 0; i < 5; i++) {
			if (Utils.HasReachedValue(myTime, myLastTime, timeStart + i * 2f)) {
				MasterManager.mainCameraControl.SetBuzz(transform.position, 60f, 0.3f, 4f, .5f);
			}
		}

		if (myTime > timeStart + 17f) {
			statePos = griffinPositions[1];
			SetMove();
		}
	}

	/// <summary>
	/// For six seconds the charge grows on the head. Its line renderer is switched on in the step
	/// that crosses the six-second mark. After that, the charge is unparented and flies to the
	/// target at 60 units per second, exploding it on arrival within 0.1 units and handing
	/// targeting back to the player.
	/// </summary>
	private void MegaAttack () {
		Debug.Log("mega attack");
		if (Utils.HasReachedValue(myTime, myLastTime, timeStart + 6f)) {
			megaAttack.GetComponent<LineRenderer>().enabled = true;
		}

		if (myTime > timeStart + 6f) {
			Debug.Log("move");
			megaAttack.transform.parent = null;
			megaAttack.transform.position = Vector3.MoveTowards(megaAttack.transform.position, targetGoal.position, 60 * Time.deltaTime);

			if ((megaAttack.transform.position - targetGoal.position).magnitude < 0.1f) {
				ExplodeIsland(targetGoal.gameObject);
				targetGoal = MasterManager.player.transform;
				Destroy(megaAttack);
				SetMove();
			}
		}
	}

	private void ExplodeIsland (int n) {
		ExplodeIsland(islandExplosion[n]);
	}

	private Bounds b;

	/// <summary>
	/// The bounds are cached in b before the object is destroyed; when g is null, the last cached
	/// bounds are reused. Thirty stones, twenty smoke and burst effects and one sound are scattered
	/// at random points inside those bounds. Each stone gets a random scale, slight horizontal
	/// drift, an upward push of up to 10 and random spin.
	/// </summary>
	private void ExplodeIsland (GameObject g) {
		if (g) {
			b = g.GetComponent<Collider>().bounds;
		}

		if (g) {
			Destroy(g);
		}

		int debrisN = 30;

		for (int i = 0; i < debrisN; i++) {
			Vector3 dropPosition = new Vector3(Random.Range(b.min.x, b.max.x), Random.Range(b.min.y, b.max.y), Random.Range(b.min.z, b.max.z));

			GameObject debris = Utils.Instantiate("Prefabs/Items/snowStone", dropPosition, Random.rotation);
			debris.transform.localScale *= Random.Range(1f, 3f);

			Rigidbody r = debris.GetComponent<Rigidbody>();

			Vector2 v = Random.insideUnitCircle;

			r.velocity = new Vector3(v.x, Random.Range(0f, 10f), v.y);
			r.angularVelocity = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), Random.Range(-2f, 2f));
		}

		debrisN = 20;

		for (int i = 0; i < debrisN; i++) {
			Vector3 dropPosition = new Vector3(Random.Range(b.min.x, b.max.x), Random.Range(b.min.y, b.max.y), Random.Range(b.min.z, b.max.z));

			Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/bombSmoke"), dropPosition, Quaternion.identity);
			Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Explosion/explosionBurst"), dropPosition, Quaternion.identity); 	
		}

		Vector3 soundPosition = new Vector3(Random.Range(b.min.x, b.max.x), Random.Range(b.min.y, b.max.y), Random.Range(b.min.z, b.max.z));
		Utils.Instantiate(Resources.Load("Prefabs/Sounds/bombSound"), soundPosition, Quaternion.identity);
	}

	/// <summary>
	/// Expresses the direction to a point 0.5 above the target in body axes and folds targets
	/// behind onto the front with Abs. It then limits the side part to twice, and the vertical part
	/// to ten times, the forward part; e.g. forward 0.2 and right 0.9 becomes right 0.4.
	/// </summary>
	private void LookAtGoal () {
		Vector3 lookAt = (targetGoal.position + Vector3.up * 0.5f - head.transform.position).normalized;

		float forwardDot = Mathf.Abs(Vector3.Dot(lookAt, transform.forward));
		float rightDot = Vector3.Dot(lookAt, transform.right);
		float upDot = Vector3.Dot(lookAt, transform.up);

		float rightMaxDot = 2f;
		float upMaxDot = 10f;	

		rightDot = Mathf.Clamp(rightDot, -forwardDot * rightMaxDot, forwardDot * rightMaxDot);
		upDot = Mathf.Clamp(upDot, -forwardDot * upMaxDot, forwardDot * upMaxDot);

		lookAt = (forwardDot * transform.forward + rightDot * transform.right + upDot * transform.up).normalized;

		// The frame built here makes -head.right equal to f: LookRotation sets right to Cross(-r,
		// u), which works out to -f, so Ray fires along the clamped look direction.
		Vector3 f = lookAt;
		Vector3 r = Vector3.Cross(Vector3.up, f).normalized;
		Vector3 u = Vector3.Cross(f, r).normalized;
		Quaternion rot = Quaternion.LookRotation(u, -r);

		head.transform.rotation = Quaternion.Slerp(head.transform.rotation, rot, Time.deltaTime * 1f);
	}

	/// <summary>
	/// The whole step is skipped while there is no player or the game is paused.
	/// </summary>
	public override void FixedUpdate () {
		base.FixedUpdate();

		if (MasterManager.player == null || MasterManager.playerMasterPause()) {
			return;
		}

		mainColor = Color.Lerp(mainColor, mainColorGoal, Time.deltaTime * 0.5f);
		mat.SetColor("_EmissiveColor", mainColor);

		Vector3 v = MasterManager.player.transform.position - transform.position;

		toPlayerMagnitude = v.magnitude;
		toPlayerH = new Vector3(v.x, 0f, v.z);

		Vector3 w = targetGoal.position - transform.position;
		toTargetMagnitude = w.magnitude;
		toTargetH = new Vector3(w.x, 0f, w.z);

		// Projectiles are scanned only while the boss moves, once it has reached its goal and the
		// player is over 30 units away.
		if (state == State.Move && (transform.position - moveGoal).magnitude < 0.1f) {
			if ((damage.transform.position - MasterManager.player.transform.position).magnitude > 30f) {
				ScanProjectile();
			}
		}

		// Arrival moves at 4 units per second toward moveGoal, and every other state, Fall
		// included, at 10.
		transform.position = Vector3.MoveTowards(transform.position, moveGoal, (state == State.Arrival ? 4f : 10f) * Time.deltaTime);

		if (state != State.Fall) {
			float dot = Vector3.Dot(transform.right, w);
			// Limits turning so the body sweeps at most bodyPerimeterLinerSpeedMax units of arc
			// per step around the target: at 20 units of horizontal distance, 7 / 20 = 0.35
			// radians, about 20 degrees per step.
			float dAngle = bodyPerimeterLinerSpeedMax / toTargetH.magnitude * Mathf.Rad2Deg;
			bodyAngularSpeed = Mathf.MoveTowards(bodyAngularSpeed, Mathf.Sign(dot) * dAngle, 1f);
			float y1 = transform.localRotation.eulerAngles.y + bodyAngularSpeed * Time.deltaTime;

			if (y1 < -180f) {
				y1 += 360f;
			}

			if (y1 > 180f) {
				y1 -= 360f;
			}

			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTargetH), dAngle);
		}

		if (state == State.Ray) {
			Ray();
		} else if (state == State.Move) {
			Move();
		} else if (state == State.Arrival) {
			Arrival();
		} else if (state == State.MegaAttack) {
			MegaAttack();
		}


		// The beam's thickness opens or closes by 0.1 per step, taking ten steps to go between 0
		// and full size.
		float curRayScale = ray.transform.localScale.y;

		if (state == State.Ray) {
			curRayScale = Mathf.MoveTowards(curRayScale, 1f, 0.1f);
		} else {
			curRayScale = Mathf.MoveTowards(curRayScale, 0f, 0.1f);
		}

		ray.transform.localScale = new Vector3(ray.transform.localScale.x, curRayScale, curRayScale);
		SetRayExplosionRate(curRayScale);

		if (state != State.Fall) {
			LookAtGoal();
		}
		// Whatever weight the head bone is given, it decays by 0.01 per step back to 0.
		skeletonMap["masterHead"].weight = Mathf.MoveTowards(skeletonMap["masterHead"].weight, 0f, 0.01f);			

		Debug.Log("head " + skeletonMap["masterHead"].weight);
		// Outside the mega attack, the mouth opens forward when the ray starts from a closed
		// mouth, and plays backward from fully open once the ray has ended.
		if (state != State.MegaAttack) {
			if (state == State.Ray && legacyAnimation["griffin_003_openMouth"].normalizedTime <= 0f) {
				legacyAnimation["griffin_003_openMouth"].speed = 1.5f;
				legacyAnimation["griffin_003_openMouth"].normalizedTime = 0f;
				legacyAnimation.Play("griffin_003_openMouth");
			} else if (state != State.Ray && legacyAnimation["griffin_003_openMouth"].normalizedTime >= 1f) {
				legacyAnimation["griffin_003_openMouth"].speed = -1.5f;
				legacyAnimation["griffin_003_openMouth"].normalizedTime = 1f;
				legacyAnimation.Play("griffin_003_openMouth");
			}
		}

		// Runs last so the copied pose includes this step's animation changes.
		CopySkeletonTransforms();
	}
}

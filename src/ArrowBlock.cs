/*
 * Turret that tracks the player and fires a projectile each time a charge timer passes
 * attackPeriod. Each FixedUpdate exits unless the game is in the Play state. It freezes the charge
 * during cut scenes and restarts it when the line of fire is blocked or the player is too close.
 * It then turns the turret, either by slerping the whole transform or by stepping clamped pitch
 * and yaw on the hRot and vRot children. The charge ratio also scrubs the attached animation, and
 * a full charge spawns an arrow or bomb prefab with smoke and restarts the timer.
 */
using UnityEngine;

public class ArrowBlock : MonoBehaviour
{
	/// <summary>
	/// Maximum raycast length, in world units, for the line-of-sight test in IsPlayerShootable.
	/// </summary>
	public float radius = 10f;
	/// <summary>
	/// Seconds of unbroken charge needed between shots; also the divisor that maps attackTime onto
	/// the animation's normalized time.
	/// </summary>
	public float attackPeriod = 2f;
	
    /// <summary>
    /// Picks the turning mode in FixedUpdate: false slerps the whole transform, true steps the
    /// clamped vRot pitch and hRot yaw angles.
    /// </summary>
    public bool hClamp;
    public bool vClamp;
    
    public Transform shootOrigin;
    
	/// <summary>
	/// Degree limits for the clamped mode: the h pair bounds yaw on hRot, the v pair bounds pitch
	/// on vRot.
	/// </summary>
	public float hClampMin = -180f;
	public float hClampMax = 180f;
	public float vClampMin = -40f;
	public float vClampMax = 40f;

	
	public Projectile.ProjectileType type = Projectile.ProjectileType.Arrow;
    
    
    
    public GameObject smoke;
	public GameObject impact;

	private Transform hRot;
	private Transform vRot;

	private float lastAttackTime = 0f;
	/// <summary>
	/// Seconds charged toward the next shot; set to 0 when blocked or after firing, and to -2
	/// during cut scenes.
	/// </summary>
	private float attackTime = 0f;

	private Animation anim;
	private float lastAnimStart;
	private float animLength;

	/// <summary>
	/// Pitch (x) and yaw (y) in degrees for the clamped mode, kept and added to across frames.
	/// </summary>
	private Vector3 angles = Vector3.zero;
	/// <summary>
	/// Turret's up axis captured in Awake; the player direction is flattened against it so turning
	/// stays in that plane.
	/// </summary>
	private Vector3 upInit = Vector3.up;

	public Color illumColor;
	private Material illumMaterial;

	private new Animation animation;


	void Awake()
	{
		lastAttackTime = Time.time - attackPeriod;
		attackTime = 0f;

		hRot = transform.Find("hRot");
		// vRot falls back to the turret itself, so the firing direction vRot.forward still
		// resolves when no such child exists.
		vRot = transform.Find("hRot/vRot");

		if (vRot == null)
		{
			vRot = transform;
		}
		
		upInit = transform.up;

        if (type == Projectile.ProjectileType.Arrow)
        {
            // Arrow turrets use the second material of the first child mesh as the glowing one;
            // other types use its main material.
            illumMaterial = GetComponentInChildren<MeshRenderer>().materials[1];
        }
        else
        {
            illumMaterial = GetComponentInChildren<MeshRenderer>().material;
        }


		animation = GetComponent<Animation>();
        
	}

	private float GetInactiveDistance()
	{
		// Horizontal distance below which the turret holds still and won't fire: the player
		// controller's radius plus 0.55.
		return MasterManager.playerCharacterController.radius + 0.55f;
	}

	private bool IsPlayerShootable()
	{
		RaycastHit hit;
        Vector3 shootPointPosition = transform.position + 0.5f * transform.up;
        if (shootOrigin != null)
        {
            shootPointPosition = shootOrigin.position;
        }
		Vector3 shootPointToPlayer = MasterManager.player.transform.position - shootPointPosition;
		shootPointToPlayer.Normalize();
		
		// Only counts when the first collider on iaShootMask within radius is on the player layer,
		// so any object in between makes this false.
		bool inView = Physics.Raycast(shootPointPosition, shootPointToPlayer, out hit, radius, Utils.iaShootMask); 
			
		if (inView
		    && hit.collider.gameObject.layer == Utils.playerLayerNumber)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	void FixedUpdate()
	{
		if (MasterManager.player == null)
		{
			return;
		}

		Vector3 arrowBlockToPlayer = MasterManager.player.transform.position - transform.position;

		// Removes the component along upInit, e.g. with upInit = up and offset (3, 2, 4) this
		// leaves (3, 0, 4).
		Vector3 arrowBlockToPlayerHorizontal = arrowBlockToPlayer - Vector3.Dot(upInit, arrowBlockToPlayer) * upInit;

		// distance between arrow block and player
		float dist = arrowBlockToPlayer.magnitude;
		// Flattens against world up rather than upInit; this is the distance used in every
		// inactive-range check.
		float horizontalDist = (arrowBlockToPlayer - arrowBlockToPlayer.y * Vector3.up).magnitude;

		arrowBlockToPlayerHorizontal.Normalize();


		if (GameManager.GetGameState() != GameManager.GameState.Game
		    || GameManager.GetInGameState() != GameManager.InGameState.Play)
		{
			return;
		}




		if (MasterManager.cutSceneManager.IsPlaying())
		{
			// Charging resumes from -2, adding two seconds before the next shot unless blocked
			// sight resets it to 0 first.
			lastAttackTime = Time.time + 2f;
			attackTime = -2f;
			return;
		}


		// Blocked sight or a too-close player restarts the charge every step; the increment below
		// then leaves one step's worth.
		if (!IsPlayerShootable() || horizontalDist <= GetInactiveDistance())
		{
			lastAttackTime = Time.time;
			attackTime = 0f;
		}
		attackTime += Time.deltaTime;

		if (!hClamp) // Rotation by slerp around everything
		{
			// rotate towards player
			var targetRotation = Quaternion.LookRotation(arrowBlockToPlayerHorizontal , upInit);

			// Rotate towards player in a smooth motion
			if (horizontalDist <= GetInactiveDistance())
			{
				targetRotation = transform.rotation;
			}
			// A fixed 0.15 fraction per physics step eases the turn as it nears the target; inside
			// the inactive distance the target is the current rotation, so it holds.
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.15f);
		}
		else
		{
			// Unlike the horizontal vector, this keeps the vertical offset so pitch can follow the
			// player.
			Vector3 player2 = (MasterManager.player.transform.position - transform.position).normalized;

			// Rotation angles
			float x;
			float y;

			// up dot lookat
            if (Vector3.Dot(vRot.transform.up, player2) > 0.05f)
            {
                x = -1f;
            }
            else if (Vector3.Dot(vRot.transform.up, player2) < -0.05f)
            {
                x = 1f;
            }
            else
            {
                x = 0f;
            }
            
            // Pitch rate is the negated dot of vRot's up axis with the player direction, so it
            // turns toward the player and slows to zero as the aim levels.
            x = -Vector3.Dot(vRot.transform.up, player2);

			// right dot lookat
            if (Vector3.Dot(vRot.transform.forward, player2) < 0f)
            {
                if (Vector3.Dot(vRot.transform.right, player2) < 0f)
                {
                    y = -1f;
                }
                else
                {
                    y = 1f;
                }
            }
            else
            {
                y = Vector3.Dot(vRot.transform.right, player2);
            }


			// Speed of animation on each axis
			float RotSpeed = 360f;
			// 360 degrees per second scaled by the rate, e.g. y = 0.5 over a 0.02 s step adds 3.6
			// degrees.
			angles.x += x*RotSpeed*Time.deltaTime;
			angles.y += y*RotSpeed*Time.deltaTime;

			// Clamp angles to given range
			angles.x = Mathf.Clamp(angles.x, vClampMin, vClampMax);
			angles.y = Mathf.Clamp(angles.y, hClampMin, hClampMax);

			vRot.transform.localRotation = Quaternion.Euler(angles.x, 0f, 0f);
			hRot.transform.localRotation = Quaternion.Euler(0f, angles.y, 0f);
		}

		if (animation != null)
		{
			// Scrubs the clip by charge: attackPeriod 2 and attackTime 1 show the halfway pose;
			// negative or overfull charge clamps to the first or last frame.
			animation[animation.clip.name].normalizedTime = Mathf.Clamp(attackTime / attackPeriod, 0f, 1f);
		}

		if (illumMaterial != null)
		{
			illumMaterial.SetColor("_IllumColor", illumColor);
		}

		// Ask for object creation
		if (attackTime > attackPeriod &&
		    horizontalDist > GetInactiveDistance() &&
		    IsPlayerShootable())
		{
			// This fire point offsets along world up rather than the turret's up, unless
			// shootOrigin overrides it.
			Vector3 shootPointPosition = transform.position + 0.5f * Vector3.up;
            if (shootOrigin != null)
            {
                shootPointPosition = shootOrigin.position;
            }
			GameObject projectileGameObject;
            
            if (type == Projectile.ProjectileType.Arrow)
            {
				// Arrows spawn with vRot's aim, bombs with the turret body's rotation; either way
				// the launch velocity comes from vRot.forward.
				projectileGameObject = Utils.Instantiate("Prefabs/Items/arrowRoot", shootPointPosition, vRot.rotation);	
            }
            else
            {
				projectileGameObject = Utils.Instantiate("Prefabs/Items/bomb", shootPointPosition, transform.rotation);
            }

			Projectile projectile = projectileGameObject.GetComponent<Projectile>();
			projectile.range = 10f;
			projectile.origin = gameObject;
			projectile.v0 = 30f * vRot.forward;
            
			// Smoke appears one unit ahead of the fire point along vRot's forward axis.
			Utils.Instantiate(smoke, shootPointPosition + vRot.TransformDirection(Vector3.forward), vRot.rotation);

			lastAttackTime = Time.time;
			// Restarting the charge here allows at most one shot per attackPeriod.
			attackTime = 0f;
		}
	}

}

/*
 * Flies a thrown or shot object, detects what it hits, and applies the result: stopping or
 * bouncing, flipping switches, dealing damage, spawning effects and noise, and exploding for
 * bombs. Start gives the Rigidbody the launch velocity v0. Each FixedUpdate, unless paused or
 * PhysicsOnly, casts a short ray ahead along v0 and passes any hit to CheckCollision; trigger
 * entries take the same route. The enabled state of the first child MeshRenderer is the shared
 * "still live" flag: hiding the renderers makes later raycasts and triggers ignore the projectile.
 * The static Boom applies area damage and can be called without a projectile instance.
 */
using UnityEngine;

public class Projectile : PausableMonoBehaviour
{
    public enum ProjectileType
    {
        Stone,
        Arrow,
        Bomb,
        Fruit,
        MagneticArrow,
        MagneticArrow2,
        PhysicsOnly,
        BlueBomb,
        RobotLaser,
        Unknown,
        Max
    }

    /// <summary>
    /// Launch velocity, also used later as the ray direction and knockback direction; its magnitude
    /// sets how far ahead each raycast reaches, and it is reflected on bounces so it keeps matching
    /// the current heading.
    /// </summary>
    public Vector3 v0; //projectile speed
    /// <summary>
    /// For magnetic arrows, the travelled distance at which the arrow is retired; for other types,
    /// the distance at which gravity starts to fade in.
    /// </summary>
    public float range; //projectile range
    /// <summary>
    /// Hits on this object's own hierarchy are ignored, and a guard origin switches the raycast to
    /// the guard layer mask.
    /// </summary>
    public GameObject origin; //projectile origin
    public ProjectileType type = ProjectileType.Stone; //projectile type

    private Vector3 speed;
    /// <summary>
    /// Accumulated each fixed step from the Rigidbody's current speed while the projectile is live.
    /// </summary>
    private float distance = 0;
    /// <summary>
    /// Element 0 is read as the live flag in FixedUpdate, so the prefab needs at least one
    /// MeshRenderer in its children.
    /// </summary>
    private MeshRenderer[] meshRenderers;
    private SphereCollider sphereCollider;
    private Rigidbody rigidbody;

    public override void Start()
    {
        base.Start();
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        rigidbody = GetComponent<Rigidbody>();
        // Velocity is set only once here; afterwards FixedUpdate only adds gravity force, and v0
        // changes only on a bounce.
        rigidbody.velocity = v0;

        //Destroy projectile after a fixed lenght of time
        sphereCollider = GetComponent<SphereCollider>();
        // The object is removed after 20 s even if it never hits anything.
        Destroy(gameObject, 20f);
    }

    /// <summary>
    /// Shorthand that explodes with the regular bomb visuals and radii.
    /// </summary>
    public static void Boom(Vector3 contactPoint, Vector3 position)
    {
        Boom(contactPoint, position, ProjectileType.Bomb);
    }

    /// <summary>
    /// contactPoint is the centre for effects, damage and switches, while position is the point
    /// knockback pushes away from. BlueBomb uses the blue burst, a 25 echo and a 3 damage radius;
    /// every other type gets the normal burst, a 50 echo and a 5 radius.
    /// </summary>
    public static void Boom(Vector3 contactPoint, Vector3 position, ProjectileType type)
    {
        MasterManager.mainCameraControl.SetBuzz(contactPoint, 20f, 0.3f, 0.5f, .5f);

        string s = "explosionBurst";
        if (type == ProjectileType.BlueBomb)
        {
            s = "blueExplosionBurst";
        }

        GameObject instance = Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/bombSmoke"), contactPoint, Quaternion.identity);
        Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Explosion/" + s), contactPoint, Quaternion.identity);
        Utils.Instantiate(Resources.Load("Prefabs/Sounds/bombSound"), contactPoint, Quaternion.identity);
        // The echo expands up to this radius and alerts any guard it touches.
        instance = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), contactPoint, Quaternion.identity);
        if (type == ProjectileType.BlueBomb)
        {
            instance.GetComponent<SoundEcho>().radius = 25f;
        }
        else
        {
            instance.GetComponent<SoundEcho>().radius = 50f;
        }

        GameObject player;
        float radius = 5f;
        if (type == ProjectileType.BlueBomb)
        {
            radius = 3f;
        }
        Collider[] colliders = Physics.OverlapSphere(contactPoint, radius, Utils.guardMask | Utils.playerMask | Utils.bossMask | Utils.projectileOnlyMask | Utils.defaultLayerMask | Utils.physicsLayerMask);
        // The else-if chain gives each collider at most one effect, with Damageable checked first.
        // A Damageable that has several colliders in range receives one call per collider.
        foreach (Collider a in colliders)
        {
            //Damageables
            if (a.GetComponentInParent<Damageable>() != null)
            {
                Debug.Log("heard by " + a.name);
                instance = a.gameObject;
                // Knockback points from position to the hit object and has length 15; e.g.
                // position at the origin and the object at (3,0,0) gives (15,0,0).
                instance.GetComponentInParent<Damageable>().SetDamage(5f, (instance.transform.position - position).normalized * 15f, -1, "bomb", type, a);
            }

            //Player damage
            else if ((player = Utils.GetPlayer(a.gameObject)) != null)
            {
                player.GetComponent<MainCharacterControl>().Damage(1f, (player.transform.position - position).normalized * 15f, Time.frameCount, "bomb");
            }
            else if (a.name == "damagebomb")
            {
                // Colliders named "damagebomb" pass the hit to the BossDamageable on their nearest
                // "Boss"-tagged ancestor.
                if ((instance = Utils.GetSpecificUpperTaggedObject(a.gameObject, "Boss")) != null)
                {
                    instance.GetComponent<BossDamageable>().Damage(a, a.transform.position, ProjectileType.Bomb);
                }
            }
            else if (a.name == "explosiveFlower")
            {
                a.GetComponentInParent<BombFruit>().Explode();
            }
        }

        //Switch check
        GameObject[] switches = GameObject.FindGameObjectsWithTag("Switch");
        foreach (GameObject a in switches)
        {
            if (Vector3.Distance(contactPoint, a.transform.position) < 7)
            {
                BombSwitch bombSwitch = a.GetComponent<BombSwitch>();
                if (bombSwitch != null)
                {
                    bombSwitch.Switch();
                }
            }
        }
    }

    /// <summary>
    /// Resolves one hit. In order, it decides stop or bounce, works the switch-like objects,
    /// applies per-type effects and damage, then runs the bomb explosion or fruit cure. point and
    /// normal describe the contact, t is the hit transform and c its collider.
    /// </summary>
    private void CheckCollision(Vector3 point, Vector3 normal, Transform t, Collider c)
    {
        Switch s = t.GetComponentInParent<Switch>();
        GameObject b = Utils.GetSpecificUpperTaggedObject(t.gameObject, "Boss");
        // && binds tighter than ||, so this reads: any non-magnetic type, OR a magnetic Switch, OR
        // a Boss part. Magnetic arrows therefore stop only on those two targets.
        if (type != ProjectileType.MagneticArrow && type != ProjectileType.MagneticArrow2 || s != null && s.triggerType == Switch.TriggerType.Magnetic || b != null)
        {
            // Hiding the renderers marks the projectile as spent; colliders are turned off and it
            // is stopped, and the object is removed 10 s later.
            foreach (MeshRenderer a in meshRenderers)
            {
                a.enabled = false;
            }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            {
                p.enableEmission = false;
            }
            foreach (Collider ca in GetComponentsInChildren<Collider>())
            {
                ca.enabled = false;
            }
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            DestroyObject(gameObject, 10);

            //Damages only initial target
            if (b != null)
            {
                // Only the boss part actually struck is damaged, through the collider on t.
                b.GetComponent<BossDamageable>().Damage(t.GetComponent<Collider>(), point, type);
            }
        }
        else if (Utils.GetGuard(t.gameObject) == null)
        {
            // The arrow is snapped to the contact point and its velocity is mirrored about the
            // normal; e.g. velocity (0,0,-10) against normal (0,0,1) becomes (0,0,10). v0 is
            // mirrored the same way so the next raycast looks along the new path.
            transform.position = point;
            rigidbody.velocity = Vector3.Reflect(GetComponent<Rigidbody>().velocity, normal); //bouncing
            v0 = Vector3.Reflect(v0, normal);
            transform.rotation = Quaternion.LookRotation(GetComponent<Rigidbody>().velocity);
        }

        //Contact with switches
        CoconutGenerator cg = t.GetComponentInParent<CoconutGenerator>();
        WeightSwitch ws;
        if (s != null)
        {
            Debug.Log("!Switch!");
            s = t.GetComponentInParent<Switch>();
            // Normal and LeverArm switches react only to non-magnetic projectiles, only when they
            // have no key, and only when IsSwitchable allows it.
            if (s.triggerType == Switch.TriggerType.Normal || s.triggerType == Switch.TriggerType.LeverArm)
            {
                if (s.key == string.Empty && type != ProjectileType.MagneticArrow && type != ProjectileType.MagneticArrow2)
                {
                    if (s.IsSwitchable())
                    {
                        s.Switch();
                    }
                }
            }
            // Magnetic switches react only to magnetic arrows, and Arrow switches only to the
            // plain Arrow type.
            if (s.triggerType == Switch.TriggerType.Magnetic)
            {
                if (type == ProjectileType.MagneticArrow || type == ProjectileType.MagneticArrow2)
                {
                    Debug.Log("Arrow Switch!");
                    s.Switch();
                }
            }
            if (s.triggerType == Switch.TriggerType.Arrow && type == ProjectileType.Arrow)
            {
                s.Switch();
            }
        }
        else if ((ws = t.GetComponentInParent<WeightSwitch>()) != null)
        {
            //Weight switch
            Debug.Log("!Switch!");
            if (type == ProjectileType.Arrow)
            {
                Debug.Log("Arrow Weight Switch!");
                ws.Trigger(1);
            }
        }
        else if (cg != null && type != ProjectileType.MagneticArrow && type != ProjectileType.MagneticArrow2)
        {
            //coconut generator
            cg.Damage();
        }

        //SFX
        if (t.CompareTag("Water"))
        {
            Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), point, Quaternion.identity);
            Utils.Instantiate(Resources.Load("Prefabs/Effects/waterSplash"), point, Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f));

            //sound
            if (type == ProjectileType.Bomb)
            {
                Utils.Instantiate("Prefabs/Effects/Particles/Water/hugeWaterSplashDroplets", point, Quaternion.identity);
            }
            else if (type != ProjectileType.RobotLaser)
            {
                Utils.Instantiate(Resources.Load("Prefabs/Utils/lightWaterSplashSound"), point, Quaternion.identity);
            }

            // Echo radius is 25 for stones and 10 for arrows and lasers; other types keep the
            // radius the prefab gives.
            GameObject instance = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), point, Quaternion.identity);
            if (type == ProjectileType.Stone)
            {
                instance.GetComponent<SoundEcho>().radius = 25f;
            }
            else if (type == ProjectileType.Arrow || type == ProjectileType.RobotLaser)
            {
                instance.GetComponent<SoundEcho>().radius = 10f;
            }

            if (type == ProjectileType.RobotLaser)
            {
                Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Explosion/robotLaserExplosion"), point, Quaternion.identity);
            }
        }
        else if (type == ProjectileType.Stone)
        {
            Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/slingStoneBreak"), point, Quaternion.identity);
            GameObject instance = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), point, Quaternion.identity);
            instance.GetComponent<SoundEcho>().radius = 25f;
            // A stone deals 1 damage with a knockback of length 3 along its launch direction.
            Damageable d = t.gameObject.GetComponentInParent<Damageable>();
            if (d != null)
            {
                d.SetDamage(1f, v0.normalized * 3f, -1, "stone", type, c);
            }
        }
        else if (type == ProjectileType.Arrow)
        {
            Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/zenSmoke"), point, Quaternion.identity);
            Utils.Instantiate(Resources.Load("Prefabs/Utils/punchSound"), point, Quaternion.identity);
            GameObject instance = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), point, Quaternion.identity);
            instance.GetComponent<SoundEcho>().radius = 10f;
            // An arrow can hit both a Damageable (3 damage) and a player (1 damage), since the two
            // checks are independent.
            Damageable d = t.gameObject.GetComponentInParent<Damageable>();
            if (d != null)
            {
                d.SetDamage(3f, v0.normalized * 7f, -1, "arrow", type, c);
            }
            if ((instance = Utils.GetPlayer(t.gameObject)) != null)
            {
                instance.GetComponent<MainCharacterControl>().Damage(1f, v0.normalized * 7f, -1, "arrow");
            }
        }
        else if (type == ProjectileType.RobotLaser)
        {
            Debug.Log("robot laser contact");
            Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Explosion/robotLaserExplosion"), point, Quaternion.identity);
            GameObject instance = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), point, Quaternion.identity);
            instance.GetComponent<SoundEcho>().radius = 10f;
            Damageable d = t.gameObject.GetComponentInParent<Damageable>();
            if (d != null)
            {
                d.SetDamage(3f, v0.normalized * 7f, -1, "robotLaser", type, c);
            }
            if ((instance = Utils.GetPlayer(t.gameObject)) != null)
            {
                instance.GetComponent<MainCharacterControl>().Damage(1f, v0.normalized * 7f, -1, "robotLaser");
            }
        }
        else if (type == ProjectileType.MagneticArrow || type == ProjectileType.MagneticArrow2)
        {
            // Magnetic arrows hurt a player first; otherwise a guard, through the Damageable on
            // the guard object; otherwise any Damageable ancestor. Guards and Damageables take 5
            // damage, and the label names the arrow variant.
            Damageable d = t.gameObject.GetComponentInParent<Damageable>();
            GameObject instance;
            if ((instance = Utils.GetPlayer(t.gameObject)) != null)
            {
                instance.GetComponent<MainCharacterControl>().Damage(1f, v0.normalized * 7f, -1, "magneticArrow");
            }
            else if ((instance = Utils.GetGuard(t.gameObject)) != null)
            {
                instance.GetComponent<Damageable>().SetDamage(5f, v0.normalized * 7f, -1, "magneticArrow", type, c);
            }
            else if (d != null)
            {
                d.SetDamage(5f, v0.normalized * 7f, -1, (type == ProjectileType.MagneticArrow) ? "magneticArrow" : "magneticArrow2", type, c);
            }
        }

        if (type == ProjectileType.Bomb)
        {
            // The explosion centres on the contact point and pushes away from the projectile's own
            // position.
            Boom(point, transform.position);
        }
        else if (type == ProjectileType.Fruit)
        {
            Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/bombSmoke"), point, Quaternion.identity);
            GameObject instance = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), point, Quaternion.identity);
            instance.GetComponent<SoundEcho>().radius = 10f;

            //Cure illness
            GameObject a;
            // Fruit cures the nearest "Animal"-tagged ancestor and adds its reward to the saved
            // money. The "#" format writes no digits for 0, so a reward of 15 shows " +15", -5
            // shows " -5", and 0 shows only a space.
            if ((a = Utils.GetSpecificUpperTaggedObject(t.gameObject, "Animal")) != null)
            {
                a.GetComponent<IllAnimal>().SetCured();
                int rew = a.GetComponent<IllAnimal>().reward;
                SavedGame.Get().hero.money += rew;
                NotificationManager.Get().AddNotif( MasterManager.Get().globalLocalization.GetLine("money") + ((rew > 0 ) ? " +" : " ") + rew.ToString("#") );
            }
        }
    }

    public override void FixedUpdate()
    {
        // Pause state is passed on every step before the early return, so the pausable base sees
        // both entering and leaving a pause.
        CheckPause(MasterManager.playerMasterPause());
        if (MasterManager.playerMasterPause())
            return;

        // PhysicsOnly projectiles skip raycasts and distance tracking and rely on OnCollisionEnter
        // alone.
        if (type == ProjectileType.PhysicsOnly)
        {
            return; //not manual handling
        }

        //Check collisions
        RaycastHit hit;
        // d is the distance covered in one step at launch speed (Time.deltaTime equals the fixed
        // step here). The ray starts 0.2 behind and spans 2d + 0.2, so it reaches one full step
        // ahead; e.g. |v0| = 30 and a 0.02 s step give d = 0.6, a 1.4-long ray and 1.2 of
        // lookahead.
        float d = v0.magnitude * Time.deltaTime;
        LayerMask layerMask = Utils.projectileTargetMask;
        if (origin != null && Utils.GetGuard(origin))
        {
            layerMask = Utils.projectileTargetFromGuardMask;
        }
        Debug.DrawRay(transform.position - v0.normalized * 0.2f, v0.normalized * (2f * d + 0.2f), Color.red);
        // Spent projectiles no longer raycast, so one that has stopped cannot hit again.
        if (meshRenderers[0].enabled && Physics.Raycast(transform.position - v0.normalized * 0.2f, v0, out hit, 2f * d + 0.2f, layerMask))
        {
            if (origin == null || !hit.transform.IsChildOf(origin.transform))
            {
                CheckCollision(hit.point, hit.normal, hit.collider.transform, hit.collider);
            }
        }

        //Clear distance covered
        if (meshRenderers[0].enabled)
        {
            // Magnetic arrows fly without gravity; once distance exceeds range they are hidden and
            // left behind a 10-radius echo, and the object is removed 10 s later.
            if (type == ProjectileType.MagneticArrow || type == ProjectileType.MagneticArrow2)
            {
                distance += GetComponent<Rigidbody>().velocity.magnitude * Time.deltaTime;
                if (distance > range)
                {
                    foreach (MeshRenderer a in meshRenderers)
                    {
                        a.enabled = false;
                    }
                    foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
                    {
                        p.enableEmission = false;
                    }
                    DestroyObject(gameObject, 10);
                    GameObject instance;
                    (instance = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position, Quaternion.identity)).GetComponent<SoundEcho>().radius = 10f;
                    instance.tag = "Untagged";
                }
            }
            else
            {
                //Gravity
                float maxDistance = 20f;
                // The gravity scale ramps from 0 to 1 as distance goes from range to range + 20;
                // e.g. range 30 and distance 40 give (40 - 30) / 20 = 0.5 of gravity, and anything
                // below range flies straight.
                GetComponent<Rigidbody>().AddForce(Physics.gravity * Mathf.Clamp((distance - range) / maxDistance, 0f, 1f));
                distance += GetComponent<Rigidbody>().velocity.magnitude * Time.deltaTime;
            }
        }
    }

    private void OnTriggerEnter(Collider c)
    {
        // Triggers can fire before Start has filled meshRenderers, hence the null check; magnetic
        // and PhysicsOnly types ignore triggers.
        if (meshRenderers == null || type == ProjectileType.MagneticArrow || type == ProjectileType.MagneticArrow2 || type == ProjectileType.PhysicsOnly)
        {
            return;
        }

        //Collision check
        if (((1 << c.gameObject.layer) & Utils.projectileTargetMask)!=0)
        {
            if (meshRenderers[0].enabled)
            {
                if (origin == null || !c.transform.IsChildOf(origin.transform))
                {
                    Debug.Log("From trigger");
                    // Triggers give no contact data, so the projectile's position and reversed
                    // forward direction stand in for the hit point and normal.
                    CheckCollision(transform.position, -transform.forward, c.transform, c);
                }
            }
        }
    }

    private void OnTriggerStay(Collider c)
    {
    }

    private void OnCollisionEnter(Collision c)
    {
        // Any solid collision except one with a coconut generator hides the projectile and removes
        // it after 0.2 s.
        if (meshRenderers != null && c.collider.GetComponentInParent<CoconutGenerator>() == null)
        {
            foreach (MeshRenderer a in meshRenderers)
            {
                if (a != null)
                {
                    a.enabled = false;
                }
            }
            Destroy(gameObject, 0.2f);
            Debug.Log("Kill physics projectile");
        }
    }
}

/*
 * A laser whose colliders, mesh and particles are on while state is 0 and off otherwise, with
 * state copied from isPowered on each trigger. Init gathers the child colliders, mesh renderer and
 * particle system, and ManageAnimations toggles nothing unless at least two colliders were found.
 * In raycast mode Update stretches the child named laser forward to the first hit on the laser
 * mask, up to 250 units. Damageables and the hero collider that touch the beam take damage and are
 * pushed out to the side they are on.
 */
using UnityEngine;

public class Laser : Mechanics
{
    [HideInInspector] public LineRenderer lr;
    public MeshRenderer mr;
    public ParticleSystem ps;
    public Collider[] b;
    float maxDistance = 250;
    Transform laser;
    public bool raycast;

    public void Init(string color)
    {
        if (!raycast)
            gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x, 0.5f, 0.5f);
        b = GetComponentsInChildren<Collider>();
        mr = GetComponentInChildren<MeshRenderer>();
        ps = GetComponentInChildren<ParticleSystem>();
    }

    void Start()
    {
        laser = transform.Find("laser");
    }

    protected override void UpdateInternState(int triggerValue)
    {
        state = isPowered;
    }

    protected override void ManageAnimations(string origin)
    {
        Debug.Log(Utils.GetFullName(gameObject) + " " + b.Length);

        if(b != null && b.Length >= 2)
        {
            b[0].enabled = (state == 0);
            // The second collider, the damage one, follows the first, and the mesh follows as
            // well.
            b[1].enabled = b[0].enabled; // Collider for damage
            if (mr != null) mr.enabled = b[0].enabled;
            
            // Particle flow is 10 per second while the laser is active and 0 otherwise.
            if (ps != null) ps.emissionRate = (b[0].enabled) ? 10 : 0;

            Debug.Log("state " + state);
        }

    }

    void OnTriggerEnter(Collider c)
    {
        Damageable d = c.gameObject.GetComponentInParent<Damageable>();

        if (d == null && c.name != "heroCollider")
            return;

        // The push axis is forward, or right in raycast mode.
        Vector3 normal = transform.forward;

        if (raycast)
            normal = transform.right;

        float direction = Vector3.Dot((c.transform.position - laser.transform.position).normalized , normal);

        // Only the sign of the dot product is kept, so the push is always 5 units along the axis,
        // toward whichever side the target is on.
        direction = (direction > 0) ? 1 : -1;

        if (c.name == "heroCollider")
        {
            // The player takes 1 damage, while other Damageables take 2 below.
            MasterManager.playerControl.Damage(1, normal * direction * 5f, Time.renderedFrameCount, "laser");
        }
        else
        {
            d.SetDamage(2, normal * direction * 5f, Time.renderedFrameCount, "laser", Projectile.ProjectileType.Unknown);
        }
    }

    void Update()
    {
        if (!raycast)
            return;

        RaycastHit hit;
        bool b = Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, Utils.laserMask);

        if (b)
        {
            float dist = (hit.point - transform.position).magnitude;
            // Scale x is the hit distance and position z is half of it, so a hit 40 units away
            // gives scale 40 centred at z 20.
            laser.transform.localScale = new Vector3(dist, 0.5f, 0.5f);
            laser.transform.localPosition = new Vector3(0f, 0f, dist / 2f);
        }
        else
        {
            laser.transform.localScale = new Vector3(maxDistance, 0.5f, 0.5f);
            laser.transform.localPosition = new Vector3(0f, 0f, maxDistance / 2f);
        }
    }
}

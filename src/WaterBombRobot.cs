/*
 * Enemy that falls under gravity until it drops below y = 0, then chases the player along the
 * ground. It explodes on its first accepted hit or on touching anything whose collider name lacks
 * Ship. FixedUpdate runs the current state only while the player exists and dangers are allowed,
 * and otherwise zeroes the velocity. A hit spends all remaining life at once, spawns feedback
 * effects and calls Boom, which fires the projectile explosion and destroys the object.
 */
using UnityEngine;

public class WaterBombRobot : Damageable
{
    void Start()
    {
        // Cached here because Fall, Chase and FixedUpdate all set its velocity.
        rigidbody = GetComponent<Rigidbody>();
    }


    Rigidbody rigidbody;

    void Fall()
    {
        // Gravity is added to the stored velocity each physics step. Starting from zero with
        // default gravity, the robot falls at about 9.81 units per second after one second.
        moveDirection += Time.deltaTime * Physics.gravity;
        rigidbody.velocity = moveDirection;
        // Crossing below y = 0 switches to Chase and enables every child particle system,
        // including inactive ones.
        if (transform.position.y < 0)
        {
            state = State.Chase;
            ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < pss.Length; i++)
            {
                pss[i].gameObject.SetActive(true);
            }
        }
    }

    void Chase()
    {
        Vector3 towards = MasterManager.player.transform.position - transform.position;
        float angularSpeed = 50;
        float speed = 20;

        // If the player is behind or level with the robot (dot ≤ 0), it always turns one way at 50
        // degrees per second. If the player is ahead but more than about 11 degrees off (dot ≤
        // 0.98), it turns toward the player's side. Otherwise it keeps its heading.
        if (Vector3.Dot(towards.normalized, transform.forward) <= 0)
        {
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y + angularSpeed * Time.deltaTime, 0);
        }
        else if (Vector3.Dot(towards.normalized, transform.forward) <= 0.98f)
        {
            if (Vector3.Dot(towards.normalized, transform.right) >= 0)
            {
                transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y + angularSpeed * Time.deltaTime, 0);
            }
            else
            {
                transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y - angularSpeed * Time.deltaTime, 0);
            }
        }
        // Drives forward at 20 while the vertical term removes 10% of the current height each
        // step. At y = 2 that step moves it 0.2 down, pulling it back toward y = 0.
        rigidbody.velocity = transform.forward * speed - transform.position.y * 0.1f * Vector3.up / Time.deltaTime;
    }

    Vector3 moveDirection = Vector3.zero;

    void FixedUpdate()
    {
        if (!MasterManager.player)
        {
            return;
        }

        // Freezes the robot in place while dangers are disabled, without changing its state.
        if (MasterManager.CanDangersBeActive() == false)
        {
            rigidbody.velocity = Vector3.zero;
            return;
        }

        if (state == State.Fall)
        {
            Fall();
        }
        else if (state == State.Chase)
        {
            Chase();
        }


    }


    enum State
    {
       Fall,
       Chase,
       Die
    };


    /// <summary>
    /// Defaults to Fall, the first enum value, so every robot starts by dropping.
    /// </summary>
    State state;
    float life = 5;
    float lifeMax = 5;
    int lastHitNumber;

    public override void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t, Collider c)
    {
        if (life <= 0)
        {
            return;
        }
        // Repeated calls carrying the same hit number count once, while -1 always counts as a new
        // hit.
        if (hit != lastHitNumber || hit == -1)
        {
            lastHitNumber = hit;
            MasterManager.mainCameraControl.SetBuzz(transform.position, 5, 0.2f, 0.25f, 0.25f);
            GameObject g;
			g = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"),transform.position+Vector3.up,Quaternion.identity);
            g.GetComponent<SoundEcho>().radius = 5;
            g.GetComponent<SoundEcho>().unscaledTime = true;
			Utils.Instantiate("Prefabs/Effects/Particles/hitBurst",transform.position+Vector3.up,Quaternion.identity);
            // Incoming damage is replaced by the remaining life, so one accepted hit always takes
            // life from 5 to 0.
            d = life;
            life -= d;
            // Destroy takes effect after the current frame, so the effects below still spawn.
            Boom();
            // One star is spawned per life point lost. With life at 0, v runs 0..4 against lifeMax
            // 5: v = 0 is red, v = 2 lies 80% of the way from red to yellow, and v = 3 lies 20% of
            // the way from yellow to green.
            for (int i = 0; i < d; i++)
            {
                g = Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/starParticle"), transform.position + 2 * Vector3.up, Quaternion.identity);
                ParticleSystem particleSystem = g.GetComponent<ParticleSystem>();
                float v = life + i;
                particleSystem.startColor = v > lifeMax / 2 ?
                                            Color.Lerp(Color.yellow, Color.green, (v / lifeMax - 0.5f) * 2) :
                                            Color.Lerp(Color.red, Color.yellow, (v / lifeMax) * 2);
            }
            Utils.Instantiate(Resources.Load("Prefabs/Utils/megaHitSound"),transform.position+Vector3.up,Quaternion.identity);

        }
    }

    bool boomed;

    /// <summary>
    /// Fires the projectile explosion one unit above the robot, then destroys it.
    /// </summary>
    void Boom()
    {
        // Once only: another contact or hit may come before the object is destroyed.
        if (boomed) return;
        boomed = true;
        Vector3 pos = transform.position;
        Projectile.Boom(pos + Vector3.up, pos + Vector3.up);
        Destroy(gameObject);
    }



    void OnCollisionEnter(Collision c)
    {
        Debug.Log("collision " + Utils.GetFullName(c.gameObject));
        // Any collider whose name lacks Ship sets off the explosion; contact with a collider named
        // with Ship does not.
        if (!c.collider.name.Contains("Ship"))
        {
            Boom();
        }
    }
}

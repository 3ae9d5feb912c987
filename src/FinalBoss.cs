/*
 * Runs a boss enemy as a state machine ticked from FixedUpdate. Each physics step measures the
 * horizontal offset and distance to the player, derives a life tier from remaining life, then runs
 * the handler for the current state. Set* methods switch state, stamp timeStart with myTime, and
 * swap animation, speech and shield scale; handlers compare myTime with timeStart to time their
 * single spawns and their exit to the next state. SetDamage, called from outside, lowers life and
 * a KO counter, leading to Stunned then MegaAttack, or to Fall at zero life and then the griffin
 * sequence.
 */
using Pathfinding;
using UnityEngine;
 
public class FinalBoss : Damageable {
    public enum State {
        Idle,
        Shoot,
        Stunned,
        MegaAttack,
        DirectionalAttack,
        Move,
        Griffin,
        Fall
    };

    public int lifeMax = 60;
    public int damageToKOMax = 3;
    public float stunDelay = 4f;
    public float megaAttackDuration = 3f;

    /// <summary>
    /// Holds Idle, the enum's first value, until Start calls SetShoot.
    /// </summary>
    private FinalBoss.State state;
    private int life = 20;
    private int damageToKO;
    private Vector3 moveGoal;
    private Vector3 moveDirection;
    private Vector3 toPlayer;
    private Vector3 toPlayerH;
    private float toPlayerMagnitude;
    private float timeStart;
    /// <summary>
    /// Eased toward windMoveWeight while moving and toward 0 otherwise, at 2 per second; sent as
    /// the w component of the material's _GlobalWind.
    /// </summary>
    private float windFactor;

    private Material m;
    private Vector3 initPos;
    private Speaker speaker;
    private GameObject shield;
    private int lastHitNumber;
    private float lastTimeHit;
    private Rigidbody rigidbody;
    private Material mat;

    public float windMoveAmplitude = 0.02f;
    public float windMoveWeight = 1.0f;
    public float zoneRadius = 20;
    public float projectileScanSphereRadius = 5;

    public float projectileAvoidCorridorRadius = 2;
    public float projectileAvoidMoveLength = 3;

    private float directionalAttackDuration = 3;

    public float delaySpawnArrowShoot = 1;
    public float delaySpawnMegaAttack = 1.5f;
    public float delayDirectionalAttack = 1.5f;

    /// <summary>
    /// Knockback is applied before any rejection check, so even ignored hits push the boss.
    /// </summary>
    public override void SetDamage (float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType type, Collider c)
    {
        Debug.Log("Boss Damage from " + origin);
        // Halves the incoming horizontal speed and adds a fixed upward pop of 1; the rigidbody
        // check matters once SetGriffin has destroyed it.
        if (rigidbody) rigidbody.velocity = new Vector3(speed.x / 2, 1, speed.z / 2);

        if(state == State.MegaAttack || state == State.Griffin || state == State.Fall || state == State.DirectionalAttack || (c != null && c.name.Contains("Shield")))
            return;
        // A repeated hit id is dropped unless it is -1, and so is any hit within 1 second of the
        // last accepted one.
        if ((hit == lastHitNumber && hit != -1) || Time.time < lastTimeHit + 1)
            return;
        lastHitNumber = hit;
        lastTimeHit = Time.time;
        // Hits taken while stunned lower life but do not build toward another stun.
        if (state != State.Stunned)
            damageToKO += (int)d;
        // Damage is truncated to int, so d = 1.9 costs 1 life.
        life -= (int)d;
        StartCoroutine(MaterialRim(m, 2, 1, 0.2f));
        Utils.Instantiate(Resources.Load("Prefabs/Utils/megaHitSound"), transform.position + Vector3.up, Quaternion.identity);
        legacyAnimation.CrossFade("finalBoss_005_damage");
        // One star per damage point, coloured by the life each point maps to. With lifeMax 60 and
        // life 50 after the hit, deltaLife 50 is above 30, giving Lerp(yellow, green, (50/60 -
        // 0.5) * 2 ≈ 0.67); below half, it runs from red to yellow.
        for(int i = 0; i < d; ++i)
        {
            GameObject go = Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/starParticle"), transform.position + 2 * Vector3.up, Quaternion.identity);
            ParticleSystem parts = go.GetComponent<ParticleSystem>();
            float deltaLife = life + i;
            parts.startColor = deltaLife > lifeMax / 2 ? Color.Lerp(Color.yellow, Color.green, ((deltaLife / lifeMax) - 0.5f) * 2f) : Color.Lerp(Color.red, Color.yellow, (deltaLife / lifeMax) * 2f);
        }
        // Death is checked first, so a killing blow never stuns.
        if (life <= 0) {
            SetFall();
        } else if (damageToKO >= damageToKOMax) {
            damageToKO = 0;
            SetStunned();
        }
    }

    public override void Start()
    {
        base.Start();
        life = lifeMax;
        damageToKO = 0; 
        m = GetComponentInChildren<MeshRenderer>().material;
        speaker = GetComponent<Speaker>();
        // The spawn point is the centre of the zone that random moves and dodges stay within.
        initPos = transform.position;
        shield = transform.Find("finalBossShield").gameObject;
        rigidbody = GetComponent<Rigidbody>();
        legacyAnimation["finalBoss_002_arrowShoot"].speed = 1.5f;
        legacyAnimation["finalBoss_003_zoneAttack"].speed = 1;
        legacyAnimation["finalBoss_004_fall"].speed = 0.5f;

        // The fight opens with a volley rather than Idle.
        SetShoot();
    }
    public GameObject griffinResource;
    private GameObject griffin;
    private Transform griffinFinalBossHeadPos;
    /// <summary>
    /// Tier 0, 1 or 2, recomputed from life every FixedUpdate; it shortens Idle's wait and widens
    /// Shoot's spread.
    /// </summary>
    private int lifeState;

    private void SetGriffin() {
        // Guards against spawning a second griffin.
        if (state == State.Griffin)
            return;
        state = State.Griffin;
        timeStart = myTime;
        Utils.Instantiate("Prefabs/Utils/finalBossGriffinArrival", transform.position, Quaternion.identity);
        griffin = Utils.Instantiate(griffinResource, initPos, transform.rotation);
        griffinFinalBossHeadPos = griffin.transform.Find("griffin/Armature/root/masterHead/head/finalBossPos");
        // The griffin is spawned at initPos so that its root-to-head-marker offset can be read,
        // then shifted so the marker sits on the boss, 42 units lower; Griffin() then makes the
        // boss follow that marker.
        griffin.transform.position = transform.position + (griffin.transform.position - griffinFinalBossHeadPos.position) - 42f * Vector3.up;
        legacyAnimation.CrossFade("finalBoss_001_idle");
        shield.transform.localScale = Vector3.one;
        // With the rigidbody gone, Griffin() can drive the transform directly.
        Destroy(rigidbody);
        Destroy(GameObject.Find("magneticDome_collider_noclimb"));


    }

    private void SetIdle()
    {
        state = State.Idle;
        timeStart = myTime;
        legacyAnimation.CrossFade("finalBoss_001_idle");
    }

    private void SetFall()
    {
        state = State.Fall;
        timeStart = myTime;
        legacyAnimation.CrossFade("finalBoss_004_fall");
    }

    private void SetShoot()
    {
        state = State.Shoot;
        timeStart = myTime;
        speaker.ReplaceSentence("Shoot !", Color.grey);
        legacyAnimation.CrossFade("finalBoss_002_arrowShoot");
        shield.transform.localScale = Vector3.zero;
    }

    private void SetStunned()
    {
        state = State.Stunned;
        timeStart = myTime;
        speaker.ReplaceSentence("Stunned !", Color.grey);
        legacyAnimation.CrossFade("finalBoss_001_idle");
        shield.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Picks a random point within zoneRadius of initPos and capsule-casts the boss's body (radius
    /// 0.2, 1.5 tall) toward it. If anything is hit, the goal stays at the current position, so
    /// moveDirection becomes forward, Move sees a dot product of 0 and drops straight back to Idle.
    /// </summary>
    private void SetMove()
    {
        moveGoal = transform.position;
        // insideUnitCircle's second axis lands in v.y, which is then mapped onto world z.
        Vector3 v = Random.insideUnitCircle * zoneRadius;
        Vector3 p = initPos + new Vector3(v.x, 0, v.y);
        RaycastHit[] hits = Physics.CapsuleCastAll(transform.position + 0.21f * Vector3.up,  transform.position + (0.21f + 1.5f) * Vector3.up, 0.2f, p - transform.position, (p - transform.position).magnitude, Utils.iaContactAwareMoveMask);
        Debug.DrawLine(transform.position + Vector3.up, p + Vector3.up, hits.Length == 0 ? Color.green : Color.red, 10);
        for(int i = 0; i < hits.Length; ++i){
            Debug.Log("" + Time.time + " move coll " + Utils.GetFullName(hits[i].collider.gameObject));
        }
        if(hits.Length == 0)
            moveGoal = p;
        SetMove(moveGoal);
        shield.transform.localScale = Vector3.zero;
    }

    private void SetMove(Vector3 goal)
    {
        state = State.Move;
        timeStart = myTime;
        moveGoal = goal;
        // The forward fallback avoids normalizing a zero vector when the goal is the current
        // position.
        moveDirection = moveGoal != transform.position ? (moveGoal - transform.position).normalized : transform.forward;
        legacyAnimation.CrossFade("finalBoss_001_idle");
        speaker.ReplaceSentence("Move !", Color.grey);
        Utils.Instantiate("Prefabs/Effects/Particles/snowMoveExplosion", transform.position, Quaternion.identity);
    }

    private void SetMegaAttack()
    {
        state = State.MegaAttack;
        timeStart = myTime;
        speaker.ReplaceSentence("Mega Attack !", Color.grey);
        legacyAnimation.CrossFade("finalBoss_003_zoneAttack");
        shield.transform.localScale = Vector3.one;
    }

    private Vector3 directionalAttackDirection;
    private Vector3 directionalAttackPosition;

    private void SetDirectionalAttack()
    {
        state = State.DirectionalAttack;
        timeStart = myTime;
        speaker.ReplaceSentence("DirectionalAttack!", Color.grey);
        directionalAttackPosition = transform.position;
        // The aim is frozen here, so the bomb line does not follow the player afterwards.
        directionalAttackDirection = toPlayerH;
        
        legacyAnimation.CrossFade("finalBoss_003_zoneAttack");
        shield.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The branches are chained, so each random roll is reached only when the earlier ones fail.
    /// With Time.deltaTime at the fixed step, a chance of deltaTime / 3 per step gives about one
    /// move every 3 seconds.
    /// </summary>
    private void Idle()
    {
        ScanProjectile();
        float t=2;
        if (lifeState == 1)
            t = 1.66f;
        if (lifeState == 2)
            t = 1.16f;

        // The wait before shooting drops from 2 to 1.66 to 1.16 seconds as the tier rises, and the
        // boss shoots only if the player is within 20.
        if (myTime > timeStart + t && toPlayerMagnitude < 20) {
            SetShoot();
        } else if (Random.Range(0f, 1f) < Time.deltaTime / 3) {
            SetMove();
        } else if (Random.Range(0f, 1f) < Time.deltaTime / 10) {
            SetMegaAttack();
        } else if (Random.Range(0f, 1f) < Time.deltaTime / 10) {
        // Above half life, a successful roll does nothing this step.
        if (life <= 0.5f * lifeMax) 
            SetDirectionalAttack();
        }
    }

    private void Fall() {
        // HasReachedValue against myLastTime is used as a one-step trigger, so the line is spoken
        // once.
        if (Utils.HasReachedValue(myTime, myLastTime, timeStart + 5)) {
            speaker.ReplaceSentence("You'll never take my daughter...");
        }
        // After 10 seconds in Fall, the boss is handed over to the griffin.
        if (myTime > timeStart + 10) {
            SetGriffin();
        }
    }

    private void Griffin() {
        // Follows the griffin's head marker but is clamped so it never goes below the starting
        // height.
        if (griffinFinalBossHeadPos.position.y < initPos.y) {
            transform.position = new Vector3(griffinFinalBossHeadPos.position.x, initPos.y, griffinFinalBossHeadPos.position.z);
        } else {
            transform.position = griffinFinalBossHeadPos.position;
        }
        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
    }

    /// <summary>
    /// Returns the horizontal distance from the point from to the line through to along
    /// toDirection. For from at the origin, to at (0,0,10) and direction (0,0,-1), depth is -10 and
    /// the result is 0, so the projectile is heading straight at it; with direction (1,0,0), the
    /// result is 10.
    /// </summary>
    private float OrthoHDistance(Vector3 from, Vector3 to, Vector3 toDirection) {
        Vector3 fromTo = to - from;
        Vector3 fromToH = fromTo - fromTo.y * Vector3.up;
        Vector3 toDirectionH = toDirection - toDirection.y * Vector3.up;

        float depth = Vector3.Dot(fromTo, toDirectionH.normalized);
        return (fromToH - depth * toDirectionH.normalized).magnitude;
    }

    /// <summary>
    /// Tries up to 5 random points projectileAvoidMoveLength away. A point is kept only if it is
    /// inside the zone, outside the projectile's corridor and reachable without a capsule hit. If
    /// all fail, the state is left unchanged.
    /// </summary>
    private void AvoidProjectile(Projectile p) {
        Debug.Log("Avoid! " + Time.time);
        speaker.ReplaceSentence("Too Slow, I can see this coming !");         
        Vector3 newGoal;
        bool esc = false;
        int iter = 0;
        do {
            Vector2 direction = Random.insideUnitCircle.normalized * projectileAvoidMoveLength;
            newGoal = transform.position + new Vector3(direction.x, 0, direction.y);
            esc = (newGoal - initPos).magnitude < zoneRadius && OrthoHDistance(newGoal, p.transform.position, p.v0) > projectileAvoidCorridorRadius;
            if (esc)
                esc = esc && !Physics.CapsuleCast(transform.position + 0.2f * Vector3.up,  transform.position + (0.2f + 1.5f) * Vector3.up, 0.2f, newGoal - transform.position, (newGoal - transform.position).magnitude, Utils.iaContactAwareMoveMask);
            if (esc) {
                Debug.DrawLine(newGoal, newGoal + Vector3.up, Color.green, 1);
            } else {
                Debug.DrawLine(newGoal, newGoal + Vector3.up, Color.red, 1);
            }
            ++iter;
        } while(!esc && iter < 5);

        if (esc) {                        
            SetMove(newGoal);
        }
    }

    /// <summary>
    /// Reacts only to the player's projectiles whose path passes within the corridor, and only when
    /// the player is over 10 away; the first match triggers a dodge and ends the scan.
    /// </summary>
    private void ScanProjectile()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, projectileScanSphereRadius);
        for(int i = 0; i < colliders.Length; ++i)
        {
            Projectile p = colliders[i].GetComponent<Projectile>();
            if (p == null)
                continue;
            if (p.origin == MasterManager.player && OrthoHDistance(transform.position, p.transform.position, p.v0) < projectileAvoidCorridorRadius && toPlayerMagnitude > 10) {
                AvoidProjectile(p);
                return;
            }
        } 
    }

    /// <summary>
    /// Fires end - start + 1 arrows spaced step degrees apart around the player direction, at speed
    /// 30 and range 30. For example, (15, -1, 1) fires at -15, 0 and 15 degrees, and (10, -17, 18)
    /// fires 36 arrows, a full ring.
    /// </summary>
    private void MultiShoot(float step, int start, int end)
    {
        for(int i = start; i <= end; ++i)
        {
            Vector3 dir = Quaternion.Euler(0f, i * step, 0f) * toPlayerH;
            GameObject go = Utils.Instantiate("Prefabs/items/arrowRoot", transform.position + Vector3.up * 0.79f, Quaternion.identity);
            Projectile projectile = go.GetComponent<Projectile>();
            projectile.transform.LookAt(go.transform.position + dir);
            projectile.GetComponent<Projectile>().v0 = dir.normalized * 30;
            projectile.GetComponent<Projectile>().origin = gameObject;
            projectile.GetComponent<Projectile>().range = 30f;
        }      
    }

    private void Shoot()
    {
        if (Utils.HasReachedValue(myTime, myLastTime, timeStart + delaySpawnArrowShoot))
        {
            // Random.Range(0, 5) on ints yields 0 to 4, so the ring fires with a 1-in-5 chance at
            // tier 1 and 2-in-5 at tier 2.
            if (lifeState == 0)
                MultiShoot(15f, -1, 1);
            else if (lifeState == 1)
                if (Random.Range(0, 5) < 1)
                    MultiShoot(10f, -17, 18);
                else
                    MultiShoot(15f, -2, 2);
            else if (lifeState == 2)
                if (Random.Range(0, 5) < 2)
                    MultiShoot(10f, -17, 18);
                else
                    MultiShoot(15f, -3, 3);
        }
        
        // The shoot phase lasts 2.5 seconds whatever the spawn delay.
        if (myTime > timeStart + 2.5f)
        {
            SetIdle();
        }
    }

    private void Move()
    {
        // A dot product of zero or less means the goal has been reached or passed.
        if(Vector3.Dot(moveGoal - transform.position, moveDirection) <= 0)
        {
            rigidbody.velocity = new Vector3(0, rigidbody.velocity.y, 0);
            SetIdle();
        }
        else
        {   
            Vector3 velocity = moveDirection * 8;
            // Keeps the rigidbody's own vertical speed so gravity still acts, discarding any tilt
            // in moveDirection.
            velocity += (rigidbody.velocity.y - velocity.y) * Vector3.up;
            rigidbody.velocity = velocity;
        }
    }

    private void Stunned()
    {
        // Once stunDelay has elapsed, a stun always ends in a mega attack.
        if(myTime > timeStart + stunDelay)
        {
            SetMegaAttack();
        }
    }

    private void MegaAttack()
    {
        if (Utils.HasReachedValue(myTime, myLastTime, timeStart + delaySpawnMegaAttack))
        {
            Utils.Instantiate("Prefabs/Utils/finalBossHitZoneDamage", transform.position, Quaternion.identity);
            // toPlayerH points from the boss to the player, so the knockback pushes the player
            // away.
            if (toPlayerMagnitude < 8 ) {
                MasterManager.playerControl.Damage(1, toPlayerH.normalized * 7, -1, "finalBoss");
            }
        }
        if (myTime > timeStart + megaAttackDuration)
        {
            SetShoot();
        }
    }

    private void DirectionalAttack()
    {            
        // Places 10 bombs 1.5 units apart along the frozen direction, 0.2 s apart, starting at the
        // boss's own position. With the defaults, the last bomb lands at 3.3 s and the state ends
        // at 3.7 s.
        for(int i = 0; i < 10; ++i)
            if (Utils.HasReachedValue(myTime, myLastTime, timeStart + delayDirectionalAttack + 0.2f * i))
                Projectile.Boom(directionalAttackPosition + i * directionalAttackDirection.normalized * 1.5f, directionalAttackPosition + i * directionalAttackDirection.normalized * 1.5f, Projectile.ProjectileType.BlueBomb);
                    
        if (myTime > timeStart + delayDirectionalAttack + 2.2f)
        {
            SetShoot();
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Without a player, nothing runs: no state, no wind and no turning.
        if (MasterManager.player == null)
            return;
        Vector3 toPlayer = MasterManager.player.transform.position - transform.position;
        toPlayerMagnitude = toPlayer.magnitude;
        toPlayerH = new Vector3(toPlayer.x, 0, toPlayer.z);

        lifeState = 0;
        // Integer division sets the thresholds: with lifeMax 60, tier 1 starts below 40 and tier 2
        // below 20.
        if (life < 2 * lifeMax / 3)
            lifeState = 1;
        if (life < lifeMax / 3)
            lifeState = 2;

        if (state == State.Idle)
            Idle();
        else if (state == State.Shoot)
            Shoot();
        else if (state == State.Move)
            Move();
        else if (state == State.MegaAttack)
            MegaAttack();
        else if (state == State.DirectionalAttack)
            DirectionalAttack();
        else if (state == State.Stunned)
            Stunned();
        else if (state == State.Griffin)
            Griffin();
        else if (state == State.Fall)
            Fall();

        // The wind vector points from the move goal back to the boss; at the goal it normalizes to
        // zero.
        Vector3 movoToDirection = (transform.position - moveGoal).normalized * windMoveAmplitude;
        if(state == State.Move)
            windFactor = Mathf.MoveTowards(windFactor, windMoveWeight, Time.deltaTime * 2);
        else
            windFactor = Mathf.MoveTowards(windFactor, 0, Time.deltaTime * 2);
        m.SetVector("_GlobalWind", new Vector4(movoToDirection.x, movoToDirection.y, movoToDirection.z, windFactor));

        Quaternion q = Quaternion.LookRotation(toPlayerH);
        // Turns 5% of the way toward the player's horizontal direction each step.
        transform.rotation = Quaternion.Lerp(transform.rotation, q, 0.05f);

        Debug.DrawLine(moveGoal, moveGoal + Vector3.up, Color.blue, 1);
    }
}

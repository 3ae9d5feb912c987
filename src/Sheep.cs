/*
 * Moves a wandering sheep that grazes until it gets a path, then runs along that path with its
 * rigidbody. While idle, each step has a small chance of picking a random destination within
 * radius of a home target made at spawn, and a much larger chance when the player is within
 * radiusFlee. The path is requested from the Seeker and arrives through onPathComplete. Following
 * clears the path at its end or when the sheep stops making progress, which returns it to grazing.
 */
using System;
using UnityEngine;
using Pathfinding;
using Random = UnityEngine.Random;


public class Sheep : MonoBehaviour
{
    /// <summary>
    /// Home point created in Start at the spawn position; destinations are drawn around it, and
    /// OnDestroy removes it.
    /// </summary>
    private Transform targetTransform;
    private Vector3 targetOffset;

    Vector3 lastPos;

    GameObject player;
    Seeker seeker;
	Path currentPath;
	int currentPathPoint;

	Vector3 currentPathGoal;

    Animation anim;

    float speed = 3f;
    float rotationSpeed = 8f;

    float periodMove = 15;
    float periodFlee = 0.1f;

    float radius = 20;
    float radiusFlee = 10;

    // Use this for initialization
    private void Start ()
    {
        GameObject go = new GameObject(name + "Target");
        go.transform.position = transform.position;
        targetTransform = go.transform;
        go.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));

        player = GameObject.FindGameObjectWithTag("Player");
        seeker = GetComponent<Seeker>();

        GetComponent<Rigidbody>().freezeRotation = true;

        anim = GetComponentInChildren<Animation>();

    }

    /// <summary>
    /// Cylinder test: horizontal distance of at most r and a vertical gap under rh.
    /// </summary>
    private bool isWithinCylinderDistance(Vector3 pos1, Vector3 pos2, float r, float rh)
    {
        Vector3 distance = new Vector3(pos2.x - pos1.x, 0, pos2.z - pos1.z);
        return distance.magnitude <= r && Mathf.Abs (pos2.y - pos1.y) < rh;
    }

    private bool isWithinCylinderDistance(Vector3 distance, float r, float rh)
    {
        return new Vector3(distance.x, 0, distance.z).magnitude <= r && Mathf.Abs(distance.y) < rh;
    }

    void onPathComplete(Path p)
    {
		if (p.error) {
			currentPath = null;
		} else {
			currentPath = p;
		}

		// Following starts at the second waypoint; when the path failed, currentPath is null and
		// the index goes unused.
		currentPathPoint = 1;
    }

	void ComputePath(Vector3 start, Vector3 end)
    {
		// Only one request runs at a time: while the Seeker is busy, new destinations are dropped.
		if (seeker.IsDone())
		seeker.StartPath(start, end, onPathComplete);
    }

    // retourne true quand il a bougé
    bool MoveRigidBody(Vector3 distance, float speed)
    {
        // Only the horizontal part drives the body; the current vertical velocity is kept, so
        // gravity still acts.
        var d = new Vector3(distance.x, 0, distance.z);
        d = d.normalized * speed;
        GetComponent<Rigidbody>().velocity = new Vector3(d.x, GetComponent<Rigidbody>().velocity.y, d.z);

        if (d.magnitude > 0)
        {
            Quaternion q = Quaternion.LookRotation(d);
            GetComponent<Rigidbody>().MoveRotation(Quaternion.Slerp(transform.rotation, q, rotationSpeed * Time.deltaTime));
        }

		// Counts as moving when the sheep travelled more than 10% of the distance its speed should
		// cover in one step; at speed 3 and a 0.02 s step that means over 0.006 units.
		bool next = (transform.position - lastPos).magnitude > 0.1f * speed * Time.deltaTime;
		lastPos = transform.position;
        return next;
    }
	
    private void FixedUpdate ()
    {
		if (currentPath == null)
        {

            // tous les periodMove
            var rand = Random.Range(0f, 1f);
            anim.CrossFade("sheep_001_eat_1_30"); // idle

            // Gives on average one wander every periodMove (15) seconds.
            if (rand < Time.deltaTime / periodMove)
            {
                targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
				ComputePath(transform.position, targetTransform.position + targetOffset);
            }

            if (!player) {
                player = GameObject.FindGameObjectWithTag("Player");
            }

            if (!player) {
                return;
            }

            // lorsque le joueur t'approches
            if (Vector3.Distance(player.transform.position, transform.position) < radiusFlee && rand < Time.deltaTime / periodFlee)
            {
                // With periodFlee 0.1 and a 0.02 s step the chance is 0.2 per step, so a nearby
                // player triggers a new destination within a few steps; that destination is still
                // random around the home point and is not chosen away from the player.
                targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
                ComputePath(transform.position, targetTransform.position + targetOffset);
            }
        }
		else
        {
			if (currentPathPoint < currentPath.vectorPath.Count)
            {
                anim.CrossFade("sheep_002_runJump_1_20");
                anim["sheep_002_runJump_1_20"].speed = 1.5f;

				// on ne bouge plus -> arrêt
				if (!MoveRigidBody(currentPath.vectorPath[currentPathPoint] - transform.position, speed)) {
					currentPath = null;
					return;
				}

                // A waypoint counts as reached within 0.1 horizontally; the allowance of 20
                // vertically lets height differences along the path pass.
                if (isWithinCylinderDistance(transform.position, currentPath.vectorPath[currentPathPoint], 0.1f, 20f))
                {
                    currentPathPoint++;
                }
            }
            else
            {
                currentPath = null;
            }
        }
	}

    private void OnDestroy()
    {
        // sinon, ils restent dans le hierarchyObject
        if (targetTransform != null)
        {
            Destroy(targetTransform.gameObject);
        }
    }
}

/*
 * Spawns a flock of fish around this object and holds every radius and weight they read. It also
 * moves a shared goal object that the fish swim toward. Start instantiates the elements, links
 * each fish to the full list and to this manager, and creates the goal. Update sometimes picks a
 * new main goal, either a random point in the zone or a spot. It also rerolls the separation
 * weight and moves the goal toward the main goal. InitFlock collects obstacles and spots from
 * named scene objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlockManager : MonoBehaviour
{
    /// <summary>
    /// The prefab must carry a FlockFish component.
    /// </summary>
    public GameObject flockElement;
    public int nbElements;
    public float radius;
    /// <summary>
    /// Destination the goal object moves toward.
    /// </summary>
    Vector3 mainGoal;

    // SEPARATION
    [Header("SEPARATION")]
    public float radiusSeparation = 3.0f;
    public float factorSeparation = 1.0f;
    /// <summary>
    /// Range from which factorSeparation is rerolled in Update.
    /// </summary>
    public float factorSeparationMin = 0.05f;
    public float factorSeparationMax = 2.0f;

    public float radiusHeroSeparation = 3.0f;
    public float factorHeroSeparation = 10.0f;

    // ALIGNMENT
    [Header("ALIGNMENT")]
    public float radiusAlignment = 3.0f;
    public float factorAlignment = 1.0f;

    // COHESION
    [Header("COHESION")]
    public float radiusCohesion = 10.0f;
    public float factorCohesion = 1.0f;
    
	public float zoneRadius = 50.0f;
    public float period = 10.0f;
	public float randomSubZoneRadius = 10.0f;
	
    // ENVIRONMENT
    [Header("ENVIRONMENT")]
    public float radiusColliders = 10.0f;
    public float factorColliders = 10.0f;

    /// <summary>
    /// Name of a scene object whose children become obstacles in InitFlock.
    /// </summary>
    public string flockObstacles;
    /// <summary>
    /// Name of a scene object whose children become spots.
    /// </summary>
    public string flockSpots;
    /// <summary>
    /// A draw above this value picks a random zone point; otherwise a spot is picked when any
    /// exist. At 0.5 each happens half the time.
    /// </summary>
    public float randomSpots = 0.5f;

    // MISC
    [Header("ZONE")]
    public GameObject goal;

    // SPEED
    [Header("SPEED")]
    public float rotSpeed;
    public float speed;
    public List<GameObject> obstacles;
    public List<GameObject> spots;
    public List<GameObject> flockElements;

    void Start()
    {
        for (int i = 0; i < nbElements; i++)
        {
            flockElements.Add
            (
                Utils.Instantiate
                (
                    flockElement,
                    transform.position + (Random.insideUnitSphere * radius),
                    Quaternion.identity
                )
            );
        }

        for (int i = 0; i < flockElements.Count; i++)
        {
            flockElements[i].transform.localScale *= Random.Range(0.7f, 1.2f);
            FlockFish iFish = flockElements[i].GetComponent<FlockFish>();
            // Runs after every element has spawned, so each fish sees the whole flock, itself
            // included.
            iFish.others = flockElements.ToArray();
            iFish.flock = this;
        }
        goal = new GameObject();
        goal.transform.position = transform.position;
        // Attaches the drawGizmo helper with radius 20.
        goal.AddComponent<drawGizmo>().radius=20;
        //define the main goal of the flock
        mainGoal = transform.position + (Random.insideUnitSphere * zoneRadius);
    }

    /// <summary>
    /// Appends to the existing lists, so each extra call adds the children again.
    /// </summary>
    public void InitFlock()
    {
        GameObject iFlock = GameObject.Find(flockObstacles);
        if (iFlock != null)
        {
            int nbChildren = iFlock.transform.childCount;
            Transform iChild;
            for (int i = 0; i < nbChildren; i++)
            {
                iChild = iFlock.transform.GetChild(i);
                obstacles.Add(iChild.gameObject);
            }
        }

        iFlock = GameObject.Find(flockSpots);
        if (iFlock != null)
        {
            int nbChildren = iFlock.transform.childCount;
            Transform iChild;
            for (int i = 0; i < nbChildren; i++)
            {
                iChild = iFlock.transform.GetChild(i);
                spots.Add(iChild.gameObject);
            }
        }
    }

    void Update()
    {
        // Happens with probability deltaTime / period, about once per period seconds.
        if (Random.Range(0.0f, 1.0f) < Time.deltaTime / period)
        {
            if (Random.Range(0.0f, 1.0f) > randomSpots)
            {
                mainGoal = transform.position + (Random.insideUnitSphere * zoneRadius);
            }
            else if (spots.Count > 0)
            {
                mainGoal = spots[Random.Range(0, spots.Count)].transform.position;
            }
        }

        if (Random.Range(0.0f, 1.0f) < Time.deltaTime / 6.0f)
        {
            // Rerolls about once every six seconds.
            factorSeparation = Random.Range(factorSeparationMin, factorSeparationMax);
        }

        // Moves the goal at most 10 units per frame toward mainGoal.
        goal.transform.position = Vector3.MoveTowards(goal.transform.position, mainGoal, 10);
    }
}

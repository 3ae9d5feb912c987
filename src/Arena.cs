/*
 * Runs a pirate-wave encounter. Each time the power signal switches on, a state machine steps
 * through three waves with cumulative spawn caps of 6, 15 and 25. FixedUpdate spawns one pirate
 * every 1.5 seconds until the cap is reached, alternating spawn points and giving each pirate a
 * random path from the children of "paths". IsNextWavePossible repeats the wave conditions so
 * other code can check them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Arena : Mechanics
{

    float speed = 20f;
    float rotationSpeed = 30f;
    public Vector3[] goals;
    List<GameObject> pirates = new List<GameObject>();
    int nbSpawnPirates = 0;
    int nbKilledPirates = 0;
    int nbAlivePirates = 0;
    int nbSpawnPiratesMax = 0;
    float lastSpawnTime = 0f;

    int automataState = 0;
    bool seen;
    bool lastSeen;

    Speaker pirate1;

    Transform pirateSpawn1;
    Transform pirateSpawn2;

    Transform paths;
    int nbPaths;

    /// <summary>
    /// The arena is powered when any connected input reports state 0, not only when all of them do;
    /// with no inputs it stays unpowered.
    /// </summary>
    protected override void CheckInputs()
    {
        isPowered = 0;
        foreach (GameObject i in inputs)
        {
            if (i.GetComponent<Mechanics>().state == 0)
            {
                isPowered = 1;
            }
        }
    }

    void Start()
    {
        pirateSpawn1 = transform.Find("pirateSpawn");
        pirateSpawn2 = transform.Find("pirateSpawn2");
        paths = transform.Find("paths");
        nbPaths = paths.childCount;

    }

    /// <summary>
    /// This must stay in step with the switch in FixedUpdate, since it checks the same rising edge
    /// and the same inventory or dialog flag for the current state.
    /// </summary>
    public bool IsNextWavePossible()
    {
        if (automataState == 0 && !lastSeen && seen)
        {
            return true;
        }
        else if (automataState == 1 && !lastSeen && seen && SavedGame.Get().inventory.ContainsKey("captainKey2"))
        {
            return true;
        }
        else if (automataState == 2 && !lastSeen && seen && SavedGame.Get().dialogs.ContainsKey("pirateRegister7"))
        {
            return true;
        }
        return false;
    }

    void FixedUpdate()
    {
        seen = isPowered == 1;
        if (!MasterManager.player)
        {
            return;
        }
        if (!MasterManager.CanDangersBeActive())
        {
            return;
        }

        float spawnJointInterval = 1.5f;
        if (Time.time > lastSpawnTime + spawnJointInterval && nbSpawnPirates < nbSpawnPiratesMax)
        {
            Debug.Log("Spawning " + nbSpawnPirates + " pirate / " + nbSpawnPiratesMax);
            Vector3 spawnPoint = pirateSpawn1.position;
            // Even counts use pirateSpawn2 and odd counts use pirateSpawn1, so the first pirate
            // appears at the second point.
            if (nbSpawnPirates % 2 == 0)
            {
                spawnPoint = pirateSpawn2.position;
            }
            GameObject newPirate = Utils.Instantiate("Prefabs/Characters/Pirate/pirate",spawnPoint, Quaternion.identity);
            pirates.Add(newPirate);
            Ia newPirateIa = newPirate.GetComponent<Ia>();
            newPirateIa.InitPath(paths.GetChild(Random.Range(0,nbPaths)).gameObject);
            newPirateIa.initState = Ia.State.Track;
            nbSpawnPirates++;
            lastSpawnTime = Time.time;
        }

        nbKilledPirates = 0;
        nbAlivePirates = 0;
        for(int i = 0; i < pirates.Count; i++)
        {
            // Unity's == treats a destroyed object as null, so destroyed pirates count as killed
            // while staying in the list.
            if(pirates[i] == null)
            {
                nbKilledPirates++;
            }
            else
            {
                nbAlivePirates++;
            }
        }

        switch (automataState)
        {
            case 0:
                if (!lastSeen && seen)
                {
                    nbSpawnPiratesMax = 6;
                    automataState = 1;
                }
                break;
            case 1:
                if (!lastSeen && seen && SavedGame.Get().inventory.ContainsKey("captainKey2"))
                {
                    nbSpawnPiratesMax = 15;
                    automataState = 2;
                }
                break;
            case 2:
                if (!lastSeen && seen && SavedGame.Get().dialogs.ContainsKey("pirateRegister7"))
                {
                    nbSpawnPiratesMax = 25;
                    automataState = 3;
                }
                break;
        }

        // This is only reached past the early returns. A power-on that happens while dangers are
        // inactive still counts as a rising edge once they become active.
        lastSeen = seen;
    }

}

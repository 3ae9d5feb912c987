/*
 * Steers a fleeing pirate ship through four waypoints found by name. It spawns water bomb robots
 * while the player is close and moves to the next waypoint once enough of them are destroyed. The
 * player's XZ distance drives warning dialogs, and reaching the last waypoint with the player near
 * records the chase and loads the next level.
 */
using UnityEngine;
using System.Collections.Generic;

public class PirateFleeingShip : MonoBehaviour {
	
	public Vector3[] goals;
	private float speed = 20;
	private float rotationSpeed = 30;

	private int nbSpawnRobots = 0;
	private int nbKilledRobots = 0;

	List<GameObject> robots = new List<GameObject>();
	float lastSpawnTime = 0;
	
	int currentGoal = 0;
	int nbSpawnRobotsMax = 3;

	private Transform spawnTransform;

	Speaker pirate1;

	void Start () {
		
		spawnTransform = Utils.FindTransform(transform,"robotSpawnPoint");
		Debug.Log("Spawn "+spawnTransform.name);
		pirate1 = Utils.FindTransform(transform,"pirateCutscene").gameObject.GetComponent<Speaker>();
		pirate1.AddSentence(MasterManager.Get().globalLocalization.GetLine("pirateRobbery3"), Color.red, 5f);
		
		// Any goals set in the inspector are replaced here; currentGoal only rises from 0 to 3, so
		// the index stays in range.
		goals = new Vector3[4];
		goals[0] = GameObject.Find ("pirateShipFleeingPath1").transform.position;
		goals[1] = GameObject.Find ("pirateShipFleeingPath2").transform.position;
		goals[2] = GameObject.Find ("pirateShipFleeingPath3").transform.position;
		goals[3] = GameObject.Find ("pirateShipFleeingPath4").transform.position;
	}

	void FixedUpdate() {

		if(!MasterManager.player)
			return;

		if(!MasterManager.CanDangersBeActive())
			return;

		// Rotation vers le but
		Vector3 dir = goals[currentGoal] - transform.position;

		// With the goal behind, the ship turns at full rotationSpeed toward the goal's side;
		// otherwise the turn scales with the goal's dot with right and eases off as it lines up.
		// Only yaw is kept.
		if(Vector3.Dot(dir.normalized, transform.forward) <= 0) {
			if(Vector3.Dot(dir.normalized, transform.right) >= 0)
				transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y + rotationSpeed * Time.deltaTime, 0);
			else transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y - rotationSpeed * Time.deltaTime, 0);
		}
		else transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y + Vector3.Dot(dir.normalized, transform.right) * rotationSpeed * Time.deltaTime, 0);
		
		float sgn = 1;
		if(transform.position.y > goals[currentGoal].y) {
			sgn = -1;
		}
			transform.position += (transform.forward * speed + Vector3.up*sgn*3)*Time.deltaTime;

		Vector3 playerVec = transform.position - MasterManager.player.transform.position;
		// Projection sur le plan XZ
		playerVec -= playerVec.y*Vector3.up;
		
		// Dialogues de chi on chi off
		
		if(playerVec.magnitude > 500 && ! SavedGame.Get().dialogs.ContainsKey("talPiratePurchaseFar1")) {
			MasterManager.dialogPlayer.Play("talPiratePurchaseFar1");
		}
		// Clearing the key below 450 re-arms the far dialog, and the gap to 500 keeps both tests
		// from holding at once.
		if(playerVec.magnitude < 450 && SavedGame.Get().dialogs.ContainsKey("talPiratePurchaseFar1")) {
			SavedGame.Get().dialogs.Remove("talPiratePurchaseFar1");
		}
		
		if(playerVec.magnitude > 700) {
			MasterManager.dialogPlayer.Play("talPiratePurchaseTooFar1");
		}
		
		float spawnWaitTime = 3;
		
		bool playerNotDive = (MasterManager.playerControl.GetState() == MainCharacterControl.State.Swim) || (MasterManager.playerControl.GetState() == MainCharacterControl.State.Turtle);
		
		// A spawn needs the player within 200, 3 seconds since the last spawn, the ship within 100
		// of its goal, the cap not reached and the player swimming or in turtle state.
		if(playerVec.magnitude < 200 && Time.time > lastSpawnTime + spawnWaitTime) {
				if((transform.position - goals[currentGoal]).magnitude < 100) {
					if( nbSpawnRobots < nbSpawnRobotsMax && playerNotDive ) {
						robots.Add (Utils.Instantiate("Prefabs/Characters/Robot/waterBombRobot", spawnTransform.position, Quaternion.identity));
						nbSpawnRobots++;
						lastSpawnTime = Time.time;
					}
				}
		}
		
		// Destroyed robots compare equal to null, so the count is rebuilt each step from the whole
		// spawn list.
		nbKilledRobots = 0;
		for(int i = 0 ; i < robots.Count; i++)
			if(robots[i] == null)
				nbKilledRobots++;

		// Caps and thresholds are cumulative: goal 0 allows 3 robots and advances after 2 are
		// destroyed, goal 1 raises the cap to 8 and needs 7, and goal 2 raises it to 18 and needs
		// 17.
		if(currentGoal == 0) {
			nbSpawnRobotsMax = 3;
			if(nbKilledRobots >= 2)
				currentGoal++;
		}
		else if(currentGoal == 1) {
			nbSpawnRobotsMax = 8;
			if(nbKilledRobots >= 7)
				currentGoal++;
		}
		else if(currentGoal == 2) {
			nbSpawnRobotsMax = 18;
			if(nbKilledRobots >= 17)
				currentGoal++;
		}
		else if(currentGoal == 3) {
			if((transform.position - goals[currentGoal]).magnitude < 100 && playerNotDive) {
				
				if(playerVec.magnitude < 300) {
						
					SavedGame.Get().story.Add("pirateRobberyChase1", "Done");
					StoryManager.Get().LoadLevel("desertFactory");
				}
			}
		}

		// Fumée ?
		if( Random.Range(0f,1f) < Time.deltaTime*2f ) {
			GameObject go = (GameObject) Instantiate(Resources.Load("Prefabs/Effects/speedTrailParticle"), transform.TransformPoint(new Vector3(Random.Range(-30f,30f),Random.Range(-30f,30f),Random.Range(-30f,20f))), Quaternion.identity);
			go.transform.parent = transform;
			go.GetComponent<SpeedTrailParticle>().timeMax = 6;
		}
	}
}

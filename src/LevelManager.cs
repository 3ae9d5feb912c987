using UnityEngine;

public class LevelManager : MonoBehaviour {

	string lastInZone = "";
	string inZone = "";

	float delay = 1f; // Need this delays to visualize IN Unity

	public static LevelManager Get() {
		GameObject go  = GameObject.FindGameObjectWithTag("LevelManager");
		if(go == null)
			go = GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/levelManager")) as GameObject;
		return go.GetComponent<LevelManager>();
	}

	void Update() {
		if(GameManager.GetGameState() != GameManager.GameState.Game)
			return;

		// Le delay empeche d'etre DANS une zone a l'initialisation
		if(delay > 0f) { 
			delay-=Time.deltaTime;
			return;
		}

		GameObject mainCamera = MasterManager.mainCamera;

		if(!mainCamera)
			return;

		// If in cutscene, discard
		if(GameManager.GetGameState() != GameManager.GameState.Game)
			return;

		GameObject [] zoneGoArray = GameObject.FindGameObjectsWithTag("Zone");

		// Find the zone whose radius contains the camera
		inZone = "";
		foreach(GameObject zoneGo in zoneGoArray) {
			float distance = (mainCamera.transform.position - zoneGo.transform.position).magnitude;

			// A zone's radius is its X scale; where zones overlap, the last one in the array wins.
			if(distance < zoneGo.transform.localScale.x) {
				inZone = Utils.GetLevelOf(zoneGo);
			}
		}

		// Acts only on entering a new zone; passing through no zone resets lastInZone, so
		// re-entering the same zone shows its name again.
		if(inZone != lastInZone && inZone != "") {
			string zoneName = MasterManager.Get().globalLocalization.GetLine(inZone);

			Debug.Log("ZOOOOOOOOOOOONE " + inZone + " " + zoneName);

			// A zone "Forest" would set the story key "ForestVisited".
			SavedGame.Get().story[inZone+"Visited"] = "Visited";

			UIManager.Get().SetLocation( zoneName );
		}
		lastInZone = inZone;
	}

	// Load Level differed, when camera and Ui is initialized
	void OnLevelWasLoaded(int level) {
		Debug.Log("On level loaded !");
		delay = 1f;
	}
}

/*
 * Tracks whether an animal is ill and fades a `_TattooPower` shader value toward 1 while ill and
 * toward 0 after a cure. `SetCured` records the cure in SavedGame under this object's full name
 * and adds one to a per-`animalName` count. It plays a dialog only for the first animal of a kind
 * and bursts dark trails. `OnEnable` checks the same key, so an animal cured earlier comes back
 * healthy.
 */
using UnityEngine;

public class IllAnimal : MonoBehaviour {
	public bool isIll = false;
	public string animalName;
	public int reward = 10;
	public float darkTrailScale = 1f;

	private float tattooPower;
	private Material material;

	// Use this for initialization
	void Start () {

	}
	
	public void SetCured () {
		// The items key makes a second call for the same object a no-op, apart from clearing
		// `isIll`.
		if (isIll && !SavedGame.Get().items.ContainsKey(Utils.GetFullName(gameObject))) { // Only if animal hadn't already saved by zap
			if (!SavedGame.Get().animals.ContainsKey (animalName)) {
				MasterManager.Get ().GetComponent<DialogPlayer> ().Play (animalName, true);
				SavedGame.Get().animals.Add(animalName, 1);
			} else {
				SavedGame.Get().animals[animalName]++; // Just adding one animal of animalName
			}
			SavedGame.Get().items.Add(Utils.GetFullName(gameObject), "cured");
			if (animalName == "turtle") {
				GetComponent<WildTurtleControl>().GoDown();
			}
			for (int i = 0; i < 8; i++) {
				var dt = Utils.Instantiate("Prefabs/Effects/darkTrail", transform.position, Random.rotationUniform);
				dt.GetComponent<DarkTrail>().scale = darkTrailScale;
			}
		}
		isIll = false;
	}

	// Update is called once per frame
	void Update () {
		var f2 = isIll ? 1f : 0f;
		// The fade moves 1.2 × deltaTime of the remaining gap each frame. The material is only
		// fetched once the value is above zero.
		tattooPower = Mathf.Lerp (tattooPower, f2, 1.2f * Time.deltaTime);
		if (tattooPower > 0f) {
			if (material == null) {
				var sr = GetComponentInChildren<SkinnedMeshRenderer>();
				if (sr != null)
					material = sr.material;
				else
					material = GetComponentInChildren<MeshRenderer>().material;
			}
			material.SetFloat ("_TattooPower", tattooPower);
		}
	}

	void OnEnable () {
		if (SavedGame.Get ().items.ContainsKey (Utils.GetFullName (gameObject))) {
			isIll = false;

			// Turtles are sent down again on re-enable, matching what `SetCured` does.
			if (animalName == "turtle") {
				GetComponent<WildTurtleControl>().GoDown();
			}
		}
	}
}

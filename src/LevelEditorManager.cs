/*
 * When a model is assigned, Start rebuilds the level from it. First any earlier "Generated" object
 * is destroyed. Children whose names start with "pp" are replaced by prefab instances looked up by
 * name, and their own children are placed under the new instance. Children named with "collider"
 * get a MeshCollider, the Climbable tag and a new Colliders parent. Children named with "norender"
 * are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelEditorManager : MonoBehaviour {
	public Transform levelFbx;
	
	private Dictionary<string, GameObject> prefabList = new Dictionary<string, GameObject>();
	// Use this for initialization
	void Start () {
		if(levelFbx != null)
			generateLevel(levelFbx.gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void loadDictionary() {
		prefabList.Clear();
		// FindObjectsOfTypeAll returns loaded assets as well as scene objects; when names repeat,
		// the first one found is kept.
		GameObject[] goList = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
		foreach(GameObject g in goList) {
			if(!prefabList.ContainsKey(g.name))
				prefabList.Add(g.name, g);			
		}	
	}
	
	int nb = 0;
	GameObject loadSimplePrefab(Transform t, Transform parent) {
		// Example: "pptree_01.002" gives "pptree", which becomes "tree"; if that is absent,
		// "treeroot" is tried. The lookup is lowercased while the keys keep their case, so only
		// lowercase prefab names match.
		string [] nameParts = t.gameObject.name.Split(new char[] { '_', '.' } );
		string name = nameParts[0];
		
		//On enleve les ll_ (layer level)
		name = name.Substring(2).ToLower();
		
		if(!prefabList.ContainsKey(name)) {
			name = name + "root";
			if(!prefabList.ContainsKey(name)) {
				return null;
			}
		}
		
		GameObject g = (GameObject)GameObject.Instantiate(prefabList[name]);
		g.transform.position = t.position;
		// Adds 90 degrees about X when the instance's own quaternion x component is at most 0.1 in
		// size. The scale then swaps y and z.
		float x = Mathf.Abs(g.transform.rotation.x) <= 0.1f ? 90 : 0;
		g.transform.rotation = Quaternion.Euler(t.rotation.eulerAngles.x+x, t.rotation.eulerAngles.y, t.rotation.eulerAngles.z);
		g.transform.localScale = new Vector3(t.localScale.x, t.localScale.z, t.localScale.y);
		g.transform.parent = parent;
		// The nb suffix is reset on each generateLevel call, giving each instance a distinct name.
		g.name += nb.ToString();
		nb++;
		
		return g;
	}
	
	void generateLevel(GameObject g) {
		loadDictionary();
		List<GameObject> toDelete = new List<GameObject>();
		List<Transform> colliders = new List<Transform>();
		
		GameObject goGenerated = GameObject.Find(g.name+"Generated");
		DestroyImmediate(goGenerated);
		GameObject genObj = new GameObject(g.name+"Generated");
		GameObject colliderObj = new GameObject(g.name+"Colliders");	
		nb = 0;	
		
		foreach(Transform t in g.transform) {
			string name = t.gameObject.name;
			// Names need at least two characters here. Placement objects are queued for deletion
			// and skip the collider and norender checks.
			if(name[0] == 'p' && name[1] == 'p') {
				Debug.Log("Processing "+name);
				GameObject newObj = loadSimplePrefab(t, genObj.transform);
				if(newObj != null) {
					foreach(Transform tc in t.gameObject.transform) {
						loadSimplePrefab(tc, newObj.transform);
					}
				}
				toDelete.Add(t.gameObject);
				continue;
			}
			
			if(name.ToLower().Contains("collider")) {
				Debug.Log("Processing "+name+"Add collider");
				t.gameObject.AddComponent(typeof(MeshCollider));
				t.gameObject.tag = "Climbable";
				colliders.Add(t);
			}
			
			if(name.ToLower().Contains("norender")) {
				t.gameObject.GetComponent<Renderer>().enabled = false;
			}
		}
		
		//On met les colliders dans le parent des colliders
		foreach(Transform t in colliders) {
			// Reparenting and destroying wait until the loop ends, since both change the child
			// list being enumerated.
			t.parent = colliderObj.transform;
		}
		
		//On détruit les Gameobjects dont Unity s'est servi pour le placement
		foreach(GameObject o in toDelete) {
			DestroyImmediate(o);
		}
	}
}

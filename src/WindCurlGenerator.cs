/*
 * Spawns wind curl prefabs at random points in a box sized by this object's scale, plays one of
 * three curl animations on each, and parents them to the dynamic transform.
 */
using UnityEngine;

public class WindCurlGenerator : MonoBehaviour {
	public GameObject windCurl;
	public float radiusX;
	public float radiusY;
	public float radiusZ;
	public float period = 10f;
	public int maxCurls = 20; // How many curls maxs are present in the scene

	void Start() {
		radiusX = transform.localScale.x;
		radiusY = transform.localScale.y;
		radiusZ = transform.localScale.z;
	}

	void Update () {

		float rand = Random.Range(0f,1f);
		
		// A chance of deltaTime / period per frame gives about one spawn every period seconds, 10
		// by default.
		if(rand < Time.deltaTime/period) {

			if(transform.childCount < maxCurls ) {

				Vector3 randPos = new Vector3(Random.Range(-radiusX,radiusX),
				                              Random.Range(-radiusY,radiusY),
				                              Random.Range(-radiusZ,radiusZ));
			
				Quaternion randRot = Quaternion.Euler(0,
													  Random.Range(-20f,20f),
				                                      0);

				// Integer Random.Range excludes 4, so the clip is windCurl1, windCurl2 or
				// windCurl3.
				string anim = "windCurl" + Random.Range(1,4);

				GameObject w = (GameObject) Instantiate(windCurl, transform.position + randPos, transform.rotation * randRot);
				w.GetComponentInChildren<Animation>().Play(anim);
				w.transform.parent = Utils.GetDynamicTransform();
			}
		}
	
	}
}

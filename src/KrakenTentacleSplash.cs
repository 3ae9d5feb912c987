/*
 * Spawns the splash prefab at sea level (y = 0) when this object drops through it, and destroys
 * the object once it sinks below -10.
 */
using UnityEngine;

public class KrakenTentacleSplash : MonoBehaviour {

	public GameObject splash;
	private float lastY = 1f;

	// Use this for initialization
	private void Start () {
		lastY = transform.position.y;
	}
	
	private void FixedUpdate () {
		if (transform.position.y < 0f && lastY > 0f) {
			Utils.Instantiate(splash, transform.position - transform.position.y * Vector3.up, Quaternion.identity);
		}

		lastY = transform.position.y;

		if (transform.position.y < -10f) {
			Destroy(gameObject);
		}
	}
}

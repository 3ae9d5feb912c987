using UnityEngine;
using System.Xml.Serialization;

public class MagnetiteEngine : MonoBehaviour {

	// Ne pas toucher ! (utilisé par magnetiteSpot)
	public float speed = 1;

	Transform halo;

	// Use this for initialization
	void Start () {
		// Only a direct child with this exact name is found.
		halo = transform.Find ("magnetiteEngineHalo");
	}

	/// <summary>
	/// Multiplying on the right turns the halo around its own Y axis.
	/// </summary>
	void Update() {

		// 1 révolution par seconde.
		halo.rotation *= Quaternion.Euler(0, -360 * speed * Time.deltaTime, 0);
	}
}

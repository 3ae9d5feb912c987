/*
 * Spins the object about one chosen local axis at speed degrees per second.
 */
using UnityEngine;

public class SimpleRotate : MonoBehaviour {
	
	public enum Axis {X,Y,Z};
	public Axis axis = Axis.Y;

	private float r = 0;
	public float speed = 0.2f;

	// Use this for initialization
	void Start () {
		if(axis == Axis.Y)
			transform.localRotation *= Quaternion.Euler(0, r, 0);
		else if(axis == Axis.X)
			transform.localRotation *= Quaternion.Euler(r, 0, 0);
		else transform.localRotation *= Quaternion.Euler(0, 0, r);
	}
	
	// Update is called once per frame
	void FixedUpdate () {

		// In FixedUpdate deltaTime is the fixed step, so the default 0.2 at a 0.02 s step turns
		// 0.004 degrees per step.
		r = speed * Time.deltaTime;

		if(axis == Axis.Y)
			transform.localRotation *= Quaternion.Euler(0, r, 0);
		else if(axis == Axis.X)
			transform.localRotation *= Quaternion.Euler(r, 0, 0);
		else transform.localRotation *= Quaternion.Euler(0, 0, r);
	}
}

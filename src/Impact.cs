/*
 * Grows the object's uniform scale by scaleSpeed per second on each physics step and destroys it
 * lifeTime seconds after Start.
 */
using UnityEngine;

public class Impact : MonoBehaviour
{
	public float lifeTime = 2f;
	public float scaleSpeed = 3f;

	// Use this for initialization
	void Start ()
	{
		Destroy (gameObject, lifeTime);
	}

	void FixedUpdate ()
	{
		float scaleFactor = scaleSpeed * Time.deltaTime;

		transform.localScale = transform.localScale + new Vector3 (scaleFactor, scaleFactor, scaleFactor);
	}
}

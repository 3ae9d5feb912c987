/*
 * Keeps one cloud on a ring of radius 2000 around a target, by default the main camera, at the
 * parent's height. The cloud slowly revolves around the target and faces it. Start randomises
 * speed, size, yaw, roll and one of several cloud materials, and Update reruns Start while no
 * target is found.
 */
using UnityEngine;

public class CloudControl : MonoBehaviour
{
	public Transform target;

	private float ry;

	float rz;

	public float scaleFactor = 1;
	public float speedFactor = 1;

	float speedInit = 0.2f;
	float scaleInit = 1;

	float radius = 4300;

	void Start()
	{
		speedInit = Random.Range(0.02f, 1f);
		radius = 2000;
		ry = Random.Range(0.0f, 360.0f);
		rz = Random.Range(0.0f, 360.0f);
		scaleInit = Random.Range(300f, 600f);
		if (target == null && Camera.main)
		{
			target = Camera.main.transform;
		}

		// Random.Range with ints excludes the upper bound, so the suffix is 2, 3 or 4.
		string cloudMatPath = "Materials/clouds" + Random.Range(2, 5).ToString();
		GetComponentInChildren<MeshRenderer>().sharedMaterial = (Material)Resources.Load(cloudMatPath);
	}

	void Update()
	{
		if (!target)
		{
			// Rerunning Start also re-randomises every value, not only the target.
			Start();
		}
		if (!target)
		{
			return;
		}

		transform.localScale = new Vector3(scaleInit * scaleFactor, scaleInit * scaleFactor, scaleInit * scaleFactor);

		ry += speedInit * speedFactor * Time.deltaTime;
		transform.rotation = Quaternion.Euler(0.0f, ry, 0.0f);
		// The yaw from ry sets forward, and stepping back along it by radius from the target's x
		// and z places the cloud on the ring. LookAt and the roll rz then orient it.
		transform.position = new Vector3(target.position.x, transform.parent.position.y, target.position.z) + radius * -transform.forward;
		transform.LookAt(target);
		transform.rotation *= Quaternion.Euler(0, 0, rz);
	}
}

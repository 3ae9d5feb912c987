using UnityEngine;

/// <summary>
/// A streak of speed: it keeps its offset to target, if any, and is gone after timeMax.
/// </summary>
public class SpeedTrailParticle : MonoBehaviour
{
	public Transform target;
	public float timeMax = 1f;

	private float time;
	private Vector3 offset;
	private bool followed;

	void Update()
	{
		if (target != null)
		{
			if (!followed)
			{
				offset = transform.position - target.position;
				followed = true;
			}
			transform.position = target.position + offset;
		}
		time += Time.deltaTime;
		if (time > timeMax)
		{
			Destroy(gameObject);
		}
	}
}

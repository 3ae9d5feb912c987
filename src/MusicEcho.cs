/*
 * Trigger sphere scaled to radius that destroys itself after about one second. While it lives, any
 * guard that enters while in the Sleep state gets SetSleepState called, but only when type is
 * "sleep".
 */
using System;
using UnityEngine;

public class MusicEcho : MonoBehaviour
{
	public string type;

	public float radius = 30f;

	private Material material;

	/// <summary>
	/// Remaining lifetime in seconds, reduced each frame.
	/// </summary>
	private float time = 1f;

	private void Start()
	{
		base.transform.localScale = this.radius * Vector3.one;
	}

	private void Update()
	{
		this.time -= Time.deltaTime;
		if (this.time < 0f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnTriggerEnter(Collider c)
	{
		GameObject guard;
		if ((guard = Utils.GetGuard(c.gameObject)))
		{
			Ia ia = guard.GetComponent<Ia>();
			if (ia.GetState() == Ia.State.Sleep && this.type == "sleep")
			{
				ia.SetSleepState(Vector3.zero);
			}
		}
	}
}

using UnityEngine;

/// <summary>
/// A wisp of darkness that leaves the polluted creatures, at its scale, and fades away.
/// </summary>
public class DarkTrail : MonoBehaviour
{
	public float scale = 1f;

	private const float lifeTime = 2f;

	void Start()
	{
		transform.localScale = Vector3.one * scale;
		Destroy(gameObject, lifeTime);
	}
}

using UnityEngine;

/// <summary>
/// A coconut tree: each hit drops a fruit from its crown.
/// </summary>
public class CoconutGenerator : MonoBehaviour
{
	private const float crownHeight = 3f;

	public void Damage()
	{
		Utils.Instantiate("Prefabs/Items/apple", transform.position + Vector3.up * crownHeight, Quaternion.identity);
	}
}

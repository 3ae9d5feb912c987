using UnityEngine;

/// <summary>
/// The polluted water, on the black water layer that Utils.CheckBlackWater looks at. Once the
/// coral boss is beaten it is cured: plain water again.
/// </summary>
public class BlackWater : MonoBehaviour
{
	public void SetCured()
	{
		foreach (Transform t in GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = Utils.waterLayerNumber;
		}
		Debug.Log("Black water cured");
	}
}

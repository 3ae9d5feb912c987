using UnityEngine;

/// <summary>
/// The sea's surface: it reflects the world when PlayerPrefs "oceanReflections" is on.
/// </summary>
public class Water : MonoBehaviour
{
	private bool reflections;

	void Start()
	{
		UpdateWaterMode();
	}

	public void UpdateWaterMode()
	{
		reflections = PlayerPrefs.GetInt("oceanReflections") != 0;
		Debug.Log("Water reflections " + reflections);
	}
}

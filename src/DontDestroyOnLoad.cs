using UnityEngine;

/// <summary>
/// Keeps its object across level loads.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}

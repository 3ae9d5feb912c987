using UnityEngine;

/// <summary>
/// A door to another level, on an object tagged "LevelLoader": the hero loads levelName and
/// appears at the spawn named id, at once when directLoad, else through its context action.
/// </summary>
public class LevelLoader : MonoBehaviour
{
	public string levelName;
	public string id;
	public bool directLoad;
}

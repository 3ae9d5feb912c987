using UnityEngine;

/// <summary>
/// A zone of a level, tagged "Zone": whether its local map needs the level's map found.
/// </summary>
public class Zone : MonoBehaviour
{
	public bool needsMap = true;
}

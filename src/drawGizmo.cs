using UnityEngine;

/// <summary>
/// Debug helper: marks its object with a sphere of radius in the editor.
/// </summary>
public class drawGizmo : MonoBehaviour
{
	public float radius = 1f;
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The open sea wraps around: past plus or minus size on x or z, the hero is moved by 2·size to
/// the other side, and with it every object registered here (turtles, splashes, projectiles).
/// </summary>
public static class TeleportUtils
{
	public static float size = 1000f;

	// turtles within this distance of the hero count as nearby
	public static float nearbyDistance = 100f;

	private static List<GameObject> teleportList = new List<GameObject>();

	public static void AddToTeleportList(GameObject go)
	{
		if (go != null && !teleportList.Contains(go))
		{
			teleportList.Add(go);
		}
	}

	/// <summary>
	/// One step of 2·size on each axis, as the map does: x = 1200 with size 1000 becomes -800.
	/// </summary>
	public static Vector3 Wrap(Vector3 position)
	{
		if (position.x < -size) position.x += 2 * size;
		if (position.x > size) position.x -= 2 * size;
		if (position.z < -size) position.z += 2 * size;
		if (position.z > size) position.z -= 2 * size;
		return position;
	}

	public static void CheckTeleport()
	{
		GameObject player = MasterManager.player;
		if (!player)
		{
			return;
		}
		Vector3 shift = Wrap(player.transform.position) - player.transform.position;
		if (shift == Vector3.zero)
		{
			return;
		}
		teleportList.RemoveAll(go => !go);
		// What carries the hero (the turtle he rides) moves with him; a registered object
		// parented to another one moves with its parent; a turtle moves itself, trails and all.
		GameObject carrier = player.transform.root.gameObject;
		foreach (GameObject go in teleportList)
		{
			if (go.transform.parent == null && go != carrier)
			{
				Move(go, shift);
			}
		}
		Move(carrier, shift);
		Debug.Log("Teleport " + shift);
	}

	static void Move(GameObject go, Vector3 shift)
	{
		TurtleControl turtle = go.GetComponent<TurtleControl>();
		if (turtle != null)
		{
			turtle.Teleport(shift);
		}
		else
		{
			go.transform.position += shift;
		}
	}

	public static List<GameObject> GetNearbyTurtleList()
	{
		List<GameObject> turtles = new List<GameObject>();
		teleportList.RemoveAll(go => !go);
		foreach (GameObject go in teleportList)
		{
			if (go.GetComponent<TurtleControl>() != null && (!MasterManager.player ||
				Vector3.Distance(go.transform.position, MasterManager.player.transform.position) < nearbyDistance))
			{
				turtles.Add(go);
			}
		}
		return turtles;
	}

	public static int GetNearbyTurtleNb()
	{
		return GetNearbyTurtleList().Count;
	}
}

/*
 * Trigger that shows the localized name for nameKey through NotificationManager when the player
 * enters it. Start stores the name of its top parent, with "Generated" removed, in mapName.
 */
using System;
using UnityEngine;

public class MapPoint : MonoBehaviour
{
	public string nameKey = string.Empty;

	[HideInInspector]
	public string mapName = string.Empty;

	private void Start()
	{
		this.mapName = Utils.GetTopParent(base.gameObject).name.Replace("Generated", string.Empty);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (Utils.GetPlayer(other.gameObject))
		{
			NotificationManager.Get().SetMapPoint(MasterManager.Get().globalLocalization.GetLine(this.nameKey));
		}
	}

	private void OnGUI()
	{
	}
}

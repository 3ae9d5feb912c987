/*
 * Trigger that enables or completes the named mission on the saved hero when the hero's collider
 * enters. Optional story and inventory keys must be present in the save first.
 */
using UnityEngine;

public class MissionZone : MonoBehaviour
{
	public MissionZone.Operation operation;

	public string storyKey = string.Empty;

	public string inventoryKey = string.Empty;

	public string missionName = string.Empty;

	public enum Operation
	{
		Enable,
		Complete
	}

	private void OnTriggerEnter(Collider other)
	{
		// An empty key means no requirement; a non-empty key must exist in the save.
		if (this.storyKey != string.Empty && !SavedGame.Get().story.ContainsKey(this.storyKey))
		{
			return;
		}
		if (this.inventoryKey != string.Empty && !SavedGame.Get().inventory.ContainsKey(this.inventoryKey))
		{
			return;
		}
		if (other.name == "heroCollider")
		{
			if (this.operation == MissionZone.Operation.Enable)
			{
				SavedGame.Get().hero.EnableMission(this.missionName);
			}
			else
			{
				SavedGame.Get().hero.MissionComplete(this.missionName);
			}
		}
	}
}

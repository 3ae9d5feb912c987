/*
 * Adds its music name to MusicManager at its priority while the hero's collider is inside, and
 * removes it on exit or when the zone is disabled.
 */
using UnityEngine;

public class MusicZone : MonoBehaviour
{
	public AudioClip music;

	public string musicName;

	public int priority = 1;

	private void OnTriggerEnter(Collider other)
	{
		if (Utils.GetPlayer(other.gameObject) != null && other.name == "heroCollider")
		{
			MusicManager.Get().AddMusic(this.musicName, this.priority);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (Utils.GetPlayer(other.gameObject) != null && other.name == "heroCollider")
		{
			MusicManager.Get().RemoveMusic(this.musicName);
		}
	}

	private void OnDisable()
	{
		// Removal happens only while an object tagged MusicManager exists.
		if (GameObject.FindGameObjectWithTag("MusicManager") != null)
		{
			MusicManager.Get().RemoveMusic(this.musicName);
		}
	}
}

/*
 * Links a cutscene to the cutscene manager: Init registers it and its camera under the object's
 * full name and sets the player's cutscene start state, and End unregisters both and marks the
 * clip as seen.
 */
using UnityEngine;

public class BasicCutscene : MonoBehaviour {

	protected GameObject cutSceneCamera;
	public bool isEscapable;

	public void AnimationInit() {
		Init ();
	}

	public virtual void Init() {
		MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject), this);
		cutSceneCamera = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
		if(MasterManager.playerControl != null)
			MasterManager.playerControl.SetCutSceneStartState();
	}

	public void AnimationEnd() {
		End (string.Empty);
	}

	/// <summary>
	/// A non-empty info stops the animation early, while the empty string passed by AnimationEnd
	/// leaves it playing. The seen key is added only once per clip name.
	/// </summary>
	public virtual void End(string info) {
		var anim = GetComponent<Animation> ();

		if(info != string.Empty && anim != null)
			anim.Stop();

		MasterManager.cutSceneManager.RemoveAnim (Utils.GetFullName(gameObject));

		MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));

		if (anim != null && !SavedGame.Get ().story.ContainsKey (anim.clip.name + "Seen")) {
			SavedGame.Get().story.Add (anim.clip.name + "Seen", "Seen");
		}
	}
}

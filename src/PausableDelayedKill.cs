/*
 * Destroys its object once more than delay seconds of unpaused fixed-step time have passed. Time
 * doesn't advance in the menu, outside the Play state, or during the player's in-game pause.
 */
using System;
using UnityEngine;

public class PausableDelayedKill : PausableMonoBehaviour
{
	public float delay;

	public override void FixedUpdate()
	{
		bool paused = GameManager.GetGameState() == GameManager.GameState.Menu || GameManager.GetInGameState() != GameManager.InGameState.Play || MasterManager.playerInGamePause();
		this.CheckPause(paused);
		if (paused)
		{
			return;
		}
		// The counters advance only on unpaused steps, so paused time never counts toward the
		// delay.
		this.myLastTime = this.myTime;
		this.myTime += Time.fixedDeltaTime;
		if (this.myTime > this.delay)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}

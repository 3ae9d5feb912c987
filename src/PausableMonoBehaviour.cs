using UnityEngine;

/// <summary>
/// Base of the components that stop while the game is paused. Their clock, myTime, runs only
/// while they are not paused: base.FixedUpdate pauses with the game and advances it, or a subclass
/// calls CheckPause with its own pause state and advances it itself.
/// </summary>
public class PausableMonoBehaviour : MonoBehaviour
{
	[HideInInspector]
	public float myTime;
	[HideInInspector]
	public float myLastTime;
	[HideInInspector]
	public float lastPause;
	[HideInInspector]
	public Vector3 beforePauseVelocity;

	// the Animator and the legacy Animation found on the object
	[HideInInspector]
	public Animator animator;
	[HideInInspector]
	public Animation legacyAnimation;

	private bool paused;
	private float animatorSpeed = 1.0f;

	public virtual void Start()
	{
		animator = GetComponentInChildren<Animator>();
		legacyAnimation = GetComponentInChildren<Animation>();
	}

	/// <summary>
	/// The clock of the subclasses that call it: stopped by the game's pause, else one step on.
	/// </summary>
	public virtual void FixedUpdate()
	{
		CheckPause(MasterManager.playerMasterPause());
		if (paused)
		{
			return;
		}
		myLastTime = myTime;
		myTime += Time.fixedDeltaTime;
	}

	/// <summary>
	/// Calls Pause or Unpause when the pause state changes.
	/// </summary>
	public void CheckPause(bool pause)
	{
		if (pause == paused)
		{
			return;
		}
		paused = pause;
		if (pause)
		{
			lastPause = myTime;
			Pause();
		}
		else
		{
			Unpause();
		}
	}

	/// <summary>
	/// Freezes the Animator.
	/// </summary>
	protected virtual void Pause()
	{
		if (animator)
		{
			animatorSpeed = animator.speed;
			animator.speed = 0;
		}
	}

	protected virtual void Unpause()
	{
		if (animator)
		{
			animator.speed = animatorSpeed;
		}
	}
}

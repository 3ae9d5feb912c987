/*
 * Turns this character's head toward the player's head, fading the look-at weight in while the
 * player is within radius and in front, and out otherwise.
 */
using UnityEngine;

public class IKLook : MonoBehaviour {

	protected Animator animator;

	private float ikPowerGoal;
	private float ikPower;

	public float radius = 4;
	public float lookSpeed = 3;
 
	void Start () {
		animator = GetComponent<Animator>();
	}
	
	void OnAnimatorIK()
	{
		if (MasterManager.player == null) {
			animator.SetLookAtWeight(0);
			return;
		}

		Vector3 toPlayerVectorNorm = MasterManager.player.transform.position - transform.position;
		
		// A dot above 0.5 means the player is less than 60 degrees from forward.
		if (Vector3.Dot(toPlayerVectorNorm.normalized, transform.forward) > 0.5f && toPlayerVectorNorm.magnitude < radius) {
			ikPowerGoal = 1;
		}
		else {
			ikPowerGoal = 0;
		}

		ikPower = Mathf.Lerp(ikPower, ikPowerGoal, Time.deltaTime * lookSpeed);

		animator.SetLookAtWeight(ikPower);
		animator.SetLookAtPosition(MasterManager.playerControl.GetHeadPosition());
	}
}

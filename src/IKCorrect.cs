/*
 * Pushes both foot IK goals half a unit below where the animation puts them, at full position
 * weight, each IK pass, and LateUpdate repeats the same read, offset and weight calls after the
 * animation update. Start turns off foot stabilization and logs the animator's avatar and
 * foot-pivot settings.
 */
using UnityEngine;

public class IKCorrect : MonoBehaviour {

	private Animator anim;

    void Start() {
    	anim = GetComponent<Animator>();

    	anim.stabilizeFeet = false;

    	Debug.Log(anim.avatar);
        Debug.Log(anim.feetPivotActive);
        Debug.Log(anim.gravityWeight);
        Debug.Log(anim.pivotPosition);
        Debug.Log(anim.pivotWeight);
        Debug.Log(anim.leftFeetBottomHeight);
    }

    // Update is called once per frame
    void Update() {
        
    }


    void OnAnimatorIK(int layer) {
		Vector3 leftIkGoalPos  = anim.GetIKPosition(AvatarIKGoal.LeftFoot);
	    Vector3 rightIkGoalPos = anim.GetIKPosition(AvatarIKGoal.RightFoot);



		Vector3 offset = Vector3.up;

		// The offset works out to (0, -0.5, 0), so a goal at height 0.3 is set to -0.2.
		anim.SetIKPosition(AvatarIKGoal.LeftFoot, leftIkGoalPos + offset * -1f/2f);
		anim.SetIKPosition(AvatarIKGoal.RightFoot, rightIkGoalPos + offset * -1f/2f);

		// Weights are taken only within the IK pass.
		anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
		anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
	}

	/// <summary>
	/// Reads the goals back from the animator and lowers them by the same half unit.
	/// </summary>
	void LateUpdate() {

	    Vector3 leftIkGoalPos  = anim.GetIKPosition(AvatarIKGoal.LeftFoot);
	    Vector3 rightIkGoalPos = anim.GetIKPosition(AvatarIKGoal.RightFoot);

		Vector3 offset = Vector3.up;

		anim.SetIKPosition(AvatarIKGoal.LeftFoot, leftIkGoalPos + offset * -1f/2f);
		anim.SetIKPosition(AvatarIKGoal.RightFoot, rightIkGoalPos + offset * -1f/2f);


	    anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
	    anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
	}
}

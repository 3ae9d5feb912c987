/*
 * Plays the named state on the first Animator found from a random normalized point.
 */
using UnityEngine;

public class RandomAnimatorStart : MonoBehaviour {

	private Animator animator ;
	public string animStateName ;

	void Start () {
		animator = GetComponentInChildren<Animator>() ;
		if( animator != null )
		{
			animator.Play(animStateName,0,Random.Range(0.0f,1.0f)) ;
		}
	}
}

/*
 * Shows an object only while powered. Awake flattens it to zero height and hides it, and a state
 * of 1 restores unit scale, the renderer and the collider.
 */
using UnityEngine;

public class MeshFlow : Mechanics
{	
	void Awake()	{
		
		// first disable all meshrenderers and colliders
		transform.localScale -= transform.localScale.y * Vector3.up;
		
		GetComponent<Collider>().enabled = false;
		GetComponent<Renderer>().enabled = false;
	}
	
	protected override void UpdateInternState(int triggerValue)	{

		state = isPowered;
	}

	protected override void ManageAnimations(string origin)	{
		if(state == 1)	{
			transform.localScale = Vector3.one;
		}
		
		GetComponent<Collider>().enabled = (state == 1);
		GetComponent<Renderer>().enabled = (state == 1);
	}
}

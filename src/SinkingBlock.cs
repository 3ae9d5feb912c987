/*
 * Each SetSink call keeps the block moving down along its backward axis for one second, after
 * which it rises back to its start. It is tagged Climbable only while resting within 0.01 of
 * either end.
 */
using UnityEngine;

public class SinkingBlock : MonoBehaviour 
{
	private bool isSinking = false;
	private float timer = 1.0f;
	
	Vector3 initPos;
	Vector3 endPos;

	BoxCollider b;

	public void SetSink()
	{
		isSinking = true;
		timer = 1.0f;
	}
	
	void Start()
	{
		initPos = transform.position;
		
		BoxCollider b = this.GetComponent<Collider>() as BoxCollider;
		
		// Distance from the pivot to the box's forward face. For example, size.z 2 and center.z
		// 0.5 give a depth of 1.5.
		float depth = b.size.z/2.0f + b.center.z;
		
		endPos = initPos - depth * transform.forward;
	}
	
	void FixedUpdate () 
	{
		// SetSink must be called again within a second to keep the block sinking.
		timer -= Time.deltaTime;
		
		if(timer <= 0.0f)
		{
			timer = 0.0f;
			isSinking = false;
		}
	
		// Moves 0.04 units per physics step toward the current target.
		if (isSinking) transform.position = Vector3.MoveTowards(transform.position, endPos, 0.04f); 
		else transform.position = Vector3.MoveTowards(transform.position, initPos, 0.04f); 

		if((transform.position - initPos).magnitude < 0.01f || (transform.position - endPos).magnitude < 0.01f) this.tag = "Climbable";
		else this.tag = "Untagged";
	}
	
	
}

using UnityEngine ;

public class MainCharacterRigidbody : MonoBehaviour
{
	private Vector3 moveDirection;
	Rigidbody r ;

	// Use this for initialization
	void Start () {
		r = GetComponent<Rigidbody>() ;
	}
	
	/// <summary>
	/// Gravity builds up in moveDirection every physics step. The rigidbody's velocity is then
	/// overwritten, so this script alone decides the motion.
	/// </summary>
	void FixedUpdate () {
		float gravity = 9.81f;
		moveDirection -= Vector3.up * gravity * Time.deltaTime ;

		r.velocity = moveDirection;
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Space))
		{
			moveDirection = new Vector3(moveDirection.x, 5.0f, moveDirection.z ) ;
		}

		float h = MasterManager.input.GetAxis("Horizontal");
		float v = MasterManager.input.GetAxis("Vertical");
		float speed = 7.0f;
		moveDirection = new Vector3(h*speed, moveDirection.y, v*speed) ;

		
		if( moveDirection.y < -30)
			moveDirection = new Vector3(moveDirection.x, -30.0f, moveDirection.z ) ;
	}

	/// <summary>
	/// A contact with an upward normal less than 0.3 above the pivot counts as ground and cancels
	/// downward speed, so a jump leaves it.
	/// </summary>
	void OnCollisionStay( Collision c )
	{
		for( int i = 0 ; i < c.contacts.Length ; ++ i )
		{
			if( c.contacts[i].normal.y > 0.0f )
			{
				if( c.contacts[i].point.y < transform.position.y + 0.3f )
				{
					moveDirection -= Mathf.Min(moveDirection.y, 0f) * Vector3.up ;
					Debug.Log(""+Time.time + " Clear Gravity") ;
				}
			}
		}
	}
}

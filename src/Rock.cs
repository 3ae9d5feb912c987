/*
 * Handles a falling rock. It spawns splash effects whenever it crosses the height yRef, deals
 * damage on contact with the hero's collider, and breaks apart on collision with anything except
 * lava objects or the boss layer.
 */
using UnityEngine;

public class Rock : PausableMonoBehaviour 
{
	public int life = 1;
	public float yRef;

	float lastY;
	
	MeshRenderer meshRenderer;

	public GameObject [] splashEffects;
	public GameObject [] collisionEffects;

	void Awake()
	{
		lastY = transform.position.y;
		
		meshRenderer = GetComponentInChildren<MeshRenderer>();
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();

		// Detects a crossing in either direction between fixed steps. For example, a lastY of 0.2
		// and a y of -0.1 with yRef 0 counts, and so does starting exactly at yRef.
		if((transform.position.y < yRef && lastY >= yRef) ||
		   (transform.position.y > yRef && lastY <= yRef))
		{
			if(meshRenderer.enabled)
			{
				for(int i = 0;i < splashEffects.Length;i++)
				{
					Utils.Instantiate( splashEffects[i], transform.position, Quaternion.identity);
				}
			}
		}

		lastY = transform.position.y;
	}

	void OnTriggerEnter(Collider c)
	{
		if(c.name != "heroCollider") return;
		
		Vector3 hit = (c.transform.position - transform.position).normalized;
		
		Utils.GetPlayer(c.gameObject).GetComponent<MainCharacterControl>().
			Damage( 1, hit*5, Time.renderedFrameCount, "lava");		
	}

	void OnCollisionEnter(Collision c)
    {
		// is lava don't trigger splash
        if( c.collider.name.Contains("lavaStone") || c.collider.name.Contains("lavaZone") ||
		   c.collider.gameObject.layer == Utils.bossLayerNumber)
            return;

		// destroy beyond 15 seconds
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())	{
			// After emission stops and the rock is hidden, the object lingers for 15 seconds so
			// the remaining particles can finish before it is destroyed.
			ps.emissionRate = 0.0f;
		}
		meshRenderer.enabled = false;
		GetComponent<Collider>().enabled = false;
		Destroy(gameObject, 15.0f);
		
		MasterManager.mainCameraControl.SetBuzz(transform.position, 5.0f, 0.2f, 0.25f, 0.25f);
		
		for(int i = 0;i < collisionEffects.Length;i++)
		{
			Utils.Instantiate(collisionEffects[i], transform.position, Quaternion.identity);
		}
	}

}

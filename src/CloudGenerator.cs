/*
 * At startup, spawns nbClouds copies of the cloud prefab as children. Each copy's CloudControl
 * receives this generator's scale and speed factors, so the prefab needs that component.
 */
using UnityEngine;

public class CloudGenerator : MonoBehaviour
{
	public GameObject cloud;

	public int nbClouds = 500;

	public float scaleFactor = 1;
	public float speedFactor = 1;

	void Start()
	{
		for (int i = 0; i < nbClouds; i++)
		{
			GameObject go = GameObject.Instantiate(cloud, Vector3.zero, Quaternion.identity)	as GameObject;
			go.transform.parent = transform;

			CloudControl cc = go.GetComponent<CloudControl>();
			cc.scaleFactor = scaleFactor;
			cc.speedFactor = speedFactor;
		}
	}






	void Update()
	{
	
	}
}

using UnityEngine;

public class PlaneFollow : MonoBehaviour
{	
	public bool staticY = true;
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		// Copies the camera's X and Z after all Update calls. staticY keeps this object's own
		// height.
		if(MasterManager.mainCamera != null)
			transform.position = new Vector3(MasterManager.mainCamera.transform.position.x, (staticY) ? transform.position.y : MasterManager.mainCamera.transform.position.y, MasterManager.mainCamera.transform.position.z);
	}
}

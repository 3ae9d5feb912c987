/*
 * Spawns hit-zone prefabs as children of this object so they follow it, and the full hit also
 * shakes the camera and spawns a sound echo of radius 5 on unscaled time.
 */
using UnityEngine;


public class IaEvents : MonoBehaviour {

    void CreateHitZone (GameObject hitzone) {
            GameObject hitzoneObject = Instantiate(hitzone, transform.position, transform.rotation);
            hitzoneObject.transform.parent = transform;

        MasterManager.mainCameraControl.SetBuzz(transform.position, 12, 0.1f, 0.5f, 0.5f);


        // Vector3.forward is world forward, so the echo sits three units along world Z whatever
        // the facing.
        GameObject soundEchoObj = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + 3 * Vector3.forward, Quaternion.identity);
        soundEchoObj.GetComponent<SoundEcho>().radius = 5f;
    
        soundEchoObj.GetComponent<SoundEcho >().unscaledTime = true;
    }


     void CreatePreHitZone(GameObject hitzone)
    {
        GameObject hitzoneObject = Instantiate(hitzone, transform.position, transform.rotation);

        hitzoneObject.transform.parent = transform;
    }

}

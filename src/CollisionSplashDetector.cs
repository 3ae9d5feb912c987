/*
 * Spawns a splash at this object's position whenever a collider on another layer enters or leaves
 * its trigger. If buzz is set, it also starts a camera buzz there. Contacts from the same layer
 * are ignored.
 */
using UnityEngine;

public class CollisionSplashDetector : MonoBehaviour
{
    public GameObject splash;
    public bool buzz = true;

    void OnTriggerEnter(Collider c)
    {
        // This reads this object's own layer, because the collider sits on the same object.
        if (c.gameObject.layer == gameObject.GetComponent<Collider>().gameObject.layer)
        {
            return;
        }

        Utils.Instantiate(splash,transform.position, Quaternion.identity);
        if (buzz)
        {
            Utils.GetMainCamera().GetComponent<MouseCameraControl>().SetBuzz(transform.position, 30f, 0.1f, 5f, 1f);
        }
    }

    void OnTriggerExit(Collider c)
    {
        if (c.gameObject.layer == gameObject.GetComponent<Collider>().gameObject.layer)
        {
            return;
        }

        Utils.Instantiate(splash, transform.position, Quaternion.identity);
        if (buzz)
        {
            Utils.GetMainCamera().GetComponent<MouseCameraControl>().SetBuzz(transform.position, 30f, 0.1f, 5f, 1f);
        }
    }
}

/*
 * Water ripple that starts at half scale with a random whole-degree heading. It turns at a random
 * rate within ±60° per second, widens on X and Z only, fades out, and is destroyed after delay
 * seconds.
 */
using UnityEngine;

public class RippleControl : MonoBehaviour
{
    public float delay;
    public float scaleSpeed = 1f;
    GameObject mesh;
    float rotationSpeed;
    float angle;

    // Use this for initialization
    void Start()
    {
        Destroy(gameObject, delay);
        rotationSpeed = Random.Range(-60, 60f);
        angle = Random.Range(0, 360);
        transform.rotation = Quaternion.Euler(0, angle, 0);
        transform.localScale = Vector3.one * 0.5f;
        mesh = transform.Find("waterRipples").gameObject;
        mesh.GetComponent<Renderer>().material.color = new Vector4(1, 1, 1, 1);
    }

    // Update is called once per frame
    void Update()
    {
        Color c = mesh.GetComponent<Renderer>().material.color;
        // Alpha drops by deltaTime / delay each frame, so it reaches 0 at about the time Destroy
        // fires.
        c.a -= Time.deltaTime / delay;
        mesh.GetComponent<Renderer>().material.color = c;
        
        angle += rotationSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Euler(0, angle, 0);

        transform.localScale = transform.localScale + scaleSpeed * Time.deltaTime * new Vector3(1, 0, 1);

    }

    void OnDestroy()
    {
        if (mesh != null)
        {
            // The instance created by reading .material is not freed with the object, so it is
            // destroyed here.
            Destroy(mesh.GetComponent<Renderer>().material);
        }
    }
}

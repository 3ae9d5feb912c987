/*
 * Water splash that rises and falls like a thrown body. It starts at zero scale, tilted up to 19°
 * about X, and drifts forward at a random speed below 1 while tumbling, stretching and fading. It
 * is destroyed one second after its flight time.
 */
using UnityEngine;

public class SplashControl : MonoBehaviour
{
    public float scale = 1.0f;
	GameObject mesh;
	float delay;
	float rotationSpeed;
	float angleX;
	float maxHeight;
	float speed;
	float timeStart;

    // Use this for initialization
    void Start()
    {
        float maxDist = 4f;

        // Peak height d² / 2g and flight time 2d / g for d = 4 and g = 9.81; both come to about
        // 0.815.
        maxHeight = maxDist * maxDist / 19.62f;
        delay = 2 * maxDist / 9.81f;

        Destroy(gameObject, delay + 1f);
		speed = Random.Range(0f, 1f);
		rotationSpeed = Random.Range(0f, 10f);
		angleX = Random.Range(0, 20);
		transform.rotation = transform.rotation * Quaternion.Euler(angleX, 0, 0);
		transform.localScale = Vector3.zero;

		mesh = transform.Find("waterSplash").gameObject;

		mesh.GetComponent<Renderer>().material.color = new Vector4(1, 1, 1, 1);

        timeStart = Time.time;
	}

    // Update is called once per frame
    void Update()
    {
        float normTime = (Time.time - timeStart) / delay;

        Color c = mesh.GetComponent<Renderer>().material.color;
        // Alpha reaches 0 at about 83% of the flight time, before the height returns to 0.
        c.a = 1f - 1.2f * normTime;
        mesh.GetComponent<Renderer>().material.color = c;
		transform.rotation *= Quaternion.Euler(rotationSpeed * Time.deltaTime, 0, 0);

		// A parabola in normTime: 0 at the start, maxHeight at 0.5 and 0 again at 1, while the
		// width keeps growing from 0.1.
		float yFactor = -normTime * (normTime - 1f) / 0.25f * maxHeight;
		float xzFactor = normTime * maxHeight * 0.75f + 0.1f;

		Vector3 newScale = new Vector3(xzFactor, yFactor, 1f);
		transform.localScale = newScale;

        transform.position += transform.forward * speed * Time.deltaTime;
    }

    void OnDestroy()
    {
        if (mesh != null)
        {
            Destroy(mesh.GetComponent<Renderer>().material);
        }
    }
}

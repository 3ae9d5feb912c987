/*
 * Turns a cloud around the world Y axis at a random rate of up to ±5° per second. Each frame it
 * writes color c to every vertex of the mesh copy, with alpha pulsing between 0 and 1 as
 * sin(Time.time).
 */
using UnityEngine;

public class SingleCloudControl : MonoBehaviour
{
    public Material material;
	public float rYSpeed = 1.0f;
	public Color c;
	Mesh mesh;
	Color[] colors;
	Vector3[] vertices;
    float lifeTime;

	// Use this for initialization
	void Start ()
	{
		rYSpeed = Random.Range (-10, 10f) * 0.5f;
        material = GetComponentInChildren<MeshRenderer>().sharedMaterial;
        mesh = GetComponentInChildren<MeshFilter>().mesh;
		colors = new Color[mesh.vertexCount];
		vertices = mesh.vertices;
        lifeTime = 10.0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		transform.rotation = Quaternion.Euler(Vector3.up * rYSpeed * Time.deltaTime) * transform.rotation;

        lifeTime -= Time.deltaTime;

		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = new Color(c.r, c.g, c.b, Mathf.Sin(Time.time) * 0.5f + 0.5f);
		}

		mesh.colors = colors;
		mesh.vertices = vertices;
	}
}

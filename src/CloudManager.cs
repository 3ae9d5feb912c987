/*
 * Draws a field of cloud sprites as one mesh that the code builds itself, with one quad per
 * particle, scattered over the upper half of a sphere of radius distance around this object. Start
 * adds the mesh components, allocates a fixed pool of cloudMax particles with four vertices and
 * six indices each, and fills the whole mesh once. Each Update spawns particles at a steady rate
 * by reusing expired slots, ages and moves the living ones, fades their alpha in and out, and
 * rewrites vertices, colors, uvs and normals. LateUpdate can keep the field centred on the main
 * camera so it never gets nearer.
 */
using System;
using UnityEngine;


public class CloudManager : MonoBehaviour {

    /// <summary>
    /// State of one cloud quad: pos is its centre in this object's local space, normal, tangent and
    /// up form the quad's frame, size is its half-width, and the particle counts as alive while
    /// life is below lifeMax.
    /// </summary>
    private class CloudParticle
    {
        public Vector3 pos;
        public float size = 0f;
        public Vector3 normal;
        public Vector3 tangent;
        public Vector3 up;

        public float life;
        public float lifeMax;

        public Color color;
        public Vector3 speed;
        
    }
    
    /// <summary>
    /// Pool of cloudMax particles; particle i owns vertices 4i to 4i+3 and triangle indices 6i to
    /// 6i+5 in the arrays below.
    /// </summary>
    private CloudParticle[] particles;

    private Vector3[] vertices;
    private Color[] colors;
    private int[] triangles;
    private Vector3[] normals;
    private Vector2[] uvs;
    private Vector2[] uvs2;

    private Mesh mesh;

    public Material material;
    public int cloudMax = 200;
    /// <summary>
    /// Spawns per second, multiplied by localRateFactor; a product of zero stops spawning.
    /// </summary>
    public float rateFrequency;
    public float localRateFactor = 1f;
    /// <summary>
    /// Seconds accumulated toward the next spawn; Update spends it in whole spawn intervals.
    /// </summary>
    float timeAmount;
    private float invertRate;
    /// <summary>
    /// Blend from 0 to 1 between keeping a quad upright, with a horizontal tangent, and giving it a
    /// random roll around its normal.
    /// </summary>
    public float randomNormalRotationFactor;
    private GameObject mainCamera;
    /// <summary>
    /// Particles with an index below this start alive; the rest start expired and wait to be
    /// spawned.
    /// </summary>
    public int initParticlesNumber = 10;

    /// <summary>
    /// Fractions of each particle's lifetime spent fading in and fading out.
    /// </summary>
    public float fadeInLengthFactor = 0.3f;
    public float fadeOutLengthFactor = 0.3f;

    public float lifeMin = 5;
    public float lifeMax = 10;
    public float sizeMin = 200;
    public float sizeMax = 1000;
    public float distance = 1000;

    /// <summary>
    /// Rows of the cloud texture sheet; each particle picks one row at random. The quad's uv height
    /// is fixed at 0.25, which matches one row when this is 4.
    /// </summary>
    public int textureSheetRow = 4;

    
    
    /// <summary>
    /// Builds an orthonormal frame around initNormal: a random direction projected onto the plane
    /// perpendicular to the normal is blended with world up, and two cross products give tangent
    /// and up.
    /// </summary>
    private void ComputeFrame(Vector3 initNormal, float randomNormalRotationFactor, ref Vector3 normal, ref Vector3 tangent, ref Vector3 up)
    {
        normal = initNormal;

        Vector3 slerpTo = Vector3.up;
        Vector3 randVector3 = UnityEngine.Random.onUnitSphere;
        randVector3 -= Vector3.Dot(randVector3, normal) * normal;

        randVector3.Normalize();

        slerpTo = Vector3.Lerp(slerpTo, randVector3, randomNormalRotationFactor).normalized;

        tangent = Vector3.Cross(slerpTo, normal).normalized;
        up = Vector3.Cross(normal, tangent).normalized;
        
    }

    /// <summary>
    /// Reinitialises slot i with a new random position, frame, size, lifetime, colour, drift and
    /// texture row. With dead true the particle starts already expired, with life equal to lifeMax,
    /// so it stays hidden until SpawnParticle reuses it.
    /// </summary>
    private void InitParticle(int i, bool dead)
    {
        particles[i].pos = UnityEngine.Random.onUnitSphere;

        // Mirrors points below the horizon across the xz plane, so every cloud lies on the upper
        // hemisphere; for example (0.6, -0.8, 0) becomes (0.6, 0.8, 0).
        if (particles[i].pos.y < 0)
        {
            particles[i].pos = particles[i].pos - 2 * particles[i].pos.y * Vector3.up;
        }

        // The normal points from the particle's world position toward the camera at spawn time, so
        // the quad starts facing the viewer; it is not updated later as the camera moves.
        particles[i].normal = (MasterManager.mainCamera.transform.position - this.transform.TransformPoint(particles[i].pos * distance)).normalized;

        Vector3 slerpTo = Vector3.up;
        Vector3 randVector3 = UnityEngine.Random.onUnitSphere;
        // Removing the component along the normal leaves a random direction in the quad's plane.
        randVector3 -= Vector3.Dot(randVector3, particles[i].normal) * particles[i].normal;

        randVector3.Normalize();

        // At factor 0 slerpTo stays world up, giving a horizontal tangent; at 1 it is the random
        // in-plane direction, so the quad is rolled randomly.
        slerpTo = Vector3.Lerp(slerpTo, randVector3, randomNormalRotationFactor).normalized;

        particles[i].tangent = Vector3.Cross(slerpTo, particles[i].normal).normalized;
        particles[i].up = Vector3.Cross(particles[i].normal, particles[i].tangent).normalized;

        // Scaling comes after the normal was computed from the scaled point, turning the unit
        // direction into a local position at radius distance.
        particles[i].pos *= distance;
        particles[i].size = UnityEngine.Random.Range(sizeMin, sizeMax);

        particles[i].lifeMax = UnityEngine.Random.Range(lifeMin, lifeMax);
        particles[i].life = dead ? particles[i].lifeMax: 0;

        particles[i].color = Color.Lerp(colorMin, colorMax, UnityEngine.Random.Range(0f, 1.0f));

        particles[i].speed = new Vector3(UnityEngine.Random.Range(speedMin.x, speedMax.x), UnityEngine.Random.Range(speedMin.y, speedMax.y), UnityEngine.Random.Range(speedMin.z, speedMax.z));

        // Picks a row start: with textureSheetRow 4, yUv is 0, 0.25, 0.5 or 0.75.
        float yUv = ((float)UnityEngine.Random.Range(0, textureSheetRow)) / (float)textureSheetRow;

        uvs[i * 4] = new Vector2(0, yUv);
        uvs[i * 4 + 1] = new Vector2(1, yUv);
        uvs[i * 4 + 2] = new Vector2(1, 0.25f + yUv);
        uvs[i * 4 + 3] = new Vector2(0, 0.25f + yUv);
    }

    /// <summary>
    /// Revives the first expired slot, if any; when every slot is alive this spawn is dropped.
    /// </summary>
    private void SpawnParticle()
    {
        for (int i = 0; i < particles.Length; i++)
        {
            if (particles[i].life >= particles[i].lifeMax)
            {
                InitParticle(i, false);
                return;
            }
        }
    }

    /// <summary>
    /// When set, Start registers this cloud field with DayManager.
    /// </summary>
    public bool register = true;


    void Start ()
    {
        if (register)
        {
            DayManager.Get().RegisterCloudZone(this);
        }

        // Builds its own renderer and mesh; shadows are turned off for the clouds.
        gameObject.AddComponent<MeshFilter>();
        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;
        MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();

        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.sharedMaterial = material;

        // The pool size is fixed here, so changing cloudMax afterwards does not resize any array.
        particles = new CloudParticle[cloudMax];

        vertices = new Vector3[particles.Length * 4];
        colors = new Color[particles.Length * 4];
        uvs = new Vector2[particles.Length * 4];
        uvs2 = new Vector2[particles.Length * 4];
        triangles = new int[particles.Length * 6];
        normals = new Vector3[particles.Length * 4];

        for (int i = 0; i < particles.Length; i++)
        {
            particles[i] = new CloudParticle();
            InitParticle(i, i >= initParticlesNumber);
        }

        for (int i = 0; i < particles.Length; i++)
        {
            // Corners go bottom-left, bottom-right, top-right, top-left in the (tangent, up)
            // plane, each offset by size along both axes, so a quad is 2 * size wide.
            vertices[i * 4] = particles[i].pos - particles[i].size * particles[i].tangent - particles[i].size * particles[i].up;
            vertices[i * 4 + 1] = particles[i].pos + particles[i].size * particles[i].tangent - particles[i].size * particles[i].up;
            vertices[i * 4 + 2] = particles[i].pos + particles[i].size * particles[i].tangent + particles[i].size * particles[i].up;
            vertices[i * 4 + 3] = particles[i].pos - particles[i].size * particles[i].tangent + particles[i].size * particles[i].up;

            // These uv rows replace the ones InitParticle chose for the same slot.
            float yUv = ((float)UnityEngine.Random.Range(0, textureSheetRow)) / (float)textureSheetRow;
 
            uvs[i * 4] = new Vector2(0, yUv);
            uvs[i * 4 + 1] = new Vector2(1, yUv);
            uvs[i * 4 + 2] = new Vector2(1, 0.25f + yUv);
            uvs[i * 4 + 3] = new Vector2(0, 0.25f + yUv);

            // uv2 always spans the full 0 to 1 square of the quad, whatever the sheet row.
            uvs2[i * 4] = new Vector2(0, 0);
            uvs2[i * 4 + 1] = new Vector2(1, 0);
            uvs2[i * 4 + 2] = new Vector2(1, 1);
            uvs2[i * 4 + 3] = new Vector2(0, 1);

            // Two triangles, (0,1,2) and (0,2,3), per quad share the diagonal from corner 0 to
            // corner 2.
            triangles[i * 6] = i * 4;
            triangles[i * 6 + 1] = i * 4 + 1;
            triangles[i * 6 + 2] = i * 4 + 2;
            triangles[i * 6 + 3] = i * 4;
            triangles[i * 6 + 4] = i * 4 + 2;
            triangles[i * 6 + 5] = i * 4 + 3;

            colors[i * 4] = Color.white;
            colors[i * 4 + 1] = Color.white;
            colors[i * 4 + 2] = Color.white;
            colors[i * 4 + 3] = Color.white;

            normals[i * 4] = particles[i].normal;
            normals[i * 4 + 1] = particles[i].normal;
            normals[i * 4 + 2] = particles[i].normal;
            normals[i * 4 + 3] = particles[i].normal;
        }

        // Vertices must be assigned before triangles, because Unity checks triangle indices
        // against the current vertex count.
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uvs;
        mesh.uv2 = uvs2;
        mesh.colors = colors;
        mesh.normals = normals;
	}
	
	// Update is called once per frame
	void Update ()
    {
        timeAmount += Time.deltaTime;

        // With a rate of 2 per second the interval is 0.5 s; with 1.2 s accumulated the loop
        // spawns twice and keeps 0.2 s. The zero test guards the division.
        while (rateFrequency * localRateFactor != 0 && timeAmount > 1f / (rateFrequency * localRateFactor))
        {
            SpawnParticle();
            timeAmount -= 1f / (rateFrequency* localRateFactor);
        }


        for(int i = 0; i < particles.Length; i++)
        {
            // Every particle ages, including expired ones, whose life just keeps growing past
            // lifeMax.
            particles[i].life += Time.deltaTime;

            if (particles[i].life < particles[i].lifeMax)
            {
                // Drift is applied in local space, in units per second.
                particles[i].pos += particles[i].speed * Time.deltaTime;

                float fadeRate = 0;
                
                // Alpha multiplier: with lifeMax 10 and both factors 0.3, it rises linearly from 0
                // to 3 s, stays 1 until 7 s, then falls, giving 0.5 at 8.5 s and 0 at 10 s.
                if (particles[i].life < particles[i].lifeMax * fadeInLengthFactor)
                {
                    fadeRate = particles[i].life / (particles[i].lifeMax * fadeInLengthFactor);
                }
                else if (particles[i].life < particles[i].lifeMax * ( 1- fadeOutLengthFactor))
                {
                    fadeRate = 1;
                }
                else
                {
                    fadeRate = 1 - (particles[i].life - (1 - fadeOutLengthFactor) * particles[i].lifeMax) / (fadeOutLengthFactor * particles[i].lifeMax);
                }

                vertices[i * 4] = particles[i].pos - particles[i].size * particles[i].tangent - particles[i].size * particles[i].up;
                vertices[i * 4 + 1] = particles[i].pos + particles[i].size * particles[i].tangent - particles[i].size * particles[i].up;
                vertices[i * 4 + 2] = particles[i].pos + particles[i].size * particles[i].tangent + particles[i].size * particles[i].up;
                vertices[i * 4 + 3] = particles[i].pos - particles[i].size * particles[i].tangent + particles[i].size * particles[i].up;

                // Only alpha is faded; the rgb of the colour picked at spawn is kept.
                Color color = new Color(particles[i].color.r, particles[i].color.g, particles[i].color.b, particles[i].color.a * fadeRate);
                colors[i * 4] = color;
                colors[i * 4 + 1] = color;
                colors[i * 4 + 2] = color;
                colors[i * 4 + 3] = color;

                normals[i * 4] = particles[i].normal;
                normals[i * 4 + 1] = particles[i].normal;
                normals[i * 4 + 2] = particles[i].normal;
                normals[i * 4 + 3] = particles[i].normal;


            }
            else
            {
                // Expired quads collapse to a single point, so they draw nothing while the index
                // buffer stays unchanged.
                vertices[i * 4] = Vector3.zero;
                vertices[i * 4 + 1] = Vector3.zero;
                vertices[i * 4 + 2] = Vector3.zero;
                vertices[i * 4 + 3] = Vector3.zero;
            }
        }

        // Triangles and uv2 are not reassigned, since they do not change after Start.
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.colors = colors;
        mesh.normals = normals;

    }

    public Vector3 speedMin;
    public Vector3 speedMax;

    public Color colorMin = Color.white;
    public Color colorMax = Color.white;

    public bool staticY = true;

    /// <summary>
    /// With infiniteDistance set and a main camera present, moves this object to the camera's x and
    /// z each frame, and also its y unless staticY, so the clouds keep their distance however far
    /// the camera travels.
    /// </summary>
    public void LateUpdate()
    {
        if (!infiniteDistance)
        {
            return;
        }
        if(MasterManager.mainCamera == null)
        {
            return;
        }

        if (MasterManager.mainCamera)
        {
            this.transform.position = new Vector3(MasterManager.mainCamera.transform.position.x, (staticY ? this.transform.position.y : MasterManager.mainCamera.transform.position.y), MasterManager.mainCamera.transform.position.z);
        }
    }

    public bool infiniteDistance = false;
}

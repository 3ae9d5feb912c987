/*
 * An expanding lava ring. Start places twelve trigger capsules around the ring. Each frame the
 * object grows uniformly, is pushed down so the ring's top never sits more than maxHeight above
 * its starting height, and past maxScale sinks until below that height and is destroyed. A
 * scrolling shader offset animates the surface, and the hero collider entering a trigger takes one
 * damage, pushed outward from the centre.
 */
using UnityEngine;

public class LavaWave : MonoBehaviour
{
    public float scaleSpeed = 3F;
    public float maxHeight = 1F;
    public float maxScale = 20F;
    public float speedDown;
    public bool damage = true;

    /// <summary>
    /// Ends up holding the last capsule created, and Update uses its bounds as the ring's height
    /// probe.
    /// </summary>
    private GameObject capsule;

    private Vector4 offset = Vector4.zero;
    private float yRef;
    private Material material;
    private Vector4 offsetMove;

	void Start ()
    {
        material = GetComponentInChildren<MeshRenderer>().material;

        offset = new Vector4(Random.Range(0F, 1F), Random.Range(0F, 1F), Random.Range(0F, 1F), Random.Range(0F, 1F));
        // Scroll speeds per second work out to (-0.05, -0.085, 0, 0.1).
        offsetMove = new Vector4(10f, 17f, 0F, -20f) * -0.005f;

        // Reference height for both limits. With maxHeight 1, a probe top at yRef + 1.3 moves the
        // whole wave 0.3 down that frame.
        yRef = transform.position.y;

        // Create lethal capsules for ring
        int n = 12;
        // Angles step by 360/12 = 30 degrees. Each capsule sits 0.95 units out along the rotated
        // forward and 0.06 below the centre.
        for (int i = 0; i < n; ++i)
        {
            capsule = new GameObject();
            CapsuleCollider coll = capsule.AddComponent<CapsuleCollider>();
            // Direction 0 lays each capsule along its local x axis.
            coll.direction = 0;
            coll.radius = 0.18F;
            coll.height = 0.8f;
            coll.isTrigger = true;
            coll.gameObject.layer = Utils.lavaLayerNumber;

            Quaternion dir = Quaternion.Euler(0F, 360F * i / n, 0F);
            capsule.transform.position = transform.position + dir * transform.forward * 0.95F - Vector3.up * 0.06f;
            capsule.transform.rotation = dir;
            // Capsules are parented after placement, so they grow with the ring as it scales.
            capsule.transform.parent = transform;
        }
    }

    void Update()
    {
        // Expanding wave
        transform.localScale += Vector3.one * scaleSpeed * Time.deltaTime;

        // Pull on ground floor
        if (capsule.GetComponent<Collider>().bounds.max.y > yRef + maxHeight)
            transform.position -= Vector3.up * (capsule.GetComponent<Collider>().bounds.max.y - yRef - maxHeight);
        
        // Going down and destroy
        if (transform.localScale.x > maxScale)
        {
            // Abs makes the sign of speedDown irrelevant; the wave always sinks.
            transform.position -= Vector3.up * Mathf.Abs(speedDown) * Time.deltaTime;
            // Destruction waits until the probe's top falls below the starting height.
            if (capsule.GetComponent<Collider>().bounds.max.y < yRef)
                Destroy(gameObject);
        }

        // The offset grows without wrapping.
        offset += offsetMove * Time.deltaTime;
        material.SetVector("_Offset", offset);
    }

    void OnTriggerEnter(Collider c)
    {
        if (c.name == "heroCollider" && damage)
        {
            Vector3 normal = (c.transform.position - transform.position).normalized;
            // The third argument is integer division of the frame count, so frame 125 gives 2.
            Utils.GetPlayer(c.gameObject).GetComponent<MainCharacterControl>().Damage(1, normal * 5f, Time.frameCount / 60, "lavaWave");
        }
    }
}

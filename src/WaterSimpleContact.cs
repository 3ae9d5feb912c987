/*
 * Spawns the splash prefab wherever the object's height reaches 0 between frames, as judged by
 * Utils.HasReachedValue against the previous frame's height.
 */
using UnityEngine;

public class WaterSimpleContact : MonoBehaviour
{
    public GameObject splash;
    public float offsetYUp;
    public float offsetYDown;
    float lastY;

    // Use this for initialization
    void Start()
    {
		lastY = transform.position.y;
    }
    // Update is called once per frame
    void Update()
    {
        if(Utils.HasReachedValue(transform.position.y, lastY, 0))
        {
            Utils.Instantiate(splash, transform.position, Quaternion.identity);
        }

        // The negated heights apply the same test with the direction of travel mirrored.
        if(Utils.HasReachedValue(-transform.position.y, -lastY, 0))
        {
            Utils.Instantiate(splash, transform.position, Quaternion.identity);
        }

        lastY = transform.position.y;
    }
}

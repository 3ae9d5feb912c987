using UnityEngine;

public class SunControl : MonoBehaviour
{
    public float period = 10.0f;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // One full turn about the local x axis every period seconds.
        transform.Rotate(Vector3.right * Time.deltaTime * 360f / period);
    }
}

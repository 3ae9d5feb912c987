/*
 * Spawns a particle at a random spot within 10 units of the player horizontally and 2 units below,
 * then homes it toward the player's left hand while it spins once per second around Y.
 */
using UnityEngine;

public class MagneticEnergyParticle : MonoBehaviour
{
    public Transform particleLocalTransform;

    public float life;

    float startTime;

    float yAmplitude = 1.0f;
    float zAmplitude = 1.0f; 

    // Use this for initialization
    void Start()
    {
        Vector2 pos2d = Random.insideUnitCircle * 10.0f;
        transform.position = MasterManager.playerControl.transform.position + new Vector3(pos2d.x, 0, pos2d.y) - Vector3.up * 2.0f;
        transform.rotation = Quaternion.Euler(Random.Range(0f, 360f) * Vector3.up);

        startTime = Time.time;

        yAmplitude = Random.Range(0, 1f);
        zAmplitude = Random.Range(0, 1.5f);
    }

    // Update is called once per frame
    void Update()
    {
        float normalizedTime = (Time.time - startTime) / life;

        // The catch-up rate rises from 3 to 14 over life seconds and stays at 14 afterwards, so
        // the pull tightens with age.
        float speedFactor = Mathf.Lerp(3.0f, 14.0f, Mathf.Clamp(normalizedTime, 0.0f, 1.0f));
        transform.position = Vector3.Lerp(transform.position, MasterManager.playerControl.leftHandTransform.position, speedFactor * Time.deltaTime);

        transform.rotation *= Quaternion.Euler(new Vector3(0, Time.deltaTime * 360f, 0));

        // The offset (1 - cos 2πt) / 2 times each amplitude rises from 0 to the full amplitude at
        // t = 0.5 and back to 0 at t = 1, making one arc per life.
        particleLocalTransform.localPosition = (1 - Mathf.Cos(normalizedTime * 2 * Mathf.PI)) * zAmplitude * 0.5f * Vector3.forward +
            (1 - Mathf.Cos(normalizedTime * 2 * Mathf.PI)) * yAmplitude * 0.5f * Vector3.up;
    }
}

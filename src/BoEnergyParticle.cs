/*
 * Moves one glowing particle each frame toward a target point that itself moves. For Bo the point
 * wobbles around a spot offset from the held Bo item; for Shield it orbits the player at chest
 * height. Start seeds random amplitudes, phases and an orbit tilt once. Update then eases the
 * transform toward the point with a pull that stiffens as the particle ages, and spins it about Y.
 */
using UnityEngine;


public class BoEnergyParticle : MonoBehaviour
{
    public enum Type
    {
        Bo,
        Shield
    };

    public Transform particleLocalTransform;
    public BoEnergyParticle.Type type;
    public float life;
    float startTime;
    float time;
    float periodX;
    float periodY;
    float periodZ;
    float offset;
    float zOffset;
    Vector3 directionRot;
    float angleRot;
    float yAmplitude = 0.1f;
    float zAmplitude = 2f;
    float xAmplitude = 0.1f;
    float zGlobalAmplitude = 1f;
    float yGlobalAmplitude = 1f;

    void Start()
    {
        startTime = Time.time;

        xAmplitude = Random.Range(0.05f, 0.15f);
        yAmplitude = Random.Range(0.05f, 0.15f);
        zAmplitude = 1.5f;
        periodX = 0.5f;
        periodY = 0.5f;
        periodZ = 6f;
        yGlobalAmplitude = 0f;
        zGlobalAmplitude = 0f;
        offset = Random.Range(0f, 10f);
        zOffset = Random.Range(0f, 10f);
        directionRot = Random.onUnitSphere;
        angleRot = Random.Range(0f, 360f);
    }

    void Update()
    {
        // Normalised age: 0 at spawn and 1 after life seconds. It keeps growing past 1, so each
        // use below clamps it.
        float t = (Time.time - startTime) / life;
        // Summed frame time drives the oscillations, separately from the normalised age t.
        time += Time.deltaTime;

        // Follow rate rises from 3 to 14 over life and is used as a per-second Lerp fraction. At
        // 60 fps and t = 0 the particle closes about 5% of the gap each frame.
        float affectSpeed = Mathf.Lerp(3, 14, Mathf.Clamp(t, 0, 1));

        if (type == BoEnergyParticle.Type.Bo)
        {
            GameObject bo = MasterManager.playerControl.GetHeldItem(ItemName.Bo);
            // Target in the Bo's local space: x and y circle with a 0.5 s period and 0.05–0.15
            // amplitude. z swings ±0.75 (0.5 × 1.5) over 6 s around -0.6, so it spans -1.35 to
            // 0.15.
            Vector3 direction =
                bo.transform.TransformPoint(new Vector3(xAmplitude * Mathf.Cos((time / periodX) * 2 * Mathf.PI + offset), yAmplitude * Mathf.Sin((time / periodY) * 2 * Mathf.PI + offset), 0.5f * zAmplitude * Mathf.Sin((time / periodZ) * 2 * Mathf.PI + zOffset) - 0.6f));
            transform.position = Vector3.Lerp(transform.position, direction, affectSpeed * Time.deltaTime);
            // One full turn per second about local Y.
            transform.rotation *= Quaternion.Euler(new Vector3(0, Time.deltaTime * 360, 0));
            // (1 - cos 2πt) / 2 rises from 0 to 1 at t = 0.5 and falls back to 0 at t = 1. Start
            // sets both global amplitudes to 0, so this offset stays zero.
            particleLocalTransform.localPosition = (1 - Mathf.Cos(t * 2 * Mathf.PI)) * zGlobalAmplitude * 0.5f * Vector3.forward + (1 - Mathf.Cos(t * 2 * Mathf.PI)) * yGlobalAmplitude * 0.5f * Vector3.up;
        }
        else if (type == BoEnergyParticle.Type.Shield)
        {
            // Shield particles follow harder, with a rate from 10 to 25.
            affectSpeed = Mathf.Lerp(10, 25, Mathf.Clamp(t, 0, 1));
            GameObject bo = MasterManager.player;
            // Point 0.8 above the player's origin plus a 0.8-radius circle swept at 200 degrees
            // per second about Y. The random angle and axis tilt that circle, so each particle
            // orbits in its own plane.
            Vector3 direction = bo.transform.TransformPoint(Vector3.up * 0.8f +
                                Quaternion.AngleAxis(angleRot, directionRot) *
                                Quaternion.Euler(0, time * 200, 0) *
                                Vector3.forward * 0.8f);
                
            transform.position = Vector3.Lerp(transform.position, direction, affectSpeed * Time.deltaTime);
            transform.rotation *= Quaternion.Euler(new Vector3(0, Time.deltaTime * 360, 0));
            // Clears any offset left on the child so the particle sits exactly on its orbit.
            particleLocalTransform.localPosition = Vector3.zero;
        }
    }
}

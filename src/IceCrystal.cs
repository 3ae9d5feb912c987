/*
 * Ice crystals pass a beam along a chain. A crystal with nonzero state casts a ray forward from
 * verticalOffset above its origin, passes 1 to Trigger on each newly hit non-sink crystal and -1
 * to the one it left, so state counts incoming beams. A sink is passed 1 only after the beam has
 * held on it for sinkMeltDelay, and is passed -1 on release only if that point was reached. A sink
 * whose count reaches sinkPower plays a meltdown cutscene when the change came from the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IceCrystal : Mechanics
{
    /// <summary>
    /// Number of incoming beams a sink needs before the meltdown cutscene plays.
    /// </summary>
    public int sinkPower = 1;
    public float verticalOffset = 2f;
    public float lightPowerOn = 1f;
    public float lightPowerOff = 0.2f;
    public float lightEmissionOn = 0.56f;
    public float lightEmissionOff = 0.36f;

    private Animation anim;
    private LineRenderer lineRenderer;
    private IceCrystal lastTouchedIceCrystal = null;
    private GameObject lastTouchedGameObject = null;

    public bool isSink = false;
    /// <summary>
    /// Seconds the beam has stayed on the current sink target; it is reset whenever the target
    /// changes.
    /// </summary>
    private float sinkExposureTime = 0.0f;
    /// <summary>
    /// Hold time before a sink target is passed 1.
    /// </summary>
    private float sinkMeltDelay = 1.0f;
    /// <summary>
    /// Written to the material's _MeltThreshold every frame while this crystal is a sink.
    /// </summary>
    public float meltThreshold = -0.1f;

    private Light light;
    private Material material;

    void Awake()
    {
        anim = GetComponentInChildren<Animation>();
        lineRenderer = GetComponentInChildren<LineRenderer>();
        light = GetComponentInChildren<Light>();
        MeshRenderer r = GetComponentInChildren<MeshRenderer>();
        if(r != null)
        {
            material = r.material;
        }
    }

    protected override void UpdateInternState(int triggerValue)
    {
        // Additive: each arriving beam adds 1 and each leaving one subtracts 1, so two emitters on
        // one crystal give state 2.
        state += triggerValue;

        // The downstream target is released here because Update's off path returns before its own
        // release code. The release can cascade along the chain.
        if(!isSink && state == 0)
        {
            // Make both point equals to remove line
            if (lineRenderer != null)
            {
                lineRenderer.SetPosition(0, transform.position + verticalOffset * transform.up);
                lineRenderer.SetPosition(1, transform.position + verticalOffset * transform.up);
            }

            // Deactivate last touched icecrystal
            if (lastTouchedIceCrystal != null)
            {
                // A sink is passed -1 only if the delay was reached, since only then was it passed
                // 1, which keeps its count balanced.
                if (!lastTouchedIceCrystal.isSink || sinkExposureTime >= sinkMeltDelay)
                    lastTouchedIceCrystal.Trigger(-1);
            }

            lastTouchedGameObject = null;
            lastTouchedIceCrystal = null;
            sinkExposureTime = 0.0f;
        }
    }

    protected override void ManageAnimations(string origin)
    {
        StartCoroutine(IceCrystalSwitch(origin));
    }

    IEnumerator IceCrystalSwitch(string origin)
    {
        // Only a sink with at least sinkPower beams, changed from the player with a camera
        // available, plays the meltdown.
        if (origin == "player" && GetCamera() && isSink && state >= sinkPower)
        {
            MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
            GameObject cam = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
            Utils.MoveAtCameraFrame(cam, GetCamera().transform);
            Debug.Log("set cam " + Time.time);

            yield return new WaitForSeconds(0.5f);

            anim.Play("iceCrystalMeltdown");
            yield return new WaitForSeconds(3f);

            Debug.Log("remove cam " + Time.time);
            MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
            MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
        }
    }

    void Update()
    {
        // Unlit crystals and every sink take this path: the line collapses, light and emission
        // fade, and the method returns before the raycast. A sink therefore never emits a beam.
        if(state == 0 || isSink)
        {
            // Make both point equals to remove line
            if(lineRenderer != null)
            {
                lineRenderer.SetPosition(0, transform.position + verticalOffset * transform.up);
                lineRenderer.SetPosition(1, transform.position + verticalOffset * transform.up);
            }

            // Set light off
            if(light != null)
            {
                // Lerp by deltaTime closes that fraction of the gap each frame. At 60 fps, going
                // from 1 toward 0.2, the first step removes about 0.013.
                light.intensity = Mathf.Lerp(light.intensity, lightPowerOff, Time.deltaTime);
            }

            // Set emissive off
            if(material != null)
            {
                Color emi = material.GetColor("_EmissionColor");
                // Only the alpha of the emission colour is eased; its RGB stays as set on the
                // material.
                emi.a = Mathf.Lerp(emi.a, lightEmissionOff, Time.deltaTime);
                material.SetColor("_EmissionColor", emi);

                if (isSink)
                    material.SetFloat("_MeltThreshold", meltThreshold);
            }

            return;
        }


        // Sinking icecrystal will never be turned on
        if(state == 1 && !isSink)
        {
            // Set light on
            if(light != null)
            {
                // Brightening runs only at exactly one incoming beam. At 2 or more the crystal
                // still casts its beam below but keeps its current light levels.
                light.intensity = Mathf.Lerp(light.intensity, lightPowerOn, Time.deltaTime);
            }

            // Set emissive on
            if(material != null)
            {
                Color emi = material.GetColor("_EmissionColor");
                emi.a = Mathf.Lerp(emi.a, lightEmissionOn, Time.deltaTime);
                material.SetColor("_EmissionColor", emi);
            }
        }

        // Increment sinking timer
        if (lastTouchedIceCrystal != null && lastTouchedIceCrystal.isSink)
        {
            // The timer runs only while the current target is a sink.
            float last = sinkExposureTime;
            sinkExposureTime += Time.deltaTime;

            // The sink is passed 1 only on the frame the timer crosses the delay. With a delay of
            // 1 and 0.4 s frames, that happens on the third frame (0.4, 0.8, 1.2).
            if (last < sinkMeltDelay && sinkExposureTime >= sinkMeltDelay)
                lastTouchedIceCrystal.Trigger(1);
        }

        // Draw line pointing at ice crystal
        RaycastHit hit;
        // The ray has no layer mask, so any collider within 250 units stops the beam.
        bool rayHit = Physics.Raycast(transform.position + verticalOffset * transform.up, transform.forward, out hit, 250f);

        // If line hit something
        if(rayHit)
        {
            // Draw line pointing at detected object
            if(lineRenderer != null)
            {
                lineRenderer.SetPosition(0, transform.position + verticalOffset * transform.up);
                // The line end is pushed 0.2 past the hit point along forward so it reaches into
                // the surface.
                lineRenderer.SetPosition(1, hit.point + transform.forward * 0.2f);
            }

            // Targets are compared by GameObject, so moving between two colliders of one crystal
            // passes it 1 and then -1. Because the +1 comes first, its count never dips to 0 and
            // does not release its own target.
            if(hit.collider.gameObject != lastTouchedGameObject)
            {
                lastTouchedGameObject = hit.collider.gameObject;
                // The lookup goes through parents, so a child collider of a crystal counts as
                // hitting that crystal.
                IceCrystal iceCrystal = lastTouchedGameObject.GetComponentInParent<IceCrystal>();

                // Trigger newly touched ice crystal
                if (iceCrystal != null && !iceCrystal.isSink)
                    iceCrystal.Trigger(1);
                
                // Untrigger last touched ice crystal
                if (lastTouchedIceCrystal != null)
                {
                    // The same balance rule for sinks applies as in UpdateInternState.
                    if (!lastTouchedIceCrystal.isSink || sinkExposureTime >= sinkMeltDelay)
                        lastTouchedIceCrystal.Trigger(-1);
                }

                // Reset timer
                sinkExposureTime = 0.0f;

                // last is now this one
                lastTouchedIceCrystal = iceCrystal;
            }
        }
        else
        {
            // No hit, full length line
            if (lineRenderer != null)
            {
                lineRenderer.SetPosition(0, transform.position + verticalOffset * transform.up);
                // With no hit the line is drawn 150 units long, although the ray reaches 250.
                lineRenderer.SetPosition(1, transform.position + verticalOffset * transform.up + transform.forward * 150f);
            }

            // Deactivate last touched ice crystal
            if (lastTouchedIceCrystal != null)
            {
                if (!lastTouchedIceCrystal.isSink || sinkExposureTime >= sinkMeltDelay)
                    lastTouchedIceCrystal.Trigger(-1);
            }

            // Reset timer
            sinkExposureTime = 0.0f;


            lastTouchedGameObject = null;
            lastTouchedIceCrystal = null;
        }
    }
}

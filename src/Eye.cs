/*
 * Watches for the player and passes 0 to Trigger once the player has stayed in sight for longer
 * than seenDuration; each frame the player is out of its field of view it passes 1 instead. Update
 * first runs the cheap forward-and-range test in IsPlayerInFieldOfView, and only inside that zone
 * casts the line-of-sight ray in IsPlayerVisible. The result picks one of three branches that
 * recolour the LineRenderer beam and the eye's emissive material and may queue spoken lines.
 * eyeState latches to 1 when the timer runs out and is cleared only when the player leaves the
 * zone, so the eye stays red while the player hides nearby.
 */
using UnityEngine;

public class Eye : Mechanics
{
    /// <summary>
    /// Seconds of unbroken sight before the alarm. timeSeen / seenDuration also drives the
    /// green-to-red blend, so with 3.0 a player seen for 1.5 s gets the halfway colour.
    /// </summary>
    public float seenDuration = 3.0f;
    /// <summary>
    /// Serves both as the field-of-view range and as the length of the sight ray.
    /// </summary>
    public float visibilityDistance = 20.0f;

    private bool lastSeen = false;
    private bool seen = false;
    private bool inZone = false;
    /// <summary>
    /// Grows only while the player is seen. It resets when the player leaves the zone, and also
    /// while the player is hidden in the zone if eyeState is still 0.
    /// </summary>
    private float timeSeen = 0.0f;
    private float lastTimeSeen = 0.0f;
    private Material eyeIllum;
    /// <summary>
    /// 0 while watching, 1 after the alarm has fired. The value 1 unlocks the hidden and not-hidden
    /// taunts.
    /// </summary>
    private int eyeState = 0;

    private LineRenderer lineRenderer;

    private Speaker speaker;

    private void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        speaker = GetComponentInChildren<Speaker>(true);
        // Takes the second material of the first child MeshRenderer. Renderer.materials returns
        // this renderer's own material instances, so the emissive edits below change only this
        // eye.
        eyeIllum = GetComponentInChildren<MeshRenderer>(true).materials[1];
    }

    protected override void UpdateInternState(int triggerValue)
    {
        // ManageAnimations reads this copy of the trigger value to pick its line.
        state = triggerValue;
    }

    bool IsPlayerVisible()
    {
        if (MasterManager.playerControl.invisible)
            return false;

        RaycastHit hit;
        Vector3 origin = transform.position;
        // Aims at three quarters of the controller height above the player's position, the same
        // point the beam is later drawn to.
        Vector3 playerPoint = MasterManager.player.transform.position + 0.75f * MasterManager.playerCharacterController.height * Vector3.up;
        Vector3 direction = playerPoint - origin;

        // The mask decides what can block the ray. The player counts as visible only when the
        // first collider hit is on the player layer, so anything in between hides them.
        if (Physics.Raycast(origin, direction, out hit, visibilityDistance, Utils.iaPlayerVisibilityMask))
        {
            if (hit.collider.gameObject.layer == Utils.playerLayerNumber)
                return true;
        }

        return false;
    }

    bool IsPlayerInFieldOfView()
    {
        Vector3 playerPoint = MasterManager.player.transform.position + 0.75f * MasterManager.playerCharacterController.height * Vector3.up;
        // The reference point sits 0.3 units behind the eye, so a player level with the eye's face
        // still counts as in front. A positive dot product with forward only means the forward
        // half-space; there is no angular limit.
        Vector3 directionDiff = playerPoint - (transform.position - 0.3f * transform.forward);
        return Vector3.Dot(directionDiff, transform.forward) > 0.0f && directionDiff.magnitude < visibilityDistance;
    }

    protected override void ManageAnimations(string origin)
    {
        if (speaker == null)
            return;

        // state 0 selects an alarm line in red. state 1, further down, selects a reassuring line
        // in green.
        if (state == 0)
        {
            // Integer Random.Range excludes its upper bound, so the key suffix is 0 or 1.
            speaker.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("eyeSeen" + Random.Range(0, 2)), Color.red);

            if (outputs != null && outputs.Count > 0)
            {
                // Only the first output is inspected. If it has an Arena that reports no further
                // wave is possible, two more lines are queued after the alarm line.
                Arena m = outputs[0].GetComponent<Arena>();
                if (m != null && !m.IsNextWavePossible())
                {
                    speaker.AddSentence(MasterManager.Get().globalLocalization.GetLine("eyeSeenNoGuard0"), Color.red);
                    speaker.AddSentence(MasterManager.Get().globalLocalization.GetLine("eyeSeenNoGuard1"), Color.red);
                }
            }
        }

        if (state == 1)
        {
            speaker.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("eyeOK" + Random.Range(0, 2)), Color.green);
        }
    }

    void Update()
    {
        if (MasterManager.playerMasterPause())
            return;

        // Line of sight is tested only inside the zone, so out-of-zone frames skip the raycast.
        inZone = IsPlayerInFieldOfView();
        if(!inZone)
        {
            seen = false;
        }
        else
        {
            seen = IsPlayerVisible();
        }

        if (!inZone)
        {
            timeSeen = 0.0f;

            // Runs on every out-of-zone frame, not just on the frame the player leaves.
            Trigger(1);

            // Fully transparent colours hide the beam without disabling the LineRenderer.
            Color tmp = new Color(0, 0, 0, 0);
            lineRenderer.SetColors(tmp, tmp);
            eyeIllum.SetColor("_EmissiveColor", Color.green);
            eyeState = 0;

            if (speaker != null && speaker.GetSentencesCount() == 0)
            {
                // A per-frame chance of deltaTime/40 averages one quiet line per 40 idle seconds
                // at any frame rate. At 60 fps that is about 0.00042 per frame.
                if (Random.Range(0.0f, 1.0f) < Time.deltaTime / 40.0f)
                    speaker.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("eyeQuiet" + Random.Range(0, 2)), Color.green);
            }
        }
        else if (seen)
        {
            timeSeen += Time.deltaTime;
            // Lerp clamps its factor at 1, so past seenDuration the colour stays pure red.
            Color tmp = Color.Lerp(Color.green, Color.red, timeSeen / seenDuration);
            tmp.a = 0.5f;
            lineRenderer.SetColors(tmp, tmp);
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, MasterManager.player.transform.position + 0.75f * MasterManager.playerCharacterController.height * Vector3.up);

            tmp.a = 1f;
            eyeIllum.SetColor("_EmissiveColor", tmp);

            // This stays true on every later frame of sight, so Trigger(0) repeats until the
            // player breaks sight or leaves.
            if (timeSeen > seenDuration)
            {
                tmp = new Color(0, 0, 0, 0);
                lineRenderer.SetColors(tmp, tmp);
                eyeIllum.SetColor("_EmissiveColor", Color.red);
                Trigger(0);
                eyeState = 1;
            }

            if (eyeState == 1 && speaker != null && speaker.GetSentencesCount() == 0)
            {
                // A per-frame chance of deltaTime/2 averages one taunt per two idle seconds.
                if (Random.Range(0.0f, 1.0f) < Time.deltaTime / 2.0f)
                    speaker.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("eyeNotHidden" + Random.Range(0, 4)), Color.red);
            }
        }
        else
        {
            // Hiding inside the zone before the alarm resets the timer, so the sight must be
            // unbroken. After the alarm, hiding keeps the eye red.
            if (eyeState == 0)
            {
                timeSeen = 0.0f;
                eyeIllum.SetColor("_EmissiveColor", Color.green);
            }
            else
            {
                eyeIllum.SetColor("_EmissiveColor", Color.red);
            }
            Color tmp = new Color(0, 0, 0, 0);
            lineRenderer.SetColors(tmp, tmp);

            if (eyeState == 1 && speaker != null && speaker.GetSentencesCount() == 0)
            {
                // The suffix ranges over 0 to 7, so eight eyeHidden keys are needed.
                if (Random.Range(0.0f, 1.0f) < Time.deltaTime / 2.0f)
                    speaker.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("eyeHidden" + Random.Range(0, 8)), Color.red);
            }
        }

        lastTimeSeen = timeSeen;
        lastSeen = seen;
    }
}

/*
 * Makes a plant that any trigger value switches to state 1. ManageAnimations either runs a
 * cutscene through Anim, when origin is "player" and GetCamera returns a camera, or snaps scale
 * and tag straight to the state. Anim frames the cutscene camera, waits a second, plays the grow
 * clip forward or reversed, and releases the camera 2.5 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GrowingPlant : Mechanics
{
    void Awake()
    {
        // The clip is loaded from Resources at runtime and registered under the name Anim plays.
        gameObject.AddComponent<Animation>();
        GetComponent<Animation>().AddClip((AnimationClip)Resources.Load("Animations/plantGrow"), "plantGrow");
    }

    protected override void UpdateInternState(int triggerValue)
    {
        // Ignores the trigger value, so once triggered the state stays 1 through this method.
        state = 1;
    }

    protected override void ManageAnimations(string origin)
    {
        if (origin == "player" && GetCamera() != null)
        {
            StartCoroutine(Anim());
        }
        else
        {
            if (state == 1)
            {
                // Scale and tag change together, so the plant is full size exactly when it is
                // tagged Climbable.
                transform.localScale = Vector3.one;
                tag = "Climbable";
            }
            else
            {
                transform.localScale = Vector3.one * 0.1f;
                tag = "Untagged";
            }
        }
    }

    IEnumerator Anim()
    {
        MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
        GameObject cam = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
        Utils.MoveAtCameraFrame(cam, GetCamera().transform);
        MasterManager.playerControl.SetCutSceneStartState();

        yield return new WaitForSeconds(1f);

        if (state == 0)
        {
            // Starting at normalized time 1 with speed -1 plays the clip backward from its end.
            GetComponent<Animation>()["plantGrow"].normalizedTime = 1f;
            GetComponent<Animation>()["plantGrow"].speed = -1f;
            Debug.Log("REVERSE PLAY");
        }
        else
        {
            GetComponent<Animation>()["plantGrow"].normalizedTime = 0f;
            GetComponent<Animation>()["plantGrow"].speed = 1f;
            // The tag is set when playback starts, not when the clip ends.
            tag = "Climbable";
            Debug.Log("NORMAL PLAY");
        }

        GetComponent<Animation>().Play("plantGrow");

        // The cutscene is held for 2.5 seconds after the clip starts before the registrations are
        // removed.
        yield return new WaitForSeconds(2.5f);

        MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
        MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
    }
}

/*
 * Toggles a barrier from isPowered: state 0 enables every child collider and state 1 disables
 * them. Renderers follow the same state at once, unless the change came from the player and
 * GetCamera returns a camera. In that case Anim frames a cutscene camera, after a second plays the
 * magneticColliderOn clip, reversed when state is 1, and releases the camera three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MagneticCollider : Mechanics
{
    private Collider[] colliders;
    private MeshRenderer[] meshRenderers;

    void Awake()
    {
        // Children are cached once at Awake, so colliders or renderers added later are never
        // toggled.
        colliders = GetComponentsInChildren<Collider>();
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        gameObject.AddComponent<Animation>();
        GetComponent<Animation>().AddClip((AnimationClip)Resources.Load("Animations/magneticColliderOn"), "magneticColliderOn");
    }

    protected override void UpdateInternState(int triggerValue)
    {
        state = isPowered;
    }

    protected override void ManageAnimations(string origin)
    {
        // Colliders switch immediately even on the cutscene path, so collision changes before the
        // clip plays.
        foreach (Collider c in colliders)
            c.enabled = (state == 0);

        Debug.Log("Magnetic Anim from " + origin);
        
        // On the cutscene path the renderers are not toggled here; only the clip runs.
        if(origin == "player" && GetCamera() != null)
        {
            StartCoroutine(Anim());
        }
        else
        {
            foreach (MeshRenderer renderer in meshRenderers)
                renderer.enabled = (state == 0);
        }
    }

    IEnumerator Anim()
    {
        MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
        GameObject cam = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
        Utils.MoveAtCameraFrame(cam, GetCamera().transform);

        yield return new WaitForSeconds(1f);

        // Turning off plays the clip backward from its end, and turning on plays it forward from
        // the start.
        if (state == 1)
        {
            GetComponent<Animation>()["magneticColliderOn"].normalizedTime = 1f;
            GetComponent<Animation>()["magneticColliderOn"].speed = -1f;
            Debug.Log("REVERSE PLAY");
        }
        else
        {
            GetComponent<Animation>()["magneticColliderOn"].normalizedTime = 0f;
            GetComponent<Animation>()["magneticColliderOn"].speed = 1f;
            Debug.Log("NORMAL PLAY");
        }

        GetComponent<Animation>().Play("magneticColliderOn");

        yield return new WaitForSeconds(3f);

        MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
        MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
    }
}

/*
 * Turns child rendering, particle emission, lights and colliders on or off by their distance from
 * the main camera, checking at a fixed period in a coroutine. A static counter staggers the first
 * check of each instance by up to one second, so many instances do not all test in the same frame.
 * Mesh and skinned renderers are kept on while the map menu is open, whatever the distance.
 */
using UnityEngine;
using System.Collections;

public class RendererOptimisation : MonoBehaviour
{

    /// <summary>
    /// Shared by all instances and increased on every OnEnable; the first delay is (offset % 60) /
    /// 60 s, so the 75th start waits 15/60 = 0.25 s.
    /// </summary>
    private static int offset = 0;
    private MeshRenderer sr;
    private SkinnedMeshRenderer smr;
    private ParticleSystem ps;
    private Light l;
    private Collider[] cs;

    /// <summary>
    /// Each optimize flag needs the matching component somewhere in the children, since Start
    /// caches only the first one found (all colliders for the collider option).
    /// </summary>
    public Parameters parameters;

    [System.Serializable]
    public class Parameters
    {
        public string prefabName;
        public bool optimizeMeshRenderer = true;
        public bool optimizeSkinnedMeshRenderer;
        public bool optimizeParticleSystem;
        public bool optimizeLight;
        public bool optimizeColliders;

        public float renderDistance = 70f;
        public float colliderDistance = 100f;
        public float period = 2f;
    }


	// Use this for initialization
	void Start ()
    {
        sr = GetComponentInChildren<MeshRenderer>();
        smr = GetComponentInChildren<SkinnedMeshRenderer>();
        ps = GetComponentInChildren<ParticleSystem>();
        l = GetComponentInChildren<Light>();
        cs = GetComponentsInChildren<Collider>();
    }

    IEnumerator CheckOptim(int id)
    {
        yield return new WaitForSeconds((offset%60)/60f);
        while (true)
        {
            // With no camera the checks are skipped, but the loop still waits a period before
            // trying again.
            if (MasterManager.mainCamera != null)
            {
                float dist = Vector3.Distance(transform.position, MasterManager.mainCamera.transform.position);
                bool isMap = false;
                if (parameters.optimizeMeshRenderer)
                {
                    // isMap is true only in game, in the link menu, with the map page shown; it
                    // overrides the distance test and turns the renderer on.
                    isMap = GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.LinkMenu && SavedGame.Get().menu.linkCurrentMenu == MenuSaveData.Menu.Map;
                    if (sr.enabled && dist > parameters.renderDistance && !isMap)
                    {
                        sr.enabled = false;
                    }
                    else if (!sr.enabled && dist <= parameters.renderDistance || isMap)
                    {
                        sr.enabled = true;
                    }
                }
                if (parameters.optimizeSkinnedMeshRenderer)
                {
                    isMap = GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.LinkMenu && SavedGame.Get().menu.linkCurrentMenu == MenuSaveData.Menu.Map;
                    if (smr.enabled && dist > parameters.renderDistance && !isMap)
                    {
                        smr.enabled = false;
                    }
                    else if (!smr.enabled && dist <= parameters.renderDistance || isMap)
                    {
                        smr.enabled = true;
                    }
                }
                if (parameters.optimizeParticleSystem)
                {
                    // Particles and lights use the render distance but have no map override.
                    if (ps.enableEmission && dist > parameters.renderDistance)
                    {
                        ps.enableEmission = false;
                    }
                    else if (!ps.enableEmission && dist <= parameters.renderDistance)
                    {
                        ps.enableEmission = true;
                    }
                }
                if (parameters.optimizeLight)
                {
                    if (l.enabled && dist > parameters.renderDistance)
                    {
                        l.enabled = false;
                    }
                    else if (!l.enabled && dist <= parameters.renderDistance)
                    {
                        l.enabled = true;
                    }
                }
                if (parameters.optimizeColliders)
                {
                    // All colliders switch together, and the first collider's state stands for the
                    // whole set; they use their own distance, 100 by default against 70 for
                    // rendering.
                    if (cs[0].enabled && dist > parameters.colliderDistance)
                    {
                        for (int i = 0; i < cs.Length; i++)
                        {
                            cs[i].enabled = false;
                        }
                    }
                    else if (!cs[0].enabled && dist <= parameters.colliderDistance)
                    {
                        for (int i = 0; i < cs.Length; i++)
                        {
                            cs[i].enabled = true;
                        }
                    }
                }
            } 
            yield return new WaitForSeconds(parameters.period); //Loop period
        }
    }

    void OnEnable()
    {
        StartCoroutine(CheckOptim(offset++)); //Warning, not possible to stop / restart coroutine re-enabling component
    }
}

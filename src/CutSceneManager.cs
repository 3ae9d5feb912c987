/*
 * Tracks active cutscenes and users of the shared cutscene camera, so other code can ask whether
 * anything is playing or can be skipped. Users register by name: GetCutsceneCamera adds a name to
 * currentCameras, creates the camera on first use and sets the main camera's cutSceneFactor to 1.
 * RemoveCutsceneCamera sets that factor back to 0 when the last name goes. Anims registered
 * without a scene are stored as null, count as mini cutscenes and make the current set
 * unescapable. Play instantiates a cutscene prefab, optionally after a fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CutSceneManager : MonoBehaviour {

    private GameObject cutsceneCamera;
    private MouseCameraControl mainCameraControl;

    /// <summary>
    /// Keyed by cutscene name; the one-argument RegisterAnim stores null, which IsMiniPlaying
    /// treats as a mini cutscene.
    /// </summary>
    public Dictionary<string, BasicCutscene> currentAnims = new Dictionary<string, BasicCutscene>();

    public GameObject GetCutsceneCamera(string registerName)
    {
        // Assigning through the indexer makes a repeated name count once, so a single
        // RemoveCutsceneCamera call releases it however often it was requested.
        currentCameras[registerName] = "inUse";
        if (cutsceneCamera == null)
        {
            cutsceneCamera = Utils.Instantiate("Prefabs/Utils/cutsceneCamera");
            cutsceneCamera.GetComponent<Camera>().enabled = false;
            Camera.main.GetComponent<MouseCameraControl>().cutSceneCamera = cutsceneCamera.GetComponent<Camera>();
        }
        Camera.main.GetComponent<MouseCameraControl>().cutSceneFactor = 1.0f;
        return cutsceneCamera;
    }

    public void RemoveCutsceneCamera(string registerName)
    {
        if(currentCameras.ContainsKey(registerName))
        { 
            currentCameras.Remove(registerName);
            // cutSceneFactor goes back to 0 only after the last registered name is removed.
            if(currentCameras.Count == 0)
            {
                Camera.main.GetComponent<MouseCameraControl>().cutSceneFactor = 0.0f;
            }
        }
    }

    public bool IsUsingCutsceneCamera()
    {
        return currentCameras.Count > 0;
    } 

    public void RegisterAnim(string sceneName)
    {
        currentAnims[sceneName] = null;
    }

    public void RegisterAnim(string sceneName, BasicCutscene scene)
    {
        Debug.Log("Register Anim " + scene);
        currentAnims[sceneName] = scene;
    }

    public void RemoveAnim(string sceneName)
    {
        if (currentAnims.ContainsKey(sceneName))
        {
            currentAnims.Remove(sceneName);
        }
    }

    public void CleanAll()
    {
        currentAnims.Clear();
        currentCameras.Clear();
    }

    public Dictionary<string, string> currentCameras = new Dictionary<string, string>();

    public bool IsPlaying()
    {
        return currentAnims.Count > 0;
    }

    public bool IsMiniPlaying()
    {
        foreach (KeyValuePair<string, BasicCutscene> pair in currentAnims)
        {
            if (pair.Value == null)
                return true;
        }
        return false;
    }

    public bool IsAnythingPlaying()
    {
        return IsPlaying() || IsMiniPlaying();
    }

    public static CutSceneManager Get()
    {
        GameObject obj = GameObject.FindGameObjectWithTag("MasterManager");
        return obj.GetComponent<CutSceneManager>();
    }

    public void Play(string anim)
    {
        Play(anim, false);
    }

    public void Play(string anim, bool fade)
    {
        if(fade)
        {
            StartCoroutine(PlayWithFadeCoroutine(anim));
        }
        else
        {
            Utils.Instantiate("Prefabs/Cutscenes/" + anim);
        }
    }

    IEnumerator PlayWithFadeCoroutine(string anim)
    {
        FadeScreenManager fadeScript = FadeScreenManager.Get();
        // Only when the fade factor is above zero does it fade out and wait fadeLength seconds
        // before instantiating; FadeIn is called in either case once the prefab exists.
        if (fadeScript.GetFactor() > 0.0f)
        {
            fadeScript.FadeOut();
            Debug.Log("Wait for " + fadeScript.fadeLength);
            yield return new WaitForSeconds(fadeScript.fadeLength);
        }

        Utils.Instantiate("Prefabs/Cutscenes/" + anim);

        fadeScript.FadeIn();
    }

    // Update is called once per frame
	void Update () {
	    if(!MasterManager.player)
        {
            return;
        }

        if(!mainCameraControl && Camera.main)
        {
            mainCameraControl = Camera.main.GetComponent<MouseCameraControl>();
        }

        if(!mainCameraControl)
        {
            return;
        }
	}

    public bool IsCurrentSceneEscapable()
    {
        bool escapable = true;
        // A single null entry makes the whole set unescapable at once; otherwise every registered
        // scene must be escapable, and an empty dictionary gives true.
        foreach (BasicCutscene scene in currentAnims.Values)
        {
            if (scene != null)
            {
                escapable = escapable && scene.isEscapable;
            }
            else
            {
                return false;
            }
        }
        return escapable;
    }

    public void EscapeCurrentCutscene()
    {
        if (GameManager.GetGameState() != GameManager.GameState.Game || !MasterManager.cutSceneManager.IsPlaying())
        {
            return;
        }

        // Looping over a copy keeps the loop valid if End calls change currentAnims.
        List<BasicCutscene> scenes = new List<BasicCutscene>(currentAnims.Values);
        foreach (BasicCutscene scene in scenes)
        {
            if (scene != null && scene.isEscapable)
            {
                scene.End("escape");
            }
        }
    }
}

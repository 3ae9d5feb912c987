/*
 * Keeps the timing state for a screen fade: each FadeOut or FadeIn call stores the duration,
 * direction and start time. Get finds the tagged instance or instantiates one from a prefab.
 * FadeIn places its start fadeBlackTime seconds ahead, delaying the fade-in by that much.
 */
using UnityEngine;

public class FadeScreenManager : MonoBehaviour {

    public float fadeLengthDefault = 1.0f;
    /// <summary>
    /// Overwritten by every FadeOut or FadeIn call; PlayWithFadeCoroutine waits this long after
    /// FadeOut.
    /// </summary>
    [HideInInspector]
    public float fadeLength = 1.0f;
    public float fadeBlackTime = 1.0f;

    public Texture2D fadeScreen;
    private float timeStart;

    private bool fadingOut;

    private float fadeFactor;

    // Use this for initialization
    void Start() {
        timeStart = Time.time;
    }

    public float GetFactor()
    {
        return fadeFactor;
    }

    public static FadeScreenManager Get()
    {
        GameObject gameObject = GameObject.FindGameObjectWithTag("FadeScreenManager");
        if (gameObject == null)
        {
            gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/fadeScreenManager"));
        }
        return gameObject.GetComponent<FadeScreenManager>();
    }

    public void FadeOut()
    {
        FadeOut(fadeLengthDefault);
    }

    public void FadeOut(float f)
    {
        fadeLength = f;
        fadingOut = true;
        timeStart = Time.time;
        Debug.Log("Fade from " + fadeFactor + " for " + fadeLength);
    }

    public void FadeIn()
    {
        FadeIn(fadeLengthDefault);
    }

    public void FadeIn(float f)
    {
        fadeLength = f;
        fadingOut = false;
        timeStart = Time.time + fadeBlackTime;
    }

    void OnGUI()
    {
    }	
}

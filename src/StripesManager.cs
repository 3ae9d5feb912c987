/*
 * Static accessors report the black-stripe factor; IsOn is the negation of IsOff.
 */
using UnityEngine;

public class StripesManager : MonoBehaviour {
    static float blackStripesFactor = 0f;

    public Texture blackTex;
    private float lastTime;
    [HideInInspector]
    public static float stripeLengthFactor=0.08f;
    // Use this for initialization
    void Start () {
        lastTime = Time.realtimeSinceStartup;
    }

    public static float GetFactor()
    {
        return blackStripesFactor;
    }
    public static bool IsOff()
    {
        // Uses a threshold rather than equality to zero: 0.00005 counts as off, 0.001 as on.
        return blackStripesFactor < 0.0001f;
    }
    public static bool IsOn()
    {
        return !IsOff();
    }

    void OnGUI() {
    }
}

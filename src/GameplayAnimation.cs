/*
 * Collects the Animation component's clip names at Awake, in enumeration order. LaunchOn plays the
 * first clip and LaunchOff the second, and each does nothing if that clip is missing.
 */
using UnityEngine;

public class GameplayAnimation : MonoBehaviour
{
    private Animation anim;
    private string[] names;

    void Awake()
    {
        anim = GetComponent<Animation>();

        if (anim == null)
            return;

        names = new string[anim.GetClipCount()];

        int i = 0;
        foreach (AnimationState state in anim)
        {
            names[i] = state.name;
            i++;
        }
    }

    public virtual void LaunchOn()
    {
        if (names != null && names.Length > 0)
            anim.Play(names[0]);
    }

    public virtual void LaunchOff()
    {
        if (names != null && names.Length > 1)
            anim.Play(names[1]);
    }
}

/*
 * Pressure plate. OnTriggerStay counts rigidbody-backed solid colliders, and FixedUpdate consumes
 * and resets that count. When bodies are present at state 0, Trigger(1) fires after delay seconds;
 * when the plate has been empty at state 1 for delayUp seconds, Trigger(-1) fires. The animation
 * is scrubbed by hand toward its end or start. Everything pauses outside normal play, during
 * cutscenes, or while stripes are on.
 */
using UnityEngine;


public class WeightSwitch : Mechanics
{
    Animation anim;
    int nbBodies;
    float delay;
    float d;
    string defaultAnim = string.Empty;
    float delayUp = 2f;

	void Start()
	{
		anim = GetComponentInChildren<Animation>();
        defaultAnim = anim.clip.name;
        
	}


    protected override void UpdateInternState(int triggerValue)
    {

        Debug.Log("Switch update intern state " + state);
        // Values other than 1 and -1 leave the state unchanged.
        if (triggerValue == 1) state = 1;
        else if (triggerValue == -1) state = 0;
        Debug.Log("Switch update intern state " + state);
    }

    void FixedUpdate()
    {
        if (GameManager.GetGameState() != GameManager.GameState.Game || GameManager.GetInGameState() != GameManager.InGameState.Play) return;
        if (MasterManager.cutSceneManager.IsPlaying() || MasterManager.cutSceneManager.IsMiniPlaying() || !StripesManager.IsOff()) return;

        if (nbBodies > 0 && state == 0) { d += Time.deltaTime; if (d >= delay) { Trigger(1); d = 0; } }
        else if (nbBodies == 0 && state == 1) { d += Time.deltaTime; if (d >= delayUp) { Trigger(-1); d = 0; } }
        else
        {
            d = 0f;
        }
        // Unity runs trigger callbacks after FixedUpdate in each physics step, so the count read
        // here was gathered during the previous step.
        nbBodies = 0;

        // Moves 0.5/length in normalized time per second, so a full press takes twice the clip
        // length; a 1 s clip needs 2 s.
        if(state == 1) {anim[defaultAnim].normalizedTime += Time.deltaTime * 0.5f / anim[defaultAnim].length;}
        else {anim[defaultAnim].normalizedTime -= Time.deltaTime * 0.5f / anim[defaultAnim].length;}
        anim[defaultAnim].normalizedTime = Mathf.Clamp(anim[defaultAnim].normalizedTime, 0f, 1f);
        anim[defaultAnim].enabled = true;
        anim[defaultAnim].weight = 1f;
        // The clip is enabled only for Sample so the pose is applied without the clip playing by
        // itself.
        anim.Sample();
        anim[defaultAnim].enabled = false;

    }



    void OnTriggerStay(Collider c)
    {
        // Trigger colliders and objects without a Rigidbody in their parents do not press the
        // plate.
        if (c.isTrigger || c.GetComponentInParent<Rigidbody>() == null) return;

        nbBodies++;
    }
  
}

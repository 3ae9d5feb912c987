/*
 * Configurable lever or button driven by TriggerType. IsActionnable decides whether the player may
 * use it. UpdateInternState changes state when powered and triggered with 1; with trigger 0 it
 * plays rest poses for LeverArm and DesertIdol. ManageAnimations picks the visual response for
 * each type: swapping the emissive texture, spawning a sound, or starting a coroutine. Each
 * coroutine registers a cutscene animation and camera under this object's full name and removes
 * them after a delay. Auto switches ignore the player's action and instead follow how many hero
 * colliders are inside their trigger volume.
 */
using UnityEngine;
using System.Collections;

public class Switch : Mechanics
{


    /// <summary>
    /// Once can only go from 0 to 1; Reversible toggles on every trigger.
    /// </summary>
    public enum SwitchType { Once, Reversible };
    public enum TriggerType { Normal, Magnetic, Auto, LeverArm, SimpleAnim, Arrow, DesertIdol };
    public SwitchType type;
    public TriggerType triggerType;

    private Animation anim;
    /// <summary>
    /// Only changed and read for TriggerType.Auto.
    /// </summary>
    private int autoNbCharacters = 0;

    public string key= string.Empty;

    /// <summary>
    /// Put into the _Illum slot while the switch is on or unpowered.
    /// </summary>
    public Texture black;
    MeshRenderer meshRenderer;
    Texture defaultTexture;

    public GameObject sound;


    /// <summary>
    /// Magnetic and Auto reach the final false, so the player can never use them directly. LeverArm
    /// and DesertIdol are usable when powered or when they have no inputs.
    /// </summary>
    public override bool IsActionnable() 
    {
        if (triggerType == TriggerType.Normal) { return IsSwitchable(); }
        else if (triggerType == TriggerType.LeverArm) { return (isPowered == 1 || inputs.Count == 0); }
        else if (triggerType == TriggerType.DesertIdol) { return (isPowered == 1 || inputs.Count == 0); }
        else if (triggerType == TriggerType.SimpleAnim) { return IsSwitchable(); }
        else if (triggerType == TriggerType.Arrow) { return true; }
        return false;
    }
    public override void Action() {}
    public override string GetActionNameKey() { return string.Empty;}
    public bool IsSwitchable() { return (type == SwitchType.Reversible || state == 0); }

    protected override void UpdateInternState(int triggerValue)
    {
        Debug.Log("Switch " + Utils.GetFullName(gameObject) + " update intern state " + state);
        // With power and a trigger of 1, a Reversible switch at state 1 goes to 0, while a Once
        // switch is set to 1 whatever its current state.
        if (isPowered == 1 && triggerValue == 1) { if (type == SwitchType.Reversible) { state = 1 - state; } else state = 1; }

        else if (triggerValue == 0 && triggerType == TriggerType.LeverArm)
        {
            // Trigger 0 only refreshes the resting pose to show whether power is present.
            if (isPowered == 0) anim.Play("leverArmSwitch_001_noLever");
            else
            {
                Debug.Log("Play Lever!");
                anim.Play("leverArmSwitch_002_lever");
            }
        }
        else if (triggerValue == 0 && triggerType == TriggerType.DesertIdol)
        {
            if (isPowered == 0)
            {
                bool hasOneGear = false;
                // The idol shows one gear as soon as any input object has state 1.
                for (int i=0;i<inputs.Count;i++)
                {
                    if (inputs[i].GetComponent<Mechanics>().state == 1) hasOneGear = true;
                }

                if (!hasOneGear) anim.Play("desertIdolSwitch_001_noGear");
                else anim.Play("desertIdolSwitch_002_oneGear");
            }
            else
            {
                Debug.Log("Play Gears!");
                anim.Play("desertIdolSwitch_003_twoGears");
            }
        }

        Debug.Log("Switch update intern state " + state);
    }


    /// <summary>
    /// ManageAnimations starts this only with origin "player", so the camera branch runs each time
    /// a camera is available.
    /// </summary>
    IEnumerator SimpleAnimSwitch(string origin)
    {
        if (origin == "player")
        {
            MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
            if (GetCamera())
            {
                GameObject cutSceneCamera = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
                Utils.MoveAtCameraFrame(cutSceneCamera, GetCamera().transform);
            }
        }

        // The default clip starts after 0.5 s, and the cutscene is released 2 s later, 2.5 s in
        // total.
        yield return new WaitForSeconds(0.5f);
        anim.Play();
        yield return new WaitForSeconds(2.0f);
        MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
        MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
    }

    IEnumerator LeverArmSwitch(string origin)
    {
        // The switch clip starts immediately and is restarted after the 0.5 s wait.
        anim.Play("leverArmSwitch_003_switch");

        if (origin == "player")
        {
            MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
            if (GetCamera())
            {
                GameObject cutSceneCamera = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
                Utils.MoveAtCameraFrame(cutSceneCamera, GetCamera().transform);
            }
        }

        yield return new WaitForSeconds(0.5f);
        anim.Play("leverArmSwitch_003_switch");
        yield return new WaitForSeconds(2.0f);
        MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
        MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));

    }

    IEnumerator DesertIdolSwitch(string origin)
    {
        anim.Play("desertIdolSwitch_004_switch");

        if (origin == "player")
        {
            MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
            if (GetCamera())
            {
                GameObject cutSceneCamera = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
                Utils.MoveAtCameraFrame(cutSceneCamera, GetCamera().transform);
            }
        }

        yield return new WaitForSeconds(0.5f);
        anim.Play("desertIdolSwitch_004_switch");
        yield return new WaitForSeconds(2.0f);
        MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
        MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
    }

    IEnumerator MagneticSwitchAnim()
    {
        if (GetCamera())
        {
            MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
            GameObject cutSceneCamera = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
            Utils.MoveAtCameraFrame(cutSceneCamera, GetCamera().transform);
        }

        yield return new WaitForSeconds(0.5f);
        // At state 1 the clip plays backwards from its end, otherwise forwards from its start.
        // Both run at half speed, so a clip of length L takes 2L seconds inside the 3 s wait.
        if (state == 1)
        {
            anim["magneticSwitch_001_on"].normalizedTime = 1f;
            anim["magneticSwitch_001_on"].speed = -0.5f;
        }
        else
        {
            anim["magneticSwitch_001_on"].normalizedTime = 0f;
            anim["magneticSwitch_001_on"].speed = 0.5f;
        }
        anim.Play("magneticSwitch_001_on");
        yield return new WaitForSeconds(3.0f);
        MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
        MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
    }

    /// <summary>
    /// Nothing happens without a camera. With one, the cutscene camera is moved after 1 s, and both
    /// registrations are dropped 2 s after that.
    /// </summary>
    IEnumerator DefaultCoroutine()
    {
        if (GetCamera())
        {
            MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));
            yield return new WaitForSeconds(1.0f);
            GameObject cutSceneCamera = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));
            Utils.MoveAtCameraFrame(cutSceneCamera, GetCamera().transform);
            yield return new WaitForSeconds(2.0f);
            MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
            MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
        }
    }

	void Awake()
	{
		if(triggerType == TriggerType.Normal || triggerType == TriggerType.LeverArm || triggerType == TriggerType.Arrow)
		{
			meshRenderer = GetComponentInChildren<MeshRenderer>();
			
			if(meshRenderer != null) 
			{
				// The texture is cached from the shared material so the original can be put back
				// after the per-instance material is changed. LeverArm gets the renderer but
				// caches no texture.
				if (triggerType == TriggerType.Normal || triggerType == TriggerType.Arrow) defaultTexture = meshRenderer.sharedMaterial.GetTexture("_Illum"); 
			}
		}

        anim = GetComponentInChildren<Animation>();
	}


    protected override void ManageAnimations(string origin) 
	{
        if (triggerType == TriggerType.Normal || triggerType == TriggerType.Arrow)
        {
            if (meshRenderer != null)
            {
                // For example, a powered switch at state 0 shows its default texture, while an
                // unpowered one is black whatever its state.
                if (state == 1 || isPowered == 0) meshRenderer.material.SetTexture("_Illum", black);
                else meshRenderer.material.SetTexture("_Illum", defaultTexture);
            }

            // Sounds are spawned only for player-caused changes, not for ones coming from powered
            // inputs.
            if (sound != null && origin == "player")
            {
                Utils.Instantiate(sound, transform.position, Quaternion.identity);
            }

            if (origin == "player")
            {
                StartCoroutine(DefaultCoroutine());
            }

        }
        else if (triggerType == TriggerType.Magnetic)
        {
            if (origin == "player")
            {
                StartCoroutine(MagneticSwitchAnim());
            }
        }
        else if (triggerType == TriggerType.LeverArm)
        {
            if (origin == "player")
            {
                StartCoroutine(LeverArmSwitch(origin));
            }
        }
        else if (triggerType == TriggerType.DesertIdol)
        {
            if (origin == "player")
            {
                StartCoroutine(DesertIdolSwitch(origin));
            }
        }


        else if (triggerType == TriggerType.SimpleAnim)
        {
            if(origin == "player")
            {
                StartCoroutine(SimpleAnimSwitch(origin));
            }
        }
    }



    /// <summary>
    /// Each frame while powered, an Auto switch calls Switch when the volume is empty and state is
    /// 1, or when it is occupied and state is 0, so state keeps following occupancy.
    /// </summary>
    void Update()
    {
        if (triggerType == TriggerType.Auto && isPowered == 1)
        {
            if (autoNbCharacters == 0 && state == 1) { Switch(); }
            if (autoNbCharacters > 0 && state == 0) { Switch(); }
        }
    }


    void OnTriggerExit(Collider other)
    {
        // The count never drops below zero, even when an exit arrives without a matching enter.
        if(other.name == "heroCollider" && triggerType == TriggerType.Auto && autoNbCharacters > 0)
        {
            autoNbCharacters--;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only a collider named exactly "heroCollider" is counted.
        if(other.name == "heroCollider" && triggerType == TriggerType.Auto)
        {
            autoNbCharacters++;
        }
    }
}

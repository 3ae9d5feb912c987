/*
 * Mechanism whose state mirrors its power input; on sets its material's _Cutoff to 0.32, off sets
 * it to 1.
 */
using UnityEngine;

public class CascadeFlow : Mechanics
{
	private Material m;

	private void Awake ()
	{
		m = GetComponentInChildren<MeshRenderer>().material;
	}

	protected override void UpdateInternState(int triggerValue)
	{
		state = isPowered;
	}
	
	protected override void ManageAnimations(string origin)
	{
		if (state == 1) // on
		{
			m.SetFloat("_Cutoff", 0.32f);
		}
		else // off
		{
			m.SetFloat("_Cutoff", 1f);
		}
	}
}

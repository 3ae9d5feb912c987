/*
 * Door driven by its mechanical inputs: with none it is powered, otherwise it opens when any input
 * is on, or only when all are on if useAndInsteadOfOr is set. A change of state runs a coroutine
 * that registers with the cut-scene manager and may frame a camera when the player caused it. It
 * then sets a slide target or plays the clip forward or backward. Update lerps the mesh toward the
 * target and tags solid colliders ClimbableDisabled while the door moves, Climbable otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Door : Mechanics
{
	public bool useAndInsteadOfOr;

	#region External events
	public bool IsOpened()
	{
		return state == 1;
	}
	#endregion

	private Vector3 pos0;
	private Vector3 pos1;
	private GameObject mesh;

	public bool useAnim;
	private AudioSource audioSource;
	private Animation anim;
	private Collider[] childrenColliders;

	protected override void CheckInputs()
	{
		if (inputs.Count == 0)
		{
			isPowered = 1;
		}
		else
		{
			if (!useAndInsteadOfOr)
			{
				isPowered = 0;
				foreach (GameObject go in inputs)
				{
					Mechanics m = go.GetComponent<Mechanics>();
					if (m.state == 1)
					{
						isPowered = 1;
					}
				}
			}
			else
			{
				// AND mode starts powered and any input at state 0 turns it off; OR mode starts
				// unpowered and any input at 1 turns it on.
				isPowered = 1;
				foreach (GameObject go in inputs)
				{
					Mechanics m = go.GetComponent<Mechanics>();
					if (m.state == 0)
					{
						isPowered = 0;
					}
				}
			}
		}
	}
	
	protected override void ManageAnimations(string origin)
	{
		StartCoroutine(AnimationCoroutine(origin));
	}

	private IEnumerator AnimationCoroutine(string origin)
	{
		MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(gameObject));

		// Camera framing and the half-second wait happen only when the player caused the change
		// and a camera is set.
		if (origin == "player" && GetCamera())
		{
			GameObject cam = MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(gameObject));

			Utils.MoveAtCameraFrame(cam, GetCamera().transform);

			yield return new WaitForSeconds(0.5f);
		}

		if (!useAnim)
		{
			if (state == 1)
			{
				// The open target slides along the door's right axis by 1.75 times the collider's
				// vertical half-extent, e.g. extents.y 2 gives 3.5 units.
				pos1 = pos0 + transform.right * GetComponent<Collider>().bounds.extents.y * 1.75f;
			}
			else
			{
				pos1 = pos0;
			}
			
			Debug.Log("going from " + pos0 + " to " + pos1 + " d=" + Vector3.Distance(pos0, pos1) + " ext=" + GetComponent<Collider>().bounds.extents);
		}
		else
		{
			
			// reverse animation

			if (state == 0)
			{
				anim[anim.clip.name].normalizedTime = 1f;
				anim[anim.clip.name].speed = -1;
			}
			else
			{
				anim[anim.clip.name].normalizedTime = 0f;
				anim[anim.clip.name].speed = 1;
			}
			anim.Play(anim.clip.name);
			
			if (audioSource != null)
			{
				audioSource.Play();
			}
		}
		
		if (GetCamera())
		{
			// An extra 1.5 seconds holds the cut scene while the door moves, before both
			// registrations are removed.
			yield return new WaitForSeconds(1.5f);
		}

		MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(gameObject));
		MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(gameObject));
	}

	protected override void UpdateInternState(int triggerValue)
	{
		state = isPowered;
	}

	private void Awake()
	{
		MeshRenderer mr = GetComponentInChildren<MeshRenderer>();
		if (mr != null)
		{
			mesh = mr.gameObject;
			// Closed position is the mesh's world position at Awake; every slide target is
			// computed from it.
			pos0 = mesh.transform.position;
			pos1 = pos0;
		}
		audioSource = GetComponent<AudioSource>();
		anim = GetComponentInChildren<Animation>();
		childrenColliders = GetComponentsInChildren<Collider>();
	}
	
	private void Update()
	{
		bool doAction = false;
		if (!useAnim &&
		    mesh.transform.position != pos1)
		{
			doAction = true;
			// Moves 5% of the remaining gap per frame, so motion eases out and continues until the
			// positions compare equal.
			mesh.transform.position = Vector3.Lerp(mesh.transform.position, pos1, 0.05f);
		}

		if (useAnim &&
		    anim.isPlaying)
		{
			doAction = true;
		}
		
		if (doAction)
		{
			foreach (Collider c in childrenColliders)
			{
				if (c != null && !c.isTrigger)
				{
					c.tag = "ClimbableDisabled";
				}
			}
		}
		else
		{
			foreach (Collider c in childrenColliders)
			{
				if (c != null && !c.isTrigger)
				{
					c.tag = "Climbable";
				}
			}
		}
	}
}

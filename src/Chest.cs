/*
 * Openable container that plays its animation and, on first opening with a loot name, runs a short
 * cut scene that spawns the loot at the player. The opening is saved under the chest's full name,
 * so OnEnable restores saved chests as opened. Without loot, or once opened, Open only replays the
 * animation when IsOpenable allows it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Chest : MonoBehaviour
{
	public string loot = string.Empty;
	public string key = string.Empty;
	public string anim = string.Empty;
    public float animSpeed = 1f;
	public float waitTime = 1f;
	private bool isOpened;

	public bool canOpenMultipleTimes;

	private Animation a;
	
	
	public bool IsOpened()
	{
		return isOpened;
	}

	public bool IsOpenable()
	{
		if (canOpenMultipleTimes)
		{
			// A reopenable chest allows another play only after the previous play has reached its
			// end (normalized time 1).
			return !isOpened || a[anim].normalizedTime >= 1f;
		}
		else
		{
			return !isOpened;
		}
	}
	
	void Awake ()
	{
		a = GetComponentInChildren<Animation>();
        // An empty anim falls back to the default clip name of the child Animation.
        if (anim == string.Empty)
        {
            anim = a.clip.name;
        }
	}

	public void Open()
	{
		// The loot cut scene runs only while loot is set and the chest is unopened; any other call
		// replays the clip from the start at animSpeed, if IsOpenable permits.
		if (loot == null || loot == string.Empty || isOpened)
		{
			if (!IsOpenable())
			{
				return;
			}

			a[anim].normalizedTime = 0f;
			a[anim].speed = animSpeed;
			a.Play(anim);
		}
		else
		{
			StartCoroutine(OpenChest());
		}
	}
	
	
	private System.Collections.IEnumerator OpenChest()
	{
		MasterManager.cutSceneManager.RegisterAnim("chest");
		MasterManager.playerControl.SetCutSceneStartState();
		a.Play(anim);
        a[anim].speed = animSpeed;
        yield return new WaitForSeconds(waitTime);

		char[] delimiterChars = { '_', '.' };
		// Loot text is split on '_' and '.', and only the first part names the prefab, e.g.
		// "key_2" loads Prefabs/Items/key.
		string[] words = loot.Split(delimiterChars);
		Debug.Log("Open " + string.Join(" ", words));

		GameObject go = null;
		
		go = Utils.Instantiate(Resources.Load("Prefabs/Items/" + words[0]), MasterManager.player.transform.position, Quaternion.identity);

		if (go)
		{
			PickableItem pi = go.GetComponent<PickableItem>();
			if (pi != null)
			{
				// The spawned item is told not to record its own destruction in the save.
				pi.registerDestruction = false;
			}
			else
			{
				CollectibleItem ci = go.GetComponent<CollectibleItem>();
				if (ci != null)
				{
					ci.registerDestruction = false;
				}
			}

			// Hides the mesh and disables solid colliders, leaving only trigger colliders enabled
			// on the spawned item.
			go.GetComponentInChildren<MeshRenderer>().enabled = false;
			Collider[] cs = go.GetComponentsInChildren<Collider>();
			foreach (Collider c in cs)
			{
				if (!c.isTrigger)
				{
					c.enabled = false;
				}
			}
		}

		// Saved key is the chest's full name with value "opened"; Dictionary.Add throws if that
		// key already exists.
		SavedGame.Get().items.Add(Utils.GetFullName(gameObject), "opened");
		Debug.Log("ITEEEEEEEEEEEEEEEMMMM  Add " + Utils.GetFullName(gameObject));
		isOpened = true;

		yield return null;
		// Two frames pass before the cut-scene registration is removed.
		yield return null;
		
		MasterManager.cutSceneManager.RemoveAnim("chest");
	}

	private void OnEnable()
	{
		if (SavedGame.Get().items.ContainsKey(Utils.GetFullName(gameObject)))
		{
			if (!isOpened)			
			{
				// A restored chest plays its opening clip so that it shows as open.
				a.Play(anim);
			}
			isOpened = true;
		}
	}
}

/*
 * Interactive energy source of three kinds. A magnetite capsule can always be used and shows its
 * mesh and particles only while on. Lever arms and desert idols can be used only while off and
 * need the key item in the inventory, or else a hint dialog plays. For any type with an
 * inventoryKey, turning on uses up one item from the saved inventory and turning off gives one
 * back.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnergySource : Mechanics
{
	public string inventoryKey;

	private Transform sourceGameObject;

	public enum EnergySourceType
	{
		MagnetiteCapsule,
		LeverArm,
		DesertIdol
	}
	public EnergySourceType type;

	public override bool IsActionnable()
	{
		if (type == EnergySourceType.MagnetiteCapsule)
		{
			return true;
		}
		else
		{
			return state == 0;
		}
	}
	
	public override void Action()
	{
		if (type == EnergySourceType.MagnetiteCapsule)
		{
			// A capsule switches when it needs no key, is already on (so it can be taken back), or
			// its key item is held; otherwise a dialog plays.
			if (inventoryKey == null ||
				state == 1 ||
				SavedGame.Get().inventory.ContainsKey(inventoryKey))
			{
				Switch();
			}
			else
			{
				MasterManager.Get().GetComponent<DialogPlayer>().Play("energySource");
			}
		}
		else if (type == EnergySourceType.LeverArm)
		{
			if (SavedGame.Get().inventory.ContainsKey(inventoryKey))
			{
				Switch();
			}
			else
			{
				MasterManager.Get().GetComponent<DialogPlayer>().Play("leverArmSource");
			}
		}
		else if (type == EnergySourceType.DesertIdol)
		{
			if (SavedGame.Get().inventory.ContainsKey(inventoryKey))
			{
				Switch();
			}
			else
			{
				MasterManager.Get().GetComponent<DialogPlayer>().Play("desertIdolSource");
			}
		}
	}

	public override string GetActionNameKey()
	{
		if (type == EnergySourceType.MagnetiteCapsule)
		{
			if (state == 1)
			{
				return "take";
			}
			else
			{
				return "activate";
			}
		}
		else if (type == EnergySourceType.LeverArm ||
				 type == EnergySourceType.DesertIdol)
		{
			// Label is "fix" when the item is held and "look" otherwise; capsules show "take" when
			// on and "activate" when off.
			if (SavedGame.Get().inventory.ContainsKey(inventoryKey))
			{
				return "fix";
			}
			else
			{
				return "look";
			}
		}
		return string.Empty;
	}
	
	public bool IsTakable()
	{
		return type == EnergySourceType.MagnetiteCapsule &&
			inventoryKey != null &&
			state == 1;
	}

	protected override void UpdateInternState(int triggerValue)
	{
		if (inventoryKey == null)
		{
			// Without a key the state simply toggles.
			state = 1 - state;
		}
		else
		{
			// Turning on uses up one item and deletes the entry at zero, e.g. a count of 1 drops
			// to 0 and the key is removed; with state 0 and no item, nothing changes.
			if (SavedGame.Get().inventory.ContainsKey(inventoryKey) && state == 0)
			{
				state = 1 - state;
				SavedGame.Get().inventory[inventoryKey]--;
				if (SavedGame.Get().inventory[inventoryKey] == 0)
				{
					SavedGame.Get().inventory.Remove(inventoryKey);
				}
			}
			else if (state == 1)
			{
				// Turning off gives one item back, creating the entry at 1 if it is absent.
				state = 1 - state;
				if (!SavedGame.Get().inventory.ContainsKey(inventoryKey))
				{
					SavedGame.Get().inventory[inventoryKey] = 1;
				}
				else
				{
					SavedGame.Get().inventory[inventoryKey]++;
				}
			}
		}
	}

	protected override void ManageAnimations(string origin)
	{
Debug.Log("EnergySource.ManageAnimations");
		if (type == EnergySourceType.MagnetiteCapsule)
		{
			if (state == 1) // on
			{
				sourceGameObject.GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
				// Emission rate 10 shows the capsule's particles; 0 stops new ones.
				sourceGameObject.GetComponentInChildren<ParticleSystem>().emissionRate = 10f;
			}
			else // off
			{
				sourceGameObject.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
				sourceGameObject.GetComponentInChildren<ParticleSystem>().emissionRate = 0f;
			}
		}
	}
	
	private void Awake()
	{
		// Only capsules look up their "capsule" child, and ManageAnimations reads it only for that
		// type.
		if (type == EnergySourceType.MagnetiteCapsule)
		{
			// magnetite = capsule child
			sourceGameObject = transform.Find("capsule");
		}
	}
}

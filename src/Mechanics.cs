/*
 * Runs a network of switch-like components. Each one holds an integer state and a power flag.
 * Power comes from the states of its inputs, and changes are pushed to its outputs. A player
 * action comes in through Trigger and a change upstream through NotifyChange. Both recompute
 * power, update state, save both values, play animations if the state changed, and then notify the
 * outputs after propagationDelay. Subclasses override CheckInputs, UpdateInternState and
 * ManageAnimations, and OnEnable restores the saved values.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class Mechanics : MonoBehaviour 	{
	
	/// <summary>
	/// Read by downstream components as a signal, where 0 means off; the base rules keep it between
	/// 0 and maxState - 1.
	/// </summary>
	public int state = 0;
	protected int lastState = 0;
	
	public int isPowered = 0;
	protected int lastIsPowered = 0;

	public float propagationDelay = 0;
	public bool enableTriggerPropagation = false;

	[Header("Generic Mechanics Parameters")]
	public List<GameObject> inputs = new List<GameObject>();
	public List<GameObject> outputs = new List<GameObject>();
	public List<GameObject> cameras = new List<GameObject>();
	public List<GameObject> gameObjects = new List<GameObject>();
	
	protected int maxState = 2;
	public bool enablePropagation = true;
	public bool enableSave = true;
	
	public bool IsPowered()	{
		return isPowered != 0;
	}

	public virtual bool IsActionnable()	{
		return false;
	}

	public virtual void Action()	{}

	public virtual string GetActionNameKey()	{
		return string.Empty;
	}
	
	public void Switch()	{
		Trigger(1);
	}

	public bool HasInputs() {
		return (inputs.Count > 0);
	}

	// --------------------------------------TRIGGER-----------------------------------
	// yes this has a bit of unused code, but this way we've got space for growing rules for triggering
	public void Trigger() 	{
		Trigger(1);		
	}

	public void TriggerUp() 	{
		Trigger(1);
	}
	
	public void TriggerDown()	{
		Trigger(-1);
	}

	/// <summary>
	/// lastIsPowered and lastState are captured before recomputing so subclasses can detect a
	/// change, and propagation here ignores enablePropagation.
	/// </summary>
	public void Trigger(int i)	{
		lastIsPowered = isPowered;
		CheckInputs();

		lastState = state;
		UpdateInternState(i);		
		SaveState();
		
		if(state != lastState)		{
			ManageAnimations("player");
		}

		ForcePropagate("player");
	}
	// ---------------------------------NOTIFY CHANGES---------------------------------
	void NotifyChange(string origin)	{
	
		// Called on each output by its source's propagation coroutine. The value 0 leaves the base
		// state unchanged, so only subclasses that derive state from power react.
		lastIsPowered = isPowered;
		CheckInputs();
		
		lastState = state;
		UpdateInternState(0);
		SaveState();
		
		if(state != lastState)		{
			ManageAnimations(origin);
		}

		SafePropagate(origin);
	}
	
	/// <summary>
	/// AND rule: the component is powered only when every input's state is nonzero, and it stays
	/// powered when there are no inputs. Each input must carry a Mechanics component.
	/// </summary>
	protected virtual void CheckInputs()	{
		// default implementation can be used for AND function
		isPowered = 1;
		foreach(GameObject go in inputs)	{
			if(go.GetComponent<Mechanics>().state == 0)	{
				isPowered = 0;
			}
		}
	}

	/// <summary>
	/// While powered, the state wraps modulo maxState. With maxState 2, state 1 plus 1 gives 0, and
	/// TriggerDown from 0 gives -1, which wraps to 1.
	/// </summary>
	protected virtual void UpdateInternState(int triggerValue)	{
		if(isPowered != 0)	{
			state += triggerValue;
			
			if(state >= maxState)	{
				state -= maxState;
			}
			if(state < 0)	{
				state += maxState;
			}
		}
	}
	
	protected virtual void ManageAnimations(string origin)	{}

	void ForcePropagate(string origin)	{
		StartCoroutine(ForcePropagateCoroutine(origin));
	}
	/// <summary>
	/// Only active outputs are notified. Each inactive output is skipped but adds a one-second wait
	/// before the next output.
	/// </summary>
	IEnumerator ForcePropagateCoroutine(string origin)	{
		yield return new WaitForSeconds(propagationDelay);
		
		foreach(GameObject o in outputs)	{
			if(o.activeSelf)	{
				o.GetComponent<Mechanics>().NotifyChange(origin);
			}	else	{
				yield return new WaitForSeconds(1.0f);
			}
		}
	}

	void SafePropagate(string origin)	{
		if(enablePropagation)	{
			ForcePropagate(origin);
		}
	}

	protected void SaveState()	{
		if(!enableSave)	{
			return;
		}
		
		if(name == "switch_004")	{
			Debug.Log("Save Mechanics " + Utils.GetFullName(gameObject) +
			          " " + state + " " + isPowered);
		}

		// Saved under the full name for state and the full name plus Powered for power, which are
		// the keys OnEnable reads back.
		SavedGame.Get().mechanics[Utils.GetFullName(gameObject)] = state;
		SavedGame.Get().mechanics[Utils.GetFullName(gameObject) + "Powered"] = isPowered;
	}

	protected virtual void OnEnable()	{
		string fullName = Utils.GetFullName(gameObject);
		if(SavedGame.Get().mechanics.ContainsKey(fullName))		{
			state = SavedGame.Get().mechanics[fullName];
			if(name == "switch_004")	{
				Debug.Log("Load Mechanics key exists " + Utils.GetFullName(gameObject) +
				          " " + state + " " + isPowered);
			}
		}
		lastState = state;
		
		fullName = Utils.GetFullName(gameObject) + "Powered";
		if(SavedGame.Get().mechanics.ContainsKey(fullName))		{
			isPowered = SavedGame.Get().mechanics[fullName];
		}	else	{
			// With no saved power, a component without inputs starts powered; one with inputs
			// keeps its inspector value.
			if(inputs.Count == 0)	{
				isPowered = 1;
			}
		}
		lastIsPowered = isPowered;
		
		if(name == "switch_004")	{
			Debug.Log("Load Mechanics " + Utils.GetFullName(gameObject) +
			          " " + state + " " + isPowered);
		}
		
		ManageAnimations("enable");
		SafePropagate("enable");
	}
	
	// helper function to get the closest camera from the hero
	public GameObject GetCamera()	{
		// Returns the camera nearest the player, keeping the earlier one on ties, or null when the
		// list is empty.
		if(cameras.Count > 0)	{
			GameObject ret = cameras[0];
			for(int i = 1;i < cameras.Count;i++)	{
				if(Vector3.Distance(MasterManager.player.transform.position,
				                    cameras[i].transform.position) <
				   Vector3.Distance(MasterManager.player.transform.position,
				                    ret.transform.position)) 			{
					ret = cameras[i];
				}
			}
			return ret;
		}
		return null;
	}
}

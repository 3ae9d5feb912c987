using UnityEngine;

public class Not : Mechanics {
	protected override void UpdateInternState(int triggerValue)	{
		// Inverts power: powered gives 0, unpowered gives 1.
		state = 1 - isPowered;
	}
}

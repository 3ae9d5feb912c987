/*
 * Mechanics variant whose state becomes 1 for any trigger value.
 */
using UnityEngine;

public class BombSwitch : Mechanics
{  
    protected override void UpdateInternState(int triggerValue)
    {
        state = 1;
    }
}

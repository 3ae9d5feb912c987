/*
 * Cycles a rotor between on and off phases timed by myTime, easing the spin speed toward each
 * phase's goal every physics step. A wind object is spawned when myTime reaches one second into
 * each on phase.
 */
using UnityEngine;

public class FanRotor : PausableMonoBehaviour
{
    public float maxRotationSpeed = 360f; // degree
    public float onDuration = 10f; // second
    public float offDuration = 7f; // second

    public GameObject wind;

    private enum State { Off, On };
    /// <summary>
    /// Defaults to Off with timeStateStart 0, so the first switch to On comes once myTime exceeds
    /// offDuration.
    /// </summary>
    private State state;

    private float rotationSpeed;
    private float rotationSpeedGoal;
    private float timeStateStart;

    void SetOn()
    {
        state = State.On;
        timeStateStart = myTime;
        rotationSpeedGoal = maxRotationSpeed;
    }

    void SetOff()
    {
        state = State.Off;
        timeStateStart = myTime;
        rotationSpeedGoal = 0.0f;
    }

    public override void Start()
    {
        base.Start();
    }

    void On()
    {
        if (Utils.HasReachedValue(myTime, myLastTime, timeStateStart + 1.0f))
            Utils.Instantiate(wind, transform.position, transform.rotation);

        // Phase changes only restart the timer and set the speed goal; the actual speed catches up
        // through the Lerp in FixedUpdate.
        if (myTime > timeStateStart + onDuration) SetOff();
    }

    void Off()
    {
        if (myTime > timeStateStart + offDuration) SetOn();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (MasterManager.playerMasterPause())
            return;

        // Lerp with factor deltaTime closes that fraction of the remaining gap each step, an
        // exponential ease. With a step of 0.02 and a gap of 360, speed rises by 7.2.
        rotationSpeed = Mathf.Lerp(rotationSpeed, rotationSpeedGoal, Time.deltaTime * 1.0f);

        // The angle step is speed times step duration, so at 360 the rotor makes one turn per
        // second about its local z axis.
        transform.rotation *= Quaternion.Euler(0f, 0f, -rotationSpeed * Time.deltaTime);

        if (state == State.On)
            On();
        else
            Off();
    }
}

/*
 * Steers a boat on the horizontal plane. It turns toward the camera's flat facing, eases its speed
 * toward a target set by the vertical axis and the Jump button, and drives particle emission from
 * input and speed.
 */
using UnityEngine;

public class BoatControl : MonoBehaviour
{

    GameObject mainCamera;
    Component[] particleComponents;

    float currentSpeed;
    float speedGoal;
    Vector3 speedDirection = Vector3.zero;

    void Start()
    {
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        particleComponents = GetComponentsInChildren<ParticleSystem>();

    }

    void FixedUpdate()
    {
        float maxSpeed = 15f;
        if (MasterManager.input.GetButton("Jump"))
        {
            maxSpeed = 30f;
        }
        float v = MasterManager.input.GetAxisRaw("Vertical");
        // Any non-zero vertical input, backward included, sets a forward target, so speed never
        // goes negative.
        if (v == 0)
        {
            speedGoal = 0f;
        }
        else
        {
            speedGoal = maxSpeed;
        }

        Vector3 cameraTransformHorizontalForward = new Vector3(mainCamera.transform.forward.x, 0f, mainCamera.transform.forward.z);
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(cameraTransformHorizontalForward), 0.1f);

        Vector3 forwardHorizontal = new Vector3(transform.forward.x, 0f, transform.forward.z);
        forwardHorizontal.Normalize();

        // The boat speeds up by 10% of the gap each step but slows by only 2%. Accelerating from
        // rest toward 15, the first step adds 1.5.
        if (currentSpeed < speedGoal)
        {
            currentSpeed += (speedGoal - currentSpeed) * 0.1f;
        }
        else
        {
            currentSpeed += (speedGoal - currentSpeed) * 0.02f;
        }

        speedDirection = forwardHorizontal * Time.deltaTime * currentSpeed;
        transform.position += speedDirection;

        foreach (ParticleSystem i in particleComponents)
        {
            if(i.gameObject.name == "wakeParticles")
            {
                i.emissionRate = (Mathf.Abs(v) * 10f) + 2f;
            }
            else
            {
                // At the boosted speed of 30 this gives an emission rate of 660.
                i.emissionRate = (Mathf.Abs(currentSpeed) * 20f) + 60f;
            }
        }
    }


}

/*
 * Sinks a turtle on request: GoDown waits 2 seconds through a coroutine before setting goDown.
 * After that, each fixed step lowers it 0.5 units per second and fades its audio as y drops from 0
 * to -1. It is destroyed below y -2.
 */
using UnityEngine;
using System.Collections;
using Bossanova;

public class WildTurtleControl : MonoBehaviour
{
    public float radius = 1.5f;

    GameObject mainCamera;
    GameObject player;

    MainCharacterControl playerScript;
    Animator animator;

    GameObject trailLeft;
    GameObject trailRight;

    bool goDown;

    public void GoDown()
    {
        StartCoroutine(GoDownCoroutine());
    }

    IEnumerator GoDownCoroutine()
    {
        yield return new WaitForSeconds(2f);
        goDown = true;
    }

    void FixedUpdate()
    {
        if (goDown)
        {
            transform.position = transform.position - 0.5f * Vector3.up * Time.deltaTime;
            float goalVol = Mathf.Clamp(1 + transform.position.y, 0, 1);
            GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume,
                goalVol,
                Time.deltaTime * 1);

            if (transform.position.y < -2)
            {
                Destroy(gameObject);
            }
        }
    }
}

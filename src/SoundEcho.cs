/*
 * Draws a sound as a growing sphere that fades and destroys itself once its x scale reaches
 * radius. Guards whose Ia is Normal or Wonder when it touches them are sent to Wonder at the
 * echo's centre. Step echoes start flat and grow only sideways.
 */
using UnityEngine;

public class SoundEcho : MonoBehaviour
{
    public float radius = 30f;
    public bool isStep;
    public bool unscaledTime = false;

    Material material;

    void Start()
    {
        transform.localScale = Vector3.zero;

        if (isStep)
        {
            transform.localScale = Vector3.up * 0.5f;
        }

        material = GetComponentInChildren<MeshRenderer>(true).material;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (unscaledTime)
        {
            // Unscaled time keeps the echo growing while the time scale is changed or set to zero.
            dt = Time.unscaledDeltaTime;
        }

        if (!isStep)
        {
            // Grows 25 units per second, so a radius of 50 takes 2 s; transparency goes from 100
            // down to 0 along the way.
            transform.localScale += Vector3.one * 25f * dt;
            material.SetFloat("transparency", 100f - transform.localScale.x / radius * 100f);
            if (transform.localScale.x >= radius)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            // Only x and z grow, at 4 per second, with height held at 0.5; strength fades from
            // 0.05 to 0.
            transform.localScale += new Vector3(1f, 0f, 1f) * 4f * dt;
            material.SetFloat("strength", (1f - transform.localScale.x / radius) * 0.05f);
            if (transform.localScale.x >= radius)
            {
                Destroy(gameObject);
            }
        }
    }

    void OnTriggerEnter(Collider c)
    {
        GameObject guard;

        //Ias against noise
        if ((guard = Utils.GetGuard(c.gameObject)) != null)
        {
            Ia ia = guard.GetComponent<Ia>();
            if (ia != null)
            {
                if (ia.GetState() == Ia.State.Normal || ia.GetState() == Ia.State.Wonder)
                {
                    ia.SetWonderState(transform.position);
                }
            }
        }
    }
}

/*
 * Gives an animal a random speech bubble roughly once every five seconds, chosen from localized
 * lines. Ill lines are used when an IllAnimal component reports it is ill. OnEnable starts the
 * loop and desynchronizes the idle animation.
 */
using UnityEngine;
using System.Collections;

public class Duck : MonoBehaviour
{
    Speaker sp;
    IllAnimal ill;

    IEnumerator DuckCoroutine()
    {
        while(true)
        {
            // There is a 1-in-5 chance each second; "duckQuack" or "duckQuackIll" gets a suffix of
            // 0, 1 or 2.
            if (Random.Range(0, 5) == 0)
            {
                if (ill != null && ill.isIll == true)
                {
                    sp.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("duckQuackIll" + Random.Range(0, 3)), new Color(0.4f, 1.0f, 0.4f, 1.0f));
                }
                else
                {
                    sp.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("duckQuack" + Random.Range(0, 3)), new Color(0.4f, 1.0f, 0.4f, 1.0f));
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

	void OnEnable ()
    {
        sp = GetComponent<Speaker>();
        StartCoroutine(DuckCoroutine());
        Animation anim = GetComponentInChildren<Animation>();
        // A random start point keeps neighbouring ducks out of step.
        anim["duck_idle"].normalizedTime = Random.Range(0.0f, 1.0f);
        ill = GetComponent<IllAnimal>();
    }
}

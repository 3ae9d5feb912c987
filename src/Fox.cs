using UnityEngine;

public class Fox : MonoBehaviour
{
	Speaker s;
    // Use this for initialization
    void Start ()
    {
        s = GetComponent<Speaker>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (s != null)
        {
            // Only with a Speaker, and about once every 7 seconds on average.
            if (Random.Range(0.0f, 1.0f) < Time.deltaTime/7.0f)
            {
                s.ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"));
            }
        }
    }
}

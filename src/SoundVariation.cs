/*
 * Varies an AudioSource's pitch and volume at random around the values it had in Awake, and can
 * play it once after a delay on Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundVariation : MonoBehaviour {

    public bool enableVariation = true;
    public float pitchVariation = 0.1f; //+- value
    public float pitchVariationMax = 0.1f; //+- value
    public float volumeVariation = 0.1f; //+- value
    public bool playOnStart = false;
    public float delay = 0f; //delay before first play on start

    float initialVolume = 0f;
    float initialPitch = 0f;

    /// <summary>
    /// Can be called again before each play to roll new values; the base stays the one captured in
    /// Awake, so the variations never add up.
    /// </summary>
    public void ReInitVolumeAndPitch()
    {
        if (enableVariation)
        {
            // Pitch is drawn from [base - pitchVariation, base + pitchVariationMax]. Volume can
            // only drop; e.g. base 1.0 with 0.1 gives 0.9 to 1.0.
            GetComponent<AudioSource>().pitch = Random.Range(initialPitch - pitchVariation, initialPitch + pitchVariationMax);
            GetComponent<AudioSource>().volume = Random.Range(initialVolume - volumeVariation, initialVolume);            
        }
    }

	// Use this for initialization
	void Awake () {
        initialVolume = GetComponent<AudioSource>().volume;
        initialPitch = GetComponent<AudioSource>().pitch;
        ReInitVolumeAndPitch();
	}

    /// <summary>
    /// Runs as a coroutine so the first play can wait for delay.
    /// </summary>
    IEnumerator Start()
    {
        if(playOnStart)
        {
            yield return new WaitForSeconds(delay);
            GetComponent<AudioSource>().Play();
        }
        
    }
}

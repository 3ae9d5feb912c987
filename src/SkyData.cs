/*
 * Bundles one sky preset's lighting values (ambient light, fog colours for each part of the day
 * and its distances, bloom, lens flare, sun and moon colours and intensities) with a priority and
 * a skybox. Lerp is its only behaviour: it builds a fresh preset from two others and writes
 * nothing back into either, so stored presets can be blended every frame without being worn down
 * by the mixing.
 */
using UnityEngine;

/// <summary>
/// A sky preset of a SkyZone: light, fog, bloom and skybox, for day and night. The zones in
/// which the hero stands are blended with Lerp.
/// </summary>
[System.Serializable]
public class SkyData
{
	public int priority;
	public bool enableLocalSkybox;
	public Texture day;

	public Color ambientLight = Color.grey;
	public Color nightAmbientLight = Color.black;

	public Color fogDay = Color.white;
	public Color fogNight = Color.black;
	public Color fogDusk = Color.grey;
	public Color fogDawn = Color.grey;
	public float fogNear = 0f;
	public float fogFar = 1000f;

	public float bloomPower;
	public float bloomPowerNight;
	public float bloomThreshold;
	public float bloomThresholdNight;
	public float lensFlarePower = 1f;

	public Color sunColor = Color.white;
	public Color sunDayLightColor = Color.white;
	public Color sunDawnLightColor = Color.white;
	public Color sunDuskLightColor = Color.white;
	public float sunMaxIntensity = 1f;
	public float sunMaxBackIntensity;

	public Color moonColor = Color.white;
	public Color moonLightColor = Color.white;
	public float moonMaxIntensity = 0.5f;
	public float moonMaxBackIntensity;

	/// <summary>
	/// Each colour and number is interpolated; priority, the skybox and its switch come from b
	/// once t reaches one half.
	/// </summary>
	public static SkyData Lerp(SkyData a, SkyData b, float t)
	{
		// A new object on each call, and every one of the fields below is overwritten, so the
		// initializer defaults never leak into a blend.
		SkyData s = new SkyData();
		// Values that cannot be mixed are taken whole from one side, so a blend swept smoothly
		// through t = 0.5 changes the colours gradually but flips the skybox, its switch and the
		// priority in a single step.
		SkyData nearest = t < 0.5f ? a : b;
		s.priority = nearest.priority;
		s.enableLocalSkybox = nearest.enableLocalSkybox;
		s.day = nearest.day;

		// Color.Lerp and Mathf.Lerp clamp t to the range 0 to 1, so t = 1.5 yields b's values and
		// never overshoots. For example, fogFar going from 1000 to 500 at t = 0.25 gives 1000 +
		// (500 - 1000) × 0.25 = 875.
		s.ambientLight = Color.Lerp(a.ambientLight, b.ambientLight, t);
		s.nightAmbientLight = Color.Lerp(a.nightAmbientLight, b.nightAmbientLight, t);
		s.fogDay = Color.Lerp(a.fogDay, b.fogDay, t);
		s.fogNight = Color.Lerp(a.fogNight, b.fogNight, t);
		s.fogDusk = Color.Lerp(a.fogDusk, b.fogDusk, t);
		s.fogDawn = Color.Lerp(a.fogDawn, b.fogDawn, t);
		s.fogNear = Mathf.Lerp(a.fogNear, b.fogNear, t);
		s.fogFar = Mathf.Lerp(a.fogFar, b.fogFar, t);
		s.bloomPower = Mathf.Lerp(a.bloomPower, b.bloomPower, t);
		s.bloomPowerNight = Mathf.Lerp(a.bloomPowerNight, b.bloomPowerNight, t);
		s.bloomThreshold = Mathf.Lerp(a.bloomThreshold, b.bloomThreshold, t);
		s.bloomThresholdNight = Mathf.Lerp(a.bloomThresholdNight, b.bloomThresholdNight, t);
		s.lensFlarePower = Mathf.Lerp(a.lensFlarePower, b.lensFlarePower, t);
		s.sunColor = Color.Lerp(a.sunColor, b.sunColor, t);
		s.sunDayLightColor = Color.Lerp(a.sunDayLightColor, b.sunDayLightColor, t);
		s.sunDawnLightColor = Color.Lerp(a.sunDawnLightColor, b.sunDawnLightColor, t);
		s.sunDuskLightColor = Color.Lerp(a.sunDuskLightColor, b.sunDuskLightColor, t);
		s.sunMaxIntensity = Mathf.Lerp(a.sunMaxIntensity, b.sunMaxIntensity, t);
		s.sunMaxBackIntensity = Mathf.Lerp(a.sunMaxBackIntensity, b.sunMaxBackIntensity, t);
		s.moonColor = Color.Lerp(a.moonColor, b.moonColor, t);
		s.moonLightColor = Color.Lerp(a.moonLightColor, b.moonLightColor, t);
		s.moonMaxIntensity = Mathf.Lerp(a.moonMaxIntensity, b.moonMaxIntensity, t);
		s.moonMaxBackIntensity = Mathf.Lerp(a.moonMaxBackIntensity, b.moonMaxBackIntensity, t);
		return s;
	}
}

/*
 * Runs a day/night cycle. Each LateUpdate advances normalizedTime and wraps it into 0..1. It turns
 * that into a night blend and two bell-shaped dusk and dawn factors, then pushes them into the
 * skybox, fog, mist, reflection and wind-lit materials, the render settings, bloom, lens flare,
 * and the sun and moon lights and pivots. Lighting values come from SkyZone.GetMixedSkyPreset, or
 * from defaultWorldSkyData when that returns null. Start resolves the sun and moon children,
 * lights and materials that every later pass relies on. Registered cloud zones hold down the
 * default cloud managers by the strongest zone's localRateFactor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DayManager : MonoBehaviour
{
    public float normalizedTime;                               //(0->1 = one day cycle, 0->0.25 = dawn/sunrise, 0.25->0.5 = day, 0.5->0.75 = dusk/sunset, 0.75->1 = night, 0.15->0.25 && 0.75->0.85 = sunrise/sunset)
    public float period = 60;                                   //duration in real life seconds of one day cycle
    public float normalizedTransitionTime = 0.2f;               //transitions (sunrise/sunset) duration in normalized time (360°)
    public float sunAngleY;                                     //angle of the sun movement on y axis
    public float moonAngleY;                                    //angle of the moon movement on y axis
    public float sunZenithDistance;                             //angle of the sun from its origin point
    public float moonZenithDistance;                            //angle of the moon from its origin point
    public float sunScale = 100;                                //scale of the sun
    public float sunDistance = 700;                             //distance of the sun from its origin point
    public float moonScale = 150;                               //scale of the moon
    public float moonDistance = 700;                            //distance of the moon from its origin point
    public Material skyboxMaterial;                             //skybox material parameters

    public SkyData defaultWorldSkyData;                         // Default world parameters

    public Material fogMaterial;                                //fog material
    public bool outside = true;


    /// <summary>
    /// Recomputed every LateUpdate from normalizedTime: 0.7 at t = 0, 0.4 at 0.25, a peak of 1.0 at
    /// 0.5, 0.4 at 0.75 and 0.7 again at 1, so any value set here is overwritten next frame.
    /// </summary>
    [HideInInspector]
    public float globalLightPower;
    public Material[] globalLightMaterial;
    public Material[] mistMaterial;
    public Material[] cloudMaterials;

    public Material[] globalSkyReflectionMaterial;

    [Header("Wind Parameters")]
    public Texture2D windNoiseTexture;
    public float windScale;
    public Vector2 windSpeed;
    public float windPower;

    private Transform sun, moon;
    private Transform subSun, subMoon;
    private Light sunLight, sunBackLight;
    private Light moonLight, moonBackLight;
    private float sunMaxIntensity, sunMaxBackIntensity;
    private float moonMaxIntensity, moonMaxBackIntensity;
    private Material sunMaterial, moonMaterial;

    /// <summary>
    /// Zones added through RegisterCloudZone; destroyed entries are pruned during LateUpdate.
    /// </summary>
    private List<CloudManager> cloudManagers = new List<CloudManager>();

    public CloudManager[] defautCloudManagers;

    /// <summary>
    /// Night factor: 1 at night, 0 in full day, ramping linearly across the sunrise and sunset
    /// windows.
    /// </summary>
    private float blend;
    /// <summary>
    /// Each peaks at 1, dusk at t = 0.75 and dawn at t = 0.25, and is zero outside a 0.2-wide
    /// window around its peak.
    /// </summary>
    private float blendDusk, blendDawn;

    private LensFlare lensFlare;

    private Bloom bloom;

    public void RegisterCloudZone(CloudManager c)
    {
        // Duplicate registrations are ignored, so a zone counts only once toward cloud
        // suppression.
        if (!cloudManagers.Contains(c))
        {
            cloudManagers.Add(c);
        }
    }

    private float GetBlend()
    {
        return blend;
    }

    public float GetNightFactor()
    {
        return (blend);
    }

    public float GetDawnFactor()
    {
        return (blendDawn);
    }

    public float GetDuskFactor()
    {
        return (blendDusk);
    }

    public float GetDayFactor()
    {
        return (1-blend);
    }


    /// <summary>
    /// Searches by tag on every call and instantiates the prefab from Resources when nothing is
    /// found; the spawned object needs the DayManager tag, or the next call spawns yet another.
    /// </summary>
    public static DayManager Get()
    {
        GameObject dayManager = GameObject.FindGameObjectWithTag("DayManager");

        if(!dayManager)
        {
            dayManager = (GameObject) Instantiate(Resources.Load("Prefabs/Utils/Managers/dayManager"));
        }

        return dayManager.GetComponent<DayManager>();
    }

    /// <summary>
    /// Transform.Find returns null for a missing path, so a hierarchy without sun/subSun,
    /// moon/subMoon or their backLight children makes these chained calls throw.
    /// </summary>
    void Start ()
    {
		sun = transform.Find("sun");
		subSun = transform.Find("sun/subSun");
		sunLight = subSun.GetComponent<Light>();
        lensFlare = subSun.GetComponent<LensFlare>();
        sunBackLight = subSun.transform.Find("backLight").GetComponent<Light>();
		// Reading .material gives this renderer its own material instance, so the per-frame color
		// changes do not touch the shared asset.
		sunMaterial = subSun.GetComponentInChildren<MeshRenderer>().material;
		moon = transform.Find("moon");
		subMoon = transform.Find("moon/subMoon");
		moonLight = subMoon.GetComponent<Light>();
		moonBackLight = subMoon.transform.Find("backLight").GetComponent<Light>();
		moonMaterial = subMoon.GetComponentInChildren<MeshRenderer>().material;


        Debug.Log("Set skybox");

        // The scene skybox is cleared here and again in OnLevelWasLoaded; skyboxMaterial only
        // receives blend parameters in LateUpdate.
        RenderSettings.skybox = null;

        bloom = MasterManager.mainCamera.GetComponent<Bloom>();

        foreach(Material m in globalLightMaterial) {
            if(m) {
                m.color = Color.Lerp(Color.black, Color.white, globalLightPower);
                // _WaveTex is set only here; LateUpdate refreshes the other wind values each frame
                // but not the texture, so a later windNoiseTexture change does not reach these
                // materials.
                m.SetTexture("_WaveTex", windNoiseTexture);
                m.SetFloat("_WavePower", windPower);
                m.SetFloat("_timeScaleX", windSpeed.x);
                m.SetFloat("_timeScaleZ", windSpeed.y);
                m.SetFloat("_texSize", windScale);

                if(MasterManager.player != null) {
                    m.SetVector("_CharacterPos", MasterManager.player.transform.position + 0.4f * Vector3.up);
                }
            }
        }
    }

    public void ForceUpdate()
    {
        // Runs the full pass at once, including advancing normalizedTime by this frame's delta
        // when the advance condition holds, so calling it in a frame advances time twice.
        LateUpdate();
    }

    public void OnLevelWasLoaded(int level)
    {
        RenderSettings.skybox = null;
    }

    void UpdateMaterialBlend (Material m)
    {
        m.SetFloat("_Blend", blend);
        m.SetFloat("_BlendDusk", blendDusk);
        m.SetFloat("_BlendDawn", blendDawn);
    }

    Color GetFinalFogColor(SkyData s)
    {
        // The lerps run in order, so dusk and dawn tint over the day/night mix; their windows
        // never overlap, so at most one is nonzero. With blend 1 and blendDusk 1 the result is
        // exactly fogDusk.
        Color fogFinalColor = Color.Lerp(s.fogDay, s.fogNight, blend);
        fogFinalColor = Color.Lerp(fogFinalColor, s.fogDusk, blendDusk);
        fogFinalColor = Color.Lerp(fogFinalColor, s.fogDawn, blendDawn);

        return(fogFinalColor);
    }

    void LateUpdate ()
    {
        // Skips the whole pass, time advance included, while there is no main camera or the game
        // is loading.
        if(!MasterManager.mainCamera) return;

        if(GameManager.GetGameState() == GameManager.GameState.Loading)
            return;

        // Time advances only after the saved game has dialog tuto054, or while the story has no
        // gameStart flag; in between, the cycle is frozen.
        if((SavedGame.Get().dialogs.ContainsKey("tuto054")) || (!SavedGame.Get().story.ContainsKey("gameStart")))
            normalizedTime += Time.deltaTime / period;

        // Indoors the time is pinned on every frame, overriding the advance above, and both sky
        // bodies are hidden.
        if(!outside) {
            normalizedTime = 0.15f; //scene opened midday : indoors, the sun is behind us...

            if(sun.gameObject.activeSelf) {
                sun.gameObject.SetActive(false);
                moon.gameObject.SetActive(false);
            }
        } else {
            if(!sun.gameObject.activeSelf) {
                sun.gameObject.SetActive(true);
                moon.gameObject.SetActive(true);
            }
        }

        // Wraps by subtracting 1, keeping the fractional carry; for example, 1.02 becomes 0.02.
        if(normalizedTime > 1)
            normalizedTime = normalizedTime - 1;

        // With the default transition time of 0.2, the ramps run from 0.15 to 0.35 and from 0.65
        // to 0.85. The chain has no final else, so t at or above 0.85 keeps this initial 1. For
        // example, t = 0.2 gives 1 - 0.05 / 0.2 = 0.75.
        blend = 1;
        float transitionStart = 0.25f - 0.5f * normalizedTransitionTime;
        float transitionEnd = 0.25f + 0.5f * normalizedTransitionTime;
        float transitionStart2 = 0.75f - 0.5f * normalizedTransitionTime;
        float transitionEnd2 = 0.75f + 0.5f * normalizedTransitionTime;
        if(normalizedTime < transitionStart)
            blend = 1.0f;
        else if(normalizedTime < transitionEnd)
            blend = 1 - (normalizedTime - transitionStart) / normalizedTransitionTime;
        else if(normalizedTime < transitionStart2)
            blend = 0;
        else if(normalizedTime < transitionEnd2)
            blend = (normalizedTime - transitionStart2) / normalizedTransitionTime;

        // These bells use a fixed 0.2 window rather than normalizedTransitionTime, so they line up
        // with the blend ramps only while that field is 0.2. For example, t = 0.7 gives sin(0.25π)
        // ≈ 0.71.
        blendDusk = Mathf.Sin((Mathf.Clamp(normalizedTime, 0.65f, 0.85f)-0.65f) / 0.2f * Mathf.PI);
        blendDawn = Mathf.Sin((Mathf.Clamp(normalizedTime, 0.15f, 0.35f) - 0.15f) / 0.2f * Mathf.PI);

        UpdateMaterialBlend (skyboxMaterial);

        SkyData s = SkyZone.GetMixedSkyPreset();

        if(s == null)
            s = defaultWorldSkyData;

        if (outside) {
            RenderSettings.ambientLight = Color.Lerp(s.ambientLight, s.nightAmbientLight, blend);
        } else {
            RenderSettings.ambientLight = new Color(0.15f, 0.15f, 0.15f, 1f);
        }

        // Full flare at blend 0, fading linearly to none at blend 0.5 and above; blend 0.25 gives
        // half of lensFlarePower.
        lensFlare.brightness = Mathf.Clamp(-(blend - 0.5f) * 2, 0f, 1f) * s.lensFlarePower;

        if(!outside) {
            // Indoors only the intensity is zeroed; the threshold keeps its last outdoor value.
            bloom.bloomIntensity = 0f;
        } else {
            bloom.bloomIntensity = Mathf.Lerp(s.bloomPower, s.bloomPowerNight, blend);
            bloom.bloomThreshhold = Mathf.Lerp(s.bloomThreshold, s.bloomThresholdNight, blend);
        }

        // Three sine segments that meet at 0.4 at t = 0.25 and t = 0.75, so the curve has no jumps
        // across the segment borders or the wrap.
        if(normalizedTime < 0.25f) {
            globalLightPower = 0.3f * Mathf.Sin((normalizedTime + 0.25f) * Mathf.PI / 0.5f) + 0.4f;
        } else if(normalizedTime < 0.75f) {
            globalLightPower = 0.6f * Mathf.Sin((normalizedTime - 0.25f) * Mathf.PI / 0.5f) + 0.4f;
        } else {
            globalLightPower = 0.3f * Mathf.Sin((normalizedTime - 0.75f) * Mathf.PI / 0.5f) + 0.4f;
        }

        // Null slots in the array are skipped.
        foreach(Material m in globalLightMaterial)
        {
            if(m) {
                m.color = Color.Lerp(Color.black, Color.white, globalLightPower);
                m.SetFloat("_WavePower", windPower);
                m.SetFloat("_timeScaleX", windSpeed.x);
                m.SetFloat("_timeScaleZ", windSpeed.y);
                m.SetFloat("_texSize", windScale);

                if(MasterManager.player != null) {
                    m.SetVector("_CharacterPos", MasterManager.player.transform.position + 0.4f * Vector3.up);
                }
            }
        }

        foreach(Material m in globalSkyReflectionMaterial) {
            m.SetFloat("_NightFactor", GetNightFactor());
            m.SetFloat("_DawnFactor", GetDawnFactor());
            m.SetFloat("_DuskFactor", GetDuskFactor());
        }

        foreach(Material m in mistMaterial) {
            if(m) {
                m.SetFloat("_NightFactor", GetNightFactor());
                m.SetFloat("_DawnFactor", GetDawnFactor());
                m.SetFloat("_DuskFactor", GetDuskFactor());
            }
        }

        // Only one of the two lights casts shadows at a time, switching at t = 0.25 and t = 0.75
        // rather than at the blend midpoints.
        if(normalizedTime < 0.25f || normalizedTime > 0.75f)
        {
            moonLight.shadows = LightShadows.Hard;
            sunLight.shadows = LightShadows.None;
        } else {
            moonLight.shadows = LightShadows.None;
            sunLight.shadows = LightShadows.Hard;
        }


		// Indoors the fog settings are left as they were last set.
		if(outside) {
			RenderSettings.fog = true;
			RenderSettings.fogEndDistance = s.fogFar;
			RenderSettings.fogStartDistance = s.fogNear;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogColor = GetFinalFogColor(s);
			fogMaterial.SetColor("_Tint", RenderSettings.fogColor);
		}


        // The pivot follows the camera on X and Z at height 0, so the sun stays sunDistance from
        // the viewer however far the viewer travels.
        sun.transform.position = new Vector3(MasterManager.mainCamera.transform.position.x, 0f, MasterManager.mainCamera.transform.position.z);
        // Rotation is reset first because subSun.transform.forward is a world direction. With an
        // identity parent it matches the local forward, so the offset below lies along the pivot's
        // own axis before the day rotation is applied.
        sun.transform.rotation = Quaternion.identity;
        subSun.transform.localRotation = Quaternion.Euler(0, sunZenithDistance, 0);
        subSun.transform.localPosition = -subSun.transform.forward * sunDistance;
        subSun.transform.localScale = new Vector3(sunScale, sunScale, sunScale);
		sun.transform.rotation = Quaternion.Euler(normalizedTime * 360 - 90, sunAngleY, 0); //global day rotation

        moon.transform.position = new Vector3(MasterManager.mainCamera.transform.position.x, 0f, MasterManager.mainCamera.transform.position.z);
        moon.transform.rotation = Quaternion.identity;
        subMoon.transform.localRotation = Quaternion.Euler(0, moonZenithDistance, 0);
        subMoon.transform.localPosition = -subMoon.transform.forward * moonDistance;
        subMoon.transform.localScale = new Vector3(moonScale, moonScale, moonScale);
		// The -270 offset, against the sun's -90, keeps the moon 180° around the X axis from the
		// sun.
		moon.transform.rotation = Quaternion.Euler(normalizedTime * 360 - 270, moonAngleY, 0); //global day rotation

        sunMaxIntensity = s.sunMaxIntensity;
        sunMaxBackIntensity = s.sunMaxBackIntensity;
        moonMaxIntensity = s.moonMaxIntensity;
        moonMaxBackIntensity = s.moonMaxBackIntensity;

        // Half the harmonic mean of the two maxima, where the sun and moon curves cross at blend
        // 0.5. For example, a sun maximum of 1 and a moon maximum of 0.25 give 0.25 / 1.25 = 0.2.
        float intensityMidDay = (sunMaxIntensity * moonMaxIntensity) / (sunMaxIntensity + moonMaxIntensity);
        float intensityMidDayBack = (sunMaxBackIntensity * moonMaxBackIntensity) / (sunMaxBackIntensity + moonMaxBackIntensity);

        //For each 50% of blend, we lerp between 2 skypreset intensity values
        if(blend < 0.5f) {
            // With those example values, blend 0 gives sun 1 and moon 0. Blend 0.25 gives sun 1 -
            // 1.6 × 0.25 = 0.6 and moon 0.1, and blend 0.5 gives both 0.2.
            sunLight.intensity = -(sunMaxIntensity - intensityMidDay) / 0.5f * blend + sunMaxIntensity;
            moonLight.intensity = blend * intensityMidDay / 0.5f;

            sunBackLight.intensity = -(sunMaxBackIntensity - intensityMidDayBack) / 0.5f * blend + sunMaxBackIntensity;
            moonBackLight.intensity = blend * intensityMidDayBack / 0.5f;
        } else {
            // The second half continues from the crossing point: the sun falls to 0 and the moon
            // rises to its own maximum at blend 1.
            sunLight.intensity = -intensityMidDay / 0.5f * (blend - 0.5f) + intensityMidDay;
            moonLight.intensity = (blend - 0.5f) * (moonMaxIntensity - intensityMidDay) / 0.5f + intensityMidDay;

            sunBackLight.intensity = -intensityMidDayBack / 0.5f * (blend - 0.5f) + intensityMidDayBack;
            moonBackLight.intensity = (blend - 0.5f) * (moonMaxBackIntensity - intensityMidDayBack) / 0.5f + intensityMidDayBack;
        }


        // The dawn tint is applied before dusk; since their windows never overlap, at most one
        // shifts the day color at any time.
        Color new_color = Color.Lerp(s.sunDayLightColor, s.sunDawnLightColor, blendDawn);
        new_color = Color.Lerp(new_color, s.sunDuskLightColor, blendDusk);

        sunLight.color = new_color;
        moonLight.color = Color.Lerp(Color.white, s.moonLightColor, blend);

        sunMaterial.color = s.sunColor;
        moonMaterial.color = s.moonColor;

        float highestConcurrentZone = 0;

        // Iterates backwards so that RemoveAt on a destroyed zone does not skip the next entry.
        for(int i = cloudManagers.Count-1; i >= 0; i--) {
            if(cloudManagers[i] != null) {
                highestConcurrentZone = Mathf.Max(highestConcurrentZone, cloudManagers[i].localRateFactor);
            } else {
                cloudManagers.RemoveAt(i);
            }
        }

        for(int i = 0; i < defautCloudManagers.Length; i++) {
            // Default clouds get what the strongest zone leaves: a highest factor of 0.7 gives
            // 0.3, and anything at or above 1 gives 0.
            defautCloudManagers[i].localRateFactor = Mathf.Clamp(1 - highestConcurrentZone, 0f, 1);
        }
    }
}

/*
 * Keeps a static list of sky zones sorted by priority and blends their SkyData by how near the
 * main camera is to each zone, with zone size taken from its x scale. A zone can also show its own
 * skybox, which is recentred on the camera every frame and faded by the same distance rule.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SkyZone : MonoBehaviour {

    public SkyData skyData;
    public static List<SkyZone> skyZones = new List<SkyZone>();
    public GameObject localSkyBox;

    Material skyboxMaterial;

    public static void RegisterSkyZone(SkyZone s)
    {
        Debug.Log("Register sky zone " + s.gameObject.name);
        if (skyZones.Contains(s))
        {
            return;
        }
        skyZones.Add(s);

        // Sorted by ascending priority after every add, with duplicates rejected above, so
        // higher-priority zones come later in the list.
        skyZones = skyZones.OrderBy(e => e.skyData.priority).ToList();
    }

    public static void UnregisterSkyZone(SkyZone s)
    {
        Debug.Log("Un Register sky zone " + s.gameObject.name);
        if (skyZones.Contains(s))
        {
            skyZones.Remove(s);
        }
    }

    public static SkyData GetMixedSkyPreset()
    {
        if (skyZones.Count == 0)
        {
            return null;
        }

        // Starts from the lowest-priority zone and lerps toward each later one, so a
        // higher-priority zone the camera is inside wins. Returns null when no zone is registered.
        SkyData reference = skyZones[0].skyData;
        for (int i = 1; i < skyZones.Count; i++)
        {
            float dist = (MasterManager.mainCamera.transform.position - skyZones[i].transform.position).magnitude;
            // alpha is 1 within half the x scale and falls to 0 at the full x scale; e.g. scale
            // 100 and distance 75 give 1 - (75 - 50) / 50 = 0.5.
            float alpha = 1f - Mathf.Clamp((dist - skyZones[i].transform.localScale.x * 0.5f) / (skyZones[i].transform.localScale.x * 0.5f), 0f, 1f);
            reference = SkyData.Lerp(reference, skyZones[i].skyData, alpha);
        }

        return reference;
    }

    public void Awake()
    {
        RegisterSkyZone(this);
        MeshRenderer m = localSkyBox.GetComponentInChildren<MeshRenderer>();
        skyboxMaterial = m.material;
        skyboxMaterial.SetTexture("_CubeDay", skyData.day);
        skyboxMaterial.SetTexture("_CubeNight", skyData.day);
        skyboxMaterial.SetTexture("_CubeDawn", skyData.day);
        skyboxMaterial.SetTexture("_CubeDusk", skyData.day);
        skyboxMaterial.renderQueue = 1005;

        if (skyData.enableLocalSkybox)
        {
            // Unparented so the zone's own transform does not move or scale it, then made large so
            // it surrounds the camera.
            localSkyBox.transform.SetParent(null);
            localSkyBox.transform.rotation = Quaternion.identity;
            localSkyBox.transform.localScale = new Vector3(5500f, 5500f, 5500f);
        }

        localSkyBox.SetActive(skyData.enableLocalSkybox);
    }

    public void OnDestroy()
    {
        UnregisterSkyZone(this);
    }

    void Update()
    {
        if (!skyData.enableLocalSkybox)
        {
            return;
        }

        // Hides the local skybox beyond the full x scale, where its fade alpha has already reached
        // 0.
        if ((MasterManager.mainCamera.transform.position - transform.position).magnitude > transform.localScale.x)
        {
            if (localSkyBox.activeSelf)
            {
                localSkyBox.SetActive(false);
            }
        }
        else
        {
            if (!localSkyBox.activeSelf)
            {
                localSkyBox.SetActive(true);
            }
        }
    }

    void LateUpdate()
    {
        if(MasterManager.mainCamera == null)
        {
            return;
        }
        // Runs in LateUpdate so the skybox follows the camera after it has moved this frame.
        localSkyBox.transform.position = MasterManager.mainCamera.transform.position;
        float dist = (MasterManager.mainCamera.transform.position - transform.position).magnitude;
        float alpha = 1f - Mathf.Clamp((dist - transform.localScale.x * 0.5f) / (transform.localScale.x * 0.5f), 0f, 1f);
        skyboxMaterial.SetColor("_Tint", new Color(1f, 1f, 1f, alpha));
    }
}

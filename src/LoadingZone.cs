/*
 * Streams a level scene in and out around this zone as the player approaches, treating the zone's
 * x scale as a radius and comparing the player's distance with fractions of it. Update loads the
 * level additively when the player is close enough and unloads it when they move away. In between,
 * it switches the level's generated objects and collider groups on in batches of up to 20 per
 * frame, and off again when the player leaves the inner area. The loading coroutine finds the
 * level's root objects by name, which every other step needs, and clears a static flag that lets
 * only one zone load at a time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class LoadingZone : MonoBehaviour
{
    /// <summary>
    /// Scene name to load; root objects named levelName, levelName + "Generated" and levelName +
    /// "Colliders" are looked up in that scene.
    /// </summary>
    public string levelName;
    private bool isLoaded;
    /// <summary>
    /// Fractions of the radius: activation below 0.15, deactivation above this, loading below
    /// loadingFactor and unloading above unloadingFactor. With radius 100 at the default quality, a
    /// level loads within 50, unloads beyond 55, activates within 15 and deactivates beyond 20; the
    /// gaps keep a player on a boundary from toggling every frame.
    /// </summary>
    public float desactivationFactor = 0.2f;
    private static float activationFactor = 0.15f;
    private static float loadingFactor = 0.5f;
    private static float unloadingFactor = 0.55f;

    /// <summary>
    /// Shared by all zones: while true, no other zone starts a load.
    /// </summary>
    private static bool isGlobalLoading = false;
    private bool isLoading;

    /// <summary>
    /// Set by the loading coroutine; once the scene is unloaded, Unity's destroyed-object
    /// comparison makes them equal null, which the level != null tests rely on.
    /// </summary>
    private GameObject levelGenerated = null;
    private GameObject levelColliders = null;
    private GameObject level = null;

    /// <summary>
    /// Progress of the batched activation: the next child indexes and the child counts of the
    /// Generated and Colliders roots.
    /// </summary>
    private int  currentIndex, currentIndexColliders, nbChildren, nbChildrenColliders;
    private bool startProgressiveActivation;


    private Transform[] generatedObjects;
    private float timeActiveStart;

    /// <summary>
    /// Per vegetation group, how many masterMerged objects have been seen in the current activation
    /// pass.
    /// </summary>
    private Dictionary<string, int> vegetationMasters = new Dictionary<string, int>();

    private void Start()
    {
        // Low background loading priority limits how much time asynchronous loads take per frame.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        SetFactors();
    }

    /// <summary>
    /// Quality level 0 shrinks the load and unload radii to 0.28 and 0.29 of the zone's scale. The
    /// fields are static, so every zone shares the values last set.
    /// </summary>
    private void SetFactors()
    {
        if (QualitySettings.GetQualityLevel() == 0)
        {
            loadingFactor = 0.28f;
            unloadingFactor = 0.29f;
        }
        else
        {
            loadingFactor = 0.5f;
            unloadingFactor = 0.55f;
        }
    }

    /// <summary>
    /// True when pos lies strictly inside the activation radius of zone, using the zone's x scale
    /// as its radius.
    /// </summary>
    public static bool IsInActivationZone(Vector3 pos, GameObject zone)
    {
        return (pos - zone.transform.position).magnitude < activationFactor * zone.transform.localScale.x;
    }

    /// <summary>
    /// Unloads every loaded scene whose name contains levelName, so scenes named after it go too.
    /// The loop runs backwards because each unload removes an entry from the scene list.
    /// </summary>
    private void UnloadLevel(string levelName)
    {
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            if (SceneManager.GetSceneAt(i).name.Contains(levelName))
            {
                Debug.Log("SceneManager Unload ! " + SceneManager.GetSceneAt(i).name);
                SceneManager.UnloadScene(SceneManager.GetSceneAt(i));
            }
        }
    }

    private void LoadLevelAdditive(string levelToLoad)
    {
        StartCoroutine(LoadLevelCoroutine(levelToLoad));
    }

    /// <summary>
    /// Loads the scene only if no scene of that exact name is loaded and some build-settings path
    /// contains the name. It then grabs the three root objects and loads the sublevel named by
    /// StoryManager, if any. The flags are cleared at the end whether or not anything was loaded.
    /// </summary>
    private IEnumerator LoadLevelCoroutine(string levelToLoad)
    {
       bool alreadyLoaded = false;

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name == levelToLoad)
            {
                alreadyLoaded = true;
            }
        }

        Debug.Log("LoadLevelCoroutine " + levelToLoad);

        int sceneNb = SceneManager.sceneCountInBuildSettings;

        bool isInBuidSettings = false;

        for (int i = 0; i < sceneNb; i++)
        {
            if(SceneUtility.GetScenePathByBuildIndex( i).Contains(levelToLoad))
            {
                isInBuidSettings = true;
            }
        }

        if (levelToLoad != string.Empty && isInBuidSettings)
        {
            if (!alreadyLoaded)
            {
                AsyncOperation op = SceneManager.LoadSceneAsync(levelToLoad, LoadSceneMode.Additive);
                // Yielding the operation resumes the coroutine once the scene is loaded, so its
                // root objects can be read.
                yield return op;
            }
            GameObject[] rootObjects = SceneManager.GetSceneByName(levelToLoad).GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; i++)
            {
                if (rootObjects[i].name == levelToLoad)
                {
                    level = rootObjects[i];
                }
                if (rootObjects[i].name == levelToLoad + "Generated")
                {
                    levelGenerated = rootObjects[i];
                }
                if (rootObjects[i].name == levelToLoad + "Colliders")
                {
                    levelColliders = rootObjects[i];
                }
            }

            string sublevel = StoryManager.Get().GetSubLevelName(levelToLoad);
            if(sublevel != null)
            {
                alreadyLoaded = false;

                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    if (SceneManager.GetSceneAt(i).name == sublevel)
                    {
                        alreadyLoaded = true;
                    }
                }

                if (!alreadyLoaded)
                {
                    Debug.Log("LoadSubLevel " + sublevel);
                    AsyncOperation op = SceneManager.LoadSceneAsync(sublevel, LoadSceneMode.Additive);
                    yield return op;
                }
            }
        }

        isGlobalLoading = false;
        isLoading = false;
    }

    /// <summary>
    /// A zone disabled or destroyed while its level loads gives the load up, so other zones can
    /// load, and starts it again once enabled.
    /// </summary>
    private void OnDisable()
    {
        if (isLoading)
        {
            isGlobalLoading = false;
            isLoading = false;
            isLoaded = false;
        }
    }

    private void LoadSubLevelAdditive(string levelToLoad)
    {
        StartCoroutine(LoadSubLevelCoroutine(levelToLoad));
    }

    private IEnumerator LoadSubLevelCoroutine(string levelToLoad)
    {
        bool alreadyLoaded = false;

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name == levelToLoad)
            {
                alreadyLoaded = true;
            }
        }

        if (!alreadyLoaded)
        {
            Debug.Log("LoadSubLevelCoroutine " + levelToLoad);
            AsyncOperation op = SceneManager.LoadSceneAsync(levelToLoad, LoadSceneMode.Additive);
            yield return op;
        }
    }

    /// <summary>
    /// Restarts the batched activation from the first child when the player is inside the
    /// activation radius of a loaded level, so masterMerged objects are checked again against the
    /// current vegetationLevel setting.
    /// </summary>
    public  void CheckVegetationUpdate()
    {
        float distance = Vector3.Distance(MasterManager.player.transform.position, this.transform.position);
        float radius = this.transform.localScale.x;

        if (distance > radius)
            return;
        else if (distance < (activationFactor * radius) && level != null)
        {
            startProgressiveActivation = true;
            vegetationMasters.Clear();
            timeActiveStart = Time.time;

            currentIndex = 0;
            currentIndexColliders = 0;

            Debug.Log("Recheck vegetation active " + levelName + " - " + levelGenerated.transform.childCount);
        }
    }

    /// <summary>
    /// Leaving the pirateArena zone plays dialog talKraken11 if talKraken1 has been seen but
    /// talKraken11 has not.
    /// </summary>
    private void SpecialBehaviourDesactivation()
    {
        if (this.levelName == "pirateArena" && SavedGame.Get().dialogs.ContainsKey("talKraken1") && !SavedGame.Get().dialogs.ContainsKey("talKraken11"))
        {
            MasterManager.dialogPlayer.Play("talKraken11");
        }
    }

    /// <summary>
    /// At most one branch runs per frame, in this order: load, unload, activate, deactivate.
    /// Outside the radius nothing happens at all, including the batch step at the end.
    /// </summary>
    private void Update()
    {
        if(MasterManager.player == null)
        {
            return;
        }

        SetFactors();

        float distance = Vector3.Distance(MasterManager.player.transform.position, this.transform.position);
        float radius = this.transform.localScale.x;

        if (distance > radius)
            return;
        else if (distance < (loadingFactor * radius) && level == null && !isLoaded && !isGlobalLoading)
        {
            isGlobalLoading = true;
            isLoading = true;
            Debug.Log("Load " + this.levelName);
            if (Debug.isDebugBuild)
                NotificationManager.Get().AddNotif("Load " + this.levelName);
            LoadLevelAdditive(this.levelName);
            // isLoaded is set at once while level stays null until the coroutine finishes, which
            // keeps this zone from starting a second load meanwhile.
            isLoaded = true;
        }
        else if (distance > (unloadingFactor * radius) && level != null)
        {
            Debug.Log("Unload " + this.levelName);
            Debug.Log("Pos " + MasterManager.player.transform.position + " " + this.transform.position + " distance " + distance + " f " + unloadingFactor + " s " + radius + " t " + loadingFactor * radius);
            if (Debug.isDebugBuild)
                NotificationManager.Get().AddNotif("Unload " + this.levelName);
            UnloadLevel(this.levelName);
            // Clearing startProgressiveActivation stops the batch step; level becomes null once
            // the scene is gone.
            isLoaded = false;
            startProgressiveActivation = false;
        }
        else if (distance < (activationFactor * radius) && !startProgressiveActivation && level != null)
        {
            if (Debug.isDebugBuild)
                NotificationManager.Get().AddNotif("Active " + levelName + " - " + levelGenerated.transform.childCount);

            // Makes the level the active scene, where Unity places newly created objects.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(level.name));

            startProgressiveActivation = true;

            vegetationMasters.Clear();
            PathFindingManager.Get().LoadLevelGraph(this.levelName);

            timeActiveStart = Time.time;

            currentIndex = 0;
            currentIndexColliders = 0;
            Debug.Log("Active " + levelName + " - " + levelGenerated.transform.childCount);
        }
        else if (distance > (desactivationFactor * radius) && startProgressiveActivation && level != null && currentIndex >= nbChildren)
        {
            startProgressiveActivation = false;

            if (Debug.isDebugBuild)
                NotificationManager.Get().AddNotif("Deactive " + this.levelName + " - " + levelGenerated.transform.childCount);
            Debug.Log("Deactive " + levelName + " - " + levelGenerated.transform.childCount);

            nbChildren = levelGenerated.transform.childCount;

            for (int i = 0; i < nbChildren; i++)
            {
                GameObject go = levelGenerated.transform.GetChild(i).gameObject;
                go.SetActive(false);
            }

            // Collider roots hold groups; the groups' children are switched off, not the groups
            // themselves.
            nbChildrenColliders = levelColliders.transform.childCount;

            for (int i = 0; i < nbChildrenColliders; i++)
            {
                GameObject go = levelColliders.transform.GetChild(i).gameObject;
                foreach (Transform child in go.transform)
                {
                    child.gameObject.SetActive(false);
                }
            }

            SpecialBehaviourDesactivation();
        }

        if (levelGenerated != null)
        {
            nbChildren = levelGenerated.transform.childCount;
            nbChildrenColliders = levelColliders.transform.childCount;

            if (startProgressiveActivation)
            {
                // Each frame advances the activation by at most 20 generated children and 20
                // collider groups, spreading the cost over several frames.
                if (currentIndex < nbChildren || currentIndexColliders < nbChildrenColliders)
                {
                    {
                        GameObject go;


                        for (int i = 0; i < 20 && currentIndex < nbChildren; i++)
                        {
                            // Skips children that are already active, except masterMerged ones,
                            // which are always checked again.
                            while (currentIndex < nbChildren && (levelGenerated.transform.GetChild(currentIndex).gameObject.activeSelf && !levelGenerated.transform.GetChild(currentIndex).name.Contains("masterMerged")))
                            {
                                currentIndex++;
                            }

                            if (currentIndex < nbChildren)
                            {
                                go = levelGenerated.transform.GetChild(currentIndex).gameObject;

                                if (go.name.Contains("masterMerged"))
                                {
                                    // The group key is the second '_'-separated part of the name.
                                    string[] strToDivide = go.name.Split('_');
                                    string name = strToDivide[1];

                                    if (vegetationMasters.ContainsKey(name))
                                    {
                                        vegetationMasters[name]+=1;
                                    }
                                    else
                                    {
                                        vegetationMasters[name] = 0;
                                    }

                                    // Keeps the first vegetationLevel objects of every five in a
                                    // group: with level 3, counts 0, 1 and 2 are shown and 3 and 4
                                    // hidden, and the pattern repeats. Level 0 hides them all.
                                    if(vegetationMasters[name] % 5 <= PlayerPrefs.GetInt("vegetationLevel")-1)
                                    {
                                        go.SetActive(true);
                                    }
                                    else
                                    {
                                        go.SetActive(false);
                                    }
                                }
                                else
                                {
                                    go.SetActive(true);
                                }

                                // A child tagged Guard ends this frame's batch right after it is
                                // handled.
                                if (levelGenerated.transform.GetChild(currentIndex).tag == "Guard")
                                {
                                    i = 20;
                                }
                            }

                            currentIndex++;
                        }
                    }

                    for (int i = 0; i < 20 && currentIndexColliders < nbChildrenColliders; i++)
                    {
                        GameObject go = levelColliders.transform.GetChild(currentIndexColliders).gameObject;

                        foreach (Transform child in go.transform)
                        {
                            child.gameObject.SetActive(true);
                        }

                        currentIndexColliders++;
                    }

                    // True only on the frame the last batch completes, since the enclosing test
                    // fails on later frames.
                    if (currentIndex >= nbChildren && currentIndexColliders >= nbChildrenColliders)
                    {
                        if (Debug.isDebugBuild)
                            NotificationManager.Get().AddNotif("Active done in " + (Time.time - timeActiveStart));
                    }
                }
            }
            }

    }
}

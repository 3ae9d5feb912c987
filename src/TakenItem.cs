/*
 * Shows a freshly taken item on the HUD overlay camera. Awake moves the object to that camera's
 * "anchor" child and enables the camera, and SetMesh or SetSkinnedMesh then places the item mesh
 * under the "scalable" child. While a dialog plays and the stop dialog is not yet saved, Update
 * enlarges the view, registers a cutscene animation and lets the mouse turn the item. Otherwise
 * the item hops up and back down, its particles stop, and the object destroys itself. Timing uses
 * real time, and particles are simulated by hand, so the display runs independently of
 * Time.timeScale.
 */
using UnityEngine;

public class TakenItem : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds and peak height of the hop.
    /// </summary>
    float jumpDelay = 0.6f;
    float jumpHeight = 0.8f;
    float scale = 1f;
    float scaleFirst = 1f;

    string dialogStopKey = string.Empty;


    float lastTime = 0f;
    float timeSinceFound = 0f;
    
    ParticleSystem ps;

    Vector2 rotation = Vector2.zero;

    GameObject meshObject;
    GameObject scalable;

    /// <summary>
    /// Its value is (0,0,1): x and y are zero, so the object is invisible while z stays 1.
    /// </summary>
    Vector3 vectorZero = Vector3.forward;



    /// <summary>
    /// Must run after Awake, which finds scalable. g has to carry a MeshRenderer, whose materials
    /// are copied. The mesh sits under a child turned 180° about Z. scaleTaken is the starting
    /// scale; scaleFirst is the target while the dialog shows.
    /// </summary>
    public void SetMesh(GameObject g, Mesh m, float scaleFirstTaken, float scaleTaken, string dialogStop)
    {
        meshObject = new GameObject("takenItem");

        GameObject meshModel = new GameObject("meshModel");
        meshModel.transform.parent = meshObject.transform;
        meshModel.transform.localPosition = Vector3.zero;
        meshModel.transform.localRotation = Quaternion.Euler(0, 0, 180);
        MeshFilter meshFilter = meshModel.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = m;

        MeshRenderer mr = meshModel.AddComponent<MeshRenderer>();
        mr.sharedMaterials = g.GetComponent<MeshRenderer>().sharedMaterials;


        meshObject.transform.parent = scalable.transform;
        meshObject.transform.localPosition = Vector3.zero;
        meshObject.transform.localScale = scaleTaken * Vector3.one;

        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        meshModel.layer = Utils.overlayLayerNumber;

        this.scale = scaleTaken;
        this.scaleFirst = scaleFirstTaken;
        transform.localScale = vectorZero;
        scalable.transform.localScale = vectorZero;

        dialogStopKey = dialogStop;


    }

    /// <summary>
    /// g itself is reparented, so its SkinnedMeshRenderer becomes the first one found under this
    /// object and is configured here.
    /// </summary>
    public void SetSkinnedMesh(GameObject g, float scaleFirstTaken, float scaleTaken, string dialogStop)
    {
        meshObject = g;
        g.transform.parent = scalable.transform;
        g.transform.localPosition = Vector3.zero;
        meshObject.transform.localScale = scaleTaken * Vector3.one;

        SkinnedMeshRenderer skmr = GetComponentInChildren<SkinnedMeshRenderer>();
        skmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        skmr.receiveShadows = false;
        skmr.enabled = true;
        skmr.gameObject.layer = Utils.overlayLayerNumber;

        this.scale = scaleTaken;
        this.scaleFirst = scaleFirstTaken;
        transform.localScale = vectorZero;
        scalable.transform.localScale = vectorZero;

        dialogStopKey = dialogStop;

    }

    void Awake()
    {
        // Seeding lastTime keeps the first real-time delta small.
        lastTime = Time.realtimeSinceStartup;
        timeSinceFound = 0f;
        

        ps = GetComponentInChildren<ParticleSystem>();
        scalable = transform.Find("scalable").gameObject;

        transform.position = UIManager.Get().hudOverlayCamera.transform.Find("anchor").position;

        UIManager.Get().hudOverlayCamera.enabled = true;
    }

    void OnDestroy()
    {
        MasterManager.cutSceneManager.RemoveAnim(string.Empty + gameObject.GetInstanceID());
    }

	void Update()
    {

        float deltaTime = Time.realtimeSinceStartup - lastTime;
        lastTime = Time.realtimeSinceStartup;

        // True while a dialog is playing and dialogStopKey has not yet been recorded in saved
        // dialogs.
        bool isEqualZero = GameManager.GetInGameState() == GameManager.InGameState.Dialog && !SavedGame.Get().dialogs.ContainsKey(dialogStopKey);

        if (GameManager.GetGameState() == GameManager.GameState.Game)
        {
            transform.localScale = Vector3.one;
            if (isEqualZero)
            {
                float s = Mathf.Lerp(scalable.transform.localScale.x, 1f, deltaTime * 4f);
                scalable.transform.localScale = new Vector3(s, s, 1);

                // Registered each frame under the instance id; OnDestroy removes that entry.
                MasterManager.cutSceneManager.RegisterAnim(string.Empty+gameObject.GetInstanceID());

                if(meshObject != null)
                {
                    // Mouse movement adds to pitch and yaw, and yaw also drifts by 3 per second.
                    // Pitch is clamped to ±70 before building the rotation.
                    rotation = rotation + new Vector2(MasterManager.input.GetAxis("Mouse Y"), -MasterManager.input.GetAxis("Mouse X") - 3f * deltaTime);
                    rotation = new Vector2(Mathf.Clamp(rotation.x, -70f, 70f), rotation.y );

                    meshObject.transform.localPosition = Vector3.zero;
                    meshObject.transform.rotation =         Quaternion.Euler(Vector3.right * rotation.x)
                                                            * Quaternion.Euler(Vector3.up * (rotation.y ))
                                                            * Quaternion.Euler(Vector3.right * -90f);
                    meshObject.transform.localScale = Vector3.one * Mathf.Lerp(meshObject.transform.localScale.x, scaleFirst, deltaTime * 10f);
                }
            }
            else
            {
                float s = Mathf.Lerp(scalable.transform.localScale.x, 1f, Time.deltaTime * 10f);
                scalable.transform.localScale = new Vector3(s, s, 1);

                timeSinceFound += deltaTime;

                // g = 4h/T² makes -g·t·(t-T) zero at t=0 and t=T with peak h at T/2. With h=0.8
                // and T=0.6, g≈8.89, and at t=0.3: -8.89·0.3·(-0.3)=0.8.
                float g = (jumpHeight) / (jumpDelay * jumpDelay / 4f);

                if (meshObject != null)
                {
                    meshObject.transform.localPosition = Vector3.up * (-g * timeSinceFound * (timeSinceFound - jumpDelay));

                    meshObject.transform.Rotate(new Vector3(MasterManager.input.GetAxis("Mouse Y"), MasterManager.input.GetAxis("Mouse X"), 0f) * 5);

                    meshObject.transform.Rotate(Vector3.up, -1.5f * deltaTime);
                    meshObject.transform.localScale = Vector3.one * Mathf.Lerp(meshObject.transform.localScale.x, scale, Time.deltaTime * 10f);
                }
                ps.emissionRate = 0f;
                // Schedules destruction of the whole overlay object 2 s later; the mesh itself
                // goes once the hop ends, when t exceeds T.
                Destroy(gameObject, 2f);
                if (timeSinceFound > jumpDelay && meshObject) Destroy(meshObject);
            }
        }
        else
        {
            // Outside the Game state the object collapses to the invisible scale.
            transform.localScale = vectorZero;
        }

        // Particles are advanced by the real-time delta without restarting.
        ps.Simulate(deltaTime, true, false);

    }
}

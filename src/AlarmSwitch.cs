/*
 * Keeps a list of guards that are inside this trigger volume and, each frame, resets a timer
 * whenever any of them reports being alerted. The inherited state is 0 while an alert was seen
 * within the last second and 1 otherwise. Update then calls the inherited Switch every frame.
 * ManageAnimations tints the first linked object's mesh red for 0 and green for 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlarmSwitch : Mechanics
{
    MeshRenderer meshRenderer;
    float timeSinceOK = 0f;

    private List<Ia> guards = new List<Ia>();

    protected override void UpdateInternState(int triggerValue)
    {
        if (AreThereAlertedEnemies()) state = 0;
        else state = 1;
    }

    protected override void ManageAnimations(string origin)
    {
        Color old;
        Color newColor = new Color(0.75f, 0.25f, 0.25f, 0.2f);
        if (state == 1) newColor = new Color(0.25f, 0.75f, 0.25f, 0.2f);

        if (meshRenderer != null)
        {
            old = meshRenderer.material.color;
            meshRenderer.material.color = newColor;
        }

    }

    bool AreThereAlertedEnemies()
    {
        // The timer grows by frame time and is reset to zero while any tracked guard is alerted.
        // For example, with the last alert 0.4 s ago, 0.4 < 1 gives true and state 0.
        return timeSinceOK < 1f;
    }

    void Start()
    {
        if (gameObjects.Count > 0)
        {
            meshRenderer = gameObjects[0].GetComponentInChildren<MeshRenderer>();
        }
    }

    void Update()
    {
        timeSinceOK += Time.deltaTime;
        for (int i = 0; i < guards.Count; i++)
        {
            if(guards[i].IsAlerted()) timeSinceOK = 0f;
        }

        this.Switch();
    }

    void OnTriggerEnter(Collider c)
    {
        GameObject g = Utils.GetGuard(c.gameObject);
        // The guard is added once for each of its colliders that enters, and each exit removes one
        // entry.
        if (g != null) guards.Add(g.GetComponent<Ia>());
    }

    void OnTriggerExit(Collider c)
    {
        GameObject g = Utils.GetGuard(c.gameObject);
        if (g != null) guards.Remove(g.GetComponent<Ia>());
    }
}

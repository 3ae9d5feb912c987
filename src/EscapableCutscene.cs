/*
 * Ends a cutscene by running a callback with the end info, then the base end logic, then
 * destroying escapableGameObject. The factory puts it on a new GameObject and marks it escapable.
 */
using UnityEngine;

public class EscapableCutscene : BasicCutscene {

    public EscapeCallback escapeCallback;

    public GameObject escapableGameObject;

    public static EscapableCutscene CreateEscapableCutscene(EscapeCallback e)
    {
        GameObject obj = new GameObject("miniCutsceneEscapator");
        EscapableCutscene cutscene = obj.AddComponent<EscapableCutscene>();
        cutscene.isEscapable = true;
        cutscene.escapeCallback = e;
        return cutscene;
    }

    public override void End(string info)
    {
        escapeCallback(info);
        base.End(info);
        Destroy(escapableGameObject);
    }
}

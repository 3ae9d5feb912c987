/*
 * When the player enters this trigger outside a full-control cutscene, starts Utils.BackUp with
 * the zone's key, except that the "tuto" zone stops doing this once the story holds
 * "tutorialFinished".
 */
using UnityEngine;

public class SafeZone : MonoBehaviour
{
    public string key = string.Empty; //key of the safezone

    void OnTriggerEnter(Collider other)
    {
        if (key == "tuto" && SavedGame.Get().story.ContainsKey("tutorialFinished"))
        {
            return;
        }

        GameObject player = Utils.GetPlayer(other.gameObject); //the player
        if (player != null && (MainCharacterControl.State)MasterManager.playerControl.GetState() != MainCharacterControl.State.CutsceneFullControl)
        {
            StartCoroutine(Utils.BackUp(key));
        }
    }
}

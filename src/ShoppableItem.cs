/*
 * Look plays a text dialog when textName is set. Otherwise it spawns an item prefab at the player
 * once, gated by an optional prerequisite dialog key, and records that spawn in the saved story.
 * OnEnable reads that record back, so a saved game never spawns the item again.
 */
using UnityEngine;

public class ShoppableItem : MonoBehaviour
{
    public string prerequisiteStory = string.Empty;
    public string textName = string.Empty;
    public string spawnName = string.Empty;

    public string prerequisiteDialogKey = string.Empty;

    GameObject player;


    /// <summary>
    /// Reports only text entries; an item that only spawns something is not counted as readable.
    /// </summary>
    public bool IsReadable() { return textName != string.Empty; }

    public void Look()
    {
        if (textName != string.Empty)
        {
            MasterManager.dialogPlayer.Play(textName);
        }

        else if (spawnName != string.Empty)
        {
            if (prerequisiteDialogKey == string.Empty || SavedGame.Get().dialogs.ContainsKey(prerequisiteDialogKey))
            {
                GameObject i = Utils.Instantiate("Prefabs/Items/" + spawnName, MasterManager.player.transform.position, Quaternion.identity) as GameObject;
                // The spawned pickable has its mesh hidden and registerDestruction off. Clearing
                // spawnName blocks a second spawn in this session, and the "<full name>Looked"
                // story key blocks it after reloading.
                if (i) { i.GetComponent<PickableItem>().registerDestruction = false; i.GetComponentInChildren<MeshRenderer>().enabled = false; spawnName = string.Empty; SavedGame.Get().story[Utils.GetFullName(gameObject) + "Looked"] = "Looked"; }
                else MasterManager.dialogPlayer.Play("nothingInHere");
            }
            else
            {
                MasterManager.dialogPlayer.Play("nothingInHere");
            }
        }

		else
		{
			MasterManager.dialogPlayer.Play("nothingInHere");
		}
    }

    void OnEnable()
    {
        if (SavedGame.Get().story.ContainsKey(Utils.GetFullName(gameObject) + "Looked")) spawnName = string.Empty;
    }

}

/*
 * Like ShoppableItem, but the prerequisite check gates text, item spawn and readability alike. One
 * special prerequisite value is computed from several dialog keys. OnEnable clears an
 * already-spawned item and picks up an anchor child.
 */
using UnityEngine;

public class TextLauncher : MonoBehaviour
{
    public string textName = string.Empty;
    public string spawnName = string.Empty;

    public string prerequisiteDialogKey = string.Empty;
    public Transform anchor;
    
    public bool IsPrerequisiteKeyOK()
    {
        if (prerequisiteDialogKey == string.Empty) return true;
        if (SavedGame.Get().dialogs.ContainsKey(prerequisiteDialogKey)) return true;

        // For this key, the check passes when either of two dialogs has been seen and a third has
        // not.
        if (prerequisiteDialogKey == "specificGaranceQuest") 
        {
            return ((SavedGame.Get().dialogs.ContainsKey("liaBelt3") || SavedGame.Get().dialogs.ContainsKey("liaThanksAndBelt6")) && !SavedGame.Get().dialogs.ContainsKey("garanceBuy"));
        }

        return false;
    }

    public bool IsReadable() { return ((textName != string.Empty || spawnName != string.Empty) && IsPrerequisiteKeyOK()); }

    public void Look()
    {
        // If textName is set but the prerequisite fails, neither branch runs and nothing plays.
        if (textName != string.Empty && IsPrerequisiteKeyOK())
        {
            MasterManager.dialogPlayer.Play(textName);
        }

        else if (textName == string.Empty)
        {
            if (spawnName != string.Empty && IsPrerequisiteKeyOK())
            {
                GameObject i = Utils.Instantiate("Prefabs/Items/" + spawnName, MasterManager.player.transform.position, Quaternion.identity) as GameObject;
                if (i) { i.GetComponent<PickableItem>().registerDestruction = false; i.GetComponentInChildren<MeshRenderer>().enabled = false; spawnName = string.Empty; SavedGame.Get().story[Utils.GetFullName(gameObject) + "Looked"] = "Looked"; }
                else MasterManager.dialogPlayer.Play("nothingInHere");
            }

            else
            {
                MasterManager.dialogPlayer.Play("nothingInHere");
            }
        }
    }

    void OnEnable()
    {
        if (SavedGame.Get().story.ContainsKey(Utils.GetFullName(gameObject) + "Looked")) spawnName = string.Empty;
        
        for(int i=0; i<transform.childCount; i++)
        {
            // The last child whose name contains "anchor" wins; with none, the assigned anchor
            // stays.
            if(transform.GetChild(i).name.Contains("anchor")) anchor = transform.GetChild(i);
        }
        

    }

}

/*
 * Loads named navigation graph assets once in Awake, then swaps the active A* pathfinding graph
 * data to a level's graph on request. Awake reads a list asset, loads each listed TextAsset from
 * Resources and stores it under its listed name. LoadLevelGraph looks up the level name with
 * "Graph" appended, deserializes those bytes and logs the time taken. Other members load a scene
 * additively through a coroutine and toggle the Ia component on children tagged Guard under a
 * named object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathFindingManager : MonoBehaviour
{
    Dictionary<string, TextAsset> graphs = new Dictionary<string, TextAsset>();

	public static PathFindingManager Get ()
	{
		GameObject go = GameObject.FindGameObjectWithTag("PathFindingManager");
		if(go == null)
		{
			go = Instantiate(Resources.Load("Prefabs/Utils/Managers/pathFindingManager")) as GameObject;
		}
		return go.GetComponent<PathFindingManager>();
	}

	void Awake ()
    {
        TextAsset t = Resources.Load("NavGraphs/graphList") as TextAsset;
        // graphList names one asset under Resources/NavGraphs per line; blank lines are skipped.
        // Splitting on '\r' too takes Windows line endings.
        List<string> l = new List<string>(t.text.Split('\r', '\n'));
        for(int i = 0 ; i < l.Count ; i++)
        {
            if(l[i] == string.Empty)
            {
                continue;
            }
            TextAsset txtAsset = Resources.Load("NavGraphs/" + l[i]) as TextAsset;
            if(txtAsset != null)
            {
                // A name listed twice makes Add throw, since dictionary keys must be unique.
                graphs.Add(l[i], txtAsset);
            }
            else
            {
                Debug.LogError("Impossible to load graph " + l[i]);
            }
        }
	}

    public void LoadLevelGraph(string name)
    {
        Debug.Log("Loading NavGraph " + name + "Graph");
        
        float time = Time.realtimeSinceStartup;
        // For a name "x" the key is "xGraph", so list entries must end in Graph to be found here.
        if(graphs.ContainsKey(name + "Graph"))
        {
            AstarPath.active.astarData.DeserializeGraphs(graphs[name + "Graph"].bytes);
        }
        else
        {
            Debug.Log("No GRAPH!!!");
        }
        Debug.Log("Graphs loaded in " + (Time.realtimeSinceStartup - time).ToString("f3") + " s ");
    }

    void LoadLevelAdditive(string levelToLoad)
	{
		StartCoroutine(LoadLevelCoroutine(levelToLoad));
	}

	IEnumerator LoadLevelCoroutine(string levelToLoad)
	{
		Debug.Log("LoadLevelCoroutine " + levelToLoad);
		AsyncOperation op = Application.LoadLevelAdditiveAsync(levelToLoad);
		yield return op;
	}

    void SetActiveAgentOnLevel(string level, bool active)
    {
        // Only direct children are checked. GameObject.Find returns only an active object, so
        // level must name one present in the scene.
        GameObject levels = GameObject.Find(level);
        int nChildren = levels.transform.childCount;
        for(int i = 0 ; i < nChildren ; i++)
        {
            Transform child = levels.transform.GetChild(i);
            if(child.tag == "Guard")
            {
                child.GetComponent<Ia>().enabled = active;
            }
        }
    }
    
	void Update ()
    {
    }
}

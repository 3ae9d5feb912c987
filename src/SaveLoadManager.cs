/*
 * Keeps the game's saved slots in memory and writes them to disk. At Awake it reads every ".sav"
 * file in the working directory, oldest first, so slot i comes from files[i]. The live save that
 * gameplay edits is currentSave. Creating or loading a slot sets saveIndex. From then on, Update
 * copies currentSave into that slot at intervals and, less often, writes it to disk on a
 * background thread through ThreadedSave and WriteSave. Reading and writing both use
 * BinaryFormatter with VersionDeserializationBinder. When reading, that binder maps type names
 * onto the running assembly and rejects anything that is not a save type.
 */
using UnityEngine; 
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary; 

//###############################################
//##############  Save Manager
//###############################################
//###############################################
public class SaveLoadManager : MonoBehaviour
{
    /// <summary>
    /// Entry i holds the deserialized contents of files[i], or null when that file failed to
    /// deserialize.
    /// </summary>
    List<SavedGame> saves = new List<SavedGame>();
    SavedGame lastSavableGame = null;
    /// <summary>
    /// Slots store Clone() results of this object, and loading a slot replaces it with a Clone() of
    /// that slot.
    /// </summary>
    SavedGame currentSave = new SavedGame();
    /// <summary>
    /// Index of the active slot in saves; -1 means none, and Update does no autosave until it
    /// changes.
    /// </summary>
    int saveIndex = -1;
    public bool isSaving;
    /// <summary>
    /// Seconds between in-memory copies in Update; autoDumpMinDelay is checked only when a copy
    /// happens, so with 20 and 120 a disk write follows the first copy more than 120 s after the
    /// previous write.
    /// </summary>
    public float autoSaveMinDelay = 20f;
    public float autoDumpMinDelay = 120f;
    private float lastSaveTime;
    private float lastDumpTime;
    /// <summary>
    /// Filled in Awake, in creation-time order.
    /// </summary>
    public List<FileInfo> files;
    public List<SavedGame> GetSaves() { return saves; }
    //#########
    public void CreateAndSaveNewSlot(bool preSaveUpdate)
    {
        // The null placeholder lets saveIndex be taken from Count before the clone is stored in
        // that position.
        saves.Add(null);
        saveIndex = saves.Count - 1;
        saves[saveIndex] = currentSave.Clone();
        if (preSaveUpdate) saves[saveIndex].PreSaveUpdate();
        Debug.Log("Level 1 Init Save " + saves[saveIndex].playerPosition.ToString("f3") + " on " + saves[saveIndex].level + " for " + saves[saveIndex].playedTime);
        // Resetting lastSaveTime delays Update's next copy by autoSaveMinDelay; lastDumpTime is
        // left as it was.
        lastSaveTime = Time.time;
        // The new slot goes to disk at once, whatever autoDumpMinDelay says.
        ThreadedSave();
    }
    //#########
    public static SaveLoadManager Get()
    {
        // Looks up the manager by tag, and instantiates the manager prefab from Resources when no
        // such object exists.
        GameObject sl = GameObject.FindGameObjectWithTag("SaveLoadManager");
        if (sl == null)
        {
            sl = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/saveLoadManager"));
        }
        SaveLoadManager script = sl.GetComponent<SaveLoadManager>();
        return script;
    }
    //#########
    void Awake()
    {
        saveIndex = -1;


        // Get Files and parse them to keep list of saves
        var dir = new DirectoryInfo("./");
        // Ordering by CreationTime fixes slot numbers: the oldest file becomes slot 0.
        files =  dir.GetFiles("*.sav").OrderBy(t => t.CreationTime).ToList();
        for (int i=0;i<files.Count;i++)
        {
            // The placeholder is needed before loading, since LoadSaveSlotData assigns saves[i]; a
            // failed load leaves the null in place.
            saves.Add(null);
            bool res=LoadSaveSlotData(files[i].FullName, i);
            Debug.Log("found save " + i + " - " + files[i].FullName + " " + i + " " + res);
        }
    }
    //#########
    public bool LoadSaveSlotData(string filePath, int index)        
    {
        // A missing file returns false without touching saves; an index outside saves throws
        // inside the try and is reported as a failed deserialization.
        if (!File.Exists(filePath))
            return false;

        using (Stream fileStream = File.Open(filePath, FileMode.Open))
        {
            if (fileStream != null)
            {
                try
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // The binder throws SerializationException for any type outside the save set,
                    // and the catch turns that into false.
                    bf.Binder = new VersionDeserializationBinder();
                    saves[index] = (SavedGame)(bf.Deserialize(fileStream));
                    fileStream.Close();
                    return true;
                }
                catch (Exception)
                {
                    Debug.LogError("Save " + filePath + " deserialization failed");
                    return false;
                }
            }
        };
        return false;
    }
    //########
    public SavedGame GetCurrentSave()
    {
        return currentSave;
    }
    //#########
    public SavedGame GetSave(int i)
    {
        // Returns null past the end; an entry inside the range can still be null if its file
        // failed to load.
        if (i < saves.Count)
            return saves[i];
        return null;
    }
    //#########
    public int GetSaveCount() { return saves.Count; }
    //########
    public FileInfo GetSaveFileInfo(int i)
    {
        // Index i follows the file order built in Awake.
        if (i < files.Count) return files[i];
        return null;
    }
    //#########
    public void ThreadedSave()
    {
        // Set here on the calling thread and cleared in WriteSave on the background thread once
        // serialization returns.
        isSaving = true;
        Debug.Log("thread save " + saveIndex + " " + saves[saveIndex].story.Keys.Count + " " + saves[saveIndex].saveName);
        byte[] bytes = null;
        // The slot object is captured before the thread starts, so a later reassignment of
        // saves[saveIndex] does not change which object is written.
        SavedGame saveData = saves[saveIndex];
        Thread thread = new Thread(delegate () { WriteSave(saveData, bytes); });
        // As a background thread, it does not keep the process alive.
        thread.IsBackground = true;
        thread.Start();
    }
    //#########
    void WriteSave(SavedGame saveData, byte[] bytes)
    {
        // The file name is the save's own saveName, resolved against the working directory.
        string path = saveData.saveName;
        DateTime dateStartSave = System.DateTime.Now;
        // FileMode.Create truncates any existing file of that name, so each write replaces the
        // slot's previous file.
        Stream fileStream = File.Open(path, FileMode.Create);

        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new VersionDeserializationBinder();
        bf.Serialize(fileStream, saveData);
        DateTime dateEndSave = System.DateTime.Now;
        isSaving = false;
        fileStream.Close();
        Debug.Log("CWL2 - Dump Saved to " + path + " " + dateStartSave + " to " + dateEndSave);
    }

    //#########
    public void LoadSlot(int i)
    {
        // Runs as a coroutine so that the level load starts before currentSave is replaced.
        StartCoroutine(LoadSlotFade(i));
    }
    private IEnumerator LoadSlotFade(int i)
    {
        Debug.Log("New Load Slot " + i + " " + saves[i].level);
        // The slot's PostLoadUpdate is handed to LoadLevel as its callback, with a black fade over
        // 1 s.
        StoryManager.Get().LoadLevel(saves[i].level, saves[i].PostLoadUpdate,true,true,Color.black,1f);
        yield return null;

        // This runs one frame later, while LoadLevelCoroutine is still waiting out its fade;
        // setting saveIndex turns on Update's autosave for this slot.
        currentSave= saves[i].Clone();
        saveIndex = i;
    }
    //#########
    public bool LoadSaveDataOnly(string filePath)
    {
        // Same read as LoadSaveSlotData, but the result replaces the active slot saves[saveIndex],
        // currentSave is left alone, and failures are not logged.
        if (!File.Exists(filePath))
            return false;

        using (Stream fileStream = File.Open(filePath, FileMode.Open))
        {
            if (fileStream != null)
            {
                try
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new VersionDeserializationBinder();
                    saves[saveIndex] = (SavedGame)(bf.Deserialize(fileStream));
                    fileStream.Close();
                    return true;
                }catch (Exception)
                {
                    return false;
                }
            }
        };
        return false;
    }
    //#########
    private bool isSavable()
    {
        // Autosave needs all of these: the Game state with Play in-game state, the player on a
        // safe position, no cutscene playing, and the tutorialFinished story key.
        if ((GameManager.GetGameState() != GameManager.GameState.Game) ||
            (GameManager.GetInGameState() != GameManager.InGameState.Play))
        {
            return false;
        }
        if (!MasterManager.playerControl.IsSafePosition() || CutSceneManager.Get().IsAnythingPlaying())
            return false;

        if (!SavedGame.Get().story.ContainsKey("tutorialFinished")) // Not finished 
            return false ;
        return true;
    }

    #region MonoBehaviourMethod
    void Update()
    {
        // With no active slot there is no autosave at all.
        if (saveIndex != -1)
        {
            bool save = isSavable();

            if (save)
            {
                if (Time.time > lastSaveTime + autoSaveMinDelay)
                {
                    // might be changed by level manager loading...
                    saves[saveIndex] = currentSave.Clone();
                    // PreSaveUpdate is applied to the stored copy rather than to currentSave.
                    saves[saveIndex].PreSaveUpdate();
                    
                    lastSaveTime = Time.time;

                    // Nested in the copy branch, so a disk write happens at most once per copy.
                    // Example: a copy at t=140 with the last write at 0 writes and sets
                    // lastDumpTime to 140; the next write comes with the first copy after t=260.
                    if (Time.time > lastDumpTime + autoDumpMinDelay)
                    {
                        ThreadedSave();
                        lastDumpTime = Time.time;
                    }
                }
            }
        }
    }
    #endregion
}
//#################################
//# Class to enable version control for serialization/Deserialization
//# Only the types a save is made of are bound: the game's own, and the generic collections of them
//#################################
public sealed class VersionDeserializationBinder : SerializationBinder
{
    /// <summary>
    /// Tries typeName against the executing assembly first, then against the assembly named in the
    /// stream, so a different assembly name in the stream still binds to the running types. A name
    /// that fails both lookups, or that resolves outside IsSaveType, throws SerializationException,
    /// and that aborts Deserialize.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            Type typeToDeserialize = null;
            // The following line of code returns the type.
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}",
                typeName, Assembly.GetExecutingAssembly().FullName)) ?? Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            if (IsSaveType(typeToDeserialize))
                return typeToDeserialize;
        }
        throw new SerializationException("Type " + typeName + " is not part of a save");
    }

    /// <summary>
    /// Accepts types from SavedGame's assembly, primitives, string, arrays of accepted elements,
    /// and System.Collections.Generic generics whose arguments all pass. For example,
    /// Dictionary&lt;string,int&gt; passes, while DateTime and decimal fail because they are not
    /// primitive.
    /// </summary>
    static bool IsSaveType(Type type)
    {
        if (type == null) return false;
        if (type.IsArray) return IsSaveType(type.GetElementType());
        if (type.Assembly == typeof(SavedGame).Assembly || type.IsPrimitive || type == typeof(string)) return true;
        return type.IsGenericType && type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(IsSaveType);
    }
}

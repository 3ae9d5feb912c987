// Stand-in for the A* pathfinding asset: Seeker.StartPath computes a straight path from start to
// end and calls back; Path; AstarPath.active keeps the graph bytes it is given.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        public string errorLog = "";
        public float GetTotalLength()
        {
            float total = 0;
            for (int i = 1; i < vectorPath.Count; i++) total += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return total;
        }
    }

    public class Seeker : MonoBehaviour
    {
        public Path lastPath;
        public bool IsDone() => true;
        public Path StartPath(Vector3 start, Vector3 end) => StartPath(start, end, null);
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            lastPath = new Path { vectorPath = new List<Vector3> { start, end } };
            callback?.Invoke(lastPath);
            return lastPath;
        }
    }

    public class AstarData
    {
        public byte[] data;
        public int graphsLoaded;
        public void DeserializeGraphs(byte[] bytes) { data = bytes; graphsLoaded++; }
    }
}

namespace Pathfinding.WindowsStore
{
    /// <summary>Stand-in: the game only imports this namespace.</summary>
    public static class WindowsStoreNamespace { }
}

/// <summary>Stand-in for the scene's pathfinding component; active is the latest one.</summary>
public class AstarPath : MonoBehaviour
{
    static AstarPath instance;
    public static AstarPath active
    {
        get
        {
            if (!instance) instance = FindObjectOfType<AstarPath>() ?? new GameObject("A*").AddComponent<AstarPath>();
            return instance;
        }
    }
    public Pathfinding.AstarData astarData = new Pathfinding.AstarData();
    public Pathfinding.AstarData data => astarData;
    void Awake() { instance = this; }
}

/*
 * Generic base whose Get finds the first T in the loaded scenes on the first call and caches it in
 * a static field, one per T. Because of Unity's null check, a destroyed instance compares as null,
 * so the next Get searches again; if nothing is found, Get returns null.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
   
    private static T instance;

    public static GameObject singletonPrefab;
    public static T Get()
    {
        if (instance == null)
        {     
            Singleton<T>.instance = FindObjectOfType(typeof(T)) as T;
            Debug.Log("Type ********************* "+ typeof(T).Name);
        }

        return Singleton<T>.instance;
    }
}

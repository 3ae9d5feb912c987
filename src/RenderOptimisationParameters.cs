/*
 * Linearly scans parameters and returns the first entry whose prefabName equals the given name, or
 * null when none matches.
 */
using UnityEngine;

public class RenderOptimisationParameters : MonoBehaviour
{
    public RendererOptimisation.Parameters[] parameters;

    public RendererOptimisation.Parameters Get(string name)
    {
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].prefabName == name)
            {
                return parameters[i];
            }
        }
        return null;
    }
}

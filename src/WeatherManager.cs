/*
 * Get returns the component on the object tagged WeatherManager and loads the manager prefab from
 * Resources when no such object exists; Start and Update are empty.
 */
using System;
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public static WeatherManager Get()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("WeatherManager");
		if (gameObject == null)
		{
			gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/weatherManager"));
		}
		return gameObject.GetComponent<WeatherManager>();
	}
}

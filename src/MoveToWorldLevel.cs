/*
 * Component whose Start and Update both do nothing.
 */
using UnityEngine;

public class MoveToWorldLevel : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}

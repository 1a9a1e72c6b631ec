/*
 * Trigger zone that stops the camera following while a collider whose name contains TheHero is
 * inside it.
 */
using UnityEngine;


public class CameraStop : MonoBehaviour
{
	void OnTriggerEnter(Collider kCollider)
	{
		if(kCollider.name.Contains("TheHero"))
		{
			GameCamera.DontFollow = true;
		}
	}

	void OnTriggerExit(Collider kCollider)
	{
		if(kCollider.name.Contains("TheHero"))
		{
			GameCamera.DontFollow = false;
		}
	}
}

/*
 * Moves the camera toward the player plus a fixed offset each frame, pausing while DontFollow is
 * set unless a snap was requested.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour {

	public float Offset_X;
	public float Offset_Y;
	public float Offset_Z;
	public float CamSpeed = 6.0f;

	public static bool DontFollow = false;

	bool snapInstantly = false;
	
	void LateUpdate () 
	{
		if (GameManager.Instance.ThePlayer == null || (DontFollow && !snapInstantly))
			return;

		Vector3 target = new Vector3(
					Offset_X + GameManager.Instance.ThePlayer.transform.position.x,
					Offset_Y + GameManager.Instance.ThePlayer.transform.position.y,
					Offset_Z + GameManager.Instance.ThePlayer.transform.position.z
		);
		if (snapInstantly)
			transform.position = target;
		else
			transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * CamSpeed);
		
		snapInstantly = false;
	}

	public void SnapInstant ()
	{
		snapInstantly = true;
		// Applies the jump now, even while DontFollow is set.
		LateUpdate();
	}
}

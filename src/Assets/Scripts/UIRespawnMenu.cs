/*
 * Death screen. UpdateTimer shows the seconds left and sends the respawn request itself once the
 * time goes negative. The leave button quits the match, and Update closes the menu as soon as the
 * player is alive again.
 */
using UnityEngine;

public class UIRespawnMenu : MonoBehaviour
{
	[SerializeField] UnityEngine.UI.Text DeadText;
	[SerializeField] UnityEngine.UI.Text ResTimerText;

	[SerializeField] UnityEngine.UI.Button RespawnButton;
	[SerializeField] UnityEngine.UI.Button LeaveButton;

	// Use this for initialization
	void Start ()
	{ 
		RespawnButton.interactable = false;
	}

	public void UpdateTimer( float fSeconds )
	{
		// Rounds up for display: 2.3 seconds shows 3, 0.0 shows 1, and any negative value shows 0.
		int iSeconds = ( fSeconds < 0f ) ? 0 : (int)( fSeconds + 1f );

		ResTimerText.text = "Respawning in " + iSeconds;

		if(fSeconds < 0)
		{
			// auto respawn!.
			GameManager.Instance.SendRespawnRequest();
			gameObject.SetActive(false);
		}
	}

	public void OnRespawnClick()
	{
		// Clicks count only while RespawnButton is interactable, and Start turns it off.
		if(!RespawnButton.interactable)
			return;
		
		GameManager.Instance.SendRespawnRequest();
		gameObject.SetActive(false);
	}

	public void OnLeaveClick()
	{
		GameManager.Instance.LeaveMatch();
		gameObject.SetActive(false);
	}

	void Update()
	{
		if(!GameManager.Instance.ThePlayer.IsDead())
		{
			gameObject.SetActive(false);
		}
	}
}

/*
 * Shows a connecting indicator and acts as a timeout watchdog. While the indicator is active,
 * Update counts time since OnEnable or ShowConnecting. It asks GameManager to disconnect after 2
 * seconds if there is still no connection, or after 5 seconds in any case.
 */
using UnityEngine;

public class UILoginMenu : MonoBehaviour
{
	[SerializeField] GameObject	ConnectingStuff;

	float waitConnectTimer;

	// Use this for initialization
	void Start ()
	{
		ConnectingStuff.SetActive(true);
	}

	// Update is called once per frame
	void Update ()
	{
		if(ConnectingStuff.gameObject.activeSelf)
		{
			waitConnectTimer += Time.deltaTime;

			if(waitConnectTimer > 5.0f)
			{
				// This keeps firing every frame past the limit until ConnectingStuff is hidden or
				// the timer is reset.
				GameManager.Instance.Disconnect();
			}
			else if(waitConnectTimer > 2.0f && !GameManager.Instance.IsConnected())
			{
				GameManager.Instance.Disconnect();
			}
		}
	}

	void OnEnable()
	{
		ConnectingStuff.SetActive(true);
		waitConnectTimer = 0.0f;
	}

	public void ShowConnecting()
	{
		ConnectingStuff.SetActive(true);
		waitConnectTimer = 0.0f;
	}
}

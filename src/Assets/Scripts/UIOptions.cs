/*
 * Options panel that shows the user id, host and client version. Two toggle buttons flip
 * GameAudioManager's sound and music states and then redraw the paired enabled and disabled icons.
 */
using UnityEngine;

public class UIOptions : MonoBehaviour
{
	public UnityEngine.UI.Text UserIDText;
	public UnityEngine.UI.Text ConnectionInfoText;
	public UnityEngine.UI.Text ClientVersionText;
	public GameObject SoundEnabledIcon;
	public GameObject SoundDisabledIcon;
	public GameObject MusicEnabledIcon;
	public GameObject MusicDisabledIcon;

	/// <summary>
	/// Fills the texts from GameManager and GameClient static values, then syncs the icons to the
	/// current audio state.
	/// </summary>
	void OnShow()
	{
		UserIDText.text = "user id : " + GameManager.UDID;
		ConnectionInfoText.text = "connected to " + GameManager.CurrentHost;
		
		ClientVersionText.text = "client v."+GameClient.CLIENT_VERSION;

		RefreshIcons ();
	}

	/// <summary>
	/// Each pair is driven by one flag, so exactly one icon of each pair is active.
	/// </summary>
	void RefreshIcons()
	{
		SoundEnabledIcon.SetActive ( GameAudioManager.Instance.SoundsEnabled );
		SoundDisabledIcon.SetActive ( !GameAudioManager.Instance.SoundsEnabled );

		MusicEnabledIcon.SetActive ( GameAudioManager.Instance.MusicsEnabled );
		MusicDisabledIcon.SetActive ( !GameAudioManager.Instance.MusicsEnabled );
	}


	public void OnCloseClick()
	{
		GameAudioManager.Instance.PlaySound ("click_close", 0.8f);
		GameManager.Instance.ClosePanel(gameObject);
	}

	public void OnSoundsToggleClick()
	{
		// RefreshIcons reads the flag back after the toggle, so the icons follow whatever state
		// GameAudioManager ends up in.
		if ( GameAudioManager.Instance.SoundsEnabled )
		{
			GameAudioManager.Instance.DisableSounds();
		}
		else
		{
			GameAudioManager.Instance.EnableSounds();
		}

		RefreshIcons();
	}


	public void OnMusicsToggleClick()
	{
		// Same pattern as the sound toggle, applied to music.
		if ( GameAudioManager.Instance.MusicsEnabled )
		{
			GameAudioManager.Instance.DisableMusics();
		}
		else
		{
			GameAudioManager.Instance.EnableMusics();
		}

		RefreshIcons();
	}
}

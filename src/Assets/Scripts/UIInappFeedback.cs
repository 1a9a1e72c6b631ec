using UnityEngine;

public class UIInappFeedback : MonoBehaviour
{
	public UnityEngine.UI.Text TitleText;
	public UnityEngine.UI.Text InfoText;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Only hides this object; it does not go through GameManager.ClosePanel.
	/// </summary>
	public void OnCloseClick()
	{
		GameAudioManager.Instance.PlaySound ("click_close", 0.8f);
		gameObject.SetActive (false);
	}
}

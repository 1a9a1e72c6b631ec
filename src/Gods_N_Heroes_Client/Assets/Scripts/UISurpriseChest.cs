/*
 * Button handlers for the surprise chest panel: the paid chest calls SpinRequest(false), the free
 * chest goes through SpinRequestClick, and closing plays a sound and deactivates the panel itself
 * rather than calling ClosePanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISurpriseChest : MonoBehaviour
{
    public GameObject ChestPay;
    public GameObject ChestFree;

    public void OnPayChestClick()
    {
        GameManager.Instance.SpinRequest( false );
    }

    public void OnFREEChestClick()
    {
        GameManager.Instance.SpinRequestClick();
    }

    public void OnCloseClick()
    {
        UIDisableParticlesOnPanelOpen.OnPanelClose();
        GameAudioManager.Instance.PlaySound( "click_close", 0.8f );
        gameObject.SetActive( false );
    }

    private void Start ()
	{
    }

    private void Update ()
	{
    }
}

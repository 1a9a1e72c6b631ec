/*
 * Drives the shop panel. After the first frame it checks the offer list and, when every offer is
 * hidden, shows the no-more-offers message and the free-gold timer; the Snap methods jump the
 * scroller to fixed sections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class UIShop : MonoBehaviour
{
    public GameObject NoMoreOffers;
    public Transform offers;
    public UIFreeGoldButton FreeGoldButton;

    [SerializeField]
    private ScrollRect m_Scroller;

    private IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        NoMoreOffers.SetActive(false);
        OnShow();
    }

    /// <summary>
    /// Returns at the first active child, so the message and the free-gold timer are updated only
    /// when no offer is active; only Start hides NoMoreOffers.
    /// </summary>
    public void OnShow()
    {   
        foreach( Transform aChild in ( offers ) )
        {
            if ( aChild == offers )
                continue;

            if ( aChild.gameObject.activeSelf )
            {
                return;
            }
        }

        NoMoreOffers.SetActive(true);

        FreeGoldButton.UpdateTimerText( GameManager.PlayerData.FreeGoldSecondsLeft );
    }

    /// <summary>
    /// verticalNormalizedPosition runs from 1 at the top to 0 at the bottom, so 1.0, 0.635 and 0.07
    /// place each section within the current content layout.
    /// </summary>
    public void SnapToPotionsSection()
    {
        m_Scroller.verticalNormalizedPosition = 1.0f;
    }

    public void SnapToGoldSection()
    {
        m_Scroller.verticalNormalizedPosition = 0.635f;
    }

    public void SnapToOffersSection()
    {
        m_Scroller.verticalNormalizedPosition = 0.07f;
    }

    private void Update ()
	{
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        GameManager.Instance.ClosePanel( gameObject );
    }
}

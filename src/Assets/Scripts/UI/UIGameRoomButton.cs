/*
 * Matchmaking button for one gameplay type. A request checks the gold fee, swaps to the leave
 * button, and then either opens the potion choice or goes straight to PotionSelected.
 * PotionSelected switches the environment and requests a match after a random 2.5 to 5 s delay.
 * Leaving cancels the pending request and swaps the buttons back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIGameRoomButton : MonoBehaviour {

  [SerializeField] GameManager.GameplayTypes GameplayType;
  [SerializeField] Button RequestButton;
  [SerializeField] Button LeaveButton;

  bool finishedCoroutine = false;

  Coroutine m_pCo;


  // Use this for initialization
  void Start () {
      RequestButton.onClick.AddListener(OnRequestClick);
      LeaveButton.onClick.AddListener(OnLeaveClick);
  }

  public void ResetAll() {
    if (m_pCo != null) {
      StopCoroutine(m_pCo);
    }

    LeaveButton.gameObject.SetActive(false);
    RequestButton.gameObject.SetActive(true);
  }

  public void OnRequestClick() {

    UIDebug.Log("OnRequestClick " + GameplayType);

    // Players below GOLD_FEE get a popup, and the buttons stay as they were.
    if (GameManager.PlayerData.Gold < GameManager.GOLD_FEE) {
      GameManager.Instance.ShowWaitingPopup("not enough gold!", true, false, true);
      return;
    }

    LeaveButton.gameObject.SetActive(true);
    RequestButton.gameObject.SetActive(false);

    if (GameManager.PlayerData.UnlockedPotions) {
      GameManager.Instance.ShowPotionChoice();
    }
    else {
      PotionSelected();
    }
  }

  public void PotionSelected() {
    finishedCoroutine = false;

    // Any previous delayed request is stopped first, so only one RequestMatch can be pending.
    if (m_pCo != null) {
      StopCoroutine(m_pCo);
    }

    GameManager.Instance.HidePotionChoice();
    GameManager.Instance.ChangeEnvironment(GameplayType, GameManager.Instance.GetCurrentMapName());
    m_pCo = StartCoroutine(MatchmakingDelayed());
  }

  IEnumerator MatchmakingDelayed() {
    // 2.5 s plus a random 0–2.5 s; Random.Range with floats can return its upper bound, so the
    // wait falls within 2.5–5 s.
    yield return new WaitForSeconds( 2.5f + Random.Range(0f, 2.5f) );
    GameManager.Instance.RequestMatch();
    finishedCoroutine = true;
  }

  public void OnLeaveClick() {

    GameManager.Instance.LeaveMatch();

    if (m_pCo != null) {
      StopCoroutine(m_pCo);
    }

    GameAudioManager.Instance.PlaySound("click_close", 0.8f);
    m_pCo = null;

    LeaveButton.gameObject.SetActive(false);
    RequestButton.gameObject.SetActive(true);
  }
}

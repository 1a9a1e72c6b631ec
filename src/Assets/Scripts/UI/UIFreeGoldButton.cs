/*
 * Button that shows whether free gold can be claimed, swapping between an available and a
 * not-available part based on PlayerData and forwarding clicks to GameManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFreeGoldButton : MonoBehaviour {
    [SerializeField] GameObject AvailablePart;
    [SerializeField] GameObject NotAvailablePart;
    [SerializeField] Text FreeGoldAmountText;
    [SerializeField] Text TimerText;

    public void OnFreeGoldClick() {
         GameManager.Instance.FreeGoldRequestClick();
    }

    void OnEnable() {
        Refresh();
    }

    void Start() {
        Refresh();
    }

    public void Refresh() {
        FreeGoldAmountText.text = GameManager.FREE_GOLD_AMOUNT + string.Empty;
      AvailablePart.SetActive(GameManager.PlayerData.FreeGoldAvailable);
      NotAvailablePart.SetActive(!GameManager.PlayerData.FreeGoldAvailable);
   }

    /// <summary>
    /// Splits the seconds into parts and omits any part that is zero: 3725 gives 1h 2m 5'', and 0
    /// gives an empty string. The shop badge lights once the countdown reaches zero or less.
    /// </summary>
    public void UpdateTimerText(int iRemainingSeconds) {
        int hours = iRemainingSeconds / 3600;
        int minutes = (iRemainingSeconds - 3600 * hours) / 60;
        int seconds = iRemainingSeconds - 3600 * hours - 60 * minutes;

        string strHours = hours > 0 ? hours + "h " : string.Empty;
        string strMins = minutes > 0 ? minutes + "m " : string.Empty;
        string strSecs = seconds > 0 ? seconds + "''" : string.Empty;
        TimerText.text = strHours + strMins + strSecs;

        Refresh();

        GameManager.Instance.MainMenu.BadgeNewShop.SetActive(iRemainingSeconds <= 0);


    }

}

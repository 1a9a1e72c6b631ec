using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chest-open menu: shows the opened chest and its reward (SPIN_AND_WIN).
/// </summary>
public class UIChestOpen : MonoBehaviour
{
    public GameObject Chest3d;

    [SerializeField] Text RewardText;

    public void Setup(string strResult)
    {
        Chest3d.SetActive(true);
        RewardText.text = strResult;
        GameAudioManager.Instance.PlaySound("artifact_unlock", false);
    }

    public void OnCloseClick()
    {
        Chest3d.SetActive(false);
        GameManager.Instance.ShowMenu<UIMain>();
    }
}

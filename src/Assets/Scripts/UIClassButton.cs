/*
 * On click, tells GameManager the class, then lights this button and clears every other button in
 * MainMenu.ClassButtons.
 */
using UnityEngine;

/// <summary>
/// A class button of the main menu: its click selects that class.
/// </summary>
public class UIClassButton : MonoBehaviour
{
    public Hero.HeroClasses HeroClass;

    [SerializeField] GameObject SelectedState;

    public void SelectButton()
    {
        SelectedState.SetActive(true);
    }

    public void DeselectButton()
    {
        SelectedState.SetActive(false);
    }

    public void OnClassButtonClick()
    {
        GameManager.Instance.SelectClass(HeroClass);

        // If this button is not in the array, the class is still chosen but no button is lit.
        UIClassButton[] buttons = GameManager.Instance.MainMenu.ClassButtons;
        for (int i = 0; i < buttons.Length; ++i)
        {
            if (buttons[i] == this)
                buttons[i].SelectButton();
            else
                buttons[i].DeselectButton();
        }
    }
}

/*
 * Lets the player pick which server GameClient connects to, with one button per GameClient.Servers
 * value and the choice kept in PlayerPrefs under "LastServerType". The buttons find each other
 * with FindObjectsOfType, so selecting one deselects the rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIServerButton : MonoBehaviour
{
    [SerializeField]
    public bool SelectedByDefault;

    [SerializeField]
    private Text ButtonText;

    [SerializeField]
    private GameObject Selected;

    [SerializeField]
    private GameClient.Servers ServerType;

	private void Start ()
	{
        Refresh(SelectedByDefault);

        // The default button restores the saved choice on every button, falling back to "Local";
        // Enum.Parse throws if the stored text names no Servers member.
        if( SelectedByDefault )
        {
            UIServerButton[] buttons = FindObjectsOfType<UIServerButton>();
            GameClient.Servers serverType = (GameClient.Servers)System.Enum.Parse( typeof( GameClient.Servers), PlayerPrefs.GetString( "LastServerType", "Local" ) );

            foreach( UIServerButton aBtn in buttons )
            {
                if ( aBtn.ServerType == serverType )
                {
                    aBtn.Refresh(true);
                    continue;
                }

                aBtn.Refresh(false);
            }
        }
    }

    private void Refresh(bool selected)
    {
        Selected.SetActive(selected);
    }

    /// <summary>
    /// Clicking a selected button only deselects it and leaves GameClient.Server unchanged;
    /// clicking an unselected one switches the server, saves its name and deselects all other
    /// buttons.
    /// </summary>
    public void OnServerButtonClick()
    {
        if( Selected.activeSelf)
        {
            Selected.SetActive( false );
        }
        else
        {
            Selected.SetActive( true );

            GameClient.Server = ServerType;

            Debug.LogWarning( "Server Changed to " + GameClient.Server );
            Debug.LogWarning( "HOST = " + GameClient.GetServerHost() );

            PlayerPrefs.SetString("LastServerType", string.Empty + GameClient.Server );


            UIServerButton[] buttons = FindObjectsOfType<UIServerButton>();

            foreach( UIServerButton aBtn in buttons )
            {
                if ( aBtn != this )
                    aBtn.Refresh(false);
            }
        }
    }

    private void Update ()
	{
        // The label follows ServerType and is rewritten every frame.
        ButtonText.text = ServerType.ToString();
    }
}

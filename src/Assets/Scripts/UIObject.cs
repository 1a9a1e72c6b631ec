using UnityEngine;

/// <summary>
/// Holds inspector settings only; its own Start and Update do nothing.
/// </summary>
public class UIObject : MonoBehaviour
{
	public bool IsPanel;

	public GameObject PartToBeDisabledOnPanelShown;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}

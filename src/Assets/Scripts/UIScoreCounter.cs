/*
 * Four-pip score display. Init shows as many pip slots as the points needed to win, up to four;
 * Setup lights the first iVal pips, and Reset clears them. For example, Init(3) then Setup(2)
 * shows three slots with two lit.
 */
using UnityEngine;

public class UIScoreCounter : MonoBehaviour
{
	[SerializeField] GameObject One;
	[SerializeField] GameObject Two;
	[SerializeField] GameObject Three;
	[SerializeField] GameObject Four;

	[SerializeField] GameObject OneParent;
	[SerializeField] GameObject TwoParent;
	[SerializeField] GameObject ThreeParent;
	[SerializeField] GameObject FourParent;

	void Start ()
	{
		Reset();
	}

	public void Reset()
	{
		One.SetActive(false);
		Two.SetActive(false);
		Three.SetActive(false);
		Four.SetActive(false);
	}

	public void Init(int iPointsToWin)
	{
		// Values of zero or less hide every slot; anything above 4 shows all four.
		OneParent.SetActive(iPointsToWin >= 1);
		TwoParent.SetActive(iPointsToWin >= 2);
		ThreeParent.SetActive(iPointsToWin >= 3);
		FourParent.SetActive(iPointsToWin >= 4);
	}

	public void Setup(int iVal)
	{
		One.SetActive(iVal >= 1);
		Two.SetActive(iVal >= 2);
		Three.SetActive(iVal >= 3);
		Four.SetActive(iVal >= 4);
	}
}

/*
 * Fills Bar to fValue/fMax, clamped to 0–1; a non-positive max shows empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBar : MonoBehaviour
{
    [SerializeField] Image Bar;

    public void SetValue(float fValue, float fMax)
    {
        Bar.fillAmount = fMax > 0.0f ? Mathf.Clamp01(fValue / fMax) : 0.0f;
    }
}

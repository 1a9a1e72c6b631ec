using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the colour of the image it sits on.
/// </summary>
public class ImageColor : MonoBehaviour
{
    public Color ImgColor
    {
        get { return GetComponent<Image>().color; }
        set { GetComponent<Image>().color = value; }
    }
}

/*
 * Fades a mesh material's alpha, starting from startAlpha after a delay and falling by 1/duration
 * per second, and restarts each time the object is enabled. E.g. with startAlpha 1 and duration 2,
 * the text is transparent two seconds after the delay.
 */
using UnityEngine;

public class FadeTextMesh : MonoBehaviour
{
    public Color TextColor;
    public float delay;
    public float duration;
    public float startAlpha;

    private MeshRenderer meshRend;
    private float startTime;
    private float alpha;

    void Start()
    {
        meshRend = GetComponent<MeshRenderer>();
    }

    void OnEnable()
    {
        startTime = Time.time;
        alpha = startAlpha;
        // On first activation OnEnable runs before Start, so meshRend is still null and the
        // starting color is applied only on later enables.
        if (meshRend != null)
        {
            meshRend.material.color = new Color(TextColor.r, TextColor.g, TextColor.b, alpha);
        }
    }

    void Update()
    {
        if (Time.time - startTime < delay)
        {
            return;
        }
        alpha -= Time.deltaTime / duration;

        meshRend.material.color = new Color(TextColor.r, TextColor.g, TextColor.b, alpha);
    }
}

/*
 * Plays one camera shake at a time as a coroutine. Each frame it moves Cam to the rest position
 * captured in Awake plus a random offset within ±amount per axis, optionally shrinking to zero. At
 * the end it can put Cam back at rest.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes the game camera (Cam, a child of the GameCamera rig) and puts it back.
/// </summary>
public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance = null;

    public enum ShakeTypes
    {
        /// <summary>
        /// The only type; StartShake ignores eType.
        /// </summary>
        Random,
    }

    public Camera Cam;

    Vector3 m_kRestPosition;
    Coroutine m_pShake;

    void Awake()
    {
        Instance = this;
        // Captured once, so every shake is relative to this position and a stopped shake does not
        // shift later ones.
        m_kRestPosition = Cam.transform.localPosition;
    }

    public void StartShake(ShakeTypes eType, float fTime, float fAmountX, float fAmountY, float fAmountZ, bool bFadeOut, bool bRestore)
    {
        // Stopping does not restore the position; the new shake overwrites it on its first frame.
        if (m_pShake != null)
            StopCoroutine(m_pShake);
        m_pShake = StartCoroutine(Shake(fTime, new Vector3(fAmountX, fAmountY, fAmountZ), bFadeOut, bRestore));
    }

    IEnumerator Shake(float fTime, Vector3 kAmount, bool bFadeOut, bool bRestore)
    {
        float fElapsed = 0.0f;
        while (fElapsed < fTime)
        {
            // Example: fTime 0.5 and 0.25 s elapsed give scale 0.5.
            float fScale = bFadeOut ? 1.0f - fElapsed / fTime : 1.0f;
            Vector3 kOffset = new Vector3(Random.Range(-kAmount.x, kAmount.x), Random.Range(-kAmount.y, kAmount.y), Random.Range(-kAmount.z, kAmount.z));
            Cam.transform.localPosition = m_kRestPosition + kOffset * fScale;
            // With fTime zero or below, the loop never runs.
            fElapsed += Time.deltaTime;
            yield return null;
        }

        // Without bRestore, Cam stays at its last offset.
        if (bRestore)
            Cam.transform.localPosition = m_kRestPosition;
        m_pShake = null;
    }
}

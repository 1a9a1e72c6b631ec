/*
 * Turns this object every frame to face the same way as the main camera, with its up axis matching
 * the camera's up; the camera transform is cached on first use.
 */
using UnityEngine;

public class BillboardObject : MonoBehaviour
{
    private Transform m_pCamera = null;

    private void Update()
    {
        if (m_pCamera == null)
        {
            m_pCamera = GameManager.Instance.mainCam.transform;
        }

        transform.LookAt(transform.position + m_pCamera.rotation * -Vector3.back, m_pCamera.rotation * Vector3.up);
    }
}

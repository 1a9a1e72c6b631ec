/*
 * Flies this object at 75 units per second toward a point one unit above a target, and deactivates
 * it once it is within 0.1 of that same point or when the target is gone.
 */
using UnityEngine;

public class Thunderbolt : MonoBehaviour
{
    private Transform m_pTarget;
    private float SPEED = 75;

    public void SetTarget(Transform pTarget)
    {
        m_pTarget = pTarget;
    }

    private void Update()
    {
        if (m_pTarget == null)
        {
            gameObject.SetActive(false);
            return;
        }
        if (Vector3.Distance(transform.position, m_pTarget.transform.position + Vector3.up * 1.0f) < 0.1f)
        {
            gameObject.SetActive(false);
            return;
        }
        transform.position = Vector3.MoveTowards(transform.position, m_pTarget.transform.position + Vector3.up * 1.0f, Time.deltaTime * SPEED);
    }
}

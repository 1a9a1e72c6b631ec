/*
 * Keeps a static registry of every particle component that carries this script, so panel code can
 * pause them all at once. OnPanelOpen clears and stops every registered system, and OnPanelClose
 * restarts only those whose GameObject is itself active.
 */
using UnityEngine;
using System.Collections.Generic;
public class UIDisableParticlesOnPanelOpen : MonoBehaviour {

    static Dictionary<int, UIDisableParticlesOnPanelOpen> m_kInstances = new Dictionary<int, UIDisableParticlesOnPanelOpen>();
    private ParticleSystem particles;

    void Awake() {
        // Keyed by the transform's instance id, so a second copy on the same GameObject would hit
        // a duplicate key and throw.
        m_kInstances.Add(transform.GetInstanceID(), this);
        particles = GetComponent<ParticleSystem>();
    }

    void OnDestroy() {
        m_kInstances.Remove(transform.GetInstanceID());
    }

    public static void OnPanelOpen() {
        foreach(KeyValuePair<int, UIDisableParticlesOnPanelOpen> kvp in m_kInstances) {
            kvp.Value.particles.Clear();
            kvp.Value.particles.Stop();
        }
    }

    public static void OnPanelClose() {
        foreach(KeyValuePair<int, UIDisableParticlesOnPanelOpen> kvp in m_kInstances) {
            if (kvp.Value.particles.gameObject.activeSelf)
                kvp.Value.particles.Play();
        }
    }

}

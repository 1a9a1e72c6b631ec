/*
 * Stops four particle systems found by fixed paths under this object; each path must exist, since
 * Find returns null and the GetComponent call on it then throws.
 */
using UnityEngine;

public class GenericEvents : MonoBehaviour
{
    public Hero HeroRef;

    void StopParticlesRingOfFrost()
    {
        transform.Find("particlesFinal/AuraFrost").GetComponent<ParticleSystem>().Stop();
        transform.Find("particlesFinal/FrostCloud").GetComponent<ParticleSystem>().Stop();
        transform.Find("EnemyFire/EnemyAura").GetComponent<ParticleSystem>().Stop();
        transform.Find("EnemyFire/EnemyAura (1)").GetComponent<ParticleSystem>().Stop();

    }
}

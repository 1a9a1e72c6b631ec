using UnityEngine;

/// <summary>
/// A bonus lying on the map (spawned by GameManager.SpawnBonus): the player's hero walking over it asks the server to collect it.
/// </summary>
public class Bonus : MonoBehaviour
{
    public enum BonusTypes
    {
        SPEED,
        POWER,
        LIFE,
    }

    public BonusTypes BonusType;

    [System.NonSerialized]
    public int BonusID;

    bool m_bCollectSent = false;

    public static BonusTypes GetBonusType(Skill.SkillTypes eType)
    {
        return (BonusTypes)(eType - Skill.SkillTypes.BONUS_SPEED);
    }

    void OnTriggerEnter(Collider kCollider)
    {
        Hero pHero = kCollider.GetComponent<Hero>();
        if (m_bCollectSent || pHero == null || pHero.PlayerType != Hero.PlayerTypes.Player)
            return;

        m_bCollectSent = true;
        GameManager.Instance.SendBonusCollect(this);
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using MsgTypes = MsgPacket.MsgTypeInfo.MsgTypes;

// The rules the match jobs rest on, with the server's packets handed to the client as GameClient hands them on.
public class MatchRuleTests : IDisposable
{
    /// <summary>
    /// This is the root of the spawn points; "Blue/0", "Red/0" or a bare index such as "6" in a
    /// free-for-all is appended to it.
    /// </summary>
    const string SPAWNS = "Stage/Enviroment/MapForest01/SpawnPositions/";
    /// <summary>
    /// These are player 1 and bot 100000. As the expected values show, the fourth field (44 or 66)
    /// puts a hero in Blue or Red, or -1 in a free-for-all puts it in neither, and the fifth picks
    /// the spawn index, so 1 lands at Blue/0 and 100000 at Red/0.
    /// </summary>
    const string ONE_V_ONE = "P$1$1$44$0$0|Bot$100000$0$66$0$0|";
    readonly Game g = new Game();

    public void Dispose()
    {
        g.Dispose();
    }

    static Hero Player
    {
        get { return GameManager.Instance.ThePlayer; }
    }

    void Hand(MsgTypes eType, string strData)
    {
        // Calls GameClient's private Dispatch with a built packet, so the client handles it as if
        // it came off the connection. If Dispatch were renamed, GetMethod would give null and
        // Invoke would throw. The short wait runs frames so the handler's effects show.
        GameClient pClient = g.Find("GameManager").GetComponent<GameClient>();
        typeof(GameClient).GetMethod("Dispatch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pClient, new object[] { new MsgPacket(eType, strData) });
        g.Run("wait 0.05");
    }

    // logged in (client 1), then a match of that users string starts with every hero's status, until it takes clicks
    void Start(GameManager.GameplayTypes eGameplay, string strUsers)
    {
        g.Login();
        // WAITING_FOR_MATCH names the map and MATCH_START carries the users string. Each
        // STATUS_UPDATE's fourth field is that hero's hp: 110 here, while 0 marks a hero dead in
        // the auto-targeting test.
        Hand(MsgTypes.WAITING_FOR_MATCH, "1_" + (int)eGameplay + "_MapForest01");
        Hand(MsgTypes.MATCH_START, "1_1_" + (int)eGameplay + "_" + strUsers + "_5");
        foreach (string strUser in strUsers.Split('|', StringSplitOptions.RemoveEmptyEntries))
            Hand(MsgTypes.STATUS_UPDATE, strUser.Split('$')[1] + "_00000000_00000_110_110_10_3_0_0");
        // The 0.6-second wait lets the match reach the point where clicks are taken.
        g.Run("wait 0.6");
    }

    static bool EffectShown(string strName)
    {
        // Spawned effects are root objects named "<name>_<n>", so the name plus an underscore
        // tells them apart.
        return UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.parent == null && t.gameObject.activeInHierarchy && t.name.StartsWith(strName + "_"));
    }

    [Theory]
    [InlineData(GameManager.GameplayTypes.G1V1, ONE_V_ONE, "1 Player Blue/0,100000 Enemy Red/0")]
    [InlineData(GameManager.GameplayTypes.G3V3, "P$1$1$44$1$0|Al$100001$2$44$0$0|Foe$100002$0$66$2$0|",
                "1 Player Blue/1,100001 FriendlyPlayer Blue/0,100002 Enemy Red/2")]
    [InlineData(GameManager.GameplayTypes.Brawl, "P$1$1$-1$0$0|X$100001$0$-1$6$0|Y$100002$4$-1$9$0|",
                "1 Player 0,100001 Enemy 6,100002 Enemy 9")]
    public void TheUsersStringMakesHeroesWithTheirTeamsAtTheirStartPositions(GameManager.GameplayTypes eGameplay, string strUsers, string strExpected)
    {
        // Each expected entry is "id type spawn", for example "100001 FriendlyPlayer Blue/0" for
        // the 3v3 ally.
        Start(eGameplay, strUsers);
        string[] kExpected = strExpected.Split(',');
        foreach (string[] e in kExpected.Select(x => x.Split(' ')))
        {
            Hero h = GameManager.Instance.GetHero(int.Parse(e[0]));
            Assert.Equal(e[1], h.PlayerType.ToString());
            Assert.True(Vector3.Distance(g.Find(SPAWNS + e[2]).transform.position, h.transform.position) < 0.01f, e[0] + " not at " + e[2]);
        }
        // no two heroes on one spot: the free-for-all's ten points all differ
        Vector3[] kAt = kExpected.Select(x => GameManager.Instance.GetHero(int.Parse(x.Split(' ')[0])).transform.position).ToArray();
        Assert.All(kAt, a => Assert.Single(kAt, b => Vector3.Distance(a, b) < 1));
        // The active ally and enemy labels must match the friendly and enemy entries: 0 and 1 in
        // 1v1, 1 and 1 in 3v3, and 0 and 2 in the free-for-all.
        Assert.Equal(kExpected.Count(x => x.Contains("Friendly")), GameManager.Instance.GameHUD.AllyLabels.Count(l => l.gameObject.activeSelf));
        Assert.Equal(kExpected.Count(x => x.Contains("Enemy")), GameManager.Instance.GameHUD.EnemyLabels.Count(l => l.gameObject.activeSelf));
    }

    [Theory]
    [InlineData(10, 0, "1000", "DamageText", "10")]
    [InlineData(15, 0, "1100", "CriticalText", "15")]
    [InlineData(0, -8, "0010", "AbsorbText", null)]
    [InlineData(0, -8, "0011", null, null)]
    public void TheHitFlagsShowDamageCriticalOrAbsorbedOnTheHero(int iDamage, int iAbsorbed, string strFlags, string strEffect, string strText)
    {
        Start(GameManager.GameplayTypes.G1V1, ONE_V_ONE);
        int iHp = Player.Hp;
        // The third field, 1, makes the player the target; then come damage, skill and absorbed,
        // and four flags last. For example, "1100" with 15 damage takes 15 hp and shows only
        // CriticalText reading 15. "0010" with -8 absorbed and no damage keeps the hp and shows
        // AbsorbText, and "0011" shows none of the three.
        Hand(MsgTypes.SKILL_HIT, "100000_100000_1_" + iDamage + "_" + (int)Skill.SkillTypes.FIREBOLT + "_" + iAbsorbed + "_0_" + strFlags);
        Assert.Equal(iHp - iDamage, Player.Hp);
        foreach (string s in new[] { "DamageText", "CriticalText", "AbsorbText" })
            Assert.Equal(s == strEffect, EffectShown(s));
        if (strText != null)
            Assert.Contains("Text: \"" + strText + "\"", g.Screen(g.Find(strEffect + "_*").name));
    }

    [Theory]
    [InlineData("10000000", "FrozenBlock", "frozen")]
    [InlineData("01000000", "StunnedStatus", "stunned")]
    [InlineData("00100000", "PolymorphStatus", "polymorph")]
    [InlineData("00010000", "SilencedStatus", "silenced")]
    [InlineData("00001000", "RootedStatus", "rooted")]
    [InlineData("00000100", "FearedStatus", "feared")]
    [InlineData("00000003", "UIObjects/HeroBar/ArcaneCharges", null)]
    public void TheStatusStringShowsStatusesOnTheHeroAndTheHud(string strStatus, string strOnHero, string strOnHud)
    {
        Start(GameManager.GameplayTypes.G1V1, ONE_V_ONE);
        // The second field is the eight-character status. Its first six places are frozen,
        // stunned, polymorph, silenced, rooted and feared. "00000003" raises arcane charges
        // instead, which show on the hero bar but not among the HUD status effects.
        Hand(MsgTypes.STATUS_UPDATE, "1_" + strStatus + "_00000_100_110_10_3_0_0");
        Assert.True(g.Shown("TheHero/" + strOnHero));
        Assert.Equal(strOnHud != null, g.Find("Canvas/HUD/statusEffects").transform.Cast<Transform>().Any(t => t.gameObject.activeSelf));
        if (strOnHud != null)
            Assert.True(g.Shown("Canvas/HUD/statusEffects/" + strOnHud));
        // An all-zero status must hide what the first update showed.
        Hand(MsgTypes.STATUS_UPDATE, "1_00000000_00000_100_110_10_3_0_0");
        Assert.False(g.Shown("TheHero/" + strOnHero));
    }

    [Theory]
    [InlineData("1 near", true, null)]
    [InlineData("5 far", false, "TooFarFeedback")]
    [InlineData("1 cooldown", false, null)]
    [InlineData("1 frozen", false, "CannotCastObject")]
    public void ASkillOutOfRangeOnCooldownOrUnderControlIsNotCast(string strCase, bool bCast, string strFeedback)
    {
        // free-for-all spawns on a circle of 12: the bot at 1 stands 7.4 away (in range 20), at 5 24 away
        string strPos = strCase.Split(' ')[0];
        // The bot stands at the spawn named by the case, and the player at spawn 0.
        Start(GameManager.GameplayTypes.Brawl, "P$1$1$-1$0$0|Bot$100001$0$-1$" + strPos + "$0|");
        Vector3 kBot = g.Find(SPAWNS + strPos).transform.position;
        // Invariant formatting keeps a decimal point in the typed command whatever the locale.
        g.Run(FormattableString.Invariant($"click {kBot.x} {kBot.z}"));
        Assert.Equal(100001, Player.GetTarget().HeroID);
        UISkillSlot pSlot = GameManager.Instance.GameHUD.SkillSlot_2;
        // A five-second cooldown on the slot, or a frozen status on the player, must keep the
        // press from casting.
        if (strCase.EndsWith("cooldown"))
            pSlot.TriggerCooldown(5);
        if (strCase.EndsWith("frozen"))
            Hand(MsgTypes.STATUS_UPDATE, "1_10000000_00000_100_110_10_3_0_0");
        g.Run("press Canvas/HUD/SkillSlots/SkillSlot_2");
        // SkillSlot_2 casts ICE_LANCE. When no cast is expected, the wait runs its full second and
        // must come back false.
        Assert.Equal(bCast, g.Until(() => g.Received("1 START_CAST|1_100001_" + (int)Skill.SkillTypes.ICE_LANCE + "_") > 0, 1));
        if (strFeedback != null)
            Assert.True(g.Shown("Canvas/HUD/SkillSlots/SkillSlot_2/" + strFeedback));
    }

    [Fact]
    public void TheGlobalCooldownLastsItsWholeTimeWhileEverySlotShowsIt()
    {
        Start(GameManager.GameplayTypes.Brawl, "P$1$1$-1$0$0|Bot$100001$0$-1$1$0|");
        // This is a one-second global cooldown: 0.6 seconds after the press it must still be on,
        // and it must end within the next two seconds.
        GameManager.GLOBAL_COOLDOWN = 1.0f;
        // The point 9.7, 7.05 is spawn 1 on the circle of 12, 36 degrees from spawn 0 at 12, 0,
        // and the bot stands there.
        g.Run("click 9.7 7.05", "press Canvas/HUD/SkillSlots/SkillSlot_2", "wait 0.6");
        Assert.True(UISkillSlot.IsInGlobalCD(), "the global cooldown ended early");
        Assert.True(g.Until(() => !UISkillSlot.IsInGlobalCD(), 2));
    }

    [Fact]
    public void AnAutoTargetingSkillTurnsFromADeadTargetToTheClosestLiveEnemy()
    {
        // the two bots at 1 and 9 stand 7.4 away, inside the auto-target range of 10
        Start(GameManager.GameplayTypes.Brawl, "P$1$1$-1$0$0|A$100001$0$-1$1$0|B$100002$0$-1$9$0|");
        g.Run("click 9.7 7.05");
        Assert.Equal(100001, Player.GetTarget().HeroID);
        // Hp 0 makes bot A, the current target, dead.
        Hand(MsgTypes.STATUS_UPDATE, "100001_00000000_00000_0_110_10_3_0_0");
        g.Run("press Canvas/HUD/SkillSlots/SkillSlot_2");
        // Pressing the slot turns the target to B at spawn 9, 7.4 from the player, before the cast
        // goes out.
        Assert.Equal(100002, Player.GetTarget().HeroID);
        Assert.True(g.Until(() => g.Received("1 START_CAST|1_100002_" + (int)Skill.SkillTypes.ICE_LANCE + "_") > 0, 1));
    }

    [Fact]
    public void PositionsGoAndComeInTheInvariantCultureWhateverTheLocale()
    {
        CultureInfo pCulture = CultureInfo.CurrentCulture;
        // Italian formatting writes decimals with a comma, so any culture-bound formatting or
        // parsing would show in these packets. The old culture is put back in finally.
        CultureInfo.CurrentCulture = new CultureInfo("it-IT");
        try
        {
            Start(GameManager.GameplayTypes.Brawl, "P$1$1$-1$0$0|Bot$100001$0$-1$1$0|");
            g.Run("click 9.7 7.05", "press Canvas/HUD/SkillSlots/SkillSlot_2");
            // The cast carries the player's spawn position 12, 0, 0 with two decimals and dots.
            Assert.True(g.Until(() => g.Received("1 START_CAST|1_100001_" + (int)Skill.SkillTypes.ICE_LANCE + "_12.00$0.00$0.00_") > 0, 1));
            g.Run("click 6 -3");
            // The move sent after the click carries 12.00 and 0.00 in the same form.
            Assert.True(g.Until(() => g.Received("1 MOVE|1_12.00_0.00_") > 0, 1));
            // another client's frost nova at 2.5,-3 and its move there
            Hand(MsgTypes.END_CAST, "100001_100001_1_" + (int)Skill.SkillTypes.FROST_NOVA + "_2.50$0.00$-3.00_0_10_-1_0");
            Assert.Equal(new Vector3(2.5f, 0, -3), g.Find("FrostNova_*").transform.position);
            Hand(MsgTypes.MOVE, "100001_2.50_-3.00_0");
            Assert.True(Vector3.Distance(new Vector3(2.5f, 0, -3), GameManager.Instance.GetHero(100001).transform.position) < 0.01f);
        }
        finally
        {
            CultureInfo.CurrentCulture = pCulture;
        }
    }

    [Fact]
    public void AThunderboltGoesOutOnReachingItsTarget()
    {
        Start(GameManager.GameplayTypes.G1V1, ONE_V_ONE);
        // A thunderbolt hitting the player must spawn its effect, and the effect must be gone 0.6
        // seconds later.
        Hand(MsgTypes.SKILL_HIT, "100000_100000_1_5_" + (int)Skill.SkillTypes.THUNDERBOLT + "_0_0_1000");
        Assert.True(EffectShown("Thunderbolt"));
        g.Run("wait 0.6");
        Assert.False(EffectShown("Thunderbolt"), "the bolt hovers over its target");
    }

    [Fact]
    public void AnInstantHitFromACasterWhoLeftStillHurtsItsTarget()
    {
        Start(GameManager.GameplayTypes.G1V1, ONE_V_ONE);
        int iHp = Player.Hp;
        // Caster 100007 is not in the match, yet the hit still takes 10 hp from the player.
        Hand(MsgTypes.SKILL_HIT, "100007_100007_1_10_" + (int)Skill.SkillTypes.ICE_LANCE + "_0_0_1000");
        Assert.Equal(iHp - 10, Player.Hp);
    }

    [Fact]
    public void FreezingTwoEnemiesAtOnceEarnsItsAchievement()
    {
        // ReportedProgress is static and outlives a Game, so it is emptied before this test's
        // report is looked for.
        Social.ReportedProgress.Clear();
        Start(GameManager.GameplayTypes.Brawl, "P$1$1$-1$0$0|A$100001$0$-1$1$0|B$100002$0$-1$9$0|");
        // Player 1 freezes bot 100001 and then 100002. The achievement must still be reported
        // despite the status update arriving between the two freezes.
        Hand(MsgTypes.SKILL_HIT, "1_1_100001_0_" + (int)Skill.SkillTypes.FREEZE + "_0_0_0000");
        // the server's status of the other, not yet frozen, enemy comes between the two freezes
        Hand(MsgTypes.STATUS_UPDATE, "100002_00000000_00000_110_110_10_3_0_0");
        Hand(MsgTypes.SKILL_HIT, "1_1_100002_0_" + (int)Skill.SkillTypes.FREEZE + "_0_0_0000");
        Assert.True(Social.ReportedProgress.ContainsKey("achievement_its_cold_outside"));
    }
}

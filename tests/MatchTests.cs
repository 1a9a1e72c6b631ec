using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchTests
{
    /// <summary>
    /// This is the play button in the main menu's game selection.
    /// </summary>
    const string PLAY = "Canvas/MainMenu/GameSelection/PlayButton/Play";

    static Hero Player
    {
        get { return GameManager.Instance.ThePlayer; }
    }

    static Hero Bot(Game g)
    {
        // In a 1v1 the only other hero is the bot, found by its "User_" name.
        return g.Find("User_*").GetComponent<Hero>();
    }

    static float Flat(Vector3 a, Vector3 b)
    {
        // Measures distance on the ground plane, ignoring height, so a hero and a spawn point
        // compare even when their y differs.
        return Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
    }

    // logged in, the play button pressed, until the 1v1 has started and takes clicks (the first wait lets the
    // main menu's buttons run Start, where UIGameRoomButton adds its click listener: Game.Login returns before)
    static Game Play(Action<GameServer> pSetup = null)
    {
        Game g = new Game(pSetup);
        // If the login or the match start fails, the Game is disposed before rethrowing, so its
        // server, scene and prefs do not carry into the next test.
        try
        {
            g.Login();
            g.Run("wait 0.1", "press " + PLAY);
            Assert.True(g.Until(() => Player.IsPlaying, 10), "no match start");
            g.Run("wait 0.6");
            return g;
        }
        catch
        {
            g.Dispose();
            throw;
        }
    }

    // effects EffectsManager has spawned ("DamageText_12") still shown
    static string[] ShownEffects()
    {
        // Counts active root objects whose name has an underscore and ends in a digit, leaving out
        // heroes named "User_". So "DamageText_12" counts and "Stage" does not.
        return UnityEngine.Object.FindObjectsOfType<Transform>()
            .Where(t => t.parent == null && t.gameObject.activeInHierarchy && !t.name.StartsWith("User_") && t.name.Contains('_')
                        && char.IsDigit(t.name[t.name.Length - 1]))
            .Select(t => t.name).ToArray();
    }

    [Fact]
    public void PlayWaitsThenStartsA1v1AtTheSpawnPointsWithLabelsScoreCountersAndTimer()
    {
        // With PointsToWin at 3, the score counter shows Point_3 but not Point_4.
        using (Game g = new Game(s => s.PointsToWin = 3))
        {
            g.Login();
            g.Run("wait 0.1", "press " + PLAY);
            // Cancel takes the place of Play while a match is sought.
            Assert.True(g.Shown("Canvas/MainMenu/GameSelection/PlayButton/Cancel"));
            Assert.True(g.Until(() => g.Answered("1 WAITING_FOR_MATCH") > 0, 8));
            Assert.True(g.Until(() => Player.IsPlaying, 4));
            string strSpawns = "Stage/Enviroment/MapForest01/SpawnPositions/";
            Assert.True(Flat(Player.transform.position, g.Find(strSpawns + "Blue/0").transform.position) < 0.01f);
            Assert.True(Flat(Bot(g).transform.position, g.Find(strSpawns + "Red/0").transform.position) < 0.01f);
            Assert.Equal(GameManager.Instance.Nickname, g.Text("Canvas/HUD/PlayerLabel/NameText"));
            Assert.Equal(Bot(g).Nickname, g.Text("Canvas/HUD/EnemyLabel_0/NameText"));
            Assert.False(g.Shown("Canvas/HUD/EnemyLabel_1"));
            Assert.True(g.Shown("Canvas/HUD/ScoreCounterPlayer/Point_3") && !g.Shown("Canvas/HUD/ScoreCounterPlayer/Point_4"));
            Assert.False(g.Shown("Canvas/HUD/ScoreCounterEnemy/Point_1/Scored"));
            // The match timer counts up, so two seconds in it reads 0:02.
            Assert.True(g.Until(() => g.Text("Canvas/HUD/GameTimeText") == "0:02", 4));
            Assert.Equal("Match Started!", g.Text("Canvas/HUD/Notice/NoticeText"));
        }
    }

    [Fact]
    public void ClickOnTheGroundWalksTheHeroThereAndSendsItsMoves()
    {
        using (Game g = Play())
        {
            // The hero must walk to -6, -3, and a MOVE whose first coordinate starts with -6.0
            // must reach the server.
            g.Run("click -6 -3");
            Assert.True(g.Until(() => Flat(Player.transform.position, new Vector3(-6, 0, -3)) < 0.1f, 6), "the hero did not walk there");
            Assert.True(g.Until(() => g.Received("1 MOVE|1_-6.0") > 0, 2));
        }
    }

    [Fact]
    public void ClickOnTheBotTargetsItAndTheSkillKeyCastsAndHitsIt()
    {
        using (Game g = Play())
        {
            Hero pBot = Bot(g);
            // The hero first walks to 2, -6; clicking at 12, -6 then lands on the bot and targets
            // it.
            g.Run("click 2 -6");
            Assert.True(g.Until(() => Flat(Player.transform.position, new Vector3(2, 0, -6)) < 0.1f, 6));
            g.Run("click 12 -6");
            Assert.True(g.Shown("Canvas/HUD/TargetObject"));
            Assert.Equal(pBot.Nickname, g.Text("Canvas/HUD/TargetObject/TargetNameText"));
            int iHp = pBot.Hp;
            // Key a fires the second slot's ICE_LANCE: mana drops under 10, the slot's cooldown
            // fills, the server gets the hit, and the bot's hp falls.
            g.Run("key a");
            Assert.True(g.Until(() => Player.Mp < 10, 2), "no mana spent");
            Assert.True(g.Find("Canvas/HUD/SkillSlots/SkillSlot_2/Cooldown").GetComponent<Image>().fillAmount > 0, "no cooldown shown");
            Assert.True(g.Until(() => g.Received("1 SKILL_HIT|1_1_" + pBot.HeroID + "_" + (int)Skill.SkillTypes.ICE_LANCE) > 0, 3));
            Assert.True(g.Until(() => pBot.Hp < iHp, 2));
        }
    }

    [Fact]
    public void KilledByTheBotShowsTheGraveAndRespawnTimerThenRespawnsAtTheSpawnPoint()
    {
        // Five hp and a bot casting every half second kill the player quickly. 50 points to win
        // keep the match going past the kill, and a two-second respawn fits inside the five-second
        // wait.
        using (Game g = Play(s => { s.BaseHp = 5; s.BotCastEverySeconds = 0.5f; s.RespawnSeconds = 2; s.PointsToWin = 50; }))
        {
            Assert.True(g.Until(() => Player.IsDead(), 6), "the bot did not kill the player");
            Assert.True(g.Shown("TheHero/Grave"));
            Assert.True(g.Until(() => g.Shown("Canvas/RespawnMenu") && g.Text("Canvas/RespawnMenu/ResTimerText").StartsWith("Respawning in "), 2));
            Assert.True(g.Until(() => !Player.IsDead(), 5), "no respawn");
            Assert.False(g.Shown("Canvas/RespawnMenu"));
            Assert.True(Flat(Player.transform.position, g.Find("Stage/Enviroment/MapForest01/SpawnPositions/Blue/0").transform.position) < 0.01f);
            Assert.True(g.Received("1 RESPAWN|1") > 0);
        }
    }

    [Fact]
    public void ChatShowsABalloonOverTheHeroAndReachesTheServer()
    {
        using (Game g = Play())
        {
            // Chat_2 must light only the second balloon in the balloon object under the hero, and
            // reach the server as CHAT 1_2.
            g.Run("press Canvas/HUD/ChatToggle", "press Canvas/HUD/ChatsGroup/Chat_2");
            Transform pBalloon = Player.transform.Cast<Transform>().First(t => t.name.StartsWith("ChatBaloon_"));
            Assert.True(pBalloon.Find("ChatBaloons/ChatBaloon_2").gameObject.activeSelf);
            Assert.False(pBalloon.Find("ChatBaloons/ChatBaloon_1").gameObject.activeSelf);
            Assert.True(g.Until(() => g.Received("1 CHAT|1_2") > 0, 2));
        }
    }

    [Fact]
    public void ABonusAppearsAtItsPointAndWalkingOverItCollectsIt()
    {
        // With a bonus every half second, one must appear on one of the map's bonus points.
        using (Game g = Play(s => s.BonusEverySeconds = 0.5f))
        {
            Bonus pBonus = null;
            Assert.True(g.Until(() => (pBonus = UnityEngine.Object.FindObjectsOfType<Bonus>().FirstOrDefault()) != null, 5), "no bonus shown");
            Vector3 kPos = pBonus.transform.position;
            Assert.Contains(g.Find("Stage/Enviroment/MapForest01/BonusPositions").transform.Cast<Transform>(), t => Flat(t.position, kPos) < 0.01f);
            g.Run(FormattableString.Invariant($"click {kPos.x} {kPos.z}"));
            // Collection is confirmed by the server's BONUS_COLLECTED answer naming this bonus's
            // id; after that the bonus object must read as null.
            Assert.True(g.Until(() => g.Answered("1 BONUS_COLLECTED|1_" + pBonus.BonusID) > 0, 8), "not collected");
            Assert.True(g.Until(() => pBonus == null, 1));
        }
    }

    [Fact]
    public void MatchEndShowsResultsCountsXpUpAndCollectsTheGold()
    {
        // A two-second match ends as a draw. ExpNextRateBase 10 keeps the next level low, so the
        // reward raises the player to level 2.
        using (Game g = Play(s => { s.MatchSeconds = 2; s.ExpNextRateBase = 10; }))
        {
            Assert.True(g.Until(() => g.Shown("Canvas/HUD/Notice") && g.Text("Canvas/HUD/Notice/NoticeText") == "Match Ended!", 4));
            Assert.True(g.Until(() => g.Shown("Canvas/GameResultsMenu"), 4));
            Assert.True(g.Shown("Canvas/GameResultsMenu/Draw") && !g.Shown("Canvas/GameResultsMenu/YouWin"));
            Assert.True(g.Until(() => g.Text("Canvas/GameResultsMenu/XpRewardText").StartsWith("+1"), 3), "xp not counting");
            Assert.True(g.Until(() => g.Shown("Canvas/GameResultsMenu/LevelUpStuff") && g.Text("Canvas/GameResultsMenu/LevelText") == "2", 4));
            Assert.True(g.Until(() => g.Shown("Canvas/GameResultsMenu/CollectButton"), 5));
            g.Run("press Canvas/GameResultsMenu/CollectButton");
            Assert.True(g.Shown("Canvas/MainMenu"));
            // Collect returns to the main menu, where the gold must count up to 205.
            Assert.True(g.Until(() => g.Text("Canvas/MainMenu/GoldText") == "205", 4));
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LeavingThroughTheHudOrTheRespawnMenuGoesBackToTheMainMenu(bool bDead)
    {
        // When dead, the bot kills within seconds, and a 30-second respawn keeps the respawn menu
        // up for its Leave button. Otherwise the bot casts only once a minute, and the HUD's Leave
        // must be pressed twice, the first press only warning.
        using (Game g = Play(s => { s.BaseHp = 5; s.BotCastEverySeconds = bDead ? 0.5f : 60; s.PointsToWin = 50; s.RespawnSeconds = 30; }))
        {
            if (bDead)
            {
                Assert.True(g.Until(() => g.Shown("Canvas/RespawnMenu"), 6));
                g.Run("press Canvas/RespawnMenu/LeaveButton");
            }
            else
            {
                g.Run("press Canvas/HUD/Leave");
                Assert.Equal("Click again to leave the match", g.Text("Canvas/HUD/Notice/NoticeText"));
                Assert.True(Player.IsPlaying);
                g.Run("press Canvas/HUD/Leave");
            }
            Assert.True(g.Until(() => g.Shown("Canvas/MainMenu"), 2));
            Assert.False(g.Shown("Canvas/HUD"));
            Assert.True(g.Until(() => g.Received("1 MATCH_LEAVE|1") > 0, 2));
        }
    }

    [Fact]
    public void EffectsAreSpawnedByNameDuringTheMatchAndClearedAtItsEnd()
    {
        using (Game g = Play(s => { s.MatchSeconds = 5; s.BotCastEverySeconds = 0.5f; }))
        {
            // Damage or critical texts must appear while the bot casts, and none may remain once
            // the results show.
            Assert.True(g.Until(() => ShownEffects().Any(n => n.StartsWith("DamageText_") || n.StartsWith("CriticalText_")), 4), "no damage text");
            Assert.True(g.Until(() => g.Shown("Canvas/GameResultsMenu"), 8));
            Assert.Empty(ShownEffects());
        }
    }

    // the camera's local offset seen at its largest, every frame after the shake coroutine ran
    class ShakeProbe : MonoBehaviour
    {
        public float Largest;

        void LateUpdate()
        {
            Largest = Mathf.Max(Largest, transform.localPosition.magnitude);
        }
    }

    [Fact]
    public void TheCameraFollowsTheHeroAndShakesOnDamage()
    {
        using (Game g = Play())
        {
            Transform pRig = g.Find("CameraRig").transform;
            // The rig keeps 8 units behind the hero on z.
            Assert.True(Flat(pRig.position, Player.transform.position + new Vector3(0, 0, -8)) < 0.5f);
            // The probe sits on the camera inside the rig, whose local offset is where the shake
            // shows.
            ShakeProbe pProbe = g.Find("CameraRig/IngameCamera").AddComponent<ShakeProbe>();
            g.Run("click -4 -6");
            Assert.True(g.Until(() => Flat(pRig.position, new Vector3(-4, 0, -14)) < 0.5f, 6), "the camera did not follow");
            int iHp = Player.HpMax;
            // Damage from the bot must shake the camera, and 0.3 seconds later its local position
            // must be exactly zero again.
            Assert.True(g.Until(() => Player.Hp < iHp && pProbe.Largest > 0, 6), "no shake on damage");
            g.Run("wait 0.3");
            Assert.Equal(Vector3.zero, pProbe.transform.localPosition);
        }
    }
}

/*
 * Drives the main menu through the Game harness: each test starts a game, logs in, sends scripted
 * commands (press, type, drag, wait) through Run, and checks what is shown, the text dump of a
 * screen path, which audio clips are playing, or the messages the server received. Restart
 * launches the game again, so a check made after it shows that a choice was saved. Until waits for
 * a condition that is met asynchronously. The using block disposes each Game.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests
{
    // a clip of that name is playing on the game's audio sources
    static bool Playing(Game g, string strClip)
    {
        // Looks at every AudioSource on the Audio object and skips any source that has no clip, so
        // the result is true when any playing source has a clip with this name.
        return Array.Exists(g.Find("Audio").GetComponents<AudioSource>(), s => s.isPlaying && s.clip != null && s.clip.name == strClip);
    }

    [Fact]
    public void ClassButtonShowsTheClassAndIsKeptForTheNextStart()
    {
        using (Game g = new Game())
        {
            g.Login();
            g.Run("press Canvas/MainMenu/ClassButtons/PRIEST");
            Assert.True(g.Shown("OffgameEnv/CharaSelection/PRIEST_Offgame"));
            Assert.False(g.Shown("OffgameEnv/CharaSelection/WIZARD_Offgame"));
            // Choosing the priest also puts BOLT_OF_LIGHT in the HUD's first skill slot, and the
            // menu shows 110 hp at level 1.
            Assert.Equal(Skill.SkillTypes.BOLT_OF_LIGHT, GameManager.Instance.GameHUD.SkillSlot_1.SkillType);
            Assert.Contains("ClassHpText: \"110\"", g.Screen("Canvas/MainMenu"));
            Assert.Contains("LevelText: \"1\"", g.Screen("Canvas/MainMenu"));
            g.Run("press Canvas/MainMenu/ClassButtons/WARLOCK");
            // For a fresh player WARLOCK is locked, so the lock overlay shows and the game
            // selection is hidden.
            Assert.True(g.Shown("Canvas/MainMenu/LockedChar"));
            Assert.False(g.Shown("Canvas/MainMenu/GameSelection"));
            g.Restart();
            Assert.True(g.InMainMenu());
            // After Restart the locked warlock is still the chosen class and still shows the
            // overlay, so the choice is saved even though the class can't be played.
            Assert.Equal(Hero.HeroClasses.WARLOCK, GameManager.Instance.ThePlayer.HeroClass);
            Assert.True(g.Shown("Canvas/MainMenu/LockedChar"));
        }
    }

    [Fact]
    public void ConfirmedNicknameIsShownAndKept()
    {
        using (Game g = new Game())
        {
            g.Login();
            // The confirm press comes after the typing, and the checks after Restart show that the
            // confirmed name was both applied to TheHero and saved.
            g.Run("type Canvas/MainMenu/NicknameInput Merlin", "press Canvas/MainMenu/ConfirmNickname");
            Assert.Contains("Merlin", g.Screen("TheHero"));
            g.Restart();
            Assert.True(g.InMainMenu());
            Assert.Contains("NicknameText: \"Merlin\"", g.Screen("Canvas/MainMenu"));
            Assert.Contains("Merlin", g.Screen("TheHero"));
        }
    }

    [Fact]
    public void OptionsSilenceTheAudioChangeTheKeysAndAreKept()
    {
        using (Game g = new Game())
        {
            g.Login();
            g.Run("press Canvas/MainMenu/Options");
            string strScreen = g.Screen("Canvas/OptionsPanel");
            // The panel shows the device's UDID and the client version constant.
            Assert.Contains("user id : " + GameManager.UDID, strScreen);
            Assert.Contains("client v." + GameClient.CLIENT_VERSION, strScreen);
            Assert.True(Playing(g, "menu_main"));
            // Turns sounds and music off and switches to the Moba keybind layout in one run, and
            // turning music off stops menu_main right away.
            g.Run("press Canvas/OptionsPanel/SoundsToggle", "press Canvas/OptionsPanel/MusicsToggle", "press Canvas/OptionsPanel/Keybinds/Moba");
            Assert.True(g.Shown("Canvas/OptionsPanel/SoundDisabledIcon"));
            Assert.True(g.Shown("Canvas/OptionsPanel/MusicDisabledIcon"));
            Assert.False(Playing(g, "menu_main"));
            g.Run("press Canvas/OptionsPanel/Close");
            // With sounds off, closing the panel plays no click_close, which differs from the
            // music test below.
            Assert.False(Playing(g, "click_close"));
            g.Restart();
            Assert.True(g.InMainMenu());
            Assert.False(Playing(g, "menu_main"));
            // The Moba layout survives Restart: the key shown for the first skill slot is Q.
            Assert.Equal("Q", g.Text("Canvas/HUD/SkillSlots/SkillSlot_1/KeybindText"));
            g.Run("press Canvas/MainMenu/Options");
            Assert.True(g.Shown("Canvas/OptionsPanel/SoundDisabledIcon"));
            Assert.True(g.Shown("Canvas/OptionsPanel/MusicDisabledIcon"));
        }
    }

    [Fact]
    public void SkillsPanelShowsTheClassAndItsFiveSkillsWithTheirLockLevels()
    {
        using (Game g = new Game())
        {
            g.Login();
            g.Run("press Canvas/MainMenu/Skills");
            string strScreen = g.Screen("Canvas/SkillsPanel");
            Assert.Contains("ClassIcon [Wizard]", strScreen);
            Assert.Contains("\"Frost and tricks: crowd control.\"", strScreen);
            Assert.Contains("\"Frostbolt\"", strScreen);
            Assert.Contains("\"Ice Lance\"", strScreen);
            // For the default wizard, Frostbolt and Ice Lance are listed by name, and the three
            // later skills carry lock labels for levels 2, 4 and 6.
            Assert.Contains("Locked - Requires LV 2", strScreen);
            Assert.Contains("Locked - Requires LV 4", strScreen);
            Assert.Contains("Locked - Requires LV 6", strScreen);
            g.Run("press Canvas/SkillsPanel/Close");
            Assert.False(g.Shown("Canvas/SkillsPanel"));
            Assert.True(g.Shown("Canvas/MainMenu"));
        }
    }

    [Fact]
    public void ItemsPanelArrowsChangeTheClassPortrait()
    {
        using (Game g = new Game())
        {
            g.Login();
            g.Run("press Canvas/MainMenu/Items");
            Assert.Contains("ClassPortrait [Wizard]", g.Screen("Canvas/ItemsPanel"));
            g.Run("press Canvas/ItemsPanel/RightArrow");
            Assert.Contains("ClassPortrait [Priest]", g.Screen("Canvas/ItemsPanel"));
            // The portrait starts on Wizard. One right step gives Priest, and two left steps from
            // there pass Wizard and stop on Shaman.
            g.Run("press Canvas/ItemsPanel/LeftArrow", "press Canvas/ItemsPanel/LeftArrow");
            Assert.Contains("ClassPortrait [Shaman]", g.Screen("Canvas/ItemsPanel"));
            g.Run("press Canvas/ItemsPanel/Close");
            Assert.False(g.Shown("Canvas/ItemsPanel"));
        }
    }

    [Fact]
    public void EarnedAchievementsAreRecordedAndTheButtonShowsTheListOnceLoggedIn()
    {
        using (Game g = new Game())
        {
            // Cleared first because the reported progress is held in a static member and would
            // otherwise carry over from earlier tests.
            Social.ReportedProgress.Clear();
            g.Login();
            g.Run("type Canvas/MainMenu/NicknameInput Bond", "press Canvas/MainMenu/ConfirmNickname");
            // Confirming the nickname Bond reports this achievement at 100.
            Assert.Equal(100.0, Social.ReportedProgress["achievement_call_me_bond"]);
            int iShown = Social.AchievementsUIShown;
            // The first press while logged out only signs in: IsLogged becomes true and the
            // achievements UI count doesn't change.
            WowGooglePlay.IsLogged = false;
            g.Run("press Canvas/MainMenu/Achievements");
            Assert.True(WowGooglePlay.IsLogged);
            Assert.Equal(iShown, Social.AchievementsUIShown);
            // Once signed in, a second press shows the list after a short wait, and the client
            // sends WATCH_ACHIEVEMENTS.
            g.Run("press Canvas/MainMenu/Achievements", "wait 0.3");
            Assert.Equal(iShown + 1, Social.AchievementsUIShown);
            Assert.True(g.Received(" WATCH_ACHIEVEMENTS|") > 0);
        }
    }

    [Fact]
    public void ResetDataWipesThePrefsGivesANewPlayerAndConnectsAgain()
    {
        using (Game g = new Game())
        {
            g.Login();
            g.Run("type Canvas/MainMenu/NicknameInput Merlin", "press Canvas/MainMenu/ConfirmNickname");
            string strUDID = GameManager.UDID;
            g.Run("press Canvas/MainMenu/Options", "press Canvas/OptionsPanel/ResetData");
            // ResetData takes the game back to the login menu asynchronously, which is why Until
            // is used.
            Assert.True(g.Until(() => g.Shown("Canvas/LoginMenu")));
            Assert.NotEqual("Merlin", GameManager.Instance.ThePlayer.Nickname);
            // The fresh player gets a nickname other than Merlin, and it matches the one
            // GameManager holds.
            Assert.Equal(GameManager.Instance.ThePlayer.Nickname, GameManager.Instance.Nickname);
            // The game then logs in again by itself and reaches the main menu, under a UDID
            // different from the one saved before the reset.
            Assert.True(g.InMainMenu(), "not connected again");
            Assert.NotEqual(strUDID, GameManager.UDID);
            Assert.DoesNotContain("Merlin", g.Screen("Canvas/MainMenu"));
        }
    }

    [Fact]
    public void MainMenuPlaysItsMusicAndButtonsTheirSounds()
    {
        using (Game g = new Game())
        {
            // Menu music is already playing before login.
            Assert.True(Playing(g, "menu_main"));
            g.Login();
            g.Run("press Canvas/MainMenu/Options", "press Canvas/OptionsPanel/Close");
            // The close press plays click_close while the menu music keeps playing.
            Assert.True(Playing(g, "click_close"));
            Assert.True(Playing(g, "menu_main"));
        }
    }

    [Fact]
    public void DraggingTurnsTheOffgameCharacter()
    {
        using (Game g = new Game())
        {
            g.Login();
            Assert.DoesNotContain("turned", g.Screen("OffgameEnv/CharaSelection"));
            // A drag of 5 followed by a half-second wait makes the screen dump gain the word
            // turned.
            g.Run("drag 5", "wait 0.5");
            Assert.Contains("CharaSelection (turned", g.Screen("OffgameEnv/CharaSelection"));
        }
    }

    [Fact]
    public void DownloadedFileIsFetchedOncePerVersionThenReadFromTheCache()
    {
        using (Game g = new Game())
        {
            // The file lives in the prefs folder and is fetched through a file URI. The folder is
            // created first because the writes below need it.
            string strFile = Path.Combine(g.PrefsFolder, "news.txt");
            Directory.CreateDirectory(g.PrefsFolder);
            string strGot = null;
            Action<string> pGot = s => strGot = s;
            // a failed fetch is neither delivered nor cached
            GameManager.Instance.DownloadFile(new Uri(strFile).AbsoluteUri, pGot, 1);
            g.Run("wait 0.5");
            Assert.Null(strGot);
            // Once the file exists, a fetch for version 1 delivers its text.
            File.WriteAllText(strFile, "first");
            GameManager.Instance.DownloadFile(new Uri(strFile).AbsoluteUri, pGot, 1);
            Assert.True(g.Until(() => strGot == "first", 5));
            File.WriteAllText(strFile, "second");
            // Asking again with version 1 after the file changed still gives first, the cached
            // text.
            GameManager.Instance.DownloadFile(new Uri(strFile).AbsoluteUri, pGot, 1);
            Assert.Equal("first", strGot);
            // A higher version fetches the file again and delivers second.
            GameManager.Instance.DownloadFile(new Uri(strFile).AbsoluteUri, pGot, 2);
            Assert.True(g.Until(() => strGot == "second", 5));
        }
    }
}

/*
 * Builds the Canvas hierarchy: every menu, panel, HUD part and popup, with the buttons wired to
 * the component methods they call. BuildCanvas makes the canvas and its UICamera first, then runs
 * each builder in turn. Each builder stores its component in a static field, and BuildGameManager
 * later hands these to GameManager. The order is required: BuildOptions wires buttons to the
 * s_pMain that BuildMain sets, and the chest and main menus read s_pChest3d and s_pCharaSelection,
 * which must already exist. Buttons whose method is on GameManager are left for BuildGameManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WowExample
{
    // The Canvas: menus, panels, HUD and popups with the buttons a player presses.
    public static partial class Scene
    {
        /// <summary>
        /// Set by the builders below and replaced on each build. BuildGameManager reads them all,
        /// so they hold nothing usable before BuildCanvas runs.
        /// </summary>
        static GameObject s_pCanvas;
        static UILoginMenu s_pLogin;
        static UIMain s_pMain;
        static UIGameResults s_pResults;
        static UIChestOpen s_pChestOpen;
        static UIShop s_pShop;
        static UISkills s_pSkills;
        static UIOptions s_pOptions;
        static UIItems s_pItems;
        static UIGameHUD s_pHud;
        static UIRespawnMenu s_pRespawn;
        static UIInappFeedback s_pInapp;
        static UIUnlocked s_pUnlocked;
        static UISurpriseChest s_pChestPopup;
        static UIGoldFeedback s_pGoldFeedback;
        /// <summary>
        /// Holds the 1v1 room button, the first one BuildMain makes.
        /// </summary>
        static UIGameRoomButton s_pPlayButton;
        static GameObject s_pPotionChoice;
        static GameObject s_pWaiting;
        static GameObject s_pReject;
        static GameObject s_pBanned;
        static UIDebug s_pDebug;

        /// <summary>
        /// Makes a named canvas child and adds a UIObject that marks it as panel or not, then adds
        /// the menu component T after it. Panels also get an opening animation named after them,
        /// such as ShopPanel_Open for the shop.
        /// </summary>
        static T Menu<T>(string name, bool isPanel) where T : MonoBehaviour
        {
            GameObject go = Go(s_pCanvas, name);
            go.AddComponent<UIObject>().IsPanel = isPanel;
            if (isPanel)
                Anim(go, name + "_Open", 0.3f);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Unlike Menu, adds no UIObject and passes false to Add.
        /// </summary>
        static T Popup<T>(string name) where T : Component
        {
            return Add<T>(s_pCanvas, name, false);
        }

        static void BuildCanvas()
        {
            s_pCanvas = Go(Root, "Canvas");
            // The name UICamera is what BuildGameManager looks up under the canvas, so renaming it
            // breaks that lookup.
            Add<Camera>(s_pCanvas, "UICamera");

            BuildLogin();
            BuildMain();
            BuildResults();
            s_pChestOpen = Menu<UIChestOpen>("ChestOpenMenu", false);
            // s_pChest3d is read here, so the chest model has to be built before BuildCanvas runs.
            s_pChestOpen.Chest3d = s_pChest3d;
            Btn(s_pChestOpen.gameObject, "Close", s_pChestOpen, "OnCloseClick");
            BuildShop();
            BuildSkills();
            BuildOptions();
            BuildItems();
            BuildHud();
            BuildPopups();
            BuildDebug();
        }

        static void BuildLogin()
        {
            s_pLogin = Menu<UILoginMenu>("LoginMenu", false);
            GameObject connecting = Go(s_pLogin.gameObject, "Connecting");
            Add<Text>(connecting, "Text").text = "connecting...";
            Set(s_pLogin, "ConnectingStuff", connecting);
            // the class buttons call GameManager (wired once it exists, in BuildGameManager)
            GameObject servers = Go(s_pLogin.gameObject, "Servers");
            // made (and so started) with the default button last: its Start marks the kept choice on every
            // button, which the other buttons' own Start (Refresh(false)) would otherwise clear again
            foreach (GameClient.Servers s in new[] { GameClient.Servers.Live, GameClient.Servers.Local })
            {
                // Each server button is named after its enum value, knows its server and its
                // Selected child, and calls its own OnServerButtonClick. Only Local is the
                // default.
                UIServerButton b = Add<UIServerButton>(servers, s.ToString());
                Set(b, "ServerType", s);
                Set(b, "SelectedByDefault", s == GameClient.Servers.Local);
                Set(b, "Selected", Go(b.gameObject, "Selected", false));
                Wire(b.gameObject.AddComponent<Button>(), b, "OnServerButtonClick");
            }
        }

        static void BuildMain()
        {
            // Reset so that the first room made below becomes the play button even when the scene
            // is built a second time; without it, an earlier build's button would stay.
            s_pPlayButton = null;
            s_pMain = Menu<UIMain>("MainMenu", false);
            GameObject m = s_pMain.gameObject;

            GameObject classes = Go(m, "ClassButtons");
            List<UIClassButton> buttons = new List<UIClassButton>();
            // Makes one button per class in Classes order, each with a Selected child and its own
            // OnClassButtonClick. The list becomes ClassButtons in that same order.
            foreach (Hero.HeroClasses c in Classes)
            {
                UIClassButton b = Add<UIClassButton>(classes, c.ToString());
                b.HeroClass = c;
                Set(b, "SelectedState", Go(b.gameObject, "Selected", false));
                Wire(b.gameObject.AddComponent<Button>(), b, "OnClassButtonClick");
                buttons.Add(b);
            }
            s_pMain.ClassButtons = buttons.ToArray();
            // The main menu's UIObject disables this whole row of class buttons while a panel is
            // shown.
            m.GetComponent<UIObject>().PartToBeDisabledOnPanelShown = classes;

            GameObject gold = Go(m, "GoldText");
            Anim(gold, "GoldBump", 0.3f);
            Set(s_pMain, "GoldText", gold.AddComponent<Text>());

            GameObject selection = Go(m, "GameSelection");
            Set(s_pMain, "GameSelection", selection);
            // a room button a gameplay: PlayButton (1v1, GameManager's) and the team and free-for-all ones
            foreach (var (name, gameplay) in new[] { ("PlayButton", GameManager.GameplayTypes.G1V1), ("Play3v3", GameManager.GameplayTypes.G3V3),
                                                     ("Play5v5", GameManager.GameplayTypes.G5V5), ("PlayBrawl", GameManager.GameplayTypes.Brawl) })
            {
                // Every room gets a Play request button and a Cancel leave button. Only the first,
                // PlayButton with G1V1, is kept in s_pPlayButton.
                UIGameRoomButton room = Add<UIGameRoomButton>(selection, name);
                Set(room, "GameplayType", gameplay);
                Set(room, "RequestButton", Add<Button>(room.gameObject, "Play"));
                Set(room, "LeaveButton", Add<Button>(room.gameObject, "Cancel", false));
                if (s_pPlayButton == null)
                    s_pPlayButton = room;
            }
            s_pMain.GoldFee = Go(selection, "GoldFee");
            s_pMain.GoldFeeText = Add<Text>(s_pMain.GoldFee, "GoldFeeText");

            GameObject locked = Go(m, "LockedChar", false);
            Set(s_pMain, "LockedChar", locked);
            Btn(locked, "Unlock", s_pMain, "OnUnlockClassClick");

            s_pPotionChoice = Go(m, "PotionChoice", false);
            string[] pots = { "PotXp", "PotHp", "PotPw" };
            string[] fields = { "PotSelection_Xp", "PotSelection_Hp", "PotSelection_Pw" };
            // pots and fields pair up by index, so PotSelection_Hp gets the PotHp slot. Ids come
            // from the shop table: PotXp 1, PotHp 2, PotPw 3, and a name missing from it would
            // give -1. The selected and unselected parents of each slot are given all three potion
            // names.
            for (int i = 0; i < pots.Length; i++)
            {
                UIPotionSlot slot = Add<UIPotionSlot>(s_pPotionChoice, pots[i]);
                slot.Id = PotionShopId(pots[i]);
                GameObject anim = Go(slot.gameObject, "anim");
                slot.SelectedParent = Children(anim, "selectedState", pots);
                slot.UnselectedParent = Children(anim, "unselectedState", pots);
                Wire(slot.gameObject.AddComponent<Button>(), slot, "TogglePotionSelection");
                Set(s_pMain, fields[i], slot);
            }
            Btn(s_pPotionChoice, "Confirm", s_pMain, "OnPotionsConfirm");

            GameObject potions = Go(m, "CurrencyPotions", false);
            Set(s_pMain, "CurrencyPotions", potions);
            // Makes one counter text per potion, and each name is also the UIMain field it fills.
            foreach (string f in new[] { "PotXpCounterText", "PotHpCounterText", "PotPwCounterText" })
                Set(s_pMain, f, Add<Text>(potions, f));

            Set(s_pMain, "RatingIcon", Children(m, "RatingIcon", Range("rk0", 1, 5)));
            // Reads the character selection's transform, so that object must exist before
            // BuildCanvas runs.
            Set(s_pMain, "CharsRotator", s_pCharaSelection.transform);
            s_pMain.NicknameInput = Add<InputField>(m, "NicknameInput");
            s_pMain.ChestsCounterBadge = Go(m, "ChestsCounterBadge", false);
            s_pMain.ChestsOwnedText = Add<Text>(s_pMain.ChestsCounterBadge, "ChestsOwnedText");
            s_pMain.BadgeNewShop = Go(m, "BadgeNewShop", false);

            GameObject sparkles = Go(m, "Sparkles");
            sparkles.AddComponent<ParticleSystem>();
            sparkles.AddComponent<UIDisableParticlesOnPanelOpen>();

            // Each pair is an object name and the UIMain method its button calls; for
            // ConfirmNickname the two are the same.
            foreach (var (name, method) in new[] { ("ConfirmNickname", "ConfirmNickname"), ("ChangeNick", "OnChangeNickClick"),
                                                   ("Shop", "OnShopClick"), ("ShopGold", "OnShopClickGold"), ("ShopPotions", "OnShopClickPotions"),
                                                   ("ShopOffers", "OnShopClickOffers"), ("Skills", "OnSkillsClick"), ("Items", "OnItemsClick"),
                                                   ("Options", "OnOptionsClick"), ("Achievements", "OnAchievementsClick"),
                                                   ("FreeChestButton", "OnFreeChestClick"), ("ChestButton", "OnSurpriseChestClick") })
                Btn(m, name, s_pMain, method);
        }

        static void BuildResults()
        {
            s_pResults = Menu<UIGameResults>("GameResultsMenu", false);
            GameObject r = s_pResults.gameObject;
            // Each result state is an object and a field of the same name.
            foreach (string s in new[] { "YouWin", "YouLose", "Draw", "Invalid", "YouWinOtherTeamLeft", "GoldReward", "LevelUpStuff" })
                Set(s_pResults, s, Go(r, s, false));
            foreach (string s in new[] { "LeaveButton", "CollectButton" })
            {
                Button b = Add<Button>(r, s);
                // Leave and Collect both call OnLeaveClick, so pressing either does the same
                // thing.
                Wire(b, s_pResults, "OnLeaveClick");
                Set(s_pResults, s, b.gameObject);
            }
            s_pResults.Ranks = Children(r, "Ranks", Range("rk0", 1, 5));
        }

        static void BuildShop()
        {
            s_pShop = Menu<UIShop>("ShopPanel", true);
            GameObject p = s_pShop.gameObject;
            Set(s_pShop, "m_Scroller", Add<ScrollRect>(p, "Scroller"));
            Btn(p, "Close", s_pShop, "OnCloseClick");

            s_pShop.FreeGoldButton = Add<UIFreeGoldButton>(p, "FreeGold");
            Wire(s_pShop.FreeGoldButton.gameObject.AddComponent<Button>(), s_pShop.FreeGoldButton, "OnFreeGoldClick");

            GameObject potions = Go(p, "Potions");
            GameObject gold = Go(p, "Gold");
            GameObject offers = Go(p, "Offers");
            s_pShop.offers = offers.transform;
            s_pShop.NoMoreOffers = Go(p, "NoMoreOffers", false);
            // Iterates a fresh ShopItems list and skips the warlock and sorcerer packs, so 11 of
            // the 13 rows appear.
            foreach (GameManager.ShopItemInfo info in ShopItems())
            {
                if (info.ProductName.EndsWith("_pack") && (info.ProductName.StartsWith("warlock") || info.ProductName.StartsWith("sorcerer")))
                    continue;
                // An item that is not in-app goes to Potions, an in-app item with gold goes to
                // Gold, and any other in-app item goes to Offers. PotXp lands in Potions,
                // gold_pack_02 (500 gold) in Gold and starter_pack (0 gold) in Offers, giving 3, 5
                // and 3 items.
                GameObject section = !info.IsInApp ? potions : info.GoldInAppAmount > 0 ? gold : offers;
                UIShopItem item = Add<UIShopItem>(section, info.ProductName);
                item.ID = info.ID;
                item.IconsGold = Go(item.gameObject, "IconsGold");
                // Makes an icon child named by the shop id, for example 10 for gold_pack_02.
                Go(item.IconsGold, "" + info.ID, false);
                Wire(item.gameObject.AddComponent<Button>(), item, "OnShopItemClick");
            }
        }

        static void BuildSkills()
        {
            s_pSkills = Menu<UISkills>("SkillsPanel", true);
            Btn(s_pSkills.gameObject, "Close", s_pSkills, "OnCloseClick");
            // Makes five skill items, SkillItem_01 to SkillItem_05; the same string names both the
            // object and the UISkills field.
            for (int i = 1; i <= 5; i++)
            {
                UISkillItem item = Add<UISkillItem>(s_pSkills.gameObject, "SkillItem_0" + i);
                item.UnlockedState = Go(item.gameObject, "UnlockedState");
                item.LockedState = Go(item.gameObject, "LockedState", false);
                item.LockedText = Add<Text>(item.LockedState, "LockedText");
                Set(s_pSkills, "SkillItem_0" + i, item);
            }
        }

        static void BuildOptions()
        {
            s_pOptions = Menu<UIOptions>("OptionsPanel", true);
            GameObject o = s_pOptions.gameObject;
            Btn(o, "Close", s_pOptions, "OnCloseClick");
            Btn(o, "SoundsToggle", s_pOptions, "OnSoundsToggleClick");
            Btn(o, "MusicsToggle", s_pOptions, "OnMusicsToggleClick");
            GameObject keybinds = Go(o, "Keybinds");
            // Makes one button per KeybindsTypes value, each calling UIMain's OnKeybindsSelected
            // with the value as an int. These buttons, like ResetData, target s_pMain, which
            // BuildMain must already have set.
            foreach (UIMain.KeybindsTypes k in System.Enum.GetValues(typeof(UIMain.KeybindsTypes)))
                Btn(keybinds, k.ToString(), s_pMain, "OnKeybindsSelected", (int)k);
            Btn(o, "ResetData", s_pMain, "OnResetDataClick");
        }

        static void BuildItems()
        {
            s_pItems = Menu<UIItems>("ItemsPanel", true);
            GameObject p = s_pItems.gameObject;
            Btn(p, "Close", s_pItems, "OnCloseClick");
            Btn(p, "LeftArrow", s_pItems, "OnLeftArrowClick");
            Btn(p, "RightArrow", s_pItems, "OnRightArrowClick");
            s_pItems.EquippedSlots = Go(p, "EquippedSlots").transform;
            s_pItems.Slots = Go(p, "Slots").transform;
            // Makes three equipped slots and eight inventory slots; the names start again at
            // Slot_0 under each parent.
            for (int i = 0; i < 3; i++)
                Add<UIItemSlot>(s_pItems.EquippedSlots, "Slot_" + i);
            for (int i = 0; i < 8; i++)
                Add<UIItemSlot>(s_pItems.Slots, "Slot_" + i);
        }

        static void BuildHud()
        {
            s_pHud = Add<UIGameHUD>(s_pCanvas, "HUD", false);
            GameObject h = s_pHud.gameObject;
            Btn(h, "Leave", s_pHud, "LeaveMatchClick");
            Btn(h, "ChatToggle", s_pHud, "OnChatToggle");
            s_pHud.ChatsGroup = Go(h, "ChatsGroup");
            // Makes one chat button per balloon, each passing its index to OnChatPress.
            for (int i = 0; i < CHAT_BALLOONS; i++)
                Btn(s_pHud.ChatsGroup, "Chat_" + i, s_pHud, "OnChatPress", i);
            s_pHud.Notice = Go(h, "Notice");
            s_pHud.NoticeText = Add<Text>(s_pHud.Notice, "NoticeText");

            GameObject target = Go(h, "TargetObject");
            Set(s_pHud, "TargetObject", target);
            Set(s_pHud, "TargetNameText", Add<Text>(target, "TargetNameText"));
            Set(s_pHud, "TargetHpBar", Add<Image>(target, "TargetHpBar"));
            s_pHud.FriendlyBg = Go(target, "FriendlyBg", false);
            s_pHud.EnemyBg = Go(target, "EnemyBg", false);
            Btn(target, "Close", s_pHud, "HideTargetClick");

            GameObject damage = Go(h, "DamageEffect", false);
            damage.AddComponent<DeactivateAfter>();
            Set(s_pHud, "DamageEffect", damage);
            // Makes six status effect children, named after the crowd control states.
            s_pHud.statusEffects = Children(h, "statusEffects", new[] { "silenced", "rooted", "polymorph", "feared", "stunned", "frozen" }, false);

            s_pHud.ScoreCounterPlayer = ScoreCounter(h, "ScoreCounterPlayer");
            s_pHud.ScoreCounterEnemy = ScoreCounter(h, "ScoreCounterEnemy");
            // The player label is made with true, while the four ally and nine enemy labels below
            // are made with false.
            s_pHud.PlayerLabel = Label(h, "PlayerLabel", true);
            List<UIUserInfoLabel> allies = new List<UIUserInfoLabel>();
            List<UIUserInfoLabel> enemies = new List<UIUserInfoLabel>();
            for (int i = 0; i < 4; i++)
                allies.Add(Label(h, "AllyLabel_" + i, false));
            for (int i = 0; i < 9; i++)
                enemies.Add(Label(h, "EnemyLabel_" + i, false));
            s_pHud.AllyLabels = allies.ToArray();
            s_pHud.EnemyLabels = enemies.ToArray();

            GameObject slots = Go(h, "SkillSlots");
            // Makes six skill slots, SkillSlot_1 to SkillSlot_6, and only the sixth passes false
            // to Add. Each slot has one border child per SkillSlotBorderTypes name, a click
            // animation, a LockedState child and a Button that calls its OnSkillSlotClick.
            for (int i = 1; i <= 6; i++)
            {
                UISkillSlot slot = Add<UISkillSlot>(slots, "SkillSlot_" + i, i <= 5);
                Set(slot, "SkillSlotBorderTypes", Children(slot.gameObject, "Border", Names<Skill.SkillSlotBorderTypes>(), false));
                Set(slot, "Anim", Anim(Go(slot.gameObject, "Anim"), "SkillSlotClick", 0.2f));
                Set(slot, "LockedState", Go(slot.gameObject, "LockedState", false));
                Wire(slot.gameObject.AddComponent<Button>(), slot, "OnSkillSlotClick");
                Set(s_pHud, "SkillSlot_" + i, slot);
            }
        }

        /// <summary>
        /// Makes four points, each a Point_n object whose pair of fields takes the English number.
        /// For i 0, Point_1 goes into OneParent and its Scored child into One.
        /// </summary>
        static UIScoreCounter ScoreCounter(GameObject parent, string name)
        {
            UIScoreCounter c = Add<UIScoreCounter>(parent, name);
            string[] n = { "One", "Two", "Three", "Four" };
            for (int i = 0; i < n.Length; i++)
            {
                GameObject slot = Go(c.gameObject, "Point_" + (i + 1));
                Set(c, n[i] + "Parent", slot);
                Set(c, n[i], Go(slot, "Scored", false));
            }
            return c;
        }

        /// <summary>
        /// Passes the active flag through and gives the label one rank child named default.
        /// </summary>
        static UIUserInfoLabel Label(GameObject parent, string name, bool active)
        {
            UIUserInfoLabel l = Add<UIUserInfoLabel>(parent, name, active);
            l.Ranks = Children(l.gameObject, "Ranks", new[] { "default" }, false);
            return l;
        }

        static void BuildPopups()
        {
            s_pRespawn = Popup<UIRespawnMenu>("RespawnMenu");
            // Stores what Btn returns in the field named after the button itself, RespawnButton or
            // LeaveButton.
            foreach (var (name, method) in new[] { ("RespawnButton", "OnRespawnClick"), ("LeaveButton", "OnLeaveClick") })
                Set(s_pRespawn, name, Btn(s_pRespawn.gameObject, name, s_pRespawn, method));

            s_pInapp = Popup<UIInappFeedback>("InappFeedback");
            Btn(s_pInapp.gameObject, "Close", s_pInapp, "OnCloseClick");

            s_pUnlocked = Popup<UIUnlocked>("Unlocked");
            s_pUnlocked.UnlockedPotions = Go(s_pUnlocked.gameObject, "UnlockedPotions", false);
            s_pUnlocked.UnlockedSkills = Go(s_pUnlocked.gameObject, "UnlockedSkills", false);
            // the skill announcement's parts: SetupGeneric fills them as it turns UnlockedSkills on
            s_pUnlocked.Icon = Add<Image>(s_pUnlocked.UnlockedSkills, "Icon");
            s_pUnlocked.TitleText = Add<Text>(s_pUnlocked.UnlockedSkills, "TitleText");
            s_pUnlocked.DescText = Add<Text>(s_pUnlocked.UnlockedSkills, "DescText");
            Btn(s_pUnlocked.gameObject, "Close", s_pUnlocked, "OnCloseClick");
            Btn(s_pUnlocked.gameObject, "Dismiss", s_pUnlocked, "OnDismissClick");

            s_pChestPopup = Popup<UISurpriseChest>("SurpriseChest");
            // Keeps the paid and free chest buttons as objects, taken from what Btn returns.
            s_pChestPopup.ChestPay = Btn(s_pChestPopup.gameObject, "ChestPay", s_pChestPopup, "OnPayChestClick").gameObject;
            s_pChestPopup.ChestFree = Btn(s_pChestPopup.gameObject, "ChestFree", s_pChestPopup, "OnFREEChestClick").gameObject;
            Btn(s_pChestPopup.gameObject, "Close", s_pChestPopup, "OnCloseClick");

            // Only DeactivateAfter is added here; the waiting popup's Button, wheel and text come
            // in BuildGameManager.
            s_pWaiting = Go(s_pCanvas, "WaitingPopup", false);
            s_pWaiting.AddComponent<DeactivateAfter>();
            s_pReject = Go(s_pCanvas, "ClientRejectMenu", false);
            Add<Text>(s_pReject, "Text").text = "Client is outdated! update it!";
            s_pBanned = Go(s_pCanvas, "ClientBannedMenu", false);
            Add<Text>(s_pBanned, "Text").text = "You are banned.";
            s_pGoldFeedback = Add<UIGoldFeedback>(s_pCanvas, "GoldFeedback");
        }

        static void BuildDebug()
        {
            // Makes ten class slots, each with one child per class name. The Disconnect button is
            // left without a listener, which BuildGameManager adds.
            UIDebug d = s_pDebug = Add<UIDebug>(s_pCanvas, "Debug");
            d.IconSlots = Go(d.gameObject, "IconSlots").transform;
            for (int i = 0; i < 10; i++)
                Children(d.IconSlots.gameObject, "ClassSlot_" + i, ClassNames(), false);
            GameObject buttons = Go(d.gameObject, "Buttons", false);
            Set(d, "Buttons", buttons);
            d.DisconnectButton = Add<Button>(buttons, "Disconnect");
            Btn(buttons, "ToggleAudio", d, "ToggleAudio");
        }

        /// <summary>
        /// Yields the class names in Classes order, lazily, each time the sequence is enumerated.
        /// </summary>
        static IEnumerable<string> ClassNames()
        {
            foreach (Hero.HeroClasses c in Classes)
                yield return c.ToString();
        }
    }
}

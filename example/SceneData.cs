/*
 * Turns the skill, class, item and shop tables into the lists GameManager holds, and gives
 * GameManager its references to objects the other builders made. Each class takes five consecutive
 * rows of s_kSkills by its own position in s_kClasses, so the orders of the two tables are bound
 * together. The shop table feeds two things: ShopItems, which BuildShop and BuildGameManager each
 * call for a list of their own, and PotionShopId, which gives the potion slots their ids.
 * BuildGameManager reads the static fields that the canvas, world and camera builders fill, so it
 * has to run after them. It is also where the buttons that call GameManager get their listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using S = Skill.SkillTypes;
using E = Skill.SkillElements;
using B = Skill.SkillSlotBorderTypes;

namespace WowExample
{
    // The data the scene holds (GameManager's lists) and GameManager's own references.
    public static partial class Scene
    {
        // skill, name, element, border, cast time (0: instant), mana, cooldown, range, flags
        // (flags: s cast on self, f friendly targets too, a area, c circle skillshot, o area at the caster, t auto-targets enemies)
        static readonly (S, string, E, B, float, int, float, float, string)[] s_kSkills =
        {
            (S.FIREBOLT, "Firebolt", E.Fire, B.Damage, 1.5f, 1, 0, 20, "t"),
            (S.FLAME_BLAST, "Flame Blast", E.Fire, B.Control, 0, 2, 8, 20, "t"),
            (S.THUNDERBOLT, "Thunderbolt", E.Nature, B.Damage, 0, 2, 6, 20, "t"),
            (S.BLAZING_SPEED, "Blazing Speed", E.Fire, B.Support, 0, 1, 12, 0, "s"),
            (S.ENTANGLING_ROOTS, "Entangling Roots", E.Nature, B.Control, 0, 2, 10, 20, "t"),
            (S.FROSTBOLT, "Frostbolt", E.Frost, B.Damage, 1.5f, 1, 0, 20, "t"),
            (S.ICE_LANCE, "Ice Lance", E.Frost, B.Damage, 0, 1, 3, 20, "t"),
            (S.RING_OF_FROST, "Ring of Frost", E.Frost, B.Control, 0, 3, 15, 15, "ac"),
            (S.POLYMORPH, "Polymorph", E.Arcane, B.Control, 1.5f, 2, 10, 20, "t"),
            (S.ICE_BARRIER, "Ice Barrier", E.Frost, B.Support, 0, 2, 15, 0, "s"),
            (S.BOLT_OF_LIGHT, "Bolt of Light", E.Holy, B.Damage, 1.5f, 1, 0, 20, "ft"),
            (S.SHADOWBOLT, "Shadowbolt", E.Shadow, B.Damage, 1.5f, 1, 0, 20, "t"),
            (S.MANA_DRAIN, "Mana Drain", E.Shadow, B.Control, 0, 1, 8, 20, "t"),
            (S.HEAL, "Heal", E.Holy, B.Support, 2f, 2, 0, 20, "sf"),
            (S.HOLY_SHIELD, "Holy Shield", E.Holy, B.Support, 0, 2, 15, 0, "s"),
            (S.CHAOS_BOLT, "Chaos Bolt", E.Shadow, B.Damage, 2f, 2, 0, 20, "t"),
            (S.IMMOLATE, "Immolate", E.Fire, B.Damage, 0, 2, 6, 20, "t"),
            (S.INCINERATE, "Incinerate", E.Fire, B.Damage, 0, 2, 8, 20, "t"),
            (S.DRAIN_LIFE, "Drain Life", E.Shadow, B.Damage, 0, 2, 8, 20, "t"),
            (S.FEAR, "Fear", E.Shadow, B.Control, 1.5f, 2, 12, 20, "t"),
            (S.MAGIC_MISSILE, "Magic Missile", E.Arcane, B.Damage, 1f, 1, 0, 20, "t"),
            (S.ARCANE_BLAST, "Arcane Blast", E.Arcane, B.Damage, 0, 1, 2, 20, "t"),
            (S.UNSTABLE_CHARGE, "Unstable Charge", E.Arcane, B.Damage, 0, 3, 8, 15, "ac"),
            (S.MAGIC_BARRIER, "Magic Barrier", E.Arcane, B.Support, 0, 2, 15, 0, "s"),
            (S.INVISIBILITY, "Invisibility", E.Arcane, B.Support, 0, 2, 15, 0, "s"),
            (S.FREEZE, "Freeze", E.Frost, B.Control, 0, 0, 0, 20, ""),
            (S.FROST_NOVA, "Frost Nova", E.Frost, B.Control, 0, 2, 10, 0, "ao"),
            (S.FLASH_OF_LIGHT, "Flash of Light", E.Holy, B.Support, 0, 1, 4, 20, "ft"),
            (S.MIND_ROT, "Mind Rot", E.Shadow, B.Control, 0, 1, 0, 20, "t"),
            (S.SILENCE, "Silence", E.Shadow, B.Control, 0, 1, 0, 20, "t"),
            (S.TELEPORT, "Teleport", E.Arcane, B.Support, 0, 1, 0, 0, "s"),
            (S.TOTEM, "Totem", E.Nature, B.Support, 0, 1, 0, 0, "s"),
            (S.BONUS_SPEED, "Speed", E.None, B.Support, 0, 0, 0, 0, ""),
            (S.BONUS_POWER, "Power", E.None, B.Support, 0, 0, 0, 0, ""),
            (S.BONUS_LIFE, "Life", E.None, B.Support, 0, 0, 0, 0, ""),
        };

        /// <summary>
        /// Builds one Skill per row, in table order. The cast type, the cooldown flag and the
        /// description texts come from the numbers, and each flag letter is tested on its own, so
        /// their order in the string does not matter. Heal (cast 2, mana 2, cooldown 0, "sf")
        /// becomes a Cast skill on self and friendly targets, with desc "Heal: 2 sec cast, 2 mana"
        /// and bottom "no cooldown". Both ranges take the row's range, and every skill gets the
        /// same area radius and projectile speed.
        /// </summary>
        static List<Skill> Skills()
        {
            List<Skill> list = new List<Skill>();
            foreach (var (type, name, element, border, cast, mana, cooldown, range, flags) in s_kSkills)
            {
                // Only 'c' or 'o' sets a skillshot, and 'c' is tested first: Ring of Frost ("ac")
                // is a Circle and Frost Nova ("ao") is CastOrigin. An instant skill not cast on
                // self rotates at once, so Ice Lance does and Blazing Speed ("s") does not. Only
                // Ice Barrier and Blazing Speed are castable in crowd control.
                list.Add(new Skill
                {
                    SkillType = type, SkillName = name, SkillElement = element, SkillSlotBorderType = border,
                    SkillCastType = cast > 0 ? Skill.SkillCastTypes.Cast : Skill.SkillCastTypes.INSTANT,
                    SkillManaCost = mana, HasCooldown = cooldown > 0, SkillRange = range, SkillRangeForSkillshot = range,
                    SkillRangeAOE = 3f, SkillProjectileSpeed = 15f,
                    CastOnSelf = flags.Contains('s'), CastOnFriendlyTargets = flags.Contains('f'), IsAOE = flags.Contains('a'),
                    AutoTargetEnemyTargets = flags.Contains('t'),
                    SkillshotType = flags.Contains('c') ? Skill.SkillShotTypes.Circle : flags.Contains('o') ? Skill.SkillShotTypes.CastOrigin : Skill.SkillShotTypes.NONE,
                    CastableInCC = type == S.ICE_BARRIER || type == S.BLAZING_SPEED,
                    RotatesTowardsTargetImmediately = cast <= 0 && !flags.Contains('s'),
                    SkillIcon = Icon(name), SkillDesc = name + ": " + (cast > 0 ? cast + " sec cast" : "instant") + ", " + mana + " mana",
                    SkillDescBottom = cooldown > 0 ? cooldown + " sec cooldown" : "no cooldown",
                });
            }
            return list;
        }

        /// <summary>
        /// A class's position here picks its skills: index i takes rows i*5 to i*5+4 of s_kSkills.
        /// Shaman (i 0) gets Firebolt to Entangling Roots, and Sorcerer (i 4) gets rows 20 to 24,
        /// Magic Missile to Invisibility. With five classes only the first 25 skill rows fill a
        /// class slot; Freeze and the rows after it fill none.
        /// </summary>
        static readonly (Hero.HeroClasses, string, string)[] s_kClasses =
        {
            (Hero.HeroClasses.SHAMAN, "Shaman", "Fire and lightning: the damager."),
            (Hero.HeroClasses.WIZARD, "Wizard", "Frost and tricks: crowd control."),
            (Hero.HeroClasses.PRIEST, "Priest", "Light and shadow: the healer."),
            (Hero.HeroClasses.WARLOCK, "Warlock", "Fire and fear: control and damage."),
            (Hero.HeroClasses.SORCERER, "Sorcerer", "Arcane power: damage and defence."),
        };

        /// <summary>
        /// One ClassData per class row. Each gets a model looked up by class, an icon and an
        /// animator controller named after the class, and both particle joints set to the hands.
        /// </summary>
        static List<ClassData> ClassDatas()
        {
            List<ClassData> list = new List<ClassData>();
            // Counts rows in step with the loop, so reordering or inserting a class changes which
            // skills every later class gets.
            int i = 0;
            foreach (var (c, name, desc) in s_kClasses)
            {
                list.Add(new ClassData
                {
                    Class = c, ClassName = name, ClassDesc = desc, ClassModel = ClassModels[c], ClassIcon = Icon(name),
                    RightParticlesJointName = "Hand_R", LeftParticlesJointName = "Hand_L",
                    ClassAnimatorController = new RuntimeAnimatorController { name = name },
                    Skill_01 = s_kSkills[i * 5].Item1, Skill_02 = s_kSkills[i * 5 + 1].Item1, Skill_03 = s_kSkills[i * 5 + 2].Item1,
                    Skill_04 = s_kSkills[i * 5 + 3].Item1, Skill_05 = s_kSkills[i * 5 + 4].Item1,
                });
                i++;
            }
            return list;
        }

        /// <summary>
        /// Five items. Each ID is prefixed with item_, so wand becomes item_wand, and each icon
        /// takes the bare name.
        /// </summary>
        static List<ItemInfo> Items()
        {
            List<ItemInfo> list = new List<ItemInfo>();
            foreach (string s in new[] { "wand", "robe", "hat", "boots", "amulet" })
                list.Add(new ItemInfo { name = s, ID = "item_" + s, Icon = Icon(s) });
            return list;
        }

        // id, product, title, in-app, price shown, gold cost, gold in the pack
        static readonly (int, string, string, bool, string, int, int)[] s_kShop =
        {
            (1, "PotXp", "Potion of Growth", false, "", 50, 0),
            (2, "PotHp", "Potion of Life", false, "", 50, 0),
            (3, "PotPw", "Potion of Power", false, "", 50, 0),
            (10, "gold_pack_02", "Handful of Gold", true, "$0.99", 0, 500),
            (11, "gold_pack_03", "Pouch of Gold", true, "$1.99", 0, 1500),
            (12, "gold_pack_04", "Bag of Gold", true, "$4.99", 0, 3500),
            (13, "gold_pack_05", "Chest of Gold", true, "$9.99", 0, 8000),
            (14, "gold_pack_06", "Vault of Gold", true, "$19.99", 0, 20000),
            (20, "starter_pack", "Starter Pack", true, "$2.99", 0, 0),
            (21, "potions_pack", "Potions Pack", true, "$3.99", 0, 0),
            (22, "surprise_chest", "Surprise Chest", true, "$0.99", 0, 0),
            (30, "warlock_pack", "Warlock", true, "$2.99", 0, 0),
            (31, "sorcerer_pack", "Sorcerer", true, "$2.99", 0, 0),
        };

        /// <summary>
        /// Returns a fresh list on every call, one ShopItemInfo per shop row in table order, with
        /// the icon named after the product. BuildShop and BuildGameManager therefore do not share
        /// instances.
        /// </summary>
        static List<GameManager.ShopItemInfo> ShopItems()
        {
            List<GameManager.ShopItemInfo> list = new List<GameManager.ShopItemInfo>();
            foreach (var (id, product, title, inApp, price, cost, gold) in s_kShop)
                list.Add(new GameManager.ShopItemInfo { ID = id, ProductName = product, name = title, IsInApp = inApp,
                    ProductFakePrice = price, GoldCost = cost, GoldInAppAmount = gold, Icon = Icon(product) });
            return list;
        }

        /// <summary>
        /// Returns the id of the first row whose product name matches exactly, or -1 when none
        /// does: PotHp gives 2, and an unknown name gives -1. The potion slots in BuildMain take
        /// their ids from here.
        /// </summary>
        static int PotionShopId(string strProduct)
        {
            foreach (var row in s_kShop)
            {
                if (row.Item2 == strProduct)
                    return row.Item1;
            }
            return -1;
        }

        /// <summary>
        /// Makes a new Sprite from the name on each call. Nothing is cached, so two calls with the
        /// same name give two objects.
        /// </summary>
        static Sprite Icon(string name)
        {
            return new Sprite(name);
        }

        /// <summary>
        /// Adds GameManager and the two store components to go, then fills GameManager from the
        /// static fields the other builders set. The canvas, world, stage, cameras and menus must
        /// already exist, or the Find and .transform reads below fail on null.
        /// </summary>
        static void BuildGameManager(GameObject go)
        {
            GameManager gm = go.AddComponent<GameManager>();
            go.AddComponent<WowGooglePlay>();
            go.AddComponent<WoW_InAppManager>();

            gm.ThePlayer = s_pPlayer;
            gm.mainCam = s_pIngameCamera.GetComponent<Camera>();
            gm.uiCamera = s_pCanvas.transform.Find("UICamera").GetComponent<Camera>();
            gm.GooglePlayServices = go.GetComponent<WowGooglePlay>();
            gm.GameCam = s_pGameCamera;
            gm.GameHUD = s_pHud;
            gm.RespawnUI = s_pRespawn;
            gm.InappFeedbackUI = s_pInapp;
            gm.UnlockedUI = s_pUnlocked;
            gm.ChestUI = s_pChestPopup;
            gm.LoginMenu = s_pLogin;
            gm.GameResultsMenu = s_pResults;
            gm.MainMenu = s_pMain;
            gm.ChestOpenMenu = s_pChestOpen;
            gm.ShopPanel = s_pShop;
            gm.SkillsPanel = s_pSkills;
            gm.OptionsPanel = s_pOptions;
            gm.ItemsPanel = s_pItems;
            gm.PlayerBarImageSprite = Icon("PlayerBar");
            gm.FriendlyBarImageSprite = Icon("FriendlyBar");
            gm.EnemyBarImageSprite = Icon("EnemyBar");
            // These references are given through Set by field name rather than assigned directly.
            // Marker, MarkerCross and TargetMarker are looked up under the world object, and
            // Enviroment under the stage.
            Set(gm, "Stage", s_pStage);
            Set(gm, "HeroPrefab", HeroPrefab);
            Set(gm, "Marker", s_pWorld.transform.Find("Marker").gameObject);
            Set(gm, "MarkerCross", s_pWorld.transform.Find("MarkerCross").gameObject);
            Set(gm, "TargetMarker", s_pWorld.transform.Find("TargetMarker").gameObject);
            Set(gm, "Enviroment", s_pStage.transform.Find("Enviroment").gameObject);
            gm.Skillshot_Circle_Ok = s_pWorld.transform.Find("Skillshot_Circle_Ok").gameObject;
            gm.Skillshot_Circle_TooFar = s_pWorld.transform.Find("Skillshot_Circle_TooFar").gameObject;
            gm.Skillshot_Directional = s_pWorld.transform.Find("Skillshot_Directional").gameObject;
            gm.CastParticlesPrefab = CastParticlesPrefab;
            // The layer fields are bit masks, where layer n is the bit 1 << n. GroundLayer and
            // InputsMask2 hold the ground bit alone, InputsMask holds the ground and hero bits
            // together, and ObjectsLayer's 1 equals 1 << 0.
            gm.GroundLayer = gm.InputsMask2 = 1 << GROUND_LAYER;
            gm.HeroLayer = 1 << HERO_LAYER;
            gm.ObjectsLayer = 1;
            gm.InputsMask = (1 << GROUND_LAYER) | (1 << HERO_LAYER);
            // SkillsList keeps s_kSkills order, the same order ClassDatas indexes into.
            gm.SkillsList = Skills();
            gm.ClassDataList = ClassDatas();
            gm.ItemsList = Items();
            gm.ShopItemsInfos = ShopItems().ToArray();
            gm.ClientRejectMenu = s_pReject;
            gm.ClientBannedMenu = s_pBanned;
            // The banned text lives under s_pBanned, which BuildPopups makes.
            gm.UserIdBannedText = Add<Text>(s_pBanned, "UserId");
            Set(gm, "OffgameCamera", s_pOffgameCamera);
            Set(gm, "OffgameEnv", s_pOffgameEnv);
            Set(gm, "IngameCamera", s_pIngameCamera);
            gm.CharaSelection = s_pCharaSelection.transform;
            gm.GoldFeedback = s_pGoldFeedback;
            Set(gm, "WaitingPopup", s_pWaiting);
            Set(gm, "WaitingPopupWheel", Go(s_pWaiting, "Wheel"));
            Set(gm, "WaitingPopupText", Add<Text>(s_pWaiting, "Text"));
            // The waiting popup gets its Button here rather than in BuildPopups, since its
            // listener is on GameManager, which exists only from this method on.
            Wire(s_pWaiting.AddComponent<Button>(), gm, "OnWaitingPopupClick");
            gm.PotionChoice = s_pPotionChoice;
            gm.PlayButton = s_pPlayButton;

            // Wires the login class buttons. Each pair names a button under LoginMenu and the
            // GameManager method it calls: Shaman calls OnFiremageClick and Wizard calls
            // OnFrostWizardClick.
            GameObject login = s_pLogin.gameObject;
            foreach (var (name, method) in new[] { ("Shaman", "OnFiremageClick"), ("Wizard", "OnFrostWizardClick"), ("Priest", "OnPriestClick"),
                                                   ("Warlock", "OnWarlockClick"), ("Sorcerer", "OnSorcererClick") })
                Btn(login, name, gm, method);
                        // The disconnect button that BuildDebug made has no listener until this
                        // line.
                        Wire(s_pDebug.DisconnectButton, gm, "Disconnect");
            Btn(s_pDebug.gameObject, "ToggleDebugText", gm, "DisableDebugText");
            // EffectsManager gets its own copy of the Effects list, so later changes to either
            // list do not show in the other.
            Set(go.AddComponent<EffectsManager>(), "Effects", new List<Effect>(Effects));
        }
    }
}

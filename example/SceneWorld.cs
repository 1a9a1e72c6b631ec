/*
 * Builds the scene's 3D side from code and keeps the results in the static fields of Scene.
 * BuildPrefabs makes the class models, the cast particles, a template hero and one prefab per
 * s_kEffects row. BuildAudio fills a GameAudioManager. BuildWorld makes the player hero, the
 * cameras, the menu environment, the map and the markers. Both the template hero and the player
 * come from BuildHero, so they share one child layout. LoadMapClips parents its object under
 * s_pMap, so it needs BuildWorld to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WowExample
{
    // The 3D part of the scene: prefabs (hero, class models, effects), audio, the map, cameras, markers.
    public static partial class Scene
    {
        static GameObject HeroPrefab;
        static GameObject CastParticlesPrefab;
        /// <summary>
        /// Keyed by class, and the indexer overwrites, so a repeated BuildPrefabs replaces the
        /// models. Effects is only appended to, so a repeated call would add the whole table a
        /// second time.
        /// </summary>
        static readonly Dictionary<Hero.HeroClasses, GameObject> ClassModels = new Dictionary<Hero.HeroClasses, GameObject>();
        /// <summary>
        /// Rows are appended in s_kEffects order, so an index into the table matches the same index
        /// here.
        /// </summary>
        static readonly List<Effect> Effects = new List<Effect>();

        /// <summary>
        /// Set by BuildWorld; s_pMap is also the parent that LoadMapClips uses.
        /// </summary>
        static GameObject s_pWorld;
        static GameObject s_pStage;
        static GameObject s_pMap;
        static Hero s_pPlayer;
        static GameObject s_pOffgameEnv;
        static GameObject s_pCharaSelection;
        static GameObject s_pIngameCamera;
        static GameObject s_pOffgameCamera;
        static GameCamera s_pGameCamera;
        static GameObject s_pChest3d;

        /// <summary>
        /// This list drives both the prefab models (SHAMAN_Model and so on) and the menu models
        /// (SHAMAN_Offgame and so on), so a class left out here gets neither.
        /// </summary>
        static readonly Hero.HeroClasses[] Classes =
        {
            Hero.HeroClasses.SHAMAN, Hero.HeroClasses.WIZARD, Hero.HeroClasses.PRIEST, Hero.HeroClasses.WARLOCK, Hero.HeroClasses.SORCERER,
        };

        // name, cached, lifetime, kind (proj: homing projectile, aoe: area checked once, ring: lasting trigger area,
        // text: two TextMeshes, chat: balloons, bonus: a Bonus to walk over, thunder/incinerate: their movers, else plain)
        static readonly (string, bool, float, string)[] s_kEffects =
        {
            ("Firebolt", false, 10f, "proj"), ("Frostbolt", false, 10f, "proj"), ("IceLance", false, 10f, "proj"),
            ("BoltOfLight", false, 10f, "proj"), ("Shadowbolt", false, 10f, "proj"), ("ChaosBolt", false, 10f, "proj"),
            ("MagicMissile", false, 10f, "proj"),
            ("FrostNova", false, 2f, "aoe"), ("UnstableCharge", false, 2f, "aoe"), ("RingOfFrost", false, 6f, "ring"),
            ("Thunderbolt", true, 1f, "thunder"), ("Incinerate", true, 1.5f, "incinerate"),
            ("DamageText", true, 1.2f, "text"), ("CriticalText", true, 1.2f, "text"), ("HealText", true, 1.2f, "text"),
            ("AbsorbText", true, 1.2f, "text"), ("ChatBaloon", false, 3f, "chat"),
            ("MagicBarrier", false, 60f, ""), ("IceBarrier", false, 60f, ""), ("HolyShield", false, 60f, ""),
            ("FireboltImpact", true, 1.5f, ""), ("FrostboltImpact", true, 1.5f, ""), ("IceLanceImpact", true, 1.5f, ""),
            ("ShadowboltImpact", true, 1.5f, ""), ("ChaosBoltImpact", true, 1.5f, ""), ("MagicMissileImpact", true, 1.5f, ""),
            ("ThunderboltImpact", true, 1.5f, ""), ("FireBlastImpact", true, 1.5f, ""), ("FlashOfLight", true, 1.5f, ""),
            ("ArcaneBlast", true, 1.5f, ""), ("Invisibility", true, 1.5f, ""), ("Heal", false, 2f, ""),
            ("ManaDrain", false, 2f, ""), ("DrainLife", false, 2f, ""), ("MindRot", false, 2f, ""), ("Immolate", false, 4f, ""),
            ("BonusSPEED", false, 120f, "bonus"), ("BonusPOWER", false, 120f, "bonus"), ("BonusLIFE", false, 120f, "bonus"),
        };

        /// <summary>
        /// Passed to Range as 0 and CHAT_BALLOONS - 1, that is 0 and 3, to name the ChatBaloon_
        /// children.
        /// </summary>
        const int CHAT_BALLOONS = 4;
        // layers: clicks reach the ground and heroes only (GameManager's input masks), not bonuses or effects
        const int GROUND_LAYER = 8, HERO_LAYER = 9;

        /// <summary>
        /// Builds the reusable templates under Prefabs. The last loop turns each s_kEffects row
        /// into an Effect: ("Firebolt", false, 10f, "proj") becomes a SpellProjectile prefab with
        /// IsCached false and Lifetime 10.
        /// </summary>
        static void BuildPrefabs()
        {
            CastParticlesPrefab = Go(Prefabs, "CastParticles");
            // One ParticleSystem child per SkillElements name, so a new element adds a child here.
            foreach (string e in Names<Skill.SkillElements>())
                Add<ParticleSystem>(CastParticlesPrefab, e);

            foreach (Hero.HeroClasses c in Classes)
            {
                // Concatenating the enum gives its name, so WIZARD becomes WIZARD_Model.
                GameObject model = Go(Prefabs, c + "_Model");
                model.AddComponent<Animator>();
                Add<SkinnedMeshRenderer>(model, "Body");
                // The hands sit under Rig, not directly under the model.
                GameObject rig = Go(model, "Rig");
                Go(rig, "Hand_R");
                Go(rig, "Hand_L");
                ClassModels[c] = model;
            }

            HeroPrefab = BuildHero(Prefabs.transform, "Hero").gameObject;

            foreach (var (name, cached, life, kind) in s_kEffects)
                Effects.Add(new Effect { EffectPrefab = BuildEffect(name, kind), IsCached = cached, Lifetime = life });
        }

        /// <summary>
        /// The kind string chooses the components. An empty or unmatched kind falls through every
        /// branch and returns a bare object. proj and ring get trigger spheres of radius 0.3 and
        /// 3.0, aoe gets SpellAOE with no collider of its own, and bonus gets the 1.0 trigger that
        /// Bonus.OnTriggerEnter relies on.
        /// </summary>
        static GameObject BuildEffect(string name, string kind)
        {
            GameObject go = Go(Prefabs, name);
            if (kind == "proj")
            {
                go.AddComponent<SpellProjectile>();
                Trigger(go, 0.3f);
            }
            else if (kind == "aoe")
            {
                go.AddComponent<SpellAOE>();
            }
            else if (kind == "ring")
            {
                go.AddComponent<SpellAOE>();
                Trigger(go, 3.0f);
                // Only ring adds the anim/EnemyFire child.
                GameObject anim = Go(go, "anim");
                Go(anim, "EnemyFire", false);
            }
            else if (kind == "thunder")
            {
                go.AddComponent<Thunderbolt>();
            }
            else if (kind == "incinerate")
            {
                go.AddComponent<Incinerate>();
            }
            else if (kind == "text")
            {
                go.AddComponent<BillboardObject>();
                Add<TextMesh>(go, "Text");
                Add<TextMesh>(go, "Shadow");
            }
            else if (kind == "bonus")
            {
                go.AddComponent<Bonus>();
                Trigger(go, 1.0f);
            }
            else if (kind == "chat")
            {
                // Chat balloons get no component of their own, only the numbered children under
                // ChatBaloons.
                Children(go, "ChatBaloons", Range("ChatBaloon_", 0, CHAT_BALLOONS - 1), false);
            }
            return go;
        }

        /// <summary>
        /// A trigger sphere raises OnTriggerEnter instead of blocking movement. Every caller shown
        /// ignores the returned collider.
        /// </summary>
        static SphereCollider Trigger(GameObject go, float fRadius)
        {
            SphereCollider c = go.AddComponent<SphereCollider>();
            c.radius = fRadius;
            c.isTrigger = true;
            return c;
        }

        // The hero: what Hero and UIHeroBar reach (container, colliders, bars, statuses, markers, grave...).
        static Hero BuildHero(Transform parent, string name)
        {
            GameObject go = Go(parent, name);
            go.layer = HERO_LAYER;
            Hero h = go.AddComponent<Hero>();
            BoxCollider col = go.AddComponent<BoxCollider>();
            // A center of (0,1,0) with height 2 makes the box span y 0 to 2, so it rests on the
            // ground's top face at y 0.
            col.center = new Vector3(0, 1, 0);
            col.size = new Vector3(1, 2, 1);
            Rigidbody rb = go.AddComponent<Rigidbody>();
            // Gravity off keeps the hero at its set height. The Rigidbody is still needed for
            // trigger events such as Bonus's, because Unity reports them only when one collider of
            // the pair has a Rigidbody.
            rb.useGravity = false;
            h.HeroCollider = col;
            h.HeroRigidBody = rb;
            h.HeroContainer = Go(go, "HeroContainer").transform;
            h.SheepAnim = Add<Animator>(go, "Sheep");
            // Each name is both the child's name and the string handed to Set along with the hero.
            // These children are created with false, unlike PlayerMarker.
            foreach (string s in new[] { "Grave", "FrozenBlock", "StunnedStatus", "SilencedStatus", "PolymorphStatus", "RootedStatus",
                                         "FearedStatus", "TargetedFeedback", "AoeRange", "InvisibleStatus", "PlayerLight", "BlazingSpeedFx" })
                Set(h, s, Go(go, s, false));
            h.PlayerMarker = Go(go, "PlayerMarker");
            // Friendly and Enemy hang under PlayerMarker, so turning off the marker hides both.
            h.PlayerMarker_Friendly = Go(h.PlayerMarker, "Friendly", false);
            h.PlayerMarker_Enemy = Go(h.PlayerMarker, "Enemy", false);
            Transform loops = Go(go, "CastLoopSounds").transform;
            // One AudioSource child per SkillElements name, matching the particle children on
            // CastParticlesPrefab.
            foreach (string e in Names<Skill.SkillElements>())
                Add<AudioSource>(loops, e, false);
            Set(h, "CastLoopSounds", loops);

            h.UIObjects = Go(go, "UIObjects");
            UIHeroBar bar = Add<UIHeroBar>(h.UIObjects, "HeroBar");
            bar.NameText = Add<Text>(bar.gameObject, "Name");
            bar.Bars = Go(bar.gameObject, "Bars");
            Anim(bar.Bars, "HpHit", 0.3f);
            bar.HpBar = Add<Image>(bar.Bars, "HpBar");
            // This builds an Image named hpbar_efc, carrying ImageColor, under a bar object under
            // HpBar. None of it is stored on the bar.
            Add<Image>(Go(bar.HpBar.gameObject, "bar"), "hpbar_efc").gameObject.AddComponent<ImageColor>();
            bar.HpBarActive = Add<Image>(bar.Bars, "HpBarActive");
            // CastBarObj and ArcaneCharges are created with false. The bar keeps references to
            // their Fill and Count children.
            bar.CastBarObj = Go(bar.gameObject, "CastBar", false);
            bar.CastBar = Add<Image>(bar.CastBarObj, "Fill");
            bar.ArcaneCharges = Go(bar.gameObject, "ArcaneCharges", false);
            bar.ArcaneChargesText = Add<Text>(bar.ArcaneCharges, "Count");
            h.HeroBar = bar;
            return h;
        }

        /// <summary>
        /// Registers the 77 generic clips from AudioClips, each built with the length paired to it,
        /// plus ambient_menu as the manager's scene clip.
        /// </summary>
        static void BuildAudio()
        {
            GameObject audio = Go(Root, "Audio");
            GameAudioManager am = audio.AddComponent<GameAudioManager>();
            am.AUDIO_SOURCES = 16;
            foreach (var (clip, length) in AudioClips())
                am.GenericAudioClips.Add(Clip(clip, length));
            am.SceneAudioClips.Add(Clip("ambient_menu", 30f));
        }

        // The map's own clips, arriving after the first frame as an additively loaded scene's SceneAudioClips would.
        static void LoadMapClips()
        {
            // The object is created with false and activated only after SceneClips is assigned.
            // Unity runs a component's Awake and OnEnable only once its object is active, so both
            // already see the three clips.
            GameObject go = Go(s_pMap, "SceneAudio", false);
            go.AddComponent<SceneAudioClips>().SceneClips = new[] { Clip("ambient_forest", 30f), Clip("river", 8f), Clip("birds", 5f) };
            go.SetActive(true);
        }

        /// <summary>
        /// Yields lazily: menu_main, battle01 to battle03, 30 single clips, 37 numbered range clips
        /// and suffer_0 to suffer_5, 77 in all.
        /// </summary>
        static IEnumerable<(string, float)> AudioClips()
        {
            yield return ("menu_main", 120f);
            // "battle0" + i gives battle01 to battle03; this padding holds only while i stays
            // below 10.
            for (int i = 1; i <= 3; i++)
                yield return ("battle0" + i, 120f);
            foreach (string s in new[] { "artifact_unlock", "buff_01", "char_levelup", "click_close", "death", "fear", "fire_cast",
                                         "freeze_impact", "frost_cast", "frost_nova", "frost_nova_end", "holy_cast", "holy_impact", "ice_lance",
                                         "immolate", "invisibility", "poly_sheep", "recharged", "roots", "roots_end", "rush", "shadow_cast",
                                         "shadow_impact", "shield_01", "shield_02", "shield_03", "teleport", "unflap", "unstable_charge",
                                         "xp_gain" })
                yield return (s, 0.5f);
            // numbered ranges: PlaySoundRangeMinMax(name, min, max) pads to two digits, (name, range) does not
            foreach (var (prefix, max) in new[] { ("fizzle_", 2), ("absorb_", 3), ("arcane_impact_", 6), ("fire_impact_", 5),
                                                   ("frost_impact_", 6), ("haunt_", 3), ("heal_impact_", 3), ("laugh_", 2),
                                                   ("silence_", 2), ("thunder_impact_", 2), ("warlock_laugh_", 3) })
            {
                // These are padded and start at 1, so fizzle_ with max 2 yields fizzle_01 and
                // fizzle_02.
                for (int i = 1; i <= max; i++)
                    yield return (prefix + i.ToString("00"), 0.5f);
            }
            // These are unpadded and start at 0: suffer_0 to suffer_5.
            for (int i = 0; i < 6; i++)
                yield return ("suffer_" + i, 0.5f);
        }

        static void BuildWorld()
        {
            // A hero separate from HeroPrefab, built with the same layout directly under Root.
            s_pPlayer = BuildHero(Root.transform, "TheHero");

            // the game camera: a rig following the hero (GameCamera) that holds the camera it shakes (CameraManager)
            GameObject rig = Go(Root, "CameraRig");
            // The tag is on the rig, while the Camera component sits on its IngameCamera child.
            rig.tag = "MainCamera";
            s_pGameCamera = rig.AddComponent<GameCamera>();
            s_pGameCamera.Offset_Y = 12f;
            s_pGameCamera.Offset_Z = -8f;
            s_pIngameCamera = Go(rig, "IngameCamera");
            Camera cam = s_pIngameCamera.AddComponent<Camera>();
            rig.AddComponent<CameraManager>().Cam = cam;

            s_pOffgameCamera = Go(Root, "OffgameCamera");
            s_pOffgameCamera.AddComponent<Camera>();
            s_pOffgameEnv = Go(Root, "OffgameEnv");
            s_pCharaSelection = Go(s_pOffgameEnv, "CharaSelection");
            // Menu models named like SHAMAN_Offgame, each with an Animator and each created with
            // false.
            foreach (Hero.HeroClasses c in Classes)
                Go(s_pCharaSelection, c + "_Offgame", false).AddComponent<Animator>();

            s_pStage = Go(Root, "Stage");
            GameObject env = Go(s_pStage, "Enviroment");
            s_pMap = Go(env, "MapForest01");
            // A center y of -0.5 and a height of 1 put the top face at y 0. The 60 by 60 size
            // covers x and z from -30 to 30, which holds every spawn and prop placed below.
            BoxCollider ground = Go(s_pMap, "Ground").AddComponent<BoxCollider>();
            ground.gameObject.layer = GROUND_LAYER;
            ground.center = new Vector3(0, -0.5f, 0);
            ground.size = new Vector3(60, 1, 60);

            // spawn points (where the server stand-in puts them too): "0".."9" on a circle for a free-for-all,
            // "Blue/0".."Blue/4" and "Red/0".."Red/4" on the two sides for teams
            GameObject spawns = Go(s_pMap, "SpawnPositions");
            // Ten points 36 degrees apart on a circle of radius 12: i 0 is (12, 0, 0), i 1 is
            // about (9.71, 0, 7.05) and i 5 is about (-12, 0, 0).
            for (int i = 0; i < 10; i++)
                At(Go(spawns, "" + i), 12f * Mathf.Cos(i * Mathf.PI / 5f), 0, 12f * Mathf.Sin(i * Mathf.PI / 5f));
            GameObject blue = Go(spawns, "Blue");
            GameObject red = Go(spawns, "Red");
            // Blue sits at x -12 and Red at x 12, facing each other; z = (i - 2) * 3 runs -6, -3,
            // 0, 3, 6.
            for (int i = 0; i < 5; i++)
            {
                At(Go(blue, "" + i), -12f, 0, (i - 2) * 3f);
                At(Go(red, "" + i), 12f, 0, (i - 2) * 3f);
            }
            GameObject bonuses = Go(s_pMap, "BonusPositions");
            // Each row is an x, z pair; GetLength(0) is the row count, 4.
            float[,] bonusPos = { { 0, 6 }, { 0, -6 }, { -4, 0 }, { 4, 0 } };
            for (int i = 0; i < bonusPos.GetLength(0); i++)
                At(Go(bonuses, "" + i), bonusPos[i, 0], 0, bonusPos[i, 1]);

            // props: rocks that stop projectiles, a zone where the camera stops following, ambient sounds
            GameObject rock = At(Go(s_pMap, "Rock"), 0, 0, 14);
            rock.AddComponent<Obstacle>();
            rock.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            // A 60 by 4 by 10 trigger centred at z -20 spans z -25 to -15 across the full width of
            // the ground.
            GameObject stop = At(Go(s_pMap, "CameraStopZone"), 0, 0, -20);
            BoxCollider stopCol = stop.AddComponent<BoxCollider>();
            stopCol.size = new Vector3(60, 4, 10);
            stopCol.isTrigger = true;
            stop.AddComponent<CameraStop>();
            // The lowercased name is the clip name, river or birds, and each source loops.
            foreach (var (name, x, z) in new[] { ("River", -20f, 0f), ("Birds", 20f, 10f) })
            {
                GameObject amb = At(Go(s_pMap, name), x, 0, z);
                AudioSource src = amb.AddComponent<AudioSource>();
                src.clip = Clip(name.ToLower(), 5f);
                src.loop = true;
                src.maxDistance = 18f;
                amb.AddComponent<WorldAmbientSound>();
            }

            Go(Root, "EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            s_pWorld = Go(Root, "World");
            GameObject marker = Go(s_pWorld, "Marker", false);
            marker.AddComponent<DeactivateAfter>();
            Go(s_pWorld, "MarkerCross", false);
            // Creates one child per PlayerTypes name, then switches the parent off, so all of them
            // stay hidden until it is turned back on.
            Children(s_pWorld, "TargetMarker", Names<Hero.PlayerTypes>(), false).gameObject.SetActive(false);
            foreach (string s in new[] { "Skillshot_Circle_Ok", "Skillshot_Circle_TooFar", "Skillshot_Directional" })
                Go(s_pWorld, s, false);
            s_pChest3d = Go(s_pWorld, "Chest3d", false);
        }
    }
}

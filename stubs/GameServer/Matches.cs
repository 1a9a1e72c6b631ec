// Stand-in for the game's server: its match rooms (matchmaking, bots, casts, hits, deaths, bonuses, results).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MsgTypes = MsgPacket.MsgTypeInfo.MsgTypes;

public partial class GameServer
{
    public float MatchSeconds = 180, RespawnSeconds = 5, BonusEverySeconds = 20, BotCastEverySeconds = 3;
    public int PointsToWin = 5;
    public float MatchWaitSeconds = 2;

    const string MAP = "MapForest01";
    const int MANA_MAX = 10;
    const float BOT_HIT_DELAY = 0.5f, HIT_WINDOW = 8;

    // statuses: 0..6 are the client's CC string chars, the rest are kept here only
    const int NONE = -1, FROZEN = 0, STUNNED = 1, POLYMORPH = 2, SILENCED = 3, ROOTED = 4, FEARED = 5, INVISIBLE = 6,
              BLAZING = 7, THUNDER = 8, INCINERATE = 9, SPEED = 10, POWER = 11;

    class SkillRow
    {
        public int Damage, Heal, Shield, Status, Mana;
        public float StatusSeconds, CastTime, Cooldown;
        // c ClientHits: the caster's client sends SKILL_HIT on impact; s OnSelf: always on the caster;
        // t NeedsTarget: a living target is required; x InCC: castable while controlled
        public bool ClientHits, OnSelf, NeedsTarget, InCC;
    }

    static SkillRow Row(int iDamage, int iHeal, int iShield, int iStatus, float fStatusSeconds, float fCast, int iMana, float fCooldown, string strFlags)
    {
        return new SkillRow { Damage = iDamage, Heal = iHeal, Shield = iShield, Status = iStatus, StatusSeconds = fStatusSeconds,
            CastTime = fCast, Mana = iMana, Cooldown = fCooldown,
            ClientHits = strFlags.Contains('c'), OnSelf = strFlags.Contains('s'), NeedsTarget = strFlags.Contains('t'), InCC = strFlags.Contains('x') };
    }

    //                                                            damage heal shield status  secs   cast  mana  cd  flags
    static readonly Dictionary<Skill.SkillTypes, SkillRow> Skills = new Dictionary<Skill.SkillTypes, SkillRow>
    {
        { Skill.SkillTypes.FIREBOLT,         Row(20,  0,   0,   NONE,       0,     1.5f, 1, 0,  "ct") },
        { Skill.SkillTypes.FLAME_BLAST,      Row(14,  0,   0,   STUNNED,    1.5f,  0,    2, 8,  "t") },
        { Skill.SkillTypes.THUNDERBOLT,      Row(26,  0,   0,   THUNDER,    2,     0,    2, 6,  "t") },
        { Skill.SkillTypes.BLAZING_SPEED,    Row(0,   0,   0,   BLAZING,    4,     0,    1, 12, "sx") },
        { Skill.SkillTypes.ENTANGLING_ROOTS, Row(6,   0,   0,   ROOTED,     3,     0,    2, 10, "t") },
        { Skill.SkillTypes.FROSTBOLT,        Row(20,  0,   0,   NONE,       0,     1.5f, 1, 0,  "ct") },
        { Skill.SkillTypes.ICE_LANCE,        Row(12,  0,   0,   NONE,       0,     0,    1, 3,  "ct") },
        { Skill.SkillTypes.RING_OF_FROST,    Row(0,   0,   0,   FROZEN,     3,     0,    3, 15, "c") },
        { Skill.SkillTypes.POLYMORPH,        Row(0,   0,   0,   POLYMORPH,  4,     1.5f, 2, 10, "ct") },
        { Skill.SkillTypes.ICE_BARRIER,      Row(0,   0,   30,  NONE,       0,     0,    2, 15, "sx") },
        { Skill.SkillTypes.BOLT_OF_LIGHT,    Row(18,  18,  0,   NONE,       0,     1.5f, 1, 0,  "ct") },
        { Skill.SkillTypes.SHADOWBOLT,       Row(22,  0,   0,   NONE,       0,     1.5f, 1, 0,  "ct") },
        { Skill.SkillTypes.MANA_DRAIN,       Row(8,   0,   0,   NONE,       0,     0,    1, 8,  "t") },
        { Skill.SkillTypes.HEAL,             Row(0,   40,  0,   NONE,       0,     2,    2, 0,  "") },
        { Skill.SkillTypes.HOLY_SHIELD,      Row(0,   0,   30,  NONE,       0,     0,    2, 15, "") },
        { Skill.SkillTypes.CHAOS_BOLT,       Row(30,  0,   0,   NONE,       0,     2,    2, 0,  "ct") },
        { Skill.SkillTypes.IMMOLATE,         Row(20,  0,   0,   NONE,       0,     0,    2, 6,  "t") },
        { Skill.SkillTypes.INCINERATE,       Row(18,  0,   0,   INCINERATE, 3,     0,    2, 8,  "t") },
        { Skill.SkillTypes.DRAIN_LIFE,       Row(16,  0,   0,   NONE,       0,     0,    2, 8,  "t") },
        { Skill.SkillTypes.FEAR,             Row(0,   0,   0,   FEARED,     3,     1.5f, 2, 12, "ct") },
        { Skill.SkillTypes.MAGIC_MISSILE,    Row(10,  0,   0,   NONE,       0,     1,    1, 0,  "ct") },
        { Skill.SkillTypes.ARCANE_BLAST,     Row(12,  0,   0,   NONE,       0,     0,    1, 2,  "t") },
        { Skill.SkillTypes.UNSTABLE_CHARGE,  Row(24,  0,   0,   NONE,       0,     0,    3, 8,  "c") },
        { Skill.SkillTypes.MAGIC_BARRIER,    Row(0,   0,   30,  NONE,       0,     0,    2, 15, "s") },
        { Skill.SkillTypes.INVISIBILITY,     Row(0,   0,   0,   INVISIBLE,  4,     0,    2, 15, "s") },
        { Skill.SkillTypes.FROST_NOVA,       Row(6,   0,   0,   FROZEN,     2,     0,    2, 10, "c") },
        { Skill.SkillTypes.FLASH_OF_LIGHT,   Row(16,  24,  0,   NONE,       0,     0,    1, 4,  "ct") },
    };
    static readonly SkillRow DefaultRow = Row(16, 0, 0, NONE, 0, 0, 1, 3, "t");

    static SkillRow RowOf(Skill.SkillTypes eSkill)
    {
        SkillRow pRow;
        return Skills.TryGetValue(eSkill, out pRow) ? pRow : DefaultRow;
    }

    // the skill a bot casts: its class's first slot
    static readonly Skill.SkillTypes[] BotSkills = { Skill.SkillTypes.FIREBOLT, Skill.SkillTypes.FROSTBOLT, Skill.SkillTypes.SHADOWBOLT, Skill.SkillTypes.CHAOS_BOLT, Skill.SkillTypes.MAGIC_MISSILE };
    static readonly string[] BotNames = { "Gorm", "Ilsa", "Brakk", "Tessa", "Ulric", "Mira", "Fenn", "Odda", "Rask" };

    class MatchHero
    {
        public int ID, StartPos, Rating, Level, Hp, MaxHp, Mp, Shield, ArcaneCharges, Points, FeePaid;
        public Client Client;
        public string Name;
        public Hero.HeroClasses Class;
        public Hero.PlayerTeams Team;
        public Skill.SkillTypes ShieldSkill;
        public float X, Z, DeadAt = -1, NextBotCast;
        public float[] Until = new float[12];
        public bool PotXp, PotHp, PotPw;
        public Dictionary<Skill.SkillTypes, float> ReadyAt = new Dictionary<Skill.SkillTypes, float>();
        public Dictionary<Skill.SkillTypes, float> LastEnd = new Dictionary<Skill.SkillTypes, float>();
        // the cast in progress
        public Skill.SkillTypes CastSkill;
        public MatchHero CastTarget;
        public string CastPos, CastDir;
        public float CastEnd = -1;
    }

    class PendingHit
    {
        public float At;
        public MatchHero Caster, Target;
        public Skill.SkillTypes Skill;
    }

    class Room
    {
        public int ID, Size, BlueScore, RedScore, Seconds;
        public GameManager.GameplayTypes Gameplay;
        public List<MatchHero> Heroes = new List<MatchHero>();
        public List<PendingHit> Pending = new List<PendingHit>();
        public Dictionary<int, int> Bonuses = new Dictionary<int, int>(); // bonus id -> position index
        public Dictionary<int, Skill.SkillTypes> BonusTypes = new Dictionary<int, Skill.SkillTypes>();
        public float CreatedAt, NextSecond, NextBonus;
        public bool Started, Closed;
    }

    readonly List<Room> m_kRooms = new List<Room>();
    readonly Random m_kRandom = new Random();
    float m_fNow;
    int m_iLastRoomID, m_iLastBonusID;

    partial void RegisterMatchHandlers()
    {
        On(MsgTypes.MATCH_REQUEST, OnMatchRequest);
        On(MsgTypes.MATCH_LEAVE, (c, p) => LeaveRoom(c, true));
        On(MsgTypes.MOVE, OnMoveRequest);
        On(MsgTypes.START_CAST, OnStartCastRequest);
        On(MsgTypes.STOP_CAST, OnStopCastRequest);
        On(MsgTypes.SKILL_HIT, OnSkillHitRequest);
        On(MsgTypes.RESPAWN, OnRespawnRequest);
        On(MsgTypes.CHAT, OnChatRequest);
        On(MsgTypes.BONUS_COLLECTED, OnBonusCollectRequest);
    }

    partial void OnClientGone(Client c)
    {
        LeaveRoom(c, false);
    }

    static string F(float f)
    {
        return f.ToString("0.##", CultureInfo.InvariantCulture);
    }

    void Broadcast(Room r, MsgTypes eType, string strData, MatchHero pExcept = null)
    {
        foreach (MatchHero h in r.Heroes)
        {
            if (h.Client != null && h != pExcept)
            {
                Send(h.Client, new MsgPacket(eType, strData));
            }
        }
    }

    // where the example's scene puts SpawnPositions/<team>/<pos> (and SpawnPositions/<pos> for a free-for-all)
    static void SpawnPoint(Hero.PlayerTeams eTeam, int iPos, out float x, out float z)
    {
        if (eTeam == Hero.PlayerTeams.None)
        {
            x = 12 * (float)Math.Cos(iPos * Math.PI / 5);
            z = 12 * (float)Math.Sin(iPos * Math.PI / 5);
            return;
        }
        x = eTeam == Hero.PlayerTeams.Blue ? -12 : 12;
        z = (iPos - 2) * 3;
    }

    static int RoomSize(GameManager.GameplayTypes eGameplay)
    {
        switch (eGameplay)
        {
            case GameManager.GameplayTypes.G3V3: return 6;
            case GameManager.GameplayTypes.G5V5: return 10;
            case GameManager.GameplayTypes.Brawl: return 6;
            default: return 2;
        }
    }

    MatchHero HeroOf(Client c)
    {
        Room r = c.Room as Room;
        return r == null || !r.Started ? null : r.Heroes.Find(h => h.Client == c);
    }

    void OnMatchRequest(Client c, MsgPacket p)
    {
        LeaveRoom(c, false);
        GameManager.GameplayTypes eGameplay;
        if (!Enum.TryParse(p.GetField(1), out eGameplay) || eGameplay == GameManager.GameplayTypes.Invalid)
        {
            eGameplay = GameManager.GameplayTypes.G1V1;
        }
        c.Nickname = p.GetField(2).Replace("$", string.Empty).Replace("|", string.Empty);
        Hero.HeroClasses eClass;
        if (Enum.TryParse(p.GetField(3), out eClass))
        {
            c.HeroClass = eClass;
        }
        Profile pProfile = c.Profile;
        MatchHero pHero = new MatchHero { ID = c.ID, Client = c, Name = c.Nickname, Class = c.HeroClass, Rating = pProfile.Rating,
            Level = pProfile.Level.TryGetValue(c.HeroClass, out int iLevel) ? iLevel : 1, FeePaid = Math.Min(GoldFee, pProfile.Gold) };
        pProfile.Gold -= pHero.FeePaid;
        string strPots = p.GetField(4).PadRight(3, '0');
        if (strPots[0] == '1' && pProfile.PotXp > 0) { pProfile.PotXp--; pHero.PotXp = true; }
        if (strPots[1] == '1' && pProfile.PotHp > 0) { pProfile.PotHp--; pHero.PotHp = true; }
        if (strPots[2] == '1' && pProfile.PotPw > 0) { pProfile.PotPw--; pHero.PotPw = true; }

        Room r = m_kRooms.Find(x => !x.Started && !x.Closed && x.Gameplay == eGameplay && x.Heroes.Count < x.Size);
        if (r == null)
        {
            r = new Room { ID = ++m_iLastRoomID, Gameplay = eGameplay, Size = RoomSize(eGameplay), CreatedAt = m_fNow };
            m_kRooms.Add(r);
        }
        r.Heroes.Add(pHero);
        c.Room = r;
        Send(c, new MsgPacket(MsgTypes.WAITING_FOR_MATCH, c.ID + "_" + (int)eGameplay + "_" + MAP));
    }

    void LeaveRoom(Client c, bool bAnswer)
    {
        Room r = c.Room as Room;
        c.Room = null;
        if (r != null)
        {
            MatchHero pHero = r.Heroes.Find(h => h.Client == c);
            if (!r.Started)
            {
                // left while waiting: the fee and the potions come back
                c.Profile.Gold += pHero.FeePaid;
                if (pHero.PotXp) c.Profile.PotXp++;
                if (pHero.PotHp) c.Profile.PotHp++;
                if (pHero.PotPw) c.Profile.PotPw++;
            }
            r.Heroes.Remove(pHero);
            r.Pending.RemoveAll(x => x.Caster == pHero || x.Target == pHero);
            if (r.Started)
            {
                Broadcast(r, MsgTypes.MATCH_LEFT, c.ID + string.Empty);
            }
            if (!r.Heroes.Any(h => h.Client != null))
            {
                r.Closed = true;
            }
        }
        if (bAnswer)
        {
            Send(c, new MsgPacket(MsgTypes.MATCH_LEFT, c.ID + string.Empty));
        }
    }

    void StartRoom(Room r)
    {
        int iLevel = r.Heroes.Max(h => h.Level);
        int iRating = (int)r.Heroes.Average(h => h.Rating);
        while (r.Heroes.Count < r.Size)
        {
            int iClass = m_kRandom.Next(5);
            r.Heroes.Add(new MatchHero { ID = NewBotID(), Name = BotNames[r.Heroes.Count % BotNames.Length], Class = (Hero.HeroClasses)iClass,
                Level = iLevel, Rating = iRating });
        }
        string strUsers = string.Empty;
        for (int i = 0; i < r.Heroes.Count; i++)
        {
            MatchHero h = r.Heroes[i];
            bool bFreeForAll = r.Gameplay == GameManager.GameplayTypes.Brawl;
            h.Team = bFreeForAll ? Hero.PlayerTeams.None : (i % 2 == 0 ? Hero.PlayerTeams.Blue : Hero.PlayerTeams.Red);
            h.StartPos = bFreeForAll ? i : i / 2;
            h.MaxHp = BaseHp + h.Level * HpPerLevel;
            if (h.PotHp)
            {
                h.MaxHp += h.MaxHp / 5;
            }
            Revive(h);
            h.NextBotCast = m_fNow + BotCastEverySeconds + i * 0.5f;
            strUsers += h.Name + "$" + h.ID + "$" + (int)h.Class + "$" + (int)h.Team + "$" + h.StartPos + "$" + h.Rating + "|";
        }
        r.Started = true;
        r.NextSecond = m_fNow + 1;
        r.NextBonus = m_fNow + BonusEverySeconds;
        foreach (MatchHero h in r.Heroes.Where(x => x.Client != null))
        {
            Send(h.Client, new MsgPacket(MsgTypes.MATCH_START,
                h.ID + "_" + r.ID + "_" + (int)r.Gameplay + "_" + strUsers + "_" + PointsToWin));
        }
        foreach (MatchHero h in r.Heroes)
        {
            SendStatus(r, h);
        }
    }

    void Revive(MatchHero h)
    {
        h.Hp = h.MaxHp;
        h.Mp = MANA_MAX;
        h.DeadAt = -1;
        h.Shield = 0;
        h.ArcaneCharges = 0;
        h.CastEnd = -1;
        Array.Clear(h.Until, 0, h.Until.Length);
        SpawnPoint(h.Team, h.StartPos, out h.X, out h.Z);
    }

    partial void TickMatches(float fDeltaSeconds)
    {
        m_fNow += fDeltaSeconds;
        foreach (Room r in m_kRooms.ToArray())
        {
            if (r.Closed)
            {
                continue;
            }
            if (!r.Started)
            {
                if (m_fNow - r.CreatedAt >= MatchWaitSeconds)
                {
                    StartRoom(r);
                }
                continue;
            }
            TickRoom(r);
        }
        m_kRooms.RemoveAll(r => r.Closed);
        InMatchmaking = m_kRooms.Where(r => !r.Started).Sum(r => r.Heroes.Count(h => h.Client != null));
        Playing = m_kRooms.Where(r => r.Started).Sum(r => r.Heroes.Count(h => h.Client != null));
        MatchingString = string.Concat(m_kRooms.Where(r => !r.Started).SelectMany(r => r.Heroes).Select(h => (int)h.Class));
    }

    void TickRoom(Room r)
    {
        foreach (MatchHero h in r.Heroes.ToArray())
        {
            if (r.Closed)
            {
                return;
            }
            if (h.CastEnd >= 0 && m_fNow >= h.CastEnd)
            {
                EndCast(r, h);
            }
            if (h.Client == null)
            {
                TickBot(r, h);
            }
        }
        foreach (PendingHit kHit in r.Pending.Where(x => m_fNow >= x.At).ToArray())
        {
            if (r.Closed)
            {
                return;
            }
            r.Pending.Remove(kHit);
            Hit(r, kHit.Caster, kHit.Target, kHit.Skill);
        }
        if (r.Closed)
        {
            return;
        }
        if (m_fNow >= r.NextBonus)
        {
            r.NextBonus = m_fNow + BonusEverySeconds;
            SpawnBonus(r);
        }
        if (m_fNow >= r.NextSecond)
        {
            r.NextSecond += 1;
            r.Seconds++;
            foreach (MatchHero h in r.Heroes)
            {
                if (h.Hp > 0 && h.Mp < MANA_MAX)
                {
                    h.Mp++;
                }
                if (h.Client != null)
                {
                    Send(h.Client, new MsgPacket(MsgTypes.GAME_UPDATE, h.ID + "_" + r.Seconds + "_" + (int)MatchSeconds + "_0"));
                }
            }
            foreach (MatchHero h in r.Heroes)
            {
                SendStatus(r, h);
            }
            if (r.Seconds >= MatchSeconds)
            {
                EndMatch(r);
            }
        }
    }

    void TickBot(Room r, MatchHero b)
    {
        if (b.Hp <= 0)
        {
            if (m_fNow >= b.DeadAt + RespawnSeconds)
            {
                Respawn(r, b);
            }
            return;
        }
        if (b.CastEnd >= 0 || m_fNow < b.NextBotCast)
        {
            return;
        }
        b.NextBotCast = m_fNow + BotCastEverySeconds;
        MatchHero pTarget = r.Heroes.Where(h => IsEnemy(b, h) && h.Hp > 0 && !Has(h, INVISIBLE))
            .OrderBy(h => (h.X - b.X) * (h.X - b.X) + (h.Z - b.Z) * (h.Z - b.Z)).FirstOrDefault();
        if (pTarget != null)
        {
            StartCast(r, b, BotSkills[(int)b.Class], pTarget, F(b.X) + "$0$" + F(b.Z), "0");
        }
    }

    static bool IsEnemy(MatchHero a, MatchHero b)
    {
        return a != b && (a.Team == Hero.PlayerTeams.None || a.Team != b.Team);
    }

    bool Has(MatchHero h, int iStatus)
    {
        return h.Until[iStatus] > m_fNow;
    }

    bool IsControlled(MatchHero h)
    {
        return Has(h, FROZEN) || Has(h, STUNNED) || Has(h, POLYMORPH) || Has(h, FEARED) || Has(h, SILENCED);
    }

    void OnMoveRequest(Client c, MsgPacket p)
    {
        MatchHero h = HeroOf(c);
        if (h == null)
        {
            return;
        }
        h.X = p.GetFloat(1);
        h.Z = p.GetFloat(2);
        int iRtt = (int)float.Parse(p.GetField(3) == string.Empty ? "0" : p.GetField(3), CultureInfo.InvariantCulture);
        Broadcast(c.Room as Room, MsgTypes.MOVE, h.ID + "_" + F(h.X) + "_" + F(h.Z) + "_" + iRtt, h);
    }

    void OnChatRequest(Client c, MsgPacket p)
    {
        MatchHero h = HeroOf(c);
        if (h != null)
        {
            Broadcast(c.Room as Room, MsgTypes.CHAT, h.ID + "_" + p.GetInt(1));
        }
    }

    void OnStartCastRequest(Client c, MsgPacket p)
    {
        MatchHero h = HeroOf(c);
        if (h != null)
        {
            Room r = c.Room as Room;
            StartCast(r, h, (Skill.SkillTypes)p.GetInt(2), r.Heroes.Find(x => x.ID == p.GetInt(1)), p.GetField(3), p.GetField(4));
        }
    }

    void StartCast(Room r, MatchHero h, Skill.SkillTypes eSkill, MatchHero pTarget, string strPos, string strDir)
    {
        SkillRow kRow = RowOf(eSkill);
        bool bFriendly = kRow.Damage == 0 && (kRow.Heal > 0 || kRow.Shield > 0);
        if (kRow.OnSelf || (bFriendly && (pTarget == null || IsEnemy(h, pTarget))))
        {
            pTarget = h;
        }
        float fReady;
        h.ReadyAt.TryGetValue(eSkill, out fReady);
        bool bCan = h.Hp > 0 && h.CastEnd < 0 && (kRow.InCC || !IsControlled(h)) && h.Mp >= kRow.Mana && m_fNow >= fReady
            && (!kRow.NeedsTarget || (pTarget != null && pTarget.Hp > 0));
        if (!bCan)
        {
            if (h.Client != null)
            {
                Send(h.Client, new MsgPacket(MsgTypes.END_CAST, h.ID + "_" + h.ID + "_0"));
            }
            return;
        }
        h.CastSkill = eSkill;
        h.CastTarget = pTarget;
        h.CastPos = strPos.Contains('$') ? strPos : F(h.X) + "$0$" + F(h.Z);
        h.CastDir = strDir == string.Empty ? "0" : strDir;
        h.CastEnd = m_fNow + kRow.CastTime;
        if (kRow.CastTime > 0)
        {
            Broadcast(r, MsgTypes.START_CAST,
                h.ID + "_" + h.ID + "_" + (pTarget == null ? -1 : pTarget.ID) + "_" + (int)eSkill + "_" + F(kRow.CastTime));
        }
        else
        {
            EndCast(r, h);
        }
    }

    void StopCast(Room r, MatchHero h)
    {
        if (h.CastEnd < 0)
        {
            return;
        }
        h.CastEnd = -1;
        Broadcast(r, MsgTypes.STOP_CAST, h.ID + string.Empty, h);
    }

    void OnStopCastRequest(Client c, MsgPacket p)
    {
        MatchHero h = HeroOf(c);
        if (h != null)
        {
            StopCast(c.Room as Room, h);
        }
    }

    void EndCast(Room r, MatchHero h)
    {
        SkillRow kRow = RowOf(h.CastSkill);
        MatchHero pTarget = h.CastTarget;
        if (h.Hp <= 0 || (!kRow.InCC && IsControlled(h)) || (kRow.NeedsTarget && (pTarget == null || pTarget.Hp <= 0 || !r.Heroes.Contains(pTarget))))
        {
            StopCast(r, h);
            if (h.Client != null)
            {
                Send(h.Client, new MsgPacket(MsgTypes.END_CAST, h.ID + "_" + h.ID + "_0"));
            }
            return;
        }
        h.CastEnd = -1;
        h.Mp -= kRow.Mana;
        h.ReadyAt[h.CastSkill] = m_fNow + kRow.Cooldown;
        h.LastEnd[h.CastSkill] = m_fNow;
        Broadcast(r, MsgTypes.END_CAST, h.ID + "_" + h.ID + "_1_" + (int)h.CastSkill + "_" + h.CastPos + "_" + h.CastDir + "_"
            + h.Mp + "_" + (pTarget == null ? -1 : pTarget.ID) + "_" + (kRow.NeedsTarget ? 1 : 0) + "_" + (int)kRow.Cooldown);
        if (pTarget == null)
        {
            return;
        }
        if (h.Client == null && kRow.ClientHits)
        {
            // a bot's projectile: no client sends its hit, so the server lands it after its flight
            r.Pending.Add(new PendingHit { At = m_fNow + BOT_HIT_DELAY, Caster = h, Target = pTarget, Skill = h.CastSkill });
        }
        else if (!kRow.ClientHits)
        {
            Hit(r, h, pTarget, h.CastSkill);
        }
    }

    void OnSkillHitRequest(Client c, MsgPacket p)
    {
        MatchHero h = HeroOf(c);
        if (h == null)
        {
            return;
        }
        Room r = c.Room as Room;
        Skill.SkillTypes eSkill = (Skill.SkillTypes)p.GetInt(3);
        MatchHero pTarget = r.Heroes.Find(x => x.ID == p.GetInt(2));
        float fEnd;
        if (pTarget != null && RowOf(eSkill).ClientHits && h.LastEnd.TryGetValue(eSkill, out fEnd) && m_fNow - fEnd <= HIT_WINDOW)
        {
            Hit(r, h, pTarget, eSkill);
        }
    }

    void Hit(Room r, MatchHero pCaster, MatchHero pTarget, Skill.SkillTypes eSkill)
    {
        if (pTarget.Hp <= 0 || !r.Heroes.Contains(pTarget))
        {
            return;
        }
        SkillRow kRow = RowOf(eSkill);
        bool bHostile = IsEnemy(pCaster, pTarget);
        int iDamage = 0, iAbsorbed = 0, iHealed = 0;
        bool bCritical = false;
        if (bHostile && kRow.Damage > 0)
        {
            iDamage = kRow.Damage + pCaster.Level * PowerPerLevel + (eSkill == Skill.SkillTypes.ARCANE_BLAST ? 2 * pTarget.ArcaneCharges : 0);
            if (pCaster.PotPw || Has(pCaster, POWER))
            {
                iDamage += iDamage * 3 / 10;
            }
            bCritical = m_kRandom.Next(10) == 0;
            if (bCritical)
            {
                iDamage += iDamage / 2;
            }
            iAbsorbed = Math.Min(pTarget.Shield, iDamage);
            pTarget.Shield -= iAbsorbed;
            iDamage -= iAbsorbed;
            pTarget.Hp = Math.Max(0, pTarget.Hp - iDamage);
            if (iDamage > 0)
            {
                pTarget.Until[POLYMORPH] = 0;
            }
            if (eSkill == Skill.SkillTypes.DRAIN_LIFE)
            {
                pCaster.Hp = Math.Min(pCaster.MaxHp, pCaster.Hp + iDamage);
            }
            if (eSkill == Skill.SkillTypes.MANA_DRAIN)
            {
                int iMana = Math.Min(3, pTarget.Mp);
                pTarget.Mp -= iMana;
                pCaster.Mp = Math.Min(MANA_MAX, pCaster.Mp + iMana);
            }
            if (eSkill == Skill.SkillTypes.ARCANE_BLAST)
            {
                pTarget.ArcaneCharges = Math.Min(9, pTarget.ArcaneCharges + 1);
            }
        }
        if (!bHostile && kRow.Heal > 0)
        {
            iHealed = Math.Min(kRow.Heal, pTarget.MaxHp - pTarget.Hp);
            pTarget.Hp += iHealed;
        }
        if (!bHostile && kRow.Shield > 0)
        {
            pTarget.Shield = kRow.Shield;
            pTarget.ShieldSkill = eSkill;
        }
        if (kRow.Status != NONE && (bHostile || kRow.OnSelf) && pTarget.Hp > 0)
        {
            pTarget.Until[kRow.Status] = m_fNow + kRow.StatusSeconds;
            if (IsControlled(pTarget))
            {
                StopCast(r, pTarget);
            }
        }
        float fReady;
        pCaster.ReadyAt.TryGetValue(eSkill, out fReady);
        int iCooldown = (int)Math.Ceiling(Math.Max(0, fReady - m_fNow));
        string strFlags = (bHostile && kRow.Damage > 0 ? "1" : "0") + (bCritical ? "1" : "0") + (iAbsorbed > 0 ? "1" : "0") + "0";
        Broadcast(r, MsgTypes.SKILL_HIT, pCaster.ID + "_" + pCaster.ID + "_" + pTarget.ID + "_" + iDamage + "_" + (int)eSkill + "_"
            + (iAbsorbed > 0 ? -iAbsorbed : iHealed) + "_" + iCooldown + "_" + strFlags);
        if (pTarget.Hp <= 0)
        {
            Die(r, pTarget, pCaster);
        }
        SendStatus(r, pTarget);
        if (pCaster != pTarget)
        {
            SendStatus(r, pCaster);
        }
        CheckWin(r, pCaster);
    }

    void Die(Room r, MatchHero h, MatchHero pKiller)
    {
        h.Hp = 0;
        h.DeadAt = m_fNow;
        StopCast(r, h);
        h.Shield = 0;
        h.ArcaneCharges = 0;
        Array.Clear(h.Until, 0, h.Until.Length);
        r.Pending.RemoveAll(x => x.Caster == h);
        if (h.Team == Hero.PlayerTeams.Blue)
        {
            r.RedScore++;
        }
        else if (h.Team == Hero.PlayerTeams.Red)
        {
            r.BlueScore++;
        }
        else
        {
            pKiller.Points++;
        }
    }

    void CheckWin(Room r, MatchHero pKiller)
    {
        if (r.BlueScore >= PointsToWin || r.RedScore >= PointsToWin || pKiller.Points >= PointsToWin)
        {
            EndMatch(r);
        }
    }

    void OnRespawnRequest(Client c, MsgPacket p)
    {
        MatchHero h = HeroOf(c);
        if (h == null)
        {
            return;
        }
        if (h.Hp > 0 || m_fNow < h.DeadAt + RespawnSeconds)
        {
            Send(c, new MsgPacket(MsgTypes.RESPAWN, h.ID + "_0"));
            return;
        }
        Respawn(c.Room as Room, h);
    }

    void Respawn(Room r, MatchHero h)
    {
        Revive(h);
        Broadcast(r, MsgTypes.RESPAWN, h.ID + "_1_" + h.StartPos);
        SendStatus(r, h);
    }

    void SendStatus(Room r, MatchHero h)
    {
        string strCC = string.Empty;
        for (int i = FROZEN; i <= INVISIBLE; i++)
        {
            strCC += Has(h, i) ? "1" : "0";
        }
        strCC += h.ArcaneCharges;
        string strBuffs = (Has(h, BLAZING) ? "1" : "0") + (Has(h, THUNDER) ? "1" : "0") + (Has(h, INCINERATE) ? "1" : "0")
            + (h.Shield > 0 && h.ShieldSkill == Skill.SkillTypes.ICE_BARRIER ? "1" : "0") + (h.Shield > 0 && h.ShieldSkill == Skill.SkillTypes.HOLY_SHIELD ? "1" : "0");
        float fSpeed = Has(h, BLAZING) || Has(h, SPEED) ? 4.5f : 3;
        int iRespawn = h.Hp > 0 ? 0 : (int)Math.Floor(h.DeadAt + RespawnSeconds - m_fNow - 0.01f);
        int iMagicBarrier = h.ShieldSkill == Skill.SkillTypes.MAGIC_BARRIER ? h.Shield : 0;
        Broadcast(r, MsgTypes.STATUS_UPDATE, h.ID + "_" + strCC + "_" + strBuffs + "_" + h.Hp + "_" + h.MaxHp + "_" + h.Mp + "_"
            + F(fSpeed) + "_" + iRespawn + "_" + iMagicBarrier);
    }

    void SpawnBonus(Room r)
    {
        List<int> kFree = Enumerable.Range(0, 3).Where(i => !r.Bonuses.ContainsValue(i)).ToList();
        if (kFree.Count == 0)
        {
            return;
        }
        int iPos = kFree[m_kRandom.Next(kFree.Count)];
        Skill.SkillTypes eType = Skill.SkillTypes.BONUS_SPEED + m_kRandom.Next(3);
        int iID = ++m_iLastBonusID;
        r.Bonuses[iID] = iPos;
        r.BonusTypes[iID] = eType;
        Broadcast(r, MsgTypes.BONUS_SPAWNED, (int)eType + "_" + iPos + "_" + iID);
    }

    void OnBonusCollectRequest(Client c, MsgPacket p)
    {
        MatchHero h = HeroOf(c);
        Room r = c.Room as Room;
        int iID = p.GetInt(1);
        if (h == null || h.Hp <= 0 || !r.Bonuses.ContainsKey(iID))
        {
            return;
        }
        Skill.SkillTypes eType = r.BonusTypes[iID];
        r.Bonuses.Remove(iID);
        r.BonusTypes.Remove(iID);
        Broadcast(r, MsgTypes.BONUS_COLLECTED, h.ID + "_" + iID);
        if (eType == Skill.SkillTypes.BONUS_LIFE)
        {
            int iAmount = Math.Min(h.MaxHp * 3 / 10, h.MaxHp - h.Hp);
            h.Hp += iAmount;
            Broadcast(r, MsgTypes.RESTORE_HP, h.ID + "_" + h.ID + "_" + iAmount);
        }
        else
        {
            h.Until[eType == Skill.SkillTypes.BONUS_SPEED ? SPEED : POWER] = m_fNow + 10;
        }
        SendStatus(r, h);
    }

    int SideScore(Room r, MatchHero h)
    {
        return h.Team == Hero.PlayerTeams.Blue ? r.BlueScore : h.Team == Hero.PlayerTeams.Red ? r.RedScore : h.Points;
    }

    int OtherScore(Room r, MatchHero h)
    {
        return h.Team == Hero.PlayerTeams.Blue ? r.RedScore : h.Team == Hero.PlayerTeams.Red ? r.BlueScore
            : r.Heroes.Where(x => x != h).Select(x => x.Points).DefaultIfEmpty(0).Max();
    }

    void EndMatch(Room r)
    {
        r.Closed = true;
        foreach (MatchHero h in r.Heroes.Where(x => x.Client != null))
        {
            int iMine = SideScore(r, h), iOther = OtherScore(r, h);
            GameManager.GameResultsTypes eResult = iMine > iOther ? GameManager.GameResultsTypes.win
                : iMine < iOther ? GameManager.GameResultsTypes.lose : GameManager.GameResultsTypes.draw;
            int iGold = eResult == GameManager.GameResultsTypes.win ? 30 : eResult == GameManager.GameResultsTypes.draw ? 15 : 5;
            int iXp = eResult == GameManager.GameResultsTypes.win ? 40 : eResult == GameManager.GameResultsTypes.draw ? 20 : 10;
            if (h.PotXp)
            {
                iXp *= 2;
            }
            Profile pProfile = h.Client.Profile;
            pProfile.Gold += iGold;
            pProfile.UnlockedPotions = true;
            pProfile.Rating = Math.Max(0, pProfile.Rating + (eResult == GameManager.GameResultsTypes.win ? 10 : eResult == GameManager.GameResultsTypes.lose ? -5 : 0));
            int iLevel = pProfile.Level.TryGetValue(h.Class, out int l) ? l : 1;
            int iExp = (pProfile.Exp.TryGetValue(h.Class, out int e) ? e : 0) + iXp;
            while (iLevel < 99 && iExp >= iLevel * ExpNextRateBase)
            {
                iExp -= iLevel * ExpNextRateBase;
                iLevel++;
            }
            pProfile.Level[h.Class] = iLevel;
            pProfile.Exp[h.Class] = Math.Min(999, iExp);
            h.Client.Room = null;
            Send(h.Client, new MsgPacket(MsgTypes.GAME_UPDATE, h.ID + "_" + r.Seconds + "_" + (int)MatchSeconds + "_1_"
                + (int)eResult + "_" + iGold + "_" + iXp + "_" + pProfile.Rating));
            SendPlayerData(h.Client);
        }
    }
}

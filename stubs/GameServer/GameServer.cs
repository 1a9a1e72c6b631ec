// Stand-in for the game's server: connections, login, profiles in memory, the RTT answer; one thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MsgTypes = MsgPacket.MsgTypeInfo.MsgTypes;

public partial class GameServer
{
    public class Client
    {
        public int ID;
        public Profile Profile;
        public string Nickname = "";
        public Hero.HeroClasses HeroClass;
        public object Room;
        public Socket Socket;
        public bool Closed;
        public Decoder Decoder = Encoding.UTF8.GetDecoder();
        public StringBuilder Pending = new StringBuilder();
    }

    public class Profile
    {
        public string UDID;
        public int Gold;
        public int PotXp, PotHp, PotPw;
        public int Rating;
        public int SurpriseChests;
        public bool UnlockedWarlock, UnlockedSorcerer, UnlockedPotions, DailyChest;
        public int FreeGoldSecondsLeft;
        public Dictionary<Hero.HeroClasses, int> Level = new Dictionary<Hero.HeroClasses, int>();
        public Dictionary<Hero.HeroClasses, int> Exp = new Dictionary<Hero.HeroClasses, int>();
    }

    public static readonly Hero.HeroClasses[] CLASSES = { Hero.HeroClasses.SHAMAN, Hero.HeroClasses.WIZARD,
        Hero.HeroClasses.PRIEST, Hero.HeroClasses.WARLOCK, Hero.HeroClasses.SORCERER };

    // settings
    public int Port;
    public string ClientVersion = GameClient.CLIENT_VERSION;
    public List<string> BannedUDIDs = new List<string>();
    // game rules sent at login
    public int StartGold = 200, StartRating = 0, ExpNextRateBase = 50, BaseHp = 100, HpPerLevel = 10, PowerPerLevel = 2;
    public int SkillLevel3 = 2, SkillLevel4 = 4, SkillLevel5 = 6, GoldFee = 10;
    public float GlobalCooldown = 0.5f;
    // kept up to date by the matches part
    public int InMatchmaking;
    public int Playing;
    public string MatchingString = string.Empty;

    readonly List<Client> m_kClients = new List<Client>();
    readonly Dictionary<string, Profile> m_kProfiles = new Dictionary<string, Profile>();
    readonly Dictionary<MsgTypes, Action<Client, MsgPacket>> m_kHandlers = new Dictionary<MsgTypes, Action<Client, MsgPacket>>();
    TcpListener m_pListener;
    Thread m_pThread;
    volatile bool m_bRunning;
    int m_iNextID = 1;
    int m_iNextBotID = 100000;
    readonly byte[] m_kBuffer = new byte[8192];

    partial void RegisterMatchHandlers();
    partial void TickMatches(float fDeltaSeconds);
    partial void OnClientGone(Client c);

    public GameServer(int iPort)
    {
        Port = iPort;
        On(MsgTypes.CLASS_SELECT, OnClassSelect);
        On(MsgTypes.PING, OnPing);
        RegisterShopHandlers();
        RegisterMatchHandlers();
    }

    public IEnumerable<Client> Clients
    {
        get { return m_kClients; }
    }

    public int NewBotID()
    {
        return m_iNextBotID++;
    }

    public void On(MsgTypes eType, Action<Client, MsgPacket> pHandler)
    {
        m_kHandlers[eType] = pHandler;
    }

    // binds the port (0 picks a free one, read back from Port) and runs the loop on a background thread
    public void Start()
    {
        Bind();
        m_pThread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
        m_pThread.Start();
    }

    // binds and runs the loop on the calling thread
    public void Run()
    {
        Bind();
        Loop();
    }

    public void Stop()
    {
        m_bRunning = false;
        if (m_pThread != null && m_pThread != Thread.CurrentThread)
            m_pThread.Join();
        m_pListener.Stop();
        foreach (Client c in m_kClients)
            c.Socket.Close();
        m_kClients.Clear();
        Log("stopped");
    }

    void Bind()
    {
        m_pListener = new TcpListener(IPAddress.Loopback, Port);
        m_pListener.Start();
        Port = ((IPEndPoint)m_pListener.LocalEndpoint).Port;
        m_bRunning = true;
        Log("listening on 127.0.0.1:" + Port + " (client version " + ClientVersion + ")");
    }

    void Loop()
    {
        Stopwatch kClock = Stopwatch.StartNew();
        double fLastTick = 0, fSecondsAcc = 0;
        while (m_bRunning)
        {
            while (m_pListener.Pending())
                Accept(m_pListener.AcceptSocket());
            foreach (Client c in m_kClients.ToArray())
                Read(c);
            foreach (Client c in m_kClients.ToArray())
            {
                if (c.Closed)
                    Drop(c);
            }

            double fNow = kClock.Elapsed.TotalSeconds;
            if (fNow - fLastTick >= 0.05)
            {
                float fDelta = (float)(fNow - fLastTick);
                fLastTick = fNow;
                Guard("tick", () => TickMatches(fDelta));
                fSecondsAcc += fDelta;
                for (; fSecondsAcc >= 1.0; fSecondsAcc -= 1.0)
                {
                    foreach (Profile pr in m_kProfiles.Values)
                        pr.FreeGoldSecondsLeft = Math.Max(0, pr.FreeGoldSecondsLeft - 1);
                }
            }
            Thread.Sleep(5);
        }
    }

    void Accept(Socket s)
    {
        s.NoDelay = true;
        Client c = new Client { ID = m_iNextID++, Socket = s };
        m_kClients.Add(c);
        Log("client " + c.ID + " connected");
        Send(c, new MsgPacket(MsgTypes.START, c.ID + string.Empty));
    }

    void Read(Client c)
    {
        try
        {
            if (c.Socket.Poll(0, SelectMode.SelectRead) && c.Socket.Available == 0)
            {
                c.Closed = true;
                return;
            }
            while (c.Socket.Available > 0)
            {
                int n = c.Socket.Receive(m_kBuffer);
                char[] kChars = new char[c.Decoder.GetCharCount(m_kBuffer, 0, n)];
                c.Decoder.GetChars(m_kBuffer, 0, n, kChars, 0);
                c.Pending.Append(kChars);
            }
        }
        catch (Exception)
        {
            c.Closed = true;
            return;
        }

        string strAll = c.Pending.ToString();
        int iEnd = strAll.LastIndexOf('\n');
        if (iEnd < 0)
            return;
        c.Pending.Clear().Append(strAll, iEnd + 1, strAll.Length - iEnd - 1);
        foreach (string strLine in strAll.Substring(0, iEnd).Split('\n'))
        {
            MsgPacket p = MsgPacket.Parse(strLine);
            if (p == null)
            {
                if (strLine.Trim().Length > 0)
                    Log("<- " + c.ID + " unreadable: " + strLine);
                continue;
            }
            Dispatch(c, p);
        }
    }

    void Dispatch(Client c, MsgPacket p)
    {
        if (p.Type != MsgTypes.PING)
            Log("<- " + c.ID + " " + p);
        if (c.Profile == null && p.Type != MsgTypes.CLASS_SELECT && p.Type != MsgTypes.PING)
        {
            Log("ignored: client " + c.ID + " has not logged in");
            return;
        }
        Action<Client, MsgPacket> pHandler;
        if (m_kHandlers.TryGetValue(p.Type, out pHandler))
            Guard(p.Type.ToString(), () => pHandler(c, p));
        else
            Log("no handler for " + p.Type);
    }

    void Drop(Client c)
    {
        m_kClients.Remove(c);
        c.Socket.Close();
        Log("client " + c.ID + " disconnected");
        Guard("client gone", () => OnClientGone(c));
        foreach (Client pOther in m_kClients)
            Send(pOther, new MsgPacket(MsgTypes.DISCONNECT, c.ID + string.Empty));
    }

    protected void Send(Client c, MsgPacket p)
    {
        if (c.Socket == null || c.Closed)
            return;
        if (p.Type != MsgTypes.PING)
            Log("-> " + c.ID + " " + p);
        try
        {
            c.Socket.Send(Encoding.UTF8.GetBytes(p + "\n"));
        }
        catch (Exception)
        {
            c.Closed = true;
        }
    }

    void Guard(string strWhat, Action pAction)
    {
        try
        {
            pAction();
        }
        catch (Exception e)
        {
            Log("error in " + strWhat + ": " + e);
        }
    }

    protected static void Log(string strLine)
    {
        Console.WriteLine("[server] " + strLine);
    }

    void OnPing(Client c, MsgPacket p)
    {
        int iOnline = 0;
        foreach (Client pOther in m_kClients)
        {
            if (pOther.Socket != null && !pOther.Closed)
                iOnline++;
        }
        Send(c, new MsgPacket(MsgTypes.PING, c.ID + "_" + p.GetField(1) + "_" + iOnline + "_" + InMatchmaking + "_" + Playing + "_"
                                             + MatchingString.Replace('_', ' ')));
    }

    void OnClassSelect(Client c, MsgPacket p)
    {
        string strUDID = p.GetField(2);
        if (p.GetField(1) != ClientVersion)
        {
            Send(c, new MsgPacket(MsgTypes.CLIENT_VERSION_REJECT, c.ID + string.Empty));
            return;
        }
        if (BannedUDIDs.Contains(strUDID))
        {
            Send(c, new MsgPacket(MsgTypes.CLIENT_BANNED, c.ID + string.Empty));
            return;
        }

        Profile pProfile;
        if (!m_kProfiles.TryGetValue(strUDID, out pProfile))
        {
            pProfile = NewProfile(strUDID);
            m_kProfiles.Add(strUDID, pProfile);
        }
        c.Profile = pProfile;
        c.Nickname = p.GetField(3);
        c.HeroClass = (Hero.HeroClasses)Enum.Parse(typeof(Hero.HeroClasses), p.GetField(4));

        string strHost = (Dns.GetHostName() + ":" + Port).Replace('_', '-');
        Send(c, new MsgPacket(MsgTypes.CLASS_CONFIRM, c.ID + "_" + c.Nickname + "_" + (int)c.HeroClass + "_" + strHost + "_"
                                                      + GlobalCooldown.ToString(System.Globalization.CultureInfo.InvariantCulture) + "_"
                                                      + (pProfile.DailyChest ? 1 : 0) + "_" + pProfile.FreeGoldSecondsLeft + "_"
                                                      + FreeGoldAmount + "_" + GoldFee));
        SendPlayerData(c);
    }

    Profile NewProfile(string strUDID)
    {
        Profile pProfile = new Profile { UDID = strUDID, Gold = StartGold, Rating = StartRating, DailyChest = true };
        foreach (Hero.HeroClasses eClass in CLASSES)
        {
            pProfile.Level[eClass] = 1;
            pProfile.Exp[eClass] = 0;
        }
        return pProfile;
    }

    // the per-class "CLLXXX" entries joined by ',': class digit, level in 2 digits, xp in 3 digits
    public static string ClassDataString(Profile pProfile)
    {
        List<string> kEntries = new List<string>();
        foreach (Hero.HeroClasses eClass in CLASSES)
            kEntries.Add((int)eClass + Math.Min(pProfile.Level[eClass], 99).ToString("00") + Math.Min(pProfile.Exp[eClass], 999).ToString("000"));
        return string.Join(",", kEntries);
    }

    public void SendPlayerData(Client c)
    {
        Profile pr = c.Profile;
        Send(c, new MsgPacket(MsgTypes.UPDATE_PLAYER_DATA, c.ID + "_" + ClassDataString(pr) + "_" + ExpNextRateBase + "_" + pr.Gold + "_"
                                                           + BaseHp + "_" + HpPerLevel + "_" + PowerPerLevel + "_"
                                                           + (pr.UnlockedWarlock ? 1 : 0) + "_" + (pr.UnlockedSorcerer ? 1 : 0) + "_"
                                                           + SkillLevel3 + "_" + SkillLevel4 + "_" + SkillLevel5 + "_"
                                                           + (pr.UnlockedPotions ? 1 : 0) + "_" + pr.PotXp + "_" + pr.PotHp + "_" + pr.PotPw + "_"
                                                           + pr.Rating + "_" + pr.SurpriseChests));
    }
}

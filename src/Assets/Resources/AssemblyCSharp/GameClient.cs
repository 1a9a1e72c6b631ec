/*
 * Keeps one TCP connection to the game server and drives it from Update. Connect starts an
 * asynchronous connect that Update waits on; after that, each frame drains the socket, splits the
 * decoded text on newlines and turns each line into a MsgPacket. PING replies are consumed here,
 * and all other packets, START included, go to the listeners registered for their type. Send and
 * receive errors are only recorded in m_strLostReason; Update then closes the socket and
 * dispatches DISCONNECT. Pings start once START has set ID, with one outstanding at a time, and
 * AutoReconnect reopens a closed socket after RECONNECT_INTERVAL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

// The connection to the game server: TCP, one MsgPacket per line, read without blocking in Update.
public class GameClient : MonoBehaviour
{
    public enum Servers
    {
        Local,
        Live,
    }

    public static string CLIENT_VERSION = "1.0";
    /// <summary>
    /// Update reconnects only when this and m_bWantConnection (set by Connect) are both true.
    /// </summary>
    public static bool AutoReconnect = false;
    /// <summary>
    /// While true, Update stamps m_iQuietSince every frame, so time spent in this state is not
    /// counted in RTT.
    /// </summary>
    public static bool AvoidDisconnection = false;
    public static Servers Server = Servers.Local;

    const float PING_INTERVAL = 1.0f;
    const float RECONNECT_INTERVAL = 1.5f;

    /// <summary>
    /// Stays -1 until a START packet arrives; pings and the DISCONNECT dispatch need ID &gt;= 0.
    /// </summary>
    public int ID = -1;

    /// <summary>
    /// Static, so every instance shares one clock; it is not affected by Time.timeScale.
    /// </summary>
    static Stopwatch m_kClock = Stopwatch.StartNew();

    TcpClient m_pSocket;
    Task m_kConnectTask;
    bool m_bWantConnection = false;
    string m_strHost;
    /// <summary>
    /// Holds a send or receive error until Update turns it into ConnectionLost, so the socket is
    /// closed only from Update.
    /// </summary>
    string m_strLostReason;
    float m_fNextReconnect;
    float m_fNextPing;
    /// <summary>
    /// Send time in ms of the unanswered ping, or -1 when no ping is outstanding.
    /// </summary>
    int m_iPingSent = -1;
    int m_iQuietSince;
    float m_fRTT;
    /// <summary>
    /// Counts bytes in both directions; Update moves the total into m_iBps once per second.
    /// </summary>
    int m_iBytes;
    int m_iBps;
    float m_fNextBps;
    readonly byte[] m_kBuffer = new byte[8192];
    /// <summary>
    /// The decoder keeps the bytes of a UTF-8 character split between two reads, so the character
    /// still decodes whole on the next read.
    /// </summary>
    readonly Decoder m_pDecoder = Encoding.UTF8.GetDecoder();
    /// <summary>
    /// Decoded text after the last newline seen, waiting for the rest of its line.
    /// </summary>
    readonly StringBuilder m_kPending = new StringBuilder();
    readonly Dictionary<int, List<Action<MsgPacket>>> m_kListeners = new Dictionary<int, List<Action<MsgPacket>>>();

    int m_iUsersOnline;
    int m_iUsersInMatchmaking;
    int m_iUsersPlaying;
    string m_strUsersMatching = string.Empty;

    static string Setting(string strName, string strDefault)
    {
        string strValue = Environment.GetEnvironmentVariable(strName);
        return string.IsNullOrEmpty(strValue) ? strDefault : strValue;
    }

    public static string GetServerHost()
    {
        if (Server == Servers.Live)
            return Setting("WOW_SERVER_HOST", "127.0.0.1");
        return Setting("WOW_LOCAL_HOST", "localhost");
    }

    static int GetServerPort()
    {
        // int.Parse throws if WOW_SERVER_PORT holds something that is not a number.
        return int.Parse(Setting("WOW_SERVER_PORT", "7777"));
    }

    static int Now()
    {
        // Milliseconds since the class was first used, cast to int, which holds about 24.8 days.
        return (int)m_kClock.ElapsedMilliseconds;
    }

    // real time: the game may slow or stop its own clock
    static float Seconds()
    {
        return Now() / 1000.0f;
    }

    public bool IsConnected
    {
        // The connect task is cleared only after a successful connect, so this is false while
        // connecting.
        get { return m_pSocket != null && m_kConnectTask == null; }
    }

    // ms; a ping left unanswered counts as it waits, except while AvoidDisconnection (ads, store)
    public float RTT
    {
        get
        {
            if (m_iPingSent < 0 || AvoidDisconnection)
                return m_fRTT;
            // Example: with m_fRTT 40, a ping sent at 10000 and Now() at 10300, this gives 300,
            // and the value keeps growing until the reply arrives.
            return Mathf.Max(m_fRTT, Now() - Math.Max(m_iPingSent, m_iQuietSince));
        }
    }

    public int Bps()
    {
        return m_iBps;
    }

    public int GetUsersOnlineCount()
    {
        return m_iUsersOnline;
    }

    public int GetUsersInMatchmakingCount()
    {
        return m_iUsersInMatchmaking;
    }

    public int GetUsersPlayingCount()
    {
        return m_iUsersPlaying;
    }

    public string GetUsersMatchingString()
    {
        return m_strUsersMatching;
    }

    public void AddListener(int iType, Action<MsgPacket> pListener)
    {
        // Adding the same listener twice makes it run twice for each packet.
        if (!m_kListeners.ContainsKey(iType))
            m_kListeners.Add(iType, new List<Action<MsgPacket>>());
        m_kListeners[iType].Add(pListener);
    }

    // strHost null: the host of the current Server
    public void Connect(string strHost)
    {
        m_bWantConnection = true;
        m_strHost = strHost;
        // With a socket already open, only the host is stored; it is used on the next
        // StartConnecting.
        if (m_pSocket == null)
            StartConnecting();
    }

    public void Disconnect(string strReason)
    {
        // Does not clear m_bWantConnection, so AutoReconnect can open the connection again later.
        if (m_pSocket == null)
            return;
        Debug.Log("GameClient disconnect: " + strReason);
        CloseSocket();
        DeliverDisconnect();
    }

    public void SendToServer(MsgPacket kPacket)
    {
        // Also refuses while the connect is pending and once an error has been recorded.
        if (!IsConnected || m_strLostReason != null)
        {
            Debug.LogWarning("GameClient not connected, not sent: " + kPacket);
            return;
        }
        // A newline ends each packet; Data built through the MsgPacket constructor has no newlines
        // of its own.
        byte[] kBytes = Encoding.UTF8.GetBytes(kPacket + "\n");
        try
        {
            m_pSocket.Client.Send(kBytes);
            m_iBytes += kBytes.Length;
        }
        catch (Exception e)
        {
            // The socket is not closed here; Update does it on its next pass.
            m_strLostReason = e.Message;
        }
    }

    void StartConnecting()
    {
        string strHost = m_strHost == null ? GetServerHost() : m_strHost;
        Debug.Log("GameClient connecting to " + strHost + ":" + GetServerPort());
        m_pSocket = new TcpClient();
        // Turns off Nagle's algorithm, so small packets go out at once.
        m_pSocket.NoDelay = true;
        // Update polls this task; the constructor itself does not block.
        m_kConnectTask = m_pSocket.ConnectAsync(strHost, GetServerPort());
    }

    void CloseSocket()
    {
        m_pSocket.Close();
        m_pSocket = null;
        m_kConnectTask = null;
        // Resets all per-connection state: a recorded error, a pending ping, a partial line and
        // half-decoded bytes all belong to the old socket.
        m_strLostReason = null;
        m_iPingSent = -1;
        m_fRTT = 0.0f;
        m_kPending.Clear();
        m_pDecoder.Reset();
        // AutoReconnect waits until this time before trying again.
        m_fNextReconnect = Seconds() + RECONNECT_INTERVAL;
    }

    // tells the listeners (GameManager.OnDisconnect) that this client is gone
    void DeliverDisconnect()
    {
        if (ID < 0)
            return;
        // The packet's data is the old ID. ID is reset only after dispatch, so listeners still see
        // it during the call.
        Dispatch(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.DISCONNECT, ID + string.Empty));
        ID = -1;
    }

    void ConnectionLost(string strReason)
    {
        Debug.LogWarning("GameClient connection lost: " + strReason);
        CloseSocket();
        DeliverDisconnect();
    }

    void Update()
    {
        if (AvoidDisconnection)
            m_iQuietSince = Now();
        // Example: 500 bytes sent and received within one second give Bps() 500 for the following
        // second.
        if (Seconds() >= m_fNextBps)
        {
            m_iBps = m_iBytes;
            m_iBytes = 0;
            m_fNextBps = Seconds() + 1.0f;
        }

        if (m_pSocket == null)
        {
            if (m_bWantConnection && AutoReconnect && Seconds() >= m_fNextReconnect)
            {
                // Unity's SendMessage reaches the MonoBehaviours on this GameObject and logs an
                // error if none has OnClientReconnect.
                SendMessage("OnClientReconnect");
                StartConnecting();
            }
            return;
        }

        if (m_kConnectTask != null)
        {
            if (!m_kConnectTask.IsCompleted)
                return;
            // The task has finished but the socket is not connected; Exception wraps the socket
            // error in an AggregateException.
            if (!m_pSocket.Connected)
            {
                Debug.LogWarning("GameClient could not connect: " + (m_kConnectTask.Exception == null ? "refused" : m_kConnectTask.Exception.InnerException.Message));
                CloseSocket();
                return;
            }
            m_kConnectTask = null;
            // Lets the first ping go out as soon as ID is known.
            m_fNextPing = Seconds();
            Debug.Log("GameClient connected");
        }

        if (m_strLostReason == null)
            Receive();
        // m_pSocket may be null here because a listener called Disconnect during Receive.
        if (m_pSocket != null && m_strLostReason != null)
        {
            ConnectionLost(m_strLostReason);
            return;
        }

        // The ping data is "ID_sendTime"; the reply echoes the send time in field 1.
        if (m_pSocket != null && ID >= 0 && m_iPingSent < 0 && Seconds() >= m_fNextPing)
        {
            m_iPingSent = Now();
            SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.PING, ID + "_" + m_iPingSent));
        }
    }

    void Receive()
    {
        Socket pSocket = m_pSocket.Client;
        try
        {
            // A readable socket with nothing available means the server closed its end.
            if (pSocket.Poll(0, SelectMode.SelectRead) && pSocket.Available == 0)
            {
                m_strLostReason = "closed by the server";
                return;
            }
            // Drains everything that has arrived, so one frame can hold several packets.
            while (pSocket.Available > 0)
            {
                int n = pSocket.Receive(m_kBuffer);
                m_iBytes += n;
                char[] kChars = new char[m_pDecoder.GetCharCount(m_kBuffer, 0, n)];
                m_pDecoder.GetChars(m_kBuffer, 0, n, kChars, 0);
                m_kPending.Append(kChars);
            }
        }
        catch (Exception e)
        {
            m_strLostReason = e.Message;
            return;
        }

        string strAll = m_kPending.ToString();
        // Example: pending "A|1\nB|2\nC|" handles lines "A|1" and "B|2" and keeps "C|".
        int iEnd = strAll.LastIndexOf('\n');
        if (iEnd < 0)
            return;
        m_kPending.Clear().Append(strAll, iEnd + 1, strAll.Length - iEnd - 1);
        foreach (string strLine in strAll.Substring(0, iEnd).Split('\n'))
        {
            MsgPacket kPacket = MsgPacket.Parse(strLine);
            if (kPacket == null)
                continue;
            OnPacket(kPacket);
            // a listener may have disconnected: the rest of the lines belong to the old connection
            if (m_pSocket == null)
                return;
        }
    }

    void OnPacket(MsgPacket kPacket)
    {
        if (kPacket.Type == MsgPacket.MsgTypeInfo.MsgTypes.START)
        {
            // Field 0 is the client ID. START then falls through to Dispatch.
            ID = kPacket.ClientID();
            Debug.Log("GameClient id " + ID);
        }
        else if (kPacket.Type == MsgPacket.MsgTypeInfo.MsgTypes.PING)
        {
            // Measured from the later of the send time and the quiet stamp. Example: sent at 5000,
            // quiet until 8000, reply at 8050 gives 50, not 3050.
            m_fRTT = Now() - Math.Max(kPacket.GetInt(1), m_iQuietSince);
            m_iPingSent = -1;
            m_fNextPing = Seconds() + PING_INTERVAL;
            m_iUsersOnline = kPacket.GetInt(2);
            m_iUsersInMatchmaking = kPacket.GetInt(3);
            m_iUsersPlaying = kPacket.GetInt(4);
            m_strUsersMatching = kPacket.GetField(5);
            // PING is not dispatched to listeners.
            return;
        }
        Dispatch(kPacket);
    }

    void Dispatch(MsgPacket kPacket)
    {
        List<Action<MsgPacket>> kListeners;
        if (!m_kListeners.TryGetValue(MsgPacket.GetType(kPacket.Type), out kListeners))
            return;
        // The copy lets a listener add listeners during dispatch.
        foreach (Action<MsgPacket> pListener in kListeners.ToArray())
            pListener(kPacket);
    }

    void OnDestroy()
    {
        // Closes without dispatching DISCONNECT.
        if (m_pSocket != null)
            m_pSocket.Close();
    }
}

/*
 * Turns messages into and out of their wire form. The constructor splits Data into fields on '_',
 * and the Get methods read those fields by index. Parse reads a line such as "PING|3_5000" back
 * into a packet.
 */
using System;
using System.Globalization;

// One message between the game and its server; on the wire one line: "TYPE_NAME|field_field_...".
public class MsgPacket
{
    public class MsgTypeInfo
    {
        public enum MsgTypes
        {
            START,
            DISCONNECT,
            PING,
            CLASS_SELECT,
            CLASS_CONFIRM,
            UPDATE_PLAYER_DATA,
            CLIENT_VERSION_REJECT,
            CLIENT_BANNED,
            MATCH_REQUEST,
            WAITING_FOR_MATCH,
            MATCH_START,
            MATCH_LEAVE,
            MATCH_LEFT,
            MOVE,
            START_CAST,
            STOP_CAST,
            END_CAST,
            SKILL_HIT,
            STATUS_UPDATE,
            GAME_UPDATE,
            RESTORE_HP,
            RESPAWN,
            CHAT,
            BONUS_SPAWNED,
            BONUS_COLLECTED,
            SOFT_PURCHASE,
            SPIN_AND_WIN,
            FREE_GOLD,
            VALIDATE_PURCHASE,
            PURCHASE_START,
            PURCHASE_ABORTED,
            WATCH_ACHIEVEMENTS,
        }
    }

    public MsgTypeInfo.MsgTypes Type;
    public string Data;
    string[] m_kFields;

    public MsgPacket(MsgTypeInfo.MsgTypes eType, string strData)
    {
        Type = eType;
        // Newlines are replaced so a packet always stays on one line. Because fields split on '_',
        // a field value cannot contain '_', and empty data gives one empty field.
        Data = strData.Replace('\n', ' ').Replace('\r', ' ');
        m_kFields = Data.Split('_');
    }

    // the key listeners are registered under
    public static int GetType(MsgTypeInfo.MsgTypes eType)
    {
        return (int)eType;
    }

    // a wire line back into a packet, null when it is not one
    public static MsgPacket Parse(string strLine)
    {
        int iSep = strLine.IndexOf('|');
        MsgTypeInfo.MsgTypes eType;
        // The type is matched by its exact enum name. Enum.TryParse also accepts a number, so
        // "2|x" parses as PING.
        if (iSep < 0 || !Enum.TryParse(strLine.Substring(0, iSep), out eType))
            return null;
        // Strips the '\r' left by lines ended with "\r\n".
        return new MsgPacket(eType, strLine.Substring(iSep + 1).TrimEnd('\r'));
    }

    public int ClientID()
    {
        return GetInt(0);
    }

    public string GetField(int i)
    {
        // An index past the end gives an empty string, so GetInt and GetFloat throw
        // FormatException for a missing field.
        return i < m_kFields.Length ? m_kFields[i] : string.Empty;
    }

    public int GetInt(int i)
    {
        // Uses the invariant culture so parsing does not depend on the device's locale.
        return int.Parse(GetField(i), CultureInfo.InvariantCulture);
    }

    public float GetFloat(int i)
    {
        return float.Parse(GetField(i), CultureInfo.InvariantCulture);
    }

    public bool GetBool(int i)
    {
        string strField = GetField(i);
        // Only "1" or "true" (in any case) count as true; anything else, a missing field included,
        // is false.
        return strField == "1" || strField.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    public override string ToString()
    {
        // The same form Parse reads back, minus the newline SendToServer adds.
        return Type + "|" + Data;
    }
}

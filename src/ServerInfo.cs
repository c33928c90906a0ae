/*
 * Describes one listed game server: identity, mode, player counts, version and measured ping.
 * SetData fills it from one ';'-separated line. The URL properties build query strings from it,
 * and CompareTo orders servers by ping for sorting.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;

[SerializableAttribute]
public class ServerInfo : IComparable<ServerInfo>
{
    /// <summary>
    /// These values are what the quick-join filters compare gameMode against.
    /// </summary>
    public const int GameModeLevel = 1;
    public const int GameModeArena = 2;
    public const int GameModeRogueLike = 3;
    public const int GameModeUGC = 4; //User Generated Content

    public string serverName = string.Empty;
    public string serverIP = string.Empty;
    public uint serverID=0;
    public bool hasPassword = false;
    public byte serverVisibility = 0;

    public int gameMode;
    public string levelName = string.Empty;
    public int levelInfo;
    public ulong ugcLevelInfo = 0;
    public ushort maxPlayers;
    public ushort numPlayers = 0;
    public string version = string.Empty;

    /// <summary>
    /// -1 marks a ping that has not been measured.
    /// </summary>
    public int ping = -1;
    public int timeUpdated = 0;
    public int timeStarted = 0;
    

    public object data;
    public object host;

    public ServerInfo()
    {
	}

	public ServerInfo(string serverName, byte serverVisibility, int gameMode, string levelName, ushort maxPlayers, ushort numPlayers,
        string version, int levelInfo = -1, ulong ugcLevelInfo = 0)
	{
		this.serverName = serverName;
        this.serverVisibility = serverVisibility;
		this.gameMode = gameMode;
		this.levelName = levelName;
        this.levelInfo = levelInfo;
        this.ugcLevelInfo = ugcLevelInfo;
		this.maxPlayers = maxPlayers;
		this.numPlayers = numPlayers;
        this.version = version;
	}

    /// <summary>
    /// Sorts ascending by ping, with unmeasured servers last. Comparing 30 with -1 gives -1, so the
    /// 30 ms server sorts first; two unmeasured servers compare equal.
    /// </summary>
    public int CompareTo(ServerInfo other)
    {
        if(ping < 0) { return other.ping < 0 ? 0 : 1; }
        if(other.ping < 0) { return -1; }
        if(ping > other.ping) { return 1; }
        if(ping < other.ping) { return -1; }
        return 0;
    }

    public string URLStringForAdd{
        get
        {
            // The version sent comes from the runtime version constant, not the version field.
            // ';', the separator that SetData splits on, is among the extra characters passed to
            // URLEncode.
            return
                "?servername=" + NetUtils.URLEncode(serverName, new char[] { ';', '\\', '/' }) + 
                "&haspassword=" + (hasPassword ? "1" : "0") +
                "&gamemode=" + gameMode +
                "&maxplayers=" + maxPlayers +
                "&numplayers=" + numPlayers +
                "&version=" + NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion, new char[] { ';', '\\', '/' });
        }
    }
    public string URLStringForUpdate {
        get
        {
            return
                "?numplayers=" + numPlayers +
                "&timestarted=" + timeStarted;
        }
    }
    public string URLStringForRemove() { return string.Empty; }

    public bool SetData(string dataLine)
    {
        // Expects exactly nine fields, in this order: id, name, IP, password flag, mode, max
        // players, players, version and update time. Any other count fails.
        string[] line = dataLine.Split(new char[] { ';' });
        if(line.Length != 9)
        {
            Debug.LogError("Data from server does not contain expected data numer (Expected 9, Received " + line.Length + ")");
            return false;
        }

        UInt32 tempUint;

        // When a field fails, the method returns false, but fields parsed before it keep their new
        // values.
        if (UInt32.TryParse(line[0].Trim(new char[]{' ','\r'}), out tempUint))
        {
            serverID = tempUint;
        }
        else
        {
            Debug.LogError("Failed to parse serverID from data: " + line[0]);
            return false;
        }
        serverName = line[1].Trim();
        serverIP = line[2].Trim();
        if (UInt32.TryParse(line[3].Trim(), out tempUint))
        {
            // Any nonzero value, such as 2, counts as having a password.
            hasPassword = tempUint == 0 ? false : true;
        }
        else
        {
            Debug.LogError("Failed to parse hasPassword from data: " + line[3]);
            return false;
        }
        if (UInt32.TryParse(line[4], out tempUint))
        {
            gameMode = (int)tempUint;
        }
        else
        {
            Debug.LogError("Failed to parse gameMode from data: " + line[4]);
            return false;
        }
        if (UInt32.TryParse(line[5], out tempUint))
        {
            // The value is cast to ushort, so 70000 becomes 4464.
            maxPlayers = (ushort)tempUint;
        }
        else
        {
            Debug.LogError("Failed to parse maxPlayers from data: " + line[5]);
            return false;
        }
        if (UInt32.TryParse(line[6].Trim(), out tempUint))
        {
            numPlayers = (ushort)tempUint;
        }
        else
        {
            Debug.LogError("Failed to parse numPlayers from data: " + line[6]);
            return false;
        }
        version = line[7].Trim();
        if (UInt32.TryParse(line[8].Trim(), out tempUint))
        {
            // Values above int.MaxValue turn negative in the cast.
            timeUpdated = (int)tempUint;
        }
        else
        {
            Debug.LogError("Failed to parse timeUpdated from data: " + line[8]);
            return false;
        }
        return true;
    }
}

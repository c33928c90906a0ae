/*
 * Keeps a shared, sorted list of game servers and lets players join one by index, with a password
 * step, or quick-join the best open server of a chosen mode. RefreshServers asks ServerListManager
 * for the list, and GotServerList refills serverList when it arrives. UpdateList then refreshes
 * the display every two seconds while pings come in. The QuickJoin methods set one mode flag,
 * restart SearchQuickJoin and refresh the list if it is stale. SearchQuickJoin reads the static
 * list and flags, and CancelQuickJoin clears the flags so a running search stops at its next
 * check.
 */
using Beebyte.Obfuscator;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServerBrowser : MonoBehaviour
{
    /// <summary>
    /// Set after each list arrival so UpdateList repaints once more, even if pinging has already
    /// finished.
    /// </summary>
    private bool wasPinging = false;
    public static List<ServerInfo> serverList = new List<ServerInfo>(50);
    public static byte ModeFilter = 0;
    /// <summary>
    /// Starts far in the past so the first quick join always counts the list as stale and refreshes
    /// it.
    /// </summary>
    public static float LastServerRetrieveTime = -100;

    public static ServerBrowser Instance;

    public static bool DoQuickLaunchLevel = false;
    public static bool DoQuickLaunchArena = false;
    public static bool DoQuickLaunchRogueLike = false;

    /// <summary>
    /// Remembers the server chosen in JoinServerSB that needs a password, until
    /// JoinServerSBPassword uses it.
    /// </summary>
    static ServerInfo PasswordProtectedServer = null;
    static float LastJoinTime = 0;

    const float QuickLaunchServerRefreshMinSecs = 15;

    void Awake()
    {
        Instance = this;

        // Static fields outlive this component, so a new instance clears entries left by an
        // earlier one.
        if (serverList != null) { serverList.Clear(); }
        else { serverList = new List<ServerInfo>(50); }
    }

    void OnEnable()
    {
        Instance = this;
        StartCoroutine(UpdateList());
    }

    void OnDisable()
    {
        StopCoroutine("UpdateList");
        StopCoroutine("SearchQuickJoin");
    }

    public void RefreshServers()
    {
        if (!ServerListManager.IsDownloadingList)
        {
            ServerListManager.GetServerList(GotServerList);
        }
    }

    [SkipRename]
    public void GotServerList(bool success, ServerInfo[] servers)
    {
        // Only a successful fetch updates the retrieve time, so after a failure quick joins keep
        // asking for a refresh.
        if (!success)
        {
            Debug.LogWarning("Failed to retrieve server list");
        }
        else {
            LastServerRetrieveTime = Time.time;
        }

        // The list is cleared even on failure, so a failed fetch with null servers leaves it
        // empty.
        serverList.Clear();
        if (servers != null)
        {
            serverList.AddRange(servers);
        }
        serverList.Sort();

        PopulateList();
        wasPinging = true;
    }

    IEnumerator UpdateList()
    {
        while (enabled)
        {
            yield return new WaitForSeconds(2f);
            // Repaints each tick while pings are arriving, plus one final tick after they stop,
            // when wasPinging turns false.
            if (ServerListManager.IsPingingServers || wasPinging)
            {
                wasPinging = ServerListManager.IsPingingServers;
                PopulateList();
            }
        }
    }

    IEnumerator SearchQuickJoin()
    {
        // The waits give a refresh started by a QuickJoin call time to arrive and be pinged before
        // a server is chosen.
        yield return new WaitForSeconds(2f);

        if (ServerListManager.IsPingingServers)
        {
            yield return new WaitForSeconds(3f);
        }

        // Any cleared flag here means CancelQuickJoin ran during the wait.
        if (!DoQuickLaunchLevel && !DoQuickLaunchArena && !DoQuickLaunchRogueLike)
        {
            yield break;
        }

        ServerInfo joinServerInfo = null;
        int lowestPing = int.MaxValue;

        for(int i=0; i<serverList.Count; i++)
        {
            if(DoQuickLaunchLevel && serverList[i].gameMode != ServerInfo.GameModeLevel) { continue; }
            if(DoQuickLaunchArena && serverList[i].gameMode != ServerInfo.GameModeArena) { continue; }
            if (DoQuickLaunchRogueLike && serverList[i].gameMode != ServerInfo.GameModeRogueLike) { continue; }
            
            if( serverList[i].numPlayers >= serverList[i].maxPlayers){ continue; }

            if(serverList[i].hasPassword) { continue; }

            // A negative ping counts as unmeasured. Such a server is kept only while no measured
            // one has been seen. For example, with pings -1, 80, -1, 40 the pick ends on the 40 ms
            // server, and with all -1 the last one wins.
            if(serverList[i].ping < 0)
            {
                if(lowestPing == int.MaxValue) { joinServerInfo = serverList[i]; }
                continue;
            }

            if(serverList[i].ping < lowestPing)
            {
                lowestPing = serverList[i].ping;
                joinServerInfo = serverList[i];
            }

        }

        if (!DoQuickLaunchLevel && !DoQuickLaunchArena && !DoQuickLaunchRogueLike)
        {
            yield break;
        }

        bool connecting = false;

        if(joinServerInfo != null && !string.IsNullOrEmpty(joinServerInfo.serverIP))
        {
            connecting = NetworkManager.Instance.JoinServer(joinServerInfo);
        }


        // If no join started, the search waits one second. It leaves the flags alone if a cancel
        // came meanwhile, and clears them either way.
        if (!connecting)
        {
            yield return new WaitForSeconds(1f);
            if (!DoQuickLaunchLevel && !DoQuickLaunchArena && !DoQuickLaunchRogueLike)
            {
                yield break;
            }
        }

        DoQuickLaunchLevel = false;
        DoQuickLaunchArena = false;
        DoQuickLaunchRogueLike = false;
    }
    
    public void PopulateList()
    {
    }

    public void UpdateTable()
    {
    }

    /// <summary>
    /// Left-pads with zeros to five characters, so "42" becomes "00042". Longer strings come back
    /// unchanged.
    /// </summary>
    string PadString(string str)
    {
        while(str.Length < 5) { str = "0" + str; }
        return str;
    }

    public void JoinServerSB(string serverIndex)
    {
        if (NetworkManager.Instance.IsTryingToConnect)
        {
            Debug.LogWarning("JoinServerSB called when trying to connect");
            return;
        }
        if (NetworkManager.Instance.IsConnected)
        {
            Debug.LogWarning("JoinServerSB called while already connected");
            return;
        }
        // Ignores join attempts less than three seconds after the last one.
        if (LastJoinTime > Time.time - 3f) { return; }
        LastJoinTime = Time.time;
        PasswordProtectedServer = null;

        // serverIndex is a decimal index into serverList. Text that is not a number makes
        // int.Parse throw.
        int index = int.Parse(serverIndex);
        if (serverList.Count > index)
        {
            if (!NetworkManager.Instance.IsVersionCompatible(serverList[index].version))
            {
                Debug.Log("Version mismatch (Server = " + serverList[index].version + ")");
                return;
            }

            // Password servers are not joined here. They are parked for JoinServerSBPassword.
            if (serverList[index].hasPassword)
            {
                PasswordProtectedServer = serverList[index];
                return;
            }

            NetworkManager.Instance.JoinServer(serverList[index]);
        }
    }

    public void JoinServerSBPassword()
    {
        if (PasswordProtectedServer == null) { return; }
        if (LastJoinTime > Time.time - 3f) { return; }
        LastJoinTime = Time.time;
        ServerInfo serverInfo = PasswordProtectedServer;
        // Cleared before joining so the parked server is used once only.
        PasswordProtectedServer = null;
        NetworkManager.Instance.JoinServer(serverInfo);
    }
    
    public static void QuickJoinDeathMatch()
    {
        DoQuickLaunchLevel = true;
        DoQuickLaunchArena = false;
        DoQuickLaunchRogueLike = false;

        if (Instance) { Instance.StopCoroutine("SearchQuickJoin"); }
        if (Instance) { Instance.StartCoroutine(Instance.SearchQuickJoin()); }
        // The list is refetched only when the last successful retrieval is over 15 seconds old.
        if (LastServerRetrieveTime < Time.time - QuickLaunchServerRefreshMinSecs && Instance) { Instance.RefreshServers(); }
    }

    public static void QuickJoinHorde()
    {
        DoQuickLaunchLevel = false;
        DoQuickLaunchArena = true;
        DoQuickLaunchRogueLike = false;

        if (Instance) { Instance.StopCoroutine("SearchQuickJoin"); }
        if (Instance) { Instance.StartCoroutine(Instance.SearchQuickJoin()); }
        if (LastServerRetrieveTime < Time.time - QuickLaunchServerRefreshMinSecs && Instance) { Instance.RefreshServers(); }
    }

    public static void QuickJoinZoccer()
    {
        DoQuickLaunchLevel = false;
        DoQuickLaunchArena = false;
        DoQuickLaunchRogueLike = true;

        if (Instance) { Instance.StopCoroutine("SearchQuickJoin"); }
        if (Instance) { Instance.StartCoroutine(Instance.SearchQuickJoin()); }
        if (LastServerRetrieveTime < Time.time - QuickLaunchServerRefreshMinSecs && Instance) { Instance.RefreshServers(); }
    }

    public static void CancelQuickJoin()
    {
        DoQuickLaunchLevel = false;
        DoQuickLaunchArena = false;
        DoQuickLaunchRogueLike = false;
        if (Instance) { Instance.StopCoroutine("SearchQuickJoin"); }
    }
}

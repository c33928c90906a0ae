/*
 * Keeps a client-side list of game servers fetched from a web lobby, measures latency to them, and
 * advertises the local server to that lobby. Static methods only raise flags (DownloadList,
 * AddServer, UpdateServer), and the per-frame Update of a live instance turns those flags into
 * coroutines that make the web requests. A download parses the lobby reply, merges it into the
 * servers dictionary keyed by server id, drops stale entries against the lobby's own clock, and
 * hands an array to the waiting callback. Latency is measured two ways: PingServers uses Unity
 * Ping objects over the dictionary, and, when DoPING is set, UDP ping packets go out in batches
 * whose replies PingReceived queues under a lock and Update matches back to
 * ServerBrowser.serverList entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TNet;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ServerListManager : MonoBehaviour
{
    public static string BaseURL = "http://www.gameservers.example/lobby/servers/";
    public const string AddServerPage = "addserver.php";
    public const string UpdateServerPage = "updateserver.php";
    public const string RemoveServerPage = "removeserver.php";
    public const string GetServerListPage = "getserverlist.php";
    /// <summary>
    /// RemoveOutOfDateServers drops entries whose timeUpdated lags the lobby time by more than
    /// this; Update also uses the same value as the cap on UDP pings in flight at once.
    /// </summary>
    private const int ServerOutOfDateSeconds = 10;
    /// <summary>
    /// Per-server wait in PingServers, measured against Time.time, before a Unity Ping is given up
    /// as -1.
    /// </summary>
    private const float PingTimeoutSeconds = 1.75f;
    public const float TimeBetweenServerUpdates = 3.1f;

    /// <summary>
    /// Milliseconds after which an unanswered UDP ping is dropped from CurrentPings.
    /// </summary>
    private const int PingTimeut = 3000;

    /// <summary>
    /// Enables the UDP ping path, checked both in Update and after a download finishes.
    /// </summary>
    public static bool DoPING = false;

    public Dictionary<uint, ServerInfo> servers = new Dictionary<uint, ServerInfo>();
    public static float LastServerUpdateTime = 0f;
    public static ServerInfo thisServer = null;

    private static ServerListCallback CurrentCallback = null;

    private static bool DownloadList = false;
    private static bool DownloadingList = false;


    private static bool AddServer = false;
    private static bool UpdateServer = false;


    /// <summary>
    /// Reused by RemoveOutOfDateServers for its walk over servers.
    /// </summary>
    public Dictionary<uint, ServerInfo>.Enumerator serversEnumerator;

    public delegate void ServerListCallback(bool success, ServerInfo[] servers);

    public static bool IsDownloadingList
    {
        // Covers both the queued state and the running coroutine, so callers see true from the
        // request until the download ends.
        get { return DownloadingList || DownloadList; }
    }

    public static bool PingingServers = false;
    public static bool IsPingingServers
    {
        get { return PingingServers; }
    }

    /// <summary>
    /// Gets the server list from the originating database.
    /// </summary>
    /// <param name="callback"></param>

    public static void GetServerList(ServerListCallback callback)
    {
        // A request made while one is only queued replaces the stored callback, so just the latest
        // caller is answered.
        if (DownloadingList)
        {
            // While fetching this callback is going to be ignored, so don't accept it.
            return;
        }

        DownloadList = true;
        CurrentCallback = callback;
    }

    public void Update()
    {
        if (DownloadList && !DownloadingList)
        {
            DownloadList = false;
            DownloadingList = true;

            // A running ping pass is halted before the list is replaced; PingServers also stops
            // itself when it sees a download pending.
            PingingServers = false;
            StopCoroutine("PingServers");

            StartCoroutine(DownloadServerList(CurrentCallback));
        }

        if (AddServer)
        {
            AddServer = false;
            StartCoroutine(AddServerCoroutine());
        }

        if (UpdateServer)
        {
            UpdateServer = false;

            if (thisServer != null)
            {
                // The count is refreshed just before each update so the lobby receives the current
                // player total plus one.
                thisServer.numPlayers = (ushort)(TNManager.players.size + 1);
                StartCoroutine(UpdateServerCoroutine());
            }
        }

        if (DoPING && PingingServers)
        {
            // Replies are matched to pending pings by endpoint; latency is reply time minus send
            // time in ms, e.g. sent at 5000 and stamped 5042 gives 42. Replies with no pending
            // entry are discarded by the Clear.
            if (CurrentPings.Count < ServerOutOfDateSeconds)
            {
                // PingReceived writes this dictionary under the same lock, so draining must hold
                // it too.
                lock (UnprocessedPings)
                {
                    // Are there pings to be processed?
                    var pings = UnprocessedPings.GetEnumerator();
                    while (pings.MoveNext())
                    {
                        PingAction action;
                        if (CurrentPings.TryGetValue(pings.Current.Key, out action))
                        {
                            // Guards against the browser list having shrunk since the ping was
                            // sent.
                            if (action.serverId < ServerBrowser.serverList.Count)
                            {
                                ServerBrowser.serverList[action.serverId].ping = (int)(pings.Current.Value - action.pingStart);
                            }
                            CurrentPings.Remove(pings.Current.Key);
                        }
                    }
                    UnprocessedPings.Clear();
                }
            }

            // Milliseconds from DateTime ticks, on the same base as pingStart, so the subtraction
            // below is in ms.
            long nowMs = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
            // Keys are gathered first because removing from a dictionary while enumerating it
            // throws.
            var timedOut = new List<System.Net.IPEndPoint>();
            var pending = CurrentPings.GetEnumerator();
            while (pending.MoveNext())
            {
                if (nowMs - pending.Current.Value.pingStart > PingTimeut)
                {
                    timedOut.Add(pending.Current.Key);
                }
            }
            for (int t = 0; t < timedOut.Count; t++)
            {
                CurrentPings.Remove(timedOut[t]);
            }

            if (CurrentPings.Count < ServerOutOfDateSeconds)
            {
                // Finished once nothing is pending and PingingServerID has passed the last list
                // index.
                if (CurrentPings.Count == 0 && PingingServerID == ServerBrowser.serverList.Count)
                {
                    //All other pings are processed, all server ids are exhausted. We're finished here.
                    PingingServers = false;
                }
                else
                {
                    // Tops up to ten in flight: with 7 pending, 3 more are sent.
                    int numNewBatch = ServerOutOfDateSeconds - CurrentPings.Count;
                    PingNextBatch(numNewBatch);
                }
            }
        }
    }

    public static long PingSendTime = 0;
    public static long PingReceivedTime = 0;
    public static int PingingServerID = 0;
    public static Dictionary<System.Net.IPEndPoint, PingAction> CurrentPings = new Dictionary<System.Net.IPEndPoint, PingAction>(10);
    public static Dictionary<System.Net.IPEndPoint, long> UnprocessedPings = new Dictionary<System.Net.IPEndPoint, long>(10);

    public class PingAction
    {
        public int serverId;
        public System.Net.IPEndPoint ip;
        public long pingStart;
    }

    private void PingNextBatch(int numBatch)
    {
        // Resumes where the previous batch stopped; the index advances even when UDP is
        // unavailable, so those servers are skipped rather than retried.
        for (int i = PingingServerID, end = PingingServerID + numBatch; i < end; i++)
        {
            if (ServerBrowser.serverList == null || ServerBrowser.serverList.Count <= i)
            {
                break;
            }

            if (TNManager.canUseUDP)
            {
                PingAction action;
                action = new PingAction();
                action.serverId = i;
                action.pingStart = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
                var address = TNet.Tools.ResolveEndPoint(ServerBrowser.serverList[i].serverIP, NetworkManager.UDPPort);
                action.ip = address;
                // Keyed by endpoint, so two list entries resolving to the same address overwrite
                // each other and only the later index gets the result.
                CurrentPings[address] = action;

                TNManager.client.BeginSend(Packet.RequestPing);
                TNManager.client.EndSend(address);
            }


            PingingServerID++;
        }
    }

    public static void PingReceived(System.Net.IPEndPoint ip, long pingTime)
    {
        // Replies arriving outside a ping run are ignored.
        if (!PingingServers)
            return;

        lock (UnprocessedPings)
        {
            // A second reply from the same endpoint before the next Update overwrites the first
            // timestamp.
            UnprocessedPings[ip] = pingTime;
        }
    }

    /// <summary>
    /// Coroutine function that downloads the server list and callsback when finished.
    /// </summary>
    /// <param name="callback"></param>
    /// <returns></returns>

    public IEnumerator DownloadServerList(ServerListCallback callback)
    {
        var listDownload = new WWW(BaseURL + GetServerListPage);

        yield return listDownload;

        // If we're inactive or there's an error, escape; the caller learns of an error.
        if (!enabled || !string.IsNullOrEmpty(listDownload.error))
        {
            // Cleared even when disabled so later GetServerList calls are not refused forever.
            DownloadingList = false;
            if (enabled)
            {
                callback(false, null);
            }
            yield break;
        }

        // The first line is the lobby's current time as an integer; each later line describes one
        // server for ServerInfo.SetData, and lines it rejects are skipped.
        var lines = Regex.Split(listDownload.text, @"<br>");
        bool failedRead = false;

        if (listDownload.error != null)
        {
            failedRead = true;
            Debug.LogError("Failed to download server list");
        }

        if (lines.Length == 0)
        {
            failedRead = true;
            Debug.LogError("No data retrieved from server when getting server list");
        }

        int serverTime;
        if (!int.TryParse(lines[0].Trim(), out serverTime))
        {
            failedRead = true;
            Debug.LogError("Incorrect server list data from server. " + lines[0]);
        }

        ServerInfo[] currentServers = null;

        if (!failedRead)
        {

            for (int i = 1; i < lines.Length; i++)
            {
                if (string.IsNullOrEmpty(lines[i]))
                {
                    continue;
                }

                var sInfo = new ServerInfo();

                if (sInfo.SetData(lines[i]))
                {
                    // An existing id is overwritten; entries absent from this reply stay until
                    // they go stale.
                    servers[sInfo.serverID] = sInfo;
                }
            }

            // Staleness is judged against the lobby's time, so a skewed local clock does not
            // matter; with serverTime 1000, entries updated before 990 are removed.
            RemoveOutOfDateServers(serverTime);

            currentServers = new ServerInfo[servers.Count];
            servers.Values.CopyTo(currentServers, 0);
        }

        // On failure the callback receives false and a null array.
        callback(!failedRead, currentServers);

        DownloadingList = false;

        // Started whether or not DoPING is set.
        StartCoroutine(PingServers());

        if (DoPING)
        {
            // UDP pings run only from the scene named "Menu" and never while connected to a
            // server.
            if (SceneManager.GetActiveScene().name == "Menu")
            {
                if (TNManager.isConnected)
                {
                    Debug.LogWarning("Attempted to Ping server list while connected to server");
                    PingingServers = false;
                    yield break;
                }
                PingingServerID = 0;
                CurrentPings.Clear();
                PingingServers = true;

                TNManager.StartUDP(NetworkManager.UDPPort);

                // Waits up to ten seconds of game time for UDP; if it never becomes usable, UDP is
                // stopped and the ping run cancelled.
                var timeout = Time.time + 10f;
                while (timeout > Time.time && !TNManager.canUseUDP)
                {
                    yield return null;
                }

                if (!TNManager.canUseUDP)
                {
                    TNManager.StopUDP();
                    PingingServers = false;
                }
            }
        }
    }

    /// <summary>
    /// Coroutine function that pings every known server and stores the measured latency.
    /// </summary>
    /// <returns></returns>

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public IEnumerator PingServers()
    {
        PingingServers = true;
        // The loop yields every frame, so it breaks once a download is pending instead of walking
        // a dictionary the download is about to modify.
        var serversEnumeratorPing = servers.GetEnumerator();
        while (serversEnumeratorPing.MoveNext())
        {
            // If we're downloading the list there is no rush to ping old servers.
            if (DownloadList || DownloadingList)
            {
                break;
            }

            var start = Time.time;

            var current = serversEnumeratorPing.Current.Value;

            if (current == null) { continue; }

            // Servers are pinged one at a time, each waiting at most 1.75 seconds.
            var serverPing = new Ping(current.serverIP);

            while (true)
            {
                try
                {
                    if (serverPing.isDone)
                    {
                        // Ping.time is the round trip in milliseconds.
                        if (current != null) { current.ping = serverPing.time; }
                        serverPing.DestroyPing();
                        break;
                    }

                    if (Time.time > start + PingTimeoutSeconds)
                    {
                        // -1 marks a server that did not answer in time.
                        if (current != null) { current.ping = -1; }
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Ping Failed: " + ex.Message);
                    if (current != null) { current.ping = -1; }
                    throw;
                }

                yield return null;
            }
        }

        PingingServers = false;
        yield break;
    }

    public void RemoveOutOfDateServers(int currentTime)
    {
        serversEnumerator = servers.GetEnumerator();
        var keysToRemove = new List<uint>();

        while (serversEnumerator.MoveNext())
        {
            var current = serversEnumerator.Current.Value;
            // With currentTime 1000, an entry updated at 989 is removed and one at 990 is kept.
            if (current.timeUpdated < currentTime - ServerOutOfDateSeconds)
            {
                keysToRemove.Add(serversEnumerator.Current.Key);
            }
        }

        for (int i = 0; i < keysToRemove.Count; i++)
        {
            servers.Remove(keysToRemove[i]);
        }
    }

    public static void AddServerToDatabase()
    {
        AddServer = true;
    }

    public static void UpdateServerOnDatabase()
    {
        // Stamped when the update is requested, not when the web request completes.
        LastServerUpdateTime = Time.realtimeSinceStartup;
        UpdateServer = true;
    }

    private IEnumerator AddServerCoroutine()
    {
        // ServerInfo supplies the query string appended to the page name.
        var addServerWWW = new WWW(BaseURL + AddServerPage + thisServer.URLStringForAdd);

        yield return addServerWWW;

        string line = addServerWWW.text;

        // An empty reply or one starting with "Error" counts as failure; thisServer is checked
        // after the wait because it can change while the request runs.
        if (string.IsNullOrEmpty(line) || thisServer == null || line.StartsWith("Error"))
        {
            Debug.LogWarning("Failed to add server to database");
            yield break;
        }

        int startTime = 0;

        if (!int.TryParse(line, out startTime))
        {
            Debug.LogWarning("Failed to add server to database");
            yield break;
        }

        // The lobby answers with an integer start time, which is stored on the local server entry.
        thisServer.timeStarted = startTime;
    }

    private IEnumerator UpdateServerCoroutine()
    {
        if (thisServer == null)
        {
            yield break;
        }

        var updateServerWWW = new WWW(BaseURL + UpdateServerPage + thisServer.URLStringForUpdate);

        // The reply is not inspected; a failed update goes unreported.
        yield return updateServerWWW;
    }
}

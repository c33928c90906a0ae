/*
 * Draws a centered IMGUI panel that starts a test arena server, requests the server list and shows
 * one join button per listed server. GotServerList is the download callback and replaces
 * serverList, which OnGUI reads every frame. A one-second coroutine animates the "Refreshing list"
 * dots.
 */
using Beebyte.Obfuscator;
using System.Collections;
using UnityEngine;

public class ExampleServerListDisplay : MonoBehaviour
{
    public ServerInfo[] serverList = new ServerInfo[0];
    
    private string updatingDots = ".";

    void Start()
    {
        StartCoroutine(ProgressUpdatingDots());
    }

    /// <summary>
    /// The two start methods differ only in the first argument: 2 here, 0 in StartPublicServer.
    /// </summary>
    public void StartPrivateServer()
    {
        NetworkManager.Instance.StartServer(2, "ArenaMPTestServer", ServerInfo.GameModeArena, "ArenaMP", 2, null, -1, 0);
    }

    public void StartPublicServer()
    {
        NetworkManager.Instance.StartServer(0, "ArenaMPTestServer", ServerInfo.GameModeArena, "ArenaMP", 2, null, -1, 0);
    }

    void OnGUI()
    {
        // The area is 400 pixels wide and offset by half its width, so it sits centered at the top
        // of the screen.
        GUILayout.BeginArea(new Rect(Screen.width / 2 - 200, 0, 400, 400));

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Start Server"))
        {
            StartPublicServer();
        }
        if (!ServerListManager.IsDownloadingList)
        {
            if (GUILayout.Button("Refresh Server List"))
            {
                ServerListManager.GetServerList(GotServerList);
            }
        } else
        {
            GUILayout.Label("Refreshing list" + updatingDots);
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(8);
        if (serverList != null)
        {
            for (int i=0; i<serverList.Length; i++)
            {
                string pingString = " " + serverList[i].ping + "ms";
                // A negative ping means none was measured, so the suffix is dropped; a 35 ms
                // server with 1 of 2 players renders as "Name (1/2) 35ms".
                if(serverList[i].ping < 0) { pingString = string.Empty; }

                if (GUILayout.Button(serverList[i].serverName + " (" + serverList[i].numPlayers + "/" + serverList[i].maxPlayers + ")" + pingString))
                {
                    NetworkManager.Instance.JoinServer(serverList[i]);
                }
            }
        }

        GUILayout.EndArea();
    }

    /// <summary>
    /// Adds one dot each second and wraps after three, giving ".", "..", "...", ".".
    /// </summary>
    IEnumerator ProgressUpdatingDots()
    {
        while (Application.isPlaying)
        {
            yield return new WaitForSeconds(1f);
            updatingDots += ".";
            if(updatingDots.Length > 3)
            {
                updatingDots = ".";
            }
        }
    }

    [SkipRename]
    public void GotServerList(bool success, ServerInfo[] servers)
    {
        serverList = servers;
    }
}

/*
 * One row of the server list: Set fills its labels and stores the server ID and the owning menu,
 * and JoinButton passes that ID on to MultiplayerMenu.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerEntryUI : MonoBehaviour
{
    public Text textName;
    public Text textLevelName;
    public Text textPlayers;
    public Text textPing;

	public object serverID;

	private MultiplayerMenu multiplayerMenu;

    public bool connectable = true;

	public void Set(string serverName, string levelName, int numPlayers, int maxPlayers, int ping, object serverID, MultiplayerMenu multiplayerMenu, bool connectable)
	{
		textName.text = serverName;
		textLevelName.text = levelName;
		// Shows players as "3/8" for 3 of 8.
		textPlayers.text = numPlayers + "/" + maxPlayers;
		// A negative ping leaves the ping label blank.
		if(ping < 0)
		{
			textPing.text = string.Empty;
		}
		else
		{
			textPing.text = ping.ToString();
		}

		this.serverID = serverID;
		this.multiplayerMenu = multiplayerMenu;

        this.connectable = connectable;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void JoinButton()
    {
        // Rows that are not connectable ignore the click; the static JoinServerID must be set
        // before ButtonJoinServer runs.
        if (connectable)
        {
            MultiplayerMenu.JoinServerID = serverID;
		    multiplayerMenu.ButtonJoinServer();
        }
    }
}

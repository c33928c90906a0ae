/*
 * Fills one server list row with name, error, level, player count and ping, and keeps the server
 * ID and multiplayer menu so JoinButton can start a join, but only for a connectable row.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuServerEntryUI : MonoBehaviour
{
	public Text textName;
	public Text textError;
	public Text textLevelName;
	public Text textPlayers;
	public Text textPing;

	public object serverID;

	public bool connectable = true;
	FinalMenuMultiplayer multiplayerMenu;
	
	public void Set( string serverName, string errorText, string levelName, int numPlayers, int maxPlayers, int ping, object serverID, FinalMenuMultiplayer multiplayerMenu, bool connectable )
	{
		textName.text = serverName;
		textError.text = errorText;
		textLevelName.text = levelName;
		textPlayers.text = numPlayers + "/" + maxPlayers;
		
		// A negative ping shows as blank, e.g. -1 shows nothing and 45 shows "45".
		if( ping < 0 )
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
		if (connectable) {
			// The ID is put in the static field before ButtonJoinServer is called.
			FinalMenuMultiplayer.JoinServerID = serverID;
			multiplayerMenu.ButtonJoinServer ();
		}
	}
}

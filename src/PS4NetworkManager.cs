/*
 * Subclasses NetworkManager with overrides that each log "Not Implemented": the connection queries
 * and JoinServer return false, and Init, CleanUp, StartServer and Disconnect do nothing else.
 */
using UnityEngine;

public class PS4NetworkManager : NetworkManager
{
	public override bool IsConnected
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	public override bool IsTryingToConnect
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	
	public override bool IsJoiningChannel
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	
	public override bool IsInChannel
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	protected override void Init()
	{    
		Debug.LogError("Not Implemented");
	}
	
	protected override void PreStartCheck()
	{
		Debug.LogError("Not Implemented");
	}
	
	protected override void CleanUp()
	{
		Debug.LogError("Not Implemented");
	}

	public override void StartServer(byte serverVisibility, string serverName, int gameMode, string mapName, ushort playerLimit, string password, int levelInfo, ulong ugcLevelInfo)
	{
		Debug.LogError("Not Implemented");
	}
	
	public override bool JoinServer(ServerInfo serverInfo)
	{
		Debug.LogError("Not Implemented");
		
		return false;
	}
	
	public override void Disconnect()
	{
		Debug.LogError("Not Implemented");
	}
	
	/// <summary>
	/// Unlike the base, these two leave connectedPlayers, numPlayers and session info untouched, so
	/// the roster never changes in this subclass.
	/// </summary>
	public override void NewPlayerJoined(NetPlayer player)
	{
		Debug.LogError("Not Implemented");
	}
	
	public override void PlayerDisconnected(NetPlayer player)
	{
		Debug.LogError("Not Implemented");
	}
}

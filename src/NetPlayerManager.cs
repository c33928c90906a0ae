/*
 * Relays the local player's state to other peers over TNet and applies incoming player messages to
 * local models that stand in for remote players. Each Send method packs the local
 * NetworkManager.PlayerID with its payload and routes it through
 * NetworkManager.TNObjectSendMessage on this object's TNObject. On the receiving peer, the
 * matching RFC handler looks the sender up with GetPlayerModel, which spawns a model from the
 * netPlayer prefab the first time an ID is seen. Awake must run before any send, because it sets
 * the static Instance and caches tnObject. Messages carrying this peer's own ID are not applied;
 * they only log a warning.
 */
using UnityEngine;

public class NetPlayerManager : MonoBehaviour 
{
	/// <summary>
	/// Prefab that GetPlayerModel instantiates. It must carry a NetPlayerModel component, or
	/// GetComponent returns null and the assignments that follow throw.
	/// </summary>
	public GameObject netPlayer;

	/// <summary>
	/// Set in Awake, so the last NetPlayerManager to wake overwrites it.
	/// </summary>
	public static NetPlayerManager Instance = null;

	TNet.TNObject tnObject;


	
	void Awake()
	{
		Instance = this;

		tnObject = GetComponent<TNet.TNObject>();
	}


	/// <summary>
	/// Goes to Others, and the caller picks reliability, so frequent transform updates can be sent
	/// unreliably. Only yaw is sent, and receivers rebuild the rotation from rotationY alone.
	/// teleport tells receivers to snap the model into place.
	/// </summary>
	public void SendPlayerTransform(bool reliable,Vector3 position, float rotationY, float lookUpAmount, float standAmount, float moveX, float moveZ, bool teleport)
	{
		NetworkManager.Instance.TNObjectSendMessage(reliable, 
			NetworkManager.SendTarget.Others, 
			false,
			null, tnObject, (byte)PTTRNet.RFC_PlayerSetTransform, 
			NetworkManager.PlayerID, position, rotationY, lookUpAmount, standAmount, moveX, moveZ, teleport);
	}

	public void SendPlayerAction(byte action, bool onlyToHost = false)
	{
		// onlyToHost narrows the target from every other peer to the host alone. Action messages
		// are always sent reliably.
		NetworkManager.Instance.TNObjectSendMessage(true, (onlyToHost) ? NetworkManager.SendTarget.Host : NetworkManager.SendTarget.Others, false, 
			null, tnObject, (byte)PTTRNet.RFC_PlayerAction,
			NetworkManager.PlayerID, action);
	}

	public void SendPlayerActionWithData(byte action, uint data, bool onlyToHost = false)
	{
		NetworkManager.Instance.TNObjectSendMessage(true, (onlyToHost) ? NetworkManager.SendTarget.Host : NetworkManager.SendTarget.Others, false, 
			null, tnObject, (byte)PTTRNet.RFC_PlayerActionWithData,
			NetworkManager.PlayerID, action, data);
	}
	
	public void SendPlayerThrowAction(Vector3 position, Quaternion rotation,  Vector3 velocity, Vector3 angularVelocity)
	{
		NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, 
		                                            null, tnObject, (byte)PTTRNet.RFC_PlayerThrowAction,
		                                            NetworkManager.PlayerID, position, rotation, velocity, angularVelocity);

	}
	
	
	/// <summary>
	/// Only the host sends; on a client this call just logs a warning. Receivers read playerID 0 as
	/// "no new holder" (see DoForceWeaponToPlayer).
	/// </summary>
	public void HostForceWeaponToPlayer(uint weaponID, ulong playerID)
	{
		if (NetworkManager.IsMultiplayerAndHost)
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, 
		                                            null, tnObject, (byte)PTTRNet.RFC_ForceWeaponToPlayer,
		                                            weaponID, playerID);
		else // Debug
		{
			Debug.LogWarning("Client shouldnt get to HostForceWeaponToPlayer");
		}
	}

	[TNet.RFC((int)PTTRNet.RFC_PlayerSetTransform )]
	[Beebyte.Obfuscator.Skip]
	private void DoPlayerSetTransform(ulong playerID, Vector3 position, float rotationY, float lookUpAmount, float standAmount, float moveX, float moveZ, bool teleport)
	{
		// Keeps a peer from driving a model for itself; models are only updated for other players.
		if (playerID != NetworkManager.PlayerID)
		{
			int index;
			// This overload also returns the player's slot, so the last known position can be
			// stored at that index of ConstantPlayerPositions.
			NetPlayerModel nitDude = GetPlayerModel(playerID, out index);
			if (nitDude)
			{
				// Pitch and roll are not networked, so the body only turns about the vertical
				// axis; for example, rotationY 90 faces world +X.
				Quaternion rotation = Quaternion.Euler(0,rotationY, 0);

				nitDude.SetTransform(position, rotation, lookUpAmount, standAmount, moveX, moveZ);

				// SetTransform gets the new target first; teleport then writes the transform
				// directly, so the model jumps instead of travelling from its old spot.
				if (teleport)
				{
					nitDude.transform.position = position;
					nitDude.transform.rotation = rotation;
				}

				NetworkManager.ConstantPlayerPositions[index] = position;
			}
		}
		else
		{
			Debug.LogWarning("Error: DoPlayerSetTransform for this players ID");
		}
	}

	[TNet.RFC((int)PTTRNet.RFC_PlayerAction )]
	[Beebyte.Obfuscator.Skip]
	private void DoPlayerAction(ulong playerID, byte action)
	{
		if (playerID != NetworkManager.PlayerID)
		{
			NetPlayerModel nitDude = GetPlayerModel(playerID);
			if (nitDude)
			{
				nitDude.HandleAction(action);
			}
		}
		else
		{
			Debug.LogWarning("Error: DoPlayerSetTransform for this players ID");
		}
	}

	[TNet.RFC((int)PTTRNet.RFC_PlayerActionWithData )]
	[Beebyte.Obfuscator.Skip]
	private void DoPlayerActionWithData(ulong playerID, byte action, uint data)
	{
		if (playerID != NetworkManager.PlayerID)
		{
			NetPlayerModel nitDude = GetPlayerModel(playerID);
			if (nitDude)
			{
				nitDude.HandleActionWithData(action, data);
			}
		}
		else
		{
			Debug.LogWarning("Error: DoPlayerSetTransform for this players ID");
		}
	}

	[TNet.RFC((int)PTTRNet.RFC_PlayerThrowAction )]
	[Beebyte.Obfuscator.Skip]
	private void DoPlayerThrowAction(ulong playerID, Vector3 position, Quaternion rotation,Vector3 velocity, Vector3 angularVelocity)
	{
		if (playerID != NetworkManager.PlayerID)
		{
			NetPlayerModel nitDude = GetPlayerModel(playerID);
			if (nitDude)
			{
				nitDude.HandleThrowWeaponAction(position, rotation,velocity, angularVelocity);
			}
		}
		else
		{
			Debug.LogWarning("Error: DoPlayerSetTransform for this players ID");
		}
	}

	[Beebyte.Obfuscator.Skip]
	[TNet.RFC((int)PTTRNet.RFC_ForceWeaponToPlayer )]
	void DoForceWeaponToPlayer(uint weaponID, ulong playerID)
	{
		// Resolves the TNet ID to a scene object. An unknown ID is logged as an error and the
		// message is dropped.
		GameObject weaponObject = EntityManager.GetGameObjectFromTNetID(weaponID);
		if (weaponObject != null)
		{
			Weapon weapon = weaponObject.GetComponent<Weapon>();
			if (weapon)
			{
				// Step one: if anyone other than the target player holds the weapon, that holder
				// lets go. Either an enemy drops it, another remote player's model drops it, or
				// the local player drops it unless playerID is 0.
				if (weapon.characterHolding != null
				    && weapon.characterHolding.GetPlayerID() != playerID)
				{
					if (!weapon.characterHolding.IsAPlayer())
					{
						Debug.Log("DoForceWeaponToPlayer making enemy drop weapon");
						Enemy enemy = weapon.characterHolding.GetEnemy();
						if (enemy)
						{
							enemy.DropWeapon();
						}
					}
					else
					{
						if (weapon.characterHolding.GetPlayerID() != NetworkManager.PlayerID)
						{
							Debug.Log("DoForceWeaponToPlayer making other player drop weapon");
							((NetPlayerModel)weapon.characterHolding).DoDropWeapon();
						}
						else if (playerID != 0)
						{
							// The local player holds it while the host assigns it to a different,
							// nonzero player.
							Debug.Log("DoForceWeaponToPlayer making self drop weapon");
							EntityManager.MainPlayer.DropWeapon();
						}
						else
						{
							//Either client dropped weapon or this is server.
							//This means there is an error in desync somewhere if this message is received
						}
					}
				}

				// Step two reads characterHolding again, after any drop above. It hands the weapon
				// to the target's model only when the weapon is free, the target is nonzero and
				// the target is not this peer. No pickup is made here for the local player.
				if (playerID > 0 && weapon.characterHolding == null && playerID != NetworkManager.PlayerID )
				{
					NetPlayerModel netPlayerModel = GetPlayerModel(playerID);
					if (netPlayerModel)
					{
						netPlayerModel.PickUpWeapon(weapon);
					}
				}
			}
			else
			{
				Debug.LogError("No Weapon component on found object on DoForceWeaponToPlayer");	
			}
		}
		else
		{
			Debug.LogError("DoForceWeaponToPlayer. Failed to find weapon with ID: " + weaponID);
		}
	}

	/// <summary>
	/// Creates the remote model lazily: on first use it instantiates netPlayer at the origin, links
	/// the model and the NetPlayer both ways and sets the name, so later calls reuse that instance.
	/// It returns null and logs an error when NetworkManager knows no such player.
	/// </summary>
	NetPlayerModel GetPlayerModel(ulong playerID)
	{
		NetPlayerModel nitDude = null;
		
		NetworkManager.NetPlayer model = NetworkManager.Instance.GetNetPlayer(playerID);
		if (model != null)
		{
			nitDude = model.netPlayerModel;
			if (nitDude == null)
			{
				GameObject nitObj = (GameObject)Instantiate(netPlayer,new Vector3(),Quaternion.identity);
				nitDude = nitObj.GetComponent<NetPlayerModel>();
				nitDude.netPlayer = model;
				model.netPlayerModel = nitDude;
				nitDude.SetName(model.playerName);
			}
		}
		else
		{
			Debug.LogError("Invalid Player ID: " + playerID); // This is happening on loadtime / when host switches menus.
		}
		
		return nitDude;
	}
	
	/// <summary>
	/// Same lazy creation as the other overload. Callers should only use index when a model comes
	/// back.
	/// </summary>
	NetPlayerModel GetPlayerModel(ulong playerID, out int index)
	{
		NetPlayerModel nitDude = null;
		
		NetworkManager.NetPlayer model = NetworkManager.Instance.GetNetPlayer(playerID, out index);
		if (model != null)
		{
			nitDude = model.netPlayerModel;
			if (nitDude == null)
			{
				GameObject nitObj = (GameObject)Instantiate(netPlayer,new Vector3(),Quaternion.identity);
				nitDude = nitObj.GetComponent<NetPlayerModel>();
				nitDude.netPlayer = model;
				model.netPlayerModel = nitDude;
				nitDude.SetName(model.playerName);
			}
		}
		else
		{
			Debug.LogError("Invalid Player ID: " + playerID); // This is happening on loadtime / when host switches menus.
		}
		
		return nitDude;
	}

	/// <summary>
	/// Scans the first numPlayers entries of connectedPlayers, skipping empty slots and this peer,
	/// and returns true at the first remote model in berserk. Going through GetPlayerModel can
	/// spawn models for players not yet seen.
	/// </summary>
	public bool IsANetPlayerBerserk()
	{
		for(int i = 0; i < NetworkManager.Instance.numPlayers; i++)
		{
			NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
			if (player != null && !player.self)
			{
				NetPlayerModel model = GetPlayerModel(player.playerID);
				if (model && model.inBerserk)
				{
					return true;
				}
			}
		}
		return false;
	}
}

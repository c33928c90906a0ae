/*
 * Builds a playable scene from a user-made level file that LevelEditor loads into a UGCLevel.
 * Start applies music and lighting, rebuilds rooms, platforms, stairs, zones, props, weapons and
 * enemies, scans the navmesh, and then waits until every enemy has been reported through
 * SetupEnemy. Only then does it fill the enemy trigger zones and set StartedPlaying. The host or
 * single player builds zones and objects before the navmesh scan, while clients build them after
 * the wait. Static helpers reach the live instance through Instance, which OnEnable sets, and
 * Update handles the win check and early player-fall recovery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Rewired;
using TNet;
using UnityEngine;
using UnityEngine.Rendering;

public class LevelEditorPlay : MonoBehaviour
{
	/// <summary>
	/// Instance must be set before Start runs, because the static lookups and the enemy spawn
	/// callbacks all go through it.
	/// </summary>
	private void OnEnable()
	{
		LevelEditorPlay.Instance = this;
		LevelEditorPlay.StartedPlaying = false;
	}

	/// <summary>
	/// A coroutine, so it can yield each frame until enemiesCreated catches up with the number of
	/// characters in the level.
	/// </summary>
	private IEnumerator Start()
	{
		this.ugcLevel = new UGCLevel();
		// If the file fails to load, the scene returns to the menu and nothing else is built.
		if (!LevelEditor.LoadUGCLevelFromFile(LevelEditor.LevelFileToPlay, ref this.ugcLevel))
		{
			GameManager.LoadMenu(true);
			yield break;
		}
		if (!LevelEditor.TestingLevel)
		{
			LevelEditor.AutoLoadFile = null;
			LevelEditor.AutoSetLevelSimpleName = null;
		}
		LevelMusic levelMusic = UnityEngine.Object.FindObjectOfType<LevelMusic>();
		LevelMusic.Music item = new LevelMusic.Music();
		// The level stores the music choice as an index into music.clips, so each LevelMusic list
		// ends up with exactly one track.
		item.clip = this.music.clips[(int)this.ugcLevel.preCombatMusic];
		levelMusic.preCombatMusic = new LevelMusic.Music[]
		{
			item
		};
		LevelMusic.Music item2 = new LevelMusic.Music();
		item2.clip = this.music.clips[(int)this.ugcLevel.combatMusic];
		levelMusic.combatMusic = new LevelMusic.Music[]
		{
			item2
		};
		RenderSettings.ambientMode = AmbientMode.Trilight;
		// Trilight ambient is derived from one colour: the sky gets it in full, the equator gets
		// 80% and the ground gets 65%. For example, ambientR 200 gives 160 at the equator and 130
		// at the ground.
		RenderSettings.ambientSkyColor = new Color32(this.ugcLevel.ambientR, this.ugcLevel.ambientG, this.ugcLevel.ambientB, byte.MaxValue);
		RenderSettings.ambientEquatorColor = new Color32((byte)((float)this.ugcLevel.ambientR * 0.8f), (byte)((float)this.ugcLevel.ambientG * 0.8f), (byte)((float)this.ugcLevel.ambientB * 0.8f), byte.MaxValue);
		RenderSettings.ambientGroundColor = new Color32((byte)((float)this.ugcLevel.ambientR * 0.65f), (byte)((float)this.ugcLevel.ambientG * 0.65f), (byte)((float)this.ugcLevel.ambientB * 0.65f), byte.MaxValue);
		RenderSettings.ambientLight = new Color32(this.ugcLevel.ambientR, this.ugcLevel.ambientG, this.ugcLevel.ambientB, byte.MaxValue);
		RenderSettings.fogColor = new Color32(this.ugcLevel.fogR, this.ugcLevel.fogG, this.ugcLevel.fogB, byte.MaxValue);
		this.levelProgression = UnityEngine.Object.FindObjectOfType<LevelProgression>();
		// Sized to the room count here, because RecreateRooms writes one camera transform per room
		// index into this array.
		this.levelProgression.levelCompleteCameraPositions = new Transform[this.ugcLevel.roomStates.Count];
		Level level = UnityEngine.Object.FindObjectOfType<Level>();
		level.enemyResetPoint.position = this.ugcLevel.playerSpawns[0].position + new Vector3(0f, 1f, 0f);
		level.enemyResetPoint.rotation = this.ugcLevel.playerSpawns[0].rotation;
		// Starts as a 1-unit box at the first player spawn. RecreateRooms grows it around each
		// room's walls, and it later sets the pathfinding area.
		this.levelBounds = new Bounds(this.ugcLevel.playerSpawns[0].position, Vector3.one);
		this.hasExitZone = false;
		this.RecreateRooms();
		this.RecreatePlatforms();
		this.RecreateStairs();
		// Only the host or single player builds zones this early. Clients build them after the
		// enemies exist, further down.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			this.RecreateZones();
		}
		UnityEngine.Object.FindObjectOfType<ScenePathfindingSettings>().center = this.levelBounds.center;
		UnityEngine.Object.FindObjectOfType<ScenePathfindingSettings>().size = this.levelBounds.size;
		// The probes are created in RecreateRooms, so this loop only finds probes once the rooms
		// are built. Each probe is rendered once, by script, against the fog colour.
		for (int i = 0; i < this.reflectionProbes.Count; i++)
		{
			this.reflectionProbes[i].backgroundColor = new Color32(this.ugcLevel.fogR, this.ugcLevel.fogG, this.ugcLevel.fogB, byte.MaxValue);
			this.reflectionProbes[i].resolution = 256;
			this.reflectionProbes[i].hdr = true;
			this.reflectionProbes[i].refreshMode = ReflectionProbeRefreshMode.ViaScripting;
			this.reflectionProbes[i].mode = ReflectionProbeMode.Realtime;
			this.reflectionProbes[i].RenderProbe();
		}
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			this.RecreateObjects();
		}
		// This also writes the spawn transforms into playerPositions, which the next lines read to
		// place the player.
		this.RecreateCharacters();
		PTTRPlayer pttrplayer = UnityEngine.Object.FindObjectOfType<PTTRPlayer>();
		pttrplayer.transform.position = this.playerPositions[0].position + new Vector3(0f, 1f, 0f);
		pttrplayer.transform.rotation = this.playerPositions[0].rotation;
		// A sky value of 0 replaces the skybox with a solid clear colour equal to the fog colour.
		if (this.ugcLevel.sky == 0)
		{
			pttrplayer.mainCamera.backgroundColor = new Color32(this.ugcLevel.fogR, this.ugcLevel.fogG, this.ugcLevel.fogB, byte.MaxValue);
			pttrplayer.mainCamera.clearFlags = CameraClearFlags.SolidColor;
		}
		// The recast graph's bounds are snapped to the scene and then scanned. SetupNode then runs
		// over every node to block areas under platforms and closed stairs, and the graph update,
		// flush and flood fill bring the changes into effect.
		RecastGraph graph = (RecastGraph)AstarPath.active.graphs[0];
		graph.SnapForceBoundsToScene();
		AstarPath.active.Scan();
		graph.GetNodes(new GraphNodeDelegateCancelable(this.SetupNode));
		GraphUpdateObject graphUpdateObject = new GraphUpdateObject(graph.forcedBounds);
		graphUpdateObject.updatePhysics = false;
		AstarPath.active.UpdateGraphs(graphUpdateObject);
		AstarPath.active.FlushGraphUpdates();
		AstarPath.active.FloodFill();
		AstarPath.active.GetComponent<TileHandlerHelper>().enabled = true;
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			NetSceneManager.Instance.ClientLoadedUGCLevel();
		}
		// SetupEnemy increments enemiesCreated once per spawned enemy, so this waits until every
		// character in the level has a matching Enemy. If the count never reaches the character
		// count, the loop keeps yielding.
		while (this.enemiesCreated < this.ugcLevel.characters.Count)
		{
			yield return null;
		}
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			this.RecreateZones();
			this.RecreateObjects();
		}
		// Needs the enemies array to be filled, because each zone resolves its character IDs
		// through GetEnemyByID.
		this.SetupEnemyArraysForZones();
		LevelEditorPlay.StartedPlaying = true;
		yield break;
	}

	/// <summary>
	/// A node counts as inside a platform or stairs only by testing its first vertex. Stairs marked
	/// openUnder do not block. Returning true lets GetNodes continue to the next node.
	/// </summary>
	private bool SetupNode(GraphNode node)
	{
		node.Walkable = true;
		Vector3 vertex = (Vector3)((TriangleMeshNode)node).GetVertex(((TriangleMeshNode)node).v0);
		for (int i = 0; i < this.platforms.Count; i++)
		{
			if (this.platforms[i].ContainsWorldSpacePoint(vertex))
			{
				node.Walkable = false;
				break;
			}
		}
		int j = 0;
		while (j < this.stairs.Count && node.Walkable)
		{
			if (!this.stairs[j].stairsInfo.openUnder && this.stairs[j].ContainsWorldSpacePoint(vertex))
			{
				node.Walkable = false;
			}
			j++;
		}
		return true;
	}

	private void Update()
	{
		// On the host, the level is won automatically after 5 seconds of level time once all
		// enemies are dead. This happens only when the level has no exit zone, since an exit zone
		// sets hasExitZone in RecreateZones.
		if (NetworkManager.IsSinglePlayerOrHost && GameManager.LevelTime > 5f && !this.hasExitZone && !GameManager.HasWon && this.levelProgression.AreAllEnemiesDead())
		{
			if (NetworkManager.IsMultiplayer)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetSceneManager.Instance.tnObject, 231, new object[0]);
			}
			NetSceneManager.Instance.LevelWon();
		}
		RaycastHit raycastHit;
		// During the first 5 seconds, a player with no static ground below is moved. If ground
		// exists when casting from 10 units higher, the player goes 2 units above that hit;
		// otherwise the player goes to start position 0.
		if (GameManager.LevelTime > 0.01f && GameManager.LevelTime < 5f && !Physics.Raycast(EntityManager.MainPlayerTransform.position, JALVIRIOMath.Vector3Down, out raycastHit, float.PositiveInfinity, LayerManager.StaticDefaultMask))
		{
			if (Physics.Raycast(EntityManager.MainPlayerTransform.position + new Vector3(0f, 10f, 0f), JALVIRIOMath.Vector3Down, out raycastHit, float.PositiveInfinity, LayerManager.StaticDefaultMask))
			{
				Debug.Log("DOING IT A");
				EntityManager.MainPlayer.transform.position = raycastHit.point + JALVIRIOMath.Vector3Up * 2f;
				return;
			}
			Debug.Log("DOING IT B");
			PlayerStartPositions.SetToPosition(EntityManager.MainPlayer, 0);
		}
	}

	/// <summary>
	/// Returns the first corner of the first room at that room's floor height. Corner y maps to
	/// world z. With no level or no rooms, it returns the zero vector.
	/// </summary>
	public Vector3 GetSafePosition()
	{
		Vector3 result = default(Vector3);
		if (this.ugcLevel != null && this.ugcLevel.roomStates.Count > 0)
		{
			UGCLevel.RoomState roomState = this.ugcLevel.roomStates[0];
			result.x = roomState.corners[0].x;
			result.y = roomState.roomInfo.yPosition;
			result.z = roomState.corners[0].y;
		}
		return result;
	}

	/// <summary>
	/// Maps playerTexture 0 to 4 to a level name. Any other value falls back to "BikerBar", the
	/// same as 0.
	/// </summary>
	public string GetPlayerTextureLevelName()
	{
		if (this.ugcLevel.playerTexture == 0)
		{
			return "BikerBar";
		}
		if (this.ugcLevel.playerTexture == 1)
		{
			return "Disco";
		}
		if (this.ugcLevel.playerTexture == 2)
		{
			return "Prison";
		}
		if (this.ugcLevel.playerTexture == 3)
		{
			return "PirateCove";
		}
		if (this.ugcLevel.playerTexture == 4)
		{
			return "Arena";
		}
		return "BikerBar";
	}

	public void LevelWon()
	{
		// Records each level hash at most once, and only when the hash is not null.
		if (this.ugcLevel != null && this.ugcLevel.md5Hash != null && !LevelEditor.SuccessfulLevelPlays.Contains(this.ugcLevel.md5Hash))
		{
			LevelEditor.SuccessfulLevelPlays.Add(this.ugcLevel.md5Hash);
		}
	}

	/// <summary>
	/// An ID of 255 never matches and returns null. Otherwise this is a linear search over the
	/// rooms built by RecreateRooms.
	/// </summary>
	public static LevelEditorRoom GetRoomByID(byte id)
	{
		if (id < byte.MaxValue)
		{
			for (int i = 0; i < LevelEditorPlay.Instance.rooms.Count; i++)
			{
				if ((int)LevelEditorPlay.Instance.rooms[i].roomState.roomID == (int)id)
				{
					return LevelEditorPlay.Instance.rooms[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The enemies array is parallel to ugcLevel.characters, so the index of the matching character
	/// selects the Enemy. An entry is null until SetupEnemy has filled that slot.
	/// </summary>
	public static Enemy GetEnemyByID(byte id)
	{
		if (id < byte.MaxValue)
		{
			for (int i = 0; i < LevelEditorPlay.Instance.ugcLevel.characters.Count; i++)
			{
				if ((int)LevelEditorPlay.Instance.ugcLevel.characters[i].id == (int)id)
				{
					return LevelEditorPlay.Instance.enemies[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// doorProp indexes the door prefabs. A door is created only when a proxy exists for that
	/// index, and it is placed where the room computes the wall opening for wallCorner.
	/// </summary>
	public void CreateDoor(byte doorProp, LevelEditorRoom room, int wallCorner)
	{
		if (this.doors.proxies[(int)doorProp] != null)
		{
			Vector3 position;
			Quaternion rotation;
			room.GetPositionAndRotationForDoor(wallCorner, out position, out rotation);
			if ((int)doorProp < this.doors.all.Length)
			{
				UnityEngine.Object.Instantiate<GameObject>(this.doors.all[(int)doorProp], position, rotation);
			}
		}
	}

	/// <summary>
	/// Two passes. Every room component is created and registered in rooms first, and only then is
	/// each one regenerated and given doors, a reflection probe, bounds and a level-complete
	/// camera.
	/// </summary>
	public void RecreateRooms()
	{
		for (int i = 0; i < this.ugcLevel.roomStates.Count; i++)
		{
			GameObject gameObject = new GameObject();
			LevelEditorRoom levelEditorRoom = gameObject.AddComponent<LevelEditorRoom>();
			levelEditorRoom.playing = true;
			levelEditorRoom.roomState = this.ugcLevel.roomStates[i];
			gameObject.transform.position = new Vector3(0f, levelEditorRoom.roomState.roomInfo.yPosition, 0f);
			levelEditorRoom.ugcLevel = this.ugcLevel;
			this.rooms.Add(levelEditorRoom);
		}
		for (int j = 0; j < this.rooms.Count; j++)
		{
			LevelEditorRoom levelEditorRoom2 = this.rooms[j];
			levelEditorRoom2.FullRegenerate();
			if (levelEditorRoom2.HasAWallConnection(true))
			{
				for (int k = 0; k < levelEditorRoom2.roomState.wallConnections.Count; k++)
				{
					// Of the connections that need a door, only those for which ThisRoomIsMaster
					// returns true create one.
					if (levelEditorRoom2.roomState.wallConnections[k].NeedsDoor() && levelEditorRoom2.roomState.wallConnections[k].ThisRoomIsMaster(levelEditorRoom2, k))
					{
						this.CreateDoor(levelEditorRoom2.roomState.wallConnections[k].doorProp, levelEditorRoom2, k);
					}
				}
			}
			GameObject gameObject2 = new GameObject();
			gameObject2.transform.position = levelEditorRoom2.wallsRenderer.bounds.center;
			ReflectionProbe reflectionProbe = gameObject2.AddComponent<ReflectionProbe>();
			reflectionProbe.size = levelEditorRoom2.wallsRenderer.bounds.size;
			reflectionProbe.boxProjection = true;
			// The far clip plane reaches just past the box corner: the half-diagonal of the wall
			// bounds plus 1.
			reflectionProbe.farClipPlane = levelEditorRoom2.wallsRenderer.bounds.extents.magnitude + 1f;
			this.reflectionProbes.Add(reflectionProbe);
			this.levelBounds.Encapsulate(levelEditorRoom2.wallsRenderer.bounds);
			GameObject gameObject3 = new GameObject();
			// The level-complete camera starts at a random corner, at the top of the walls. It
			// faces the room centre, then drops 0.25 and moves 0.4 forward along its view.
			UGCLevel.UGCVector2 ugcvector = levelEditorRoom2.roomState.corners[UnityEngine.Random.Range(0, levelEditorRoom2.roomState.corners.Count)];
			gameObject3.transform.position = new Vector3(ugcvector.x, levelEditorRoom2.roomState.roomInfo.yPosition + levelEditorRoom2.roomState.roomInfo.wallHeight, ugcvector.y);
			gameObject3.transform.LookAt(gameObject2.transform.position);
			Transform transform = gameObject3.transform;
			transform.position += new Vector3(0f, -0.25f, 0f);
			gameObject3.transform.position += gameObject3.transform.forward * 0.4f;
			this.levelProgression.levelCompleteCameraPositions[j] = gameObject3.transform;
			// Disabled after regeneration, so the editor-side behaviour of the room component does
			// not run during play.
			levelEditorRoom2.enabled = false;
		}
	}

	/// <summary>
	/// Like the rooms, each platform is created first and then regenerated and disabled in a second
	/// pass. The platforms list is later read by SetupNode to block navmesh nodes.
	/// </summary>
	public void RecreatePlatforms()
	{
		this.platforms = new List<LevelEditorPlatform>(this.ugcLevel.platformStates.Count);
		for (int i = 0; i < this.ugcLevel.platformStates.Count; i++)
		{
			GameObject gameObject = new GameObject();
			LevelEditorPlatform levelEditorPlatform = gameObject.AddComponent<LevelEditorPlatform>();
			levelEditorPlatform.playing = true;
			levelEditorPlatform.platformState = this.ugcLevel.platformStates[i];
			levelEditorPlatform.roomInfo = this.ugcLevel.platformStates[i].roomInfo;
			gameObject.transform.position = new Vector3(0f, levelEditorPlatform.platformState.roomInfo.yPosition, 0f);
			levelEditorPlatform.ugcLevel = this.ugcLevel;
			this.platforms.Add(levelEditorPlatform);
		}
		for (int j = 0; j < this.ugcLevel.platformStates.Count; j++)
		{
			this.platforms[j].FullRegenerate();
			this.platforms[j].enabled = false;
		}
	}

	/// <summary>
	/// Zones reuse LevelEditorPlatform with forceConvex set and are built by
	/// GenerateZoneForRuntime. Each zone is appended to zones for SetupEnemyArraysForZones.
	/// </summary>
	public void RecreateZones()
	{
		for (int i = 0; i < this.ugcLevel.zoneStates.Count; i++)
		{
			GameObject gameObject = new GameObject();
			LevelEditorPlatform levelEditorPlatform = gameObject.AddComponent<LevelEditorPlatform>();
			levelEditorPlatform.playing = true;
			levelEditorPlatform.zoneState = this.ugcLevel.zoneStates[i];
			levelEditorPlatform.roomInfo = levelEditorPlatform.zoneState.roomInfo;
			gameObject.transform.position = new Vector3(0f, levelEditorPlatform.roomInfo.yPosition, 0f);
			levelEditorPlatform.forceConvex = true;
			levelEditorPlatform.ugcLevel = this.ugcLevel;
			levelEditorPlatform.lastStateCorners = levelEditorPlatform.corners.ToArray();
			// An end zone gets a LevelExitZone over its three renderers. It also sets hasExitZone,
			// which turns off the automatic win in Update.
			if (levelEditorPlatform.zoneState.EndZone)
			{
				this.hasExitZone = true;
				LevelExitZone levelExitZone = gameObject.AddComponent<LevelExitZone>();
				levelExitZone.alternateRenderers = new Renderer[]
				{
					levelEditorPlatform.wallsHighlightRenderer,
					levelEditorPlatform.ceilingRenderer,
					levelEditorPlatform.floorRenderer
				};
			}
			levelEditorPlatform.wallsHighlightRenderer.sharedMaterial = this.endZoneMaterial;
			levelEditorPlatform.ceilingRenderer.sharedMaterial = this.endZoneMaterial;
			levelEditorPlatform.floorRenderer.sharedMaterial = this.endZoneMaterial;
			levelEditorPlatform.GenerateZoneForRuntime();
			this.zones.Add(levelEditorPlatform);
		}
	}

	/// <summary>
	/// A zone gets an EnemyTriggerZone only if it starts combat or lists characters. Every zone is
	/// disabled afterwards, whether or not it got a trigger.
	/// </summary>
	public void SetupEnemyArraysForZones()
	{
		for (int i = 0; i < this.zones.Count; i++)
		{
			LevelEditorPlatform levelEditorPlatform = this.zones[i];
			if (levelEditorPlatform.zoneState.StartCombat || levelEditorPlatform.zoneState.characters.Count > 0)
			{
				EnemyTriggerZone enemyTriggerZone = levelEditorPlatform.wallsCollider.gameObject.AddComponent<EnemyTriggerZone>();
				TNObject component = enemyTriggerZone.GetComponent<TNObject>();
				if (component)
				{
					// A networked trigger gets its uid from NetObjectManager and is registered, so
					// it can be addressed over the network.
					component.uid = NetObjectManager.Instance.GetCommonUniqueIDForInstantiated();
					component.Register();
				}
				if (levelEditorPlatform.zoneState.characters.Count > 0)
				{
					enemyTriggerZone.enemies = new Enemy[levelEditorPlatform.zoneState.characters.Count];
					for (int j = 0; j < enemyTriggerZone.enemies.Length; j++)
					{
						// Zone characters are stored as IDs and resolved to spawned enemies here.
						// An ID of 255 or an unknown ID leaves a null entry.
						enemyTriggerZone.enemies[j] = LevelEditorPlay.GetEnemyByID(levelEditorPlatform.zoneState.characters[j]);
					}
					enemyTriggerZone.SetupEnemiesArray();
				}
			}
			levelEditorPlatform.enabled = false;
		}
	}

	public void RecreateStairs()
	{
		// The same two-pass build as platforms. Stairs are placed from their stored transform
		// rather than from a room height.
		this.stairs = new List<LevelEditorStairs>(this.ugcLevel.stairs.Count);
		for (int i = 0; i < this.ugcLevel.stairs.Count; i++)
		{
			GameObject gameObject = new GameObject();
			LevelEditorStairs levelEditorStairs = gameObject.AddComponent<LevelEditorStairs>();
			levelEditorStairs.playing = true;
			levelEditorStairs.stairsInfo = this.ugcLevel.stairs[i];
			gameObject.transform.position = levelEditorStairs.stairsInfo.position;
			gameObject.transform.rotation = levelEditorStairs.stairsInfo.rotation;
			this.stairs.Add(levelEditorStairs);
		}
		for (int j = 0; j < this.ugcLevel.stairs.Count; j++)
		{
			this.stairs[j].FullRegenerate();
			this.stairs[j].enabled = false;
		}
	}

	/// <summary>
	/// A prop index past the end of props.all produces missingObjectPrefab at that position with no
	/// rotation. In multiplayer, every TNObject inside a real prop gets a uid and is registered.
	/// </summary>
	public void RecreateObjects()
	{
		if (NetworkManager.IsMultiplayer)
		{
			for (int i = 0; i < this.ugcLevel.props.Count; i++)
			{
				ushort objectIndex = this.ugcLevel.props[i].objectIndex;
				if ((int)objectIndex < this.props.all.Length)
				{
					GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(this.props.all[(int)objectIndex], this.ugcLevel.props[i].position, this.ugcLevel.props[i].rotation);
					TNObject[] componentsInChildren = gameObject.GetComponentsInChildren<TNObject>();
					int j = 0;
					int num = componentsInChildren.Length;
					while (j < num)
					{
						componentsInChildren[j].uid = NetObjectManager.Instance.GetCommonUniqueIDForInstantiated();
						componentsInChildren[j].Register();
						j++;
					}
				}
				else
				{
					UnityEngine.Object.Instantiate<GameObject>(this.missingObjectPrefab, this.ugcLevel.props[i].position, Quaternion.identity);
				}
			}
		}
		else
		{
			for (int k = 0; k < this.ugcLevel.props.Count; k++)
			{
				ushort objectIndex2 = this.ugcLevel.props[k].objectIndex;
				if ((int)objectIndex2 < this.props.all.Length)
				{
					UnityEngine.Object.Instantiate<GameObject>(this.props.all[(int)objectIndex2], this.ugcLevel.props[k].position, this.ugcLevel.props[k].rotation);
				}
				else
				{
					UnityEngine.Object.Instantiate<GameObject>(this.missingObjectPrefab, this.ugcLevel.props[k].position, Quaternion.identity);
				}
			}
		}
		// Only the host or single player spawns weapons through EntityManager. Clients create only
		// the placeholders for out-of-range weapon indices.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			for (int l = 0; l < this.ugcLevel.weapons.Count; l++)
			{
				ushort objectIndex3 = this.ugcLevel.weapons[l].objectIndex;
				if ((int)objectIndex3 < this.weapons.all.Length)
				{
					EntityManager.CreateWeapon(this.weapons.all[(int)objectIndex3].GetComponent<Weapon>(), this.ugcLevel.weapons[l].position, this.ugcLevel.weapons[l].rotation, 0UL, 0U, 0U, this.ugcLevel.weapons[l].fixedInPlace, this.ugcLevel.weapons[l].fixedInPlace, this.ugcLevel.weapons[l].canBePickedUpByEnemies, this.ugcLevel.weapons[l].unbreakable);
				}
				else
				{
					UnityEngine.Object.Instantiate<GameObject>(this.missingObjectPrefab, this.ugcLevel.weapons[l].position, Quaternion.identity);
				}
			}
		}
		else
		{
			for (int m = 0; m < this.ugcLevel.weapons.Count; m++)
			{
				ushort objectIndex4 = this.ugcLevel.weapons[m].objectIndex;
				if ((int)objectIndex4 >= this.weapons.all.Length)
				{
					UnityEngine.Object.Instantiate<GameObject>(this.missingObjectPrefab, this.ugcLevel.weapons[m].position, Quaternion.identity);
				}
			}
		}
	}

	public void RecreateCharacters()
	{
		// Copies spawn points into the scene transforms. This reads playerSpawns by the same
		// index, so the level needs at least as many spawns as playerPositions has entries.
		for (int i = 0; i < this.playerPositions.Length; i++)
		{
			this.playerPositions[i].position = this.ugcLevel.playerSpawns[i].position;
			this.playerPositions[i].rotation = this.ugcLevel.playerSpawns[i].rotation;
		}
		int count = this.ugcLevel.characters.Count;
		this.enemies = new Enemy[count];
		// The enemies array is allocated everywhere, but only the host or single player spawns the
		// enemies and sets the enemy count on LevelProgression.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			LevelProgression.Instance.Reset();
			LevelProgression.Instance.SetNumEnemies(count, 0);
			if (NetworkManager.IsMultiplayer)
			{
				NetSceneManager.Instance.MatchInfoSync();
			}
			for (int j = 0; j < count; j++)
			{
				UGCLevel.Character character = this.ugcLevel.characters[j];
				Weapon weapon = null;
				// A weapon value of 0 means unarmed. Otherwise it is a 1-based index, so a value
				// of 3 selects weapons.all[2], and an out-of-range value gives no weapon.
				if (character.weapon > 0 && (int)(character.weapon - 1) < this.weapons.all.Length)
				{
					weapon = this.weapons.all[(int)(character.weapon - 1)].GetComponent<Weapon>();
				}
				// An unknown enemy type is reset to 0 in the level data itself, so later reads
				// such as SetupSettingsForEnemy see the corrected value.
				if ((int)character.enemyType >= LevelEditorPlay.Instance.characters.enemyTypes.Length)
				{
					character.enemyType = 0;
				}
				EnemySettings settings = LevelEditorPlay.Instance.characters.enemyTypes[(int)character.enemyType].settings;
				EnemyAppearance enemyAppearance = LevelEditorPlay.Instance.characters.enemyTypes[(int)character.enemyType].appearance;
				// An appearance of 0 keeps the enemy type's own look. Otherwise it is a 1-based
				// index, and a null lookup also keeps the default.
				if (character.appearance > 0)
				{
					int num = (int)character.appearance;
					EnemyAppearance enemyAppearance2 = EntityManager.Instance.EnemyAppearanceFromIndex((short)(num - 1));
					if (enemyAppearance2 != null)
					{
						enemyAppearance = enemyAppearance2;
					}
				}
				Enemy.AdditionalSpawnInfo additionalSpawnInfo = new Enemy.AdditionalSpawnInfo();
				// Faction values above 6 become 26. Any other value is shifted down by one, so 3
				// becomes 2 and 0 becomes -1.
				if ((int)character.faction > 6)
				{
					additionalSpawnInfo.faction = 26;
				}
				else
				{
					additionalSpawnInfo.faction = (short)((int)character.faction - 1);
				}
				// A nonCombatAnimation of 0 or an out-of-range value becomes short.MaxValue.
				// Otherwise it is a 1-based index into the editor animation list.
				if (character.nonCombatAnimation == 0 || (int)(character.nonCombatAnimation - 1) >= EntityManager.Instance.nonCombatAnimationsForEditor.Length)
				{
					additionalSpawnInfo.nonCombatAnimation = short.MaxValue;
				}
				else
				{
					additionalSpawnInfo.nonCombatAnimation = (short)EntityManager.Instance.nonCombatAnimationsForEditor[(int)(character.nonCombatAnimation - 1)];
				}
				// j is passed as the enemy index, which is the slot SetupEnemy and
				// SetupSettingsForEnemy use. The last argument is a random value from 1 to 19999.
				EntityManager.SpawnEnemy(character.position, character.rotation, settings, enemyAppearance, additionalSpawnInfo, weapon, (Enemy.BodyType)character.bodyType, j, UnityEngine.Random.Range(1, 20000));
			}
		}
	}

	/// <summary>
	/// An out-of-range index falls back to the first paint material.
	/// </summary>
	public static Material GetMaterial(ushort index)
	{
		if ((int)index < LevelEditorPlay.Instance.paintMaterials.all.Length)
		{
			return LevelEditorPlay.Instance.paintMaterials.all[(int)index];
		}
		return LevelEditorPlay.Instance.paintMaterials.all[0];
	}

	/// <summary>
	/// Writes one character's options into the static Enemy.instanceSettings and sets
	/// readFromInstanceSettings. Those settings stay in place until the next call overwrites them.
	/// </summary>
	public static void SetupSettingsForEnemy(int enemyIndex)
	{
		UGCLevel.Character character = LevelEditorPlay.Instance.ugcLevel.characters[enemyIndex];
		Enemy.readFromInstanceSettings = true;
		Enemy.instanceSettings.attackPlayerFirst = character.AttackPlayerFirst;
		Enemy.instanceSettings.canBeKnockedDown = character.CanBeKnockedDown;
		Enemy.instanceSettings.survivesBrainDamage = character.SurvivesBrainDamage;
		Enemy.instanceSettings.dropsWeaponOnKnockDown = character.DropsWeaponOnKnockdown;
		Enemy.instanceSettings.canPickUpWeapons = character.CanPickUpWeapons;
		Enemy.instanceSettings.health = character.health;
		Enemy.instanceSettings.attackDamageMultiplier = character.damageMultiplier;
		Enemy.instanceSettings.attackSpeedMultiplier = character.speedMultiplier;
		EnemyAppearance enemyAppearance = LevelEditorPlay.Instance.characters.enemyTypes[(int)character.enemyType].appearance;
		if (character.appearance > 0)
		{
			int num = (int)character.appearance;
			EnemyAppearance enemyAppearance2 = EntityManager.Instance.EnemyAppearanceFromIndex((short)(num - 1));
			if (enemyAppearance2 != null)
			{
				enemyAppearance = enemyAppearance2;
			}
		}
		// Merges the appearance's forced extra objects into the instance settings without
		// duplicates. If none are present, the forced array is taken as is. Otherwise each missing
		// object is appended, so existing [A] plus forced [A, B] gives [A, B].
		if (enemyAppearance != null && enemyAppearance.forcedExtraObjects != null && enemyAppearance.forcedExtraObjects.Length > 0)
		{
			for (int i = 0; i < enemyAppearance.forcedExtraObjects.Length; i++)
			{
				Enemy.ExtraObject extraObject = enemyAppearance.forcedExtraObjects[i];
				if (Enemy.instanceSettings.extraObjects == null || Enemy.instanceSettings.extraObjects.Length == 0)
				{
					Enemy.instanceSettings.extraObjects = enemyAppearance.forcedExtraObjects;
				}
				else
				{
					bool flag = false;
					for (int j = 0; j < Enemy.instanceSettings.extraObjects.Length; j++)
					{
						if (Enemy.instanceSettings.extraObjects[j].extraEnemyObject == extraObject.extraEnemyObject)
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						Array.Resize<Enemy.ExtraObject>(ref Enemy.instanceSettings.extraObjects, Enemy.instanceSettings.extraObjects.Length + 1);
						Enemy.instanceSettings.extraObjects[Enemy.instanceSettings.extraObjects.Length - 1] = extraObject;
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills the enemy slot for enemyIndex and advances the counter that Start waits on.
	/// </summary>
	public static void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		LevelEditorPlay.Instance.enemies[enemyIndex] = enemy;
		LevelEditorPlay.Instance.enemiesCreated++;
	}

	/// <summary>
	/// Filled in Start from the file named by LevelEditor.LevelFileToPlay.
	/// </summary>
	[NonSerialized]
	public UGCLevel ugcLevel;

	/// <summary>
	/// Scene transforms that RecreateCharacters moves onto the level's player spawns. Index 0
	/// places the local player.
	/// </summary>
	public Transform[] playerPositions;

	public LevelEditorPaintMaterials paintMaterials;

	public LevelEditorWeapons weapons;

	public LevelEditorProps props;

	public LevelEditorCharacters characters;

	public LevelEditorDoors doors;

	public LevelEditorMusic music;

	/// <summary>
	/// Every room built by RecreateRooms, searched by GetRoomByID.
	/// </summary>
	private List<LevelEditorRoom> rooms = new List<LevelEditorRoom>();

	public List<LevelEditorPlatform> zones = new List<LevelEditorPlatform>();

	private List<ReflectionProbe> reflectionProbes = new List<ReflectionProbe>();

	private LevelProgression levelProgression;

	private Bounds levelBounds;

	private List<LevelEditorPlatform> platforms;

	private List<LevelEditorStairs> stairs;

	public Material endZoneMaterial;

	public GameObject missingObjectPrefab;

	/// <summary>
	/// Parallel to ugcLevel.characters and filled by SetupEnemy.
	/// </summary>
	private Enemy[] enemies;

	/// <summary>
	/// Counts SetupEnemy calls. Start stops waiting once this reaches the character count.
	/// </summary>
	public int enemiesCreated;

	private bool hasExitZone;

	/// <summary>
	/// Set false in OnEnable and true only after Start has finished building the level.
	/// </summary>
	public static bool StartedPlaying = false;

	public static LevelEditorPlay Instance;
}

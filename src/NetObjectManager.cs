/*
 * Spawns networked objects and hands out their network IDs, sending each spawn through a numbered
 * creation function (RCC) registered by reflection. In multiplayer, Instantiate sends request 215
 * to the host, whose InstantiateRequest allocates one ID per TNObject and broadcasts 216 so every
 * peer runs NetInstantiate with the same IDs. In single player the IDs are allocated locally and
 * NetInstantiate is called directly. NetInstantiate builds the object, then assigns and registers
 * uids on its main, child and additional TNObjects. The class also keeps the per-level voxel
 * object map, a sequential queue of new object IDs, and RFC handlers for faction sync, compressed
 * voxel blocks and entity effects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TNet;
using UnityEngine;

public class NetObjectManager : MonoBehaviour
{
	static TNObject tnObject;

	/// <summary>
	/// How IsDynamic and IsAdditionalPredefined read these: IDs 32768 to 132767 are additional
	/// predefined and IDs from 132768 up are dynamic; the common counter runs inside the upper part
	/// of the additional range, from 37768 to just below 132768.
	/// </summary>
	public const uint FirstExtraPredifinedNetObjectID = 32768;
	public const uint FirstDynamicCommonNetObjectID = 37768;
	public const uint FirstDynamicNetObjectId = 132768;
	public const int BlockLZ4CompressionLevel = 6;
	public const int MaxAdditionalNetObjectsPerObject = 30;
	public static NetObjectManager Instance;
	static List<uint> NewObjects = new List<uint>();
	static Dictionary<uint,VoxelObject> VoxelObjects = new Dictionary<uint, VoxelObject>();


	/// <summary>
	/// Creation functions by RCC id, filled by AddRCCs with ids 1 to 255 only; GetRCC can also
	/// store null for an in-range id it looked up that was never registered.
	/// </summary>
	static Dictionary<int, CachedFunc> CachedRCCs = new Dictionary<int, CachedFunc>();

	static uint NextObjectID = FirstDynamicNetObjectId;
	static uint NextCommonObjectID = FirstDynamicCommonNetObjectID;
	/// <summary>
	/// Read position in NewObjects for NextID; ClearNewObjects sets it back to zero.
	/// </summary>
	static int index = 0;
	/// <summary>
	/// Scratch buffer the LZ4 handlers decompress into by ref; each block message overwrites it, so
	/// its contents hold only until the next one.
	/// </summary>
	static byte[] NewBlocksUncompressed = new byte[0];
	static byte[] NewBlockEffectsUncompressed = new byte[0];
	public static byte[] NewBlocksCompressed = new byte[0];
	public static byte[] NewBlockEffectsCompressed = new byte[0];

	// Used to hand back object references after calling NetInstantiate(). 
	public static GameObject LastInstantiatedObject = null;

	public const byte EntityEffectType_BloodWound = 0;
	public const byte EntityEffectType_BloodWoundMinor = 1;
	public const byte EntityEffectType_Shockwave = 2;
	public const byte EntityEffectType_SmiteBeam = 3;

	// After an RCC is called, set the NetObject index of each Object that was instantiated (starting from 1) and this index
	// will be incremented. Then this can be used to index this array.
	public static TNObject[] AdditionalNetObjectsCreated = new TNObject[MaxAdditionalNetObjectsPerObject];
	public static int NumAdditionalNetObjectsCreated = 0;

	/// <summary>
	/// Meant to be called from an RCC while NetInstantiate runs, which resets the count first; the
	/// array has 30 slots, so a 31st call in one instantiation runs past its end and throws.
	/// </summary>
	public static void AddAdditionalNetObject(TNObject netObject)
	{
		AdditionalNetObjectsCreated[NumAdditionalNetObjectsCreated] = netObject;
		NumAdditionalNetObjectsCreated++;
	}

	public static TNObject GetTNObject()
	{
		return tnObject;
	}

	/// <summary>
	/// Returns null for an id outside 1 to 255 or one AddRCCs never registered; for an unregistered
	/// id in range it stores a null entry, so later lookups find the key and still return null, and
	/// NetInstantiate then falls back to DefaultInstantiate1.
	/// </summary>
	static CachedFunc GetRCC(int rccID)
	{
		CachedFunc cf = null;
		if (rccID > 0 && rccID < 256 && !CachedRCCs.TryGetValue(rccID, out cf))
		{
			if (!CachedRCCs.TryGetValue(rccID, out cf))
			{
				CachedRCCs[rccID] = null;
			}
		}
		return cf;
	}


	/// <summary>
	/// Clears the voxel map and restarts the common ID counter; NextObjectID and the NewObjects
	/// queue are left as they are.
	/// </summary>
	public static void PrepareForNewLevelLoad()
	{
		VoxelObjects.Clear();
		NextCommonObjectID = FirstDynamicCommonNetObjectID;
	}

	public uint GetCommonUniqueIDForInstantiated()
	{
		// Pre-increments, so the first ID after a reset is 37769; when the count reaches 132768 it
		// restarts at 37768 and returns that, keeping common IDs out of the dynamic range.
		if (++NextCommonObjectID == FirstDynamicNetObjectId)
		{
			NextCommonObjectID = FirstDynamicCommonNetObjectID;
		}
		return NextCommonObjectID;
	}

	public uint GetUniqueIDForInstantiated()
	{
		// Shares NextObjectID with GetNextObjectID, so both draw from one sequence starting at
		// 132769; when it wraps past uint.MaxValue to 0 it restarts at 132768, so 0 is never
		// returned.
		if (++NextObjectID == 0)
		{
			NextObjectID = FirstDynamicNetObjectId;
		}
		return NextObjectID;
	}

	/// <summary>
	/// Scans the public and non-public static methods of the type; a method carrying RCC must
	/// return GameObject and have an id of 1 to 255, otherwise it is logged and skipped. A later
	/// method with the same id replaces an earlier one, and only the first RCC attribute on a
	/// method is read.
	/// </summary>
	public static void AddRCCs(Type type)
	{
		// Request all the available methods.
		var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);

		// Run through all the methods.
		for (int b = 0, bmax = methods.Length; b < bmax; ++b)
		{
			var mi = methods[b];

			// Parse all functions that have the appropriate remote functions.
			if (mi.IsDefined(typeof(RCC), true))
			{
				var attributes = mi.GetCustomAttributes(typeof(RCC), true);
				var rcc = (RCC)attributes[0];

				if (mi.ReturnType== typeof(GameObject)){
					var cf = new CachedFunc();
					cf.func = mi;

					if (rcc.id > 0 && rcc.id<256){
						CachedRCCs[rcc.id] = cf;
					}else{
						Debug.Log("Invalid RCC ID " + rcc.id);
					}

				}else{
					Debug.LogError("RCC(" + rcc.id + ") function [" + mi.Name + "] must return an instantiated GameObject");
				}
			}
		}
	}

	/// <summary>
	/// Resolves to the internal overload with channel 0 and RCC 2, so position and rotation become
	/// the extra arguments DefaultInstantiate2 receives after the prefab.
	/// </summary>
	public static void Instantiate(string path, Vector3 position, Quaternion rotation)
	{
		Instantiate(0, 2, path, false, position, rotation);
	}

	public static void Instantiate(int rccID, string path, bool persistent, params object[] objs)
	{
		Instantiate(0, rccID, path, persistent, objs);
	}

	// Same as the non internal version, but just has the channel option.
	internal static void Instantiate (int channelID, int rccID, string path, bool persistent, params object[] objs)
	{
		GameObject prefab = UnityTools.LoadPrefab(path);

		if (prefab == null)
		{
			// A missing prefab is replaced by the dummy object, so the request still goes out and
			// IDs are still allocated.
			prefab = UnityTools.GetDummyObject();
		}

		// Nothing happens at all while Instance is null, that is before any NetObjectManager has
		// run Awake.
		if (prefab != null && Instance!=null )
		{
			CachedFunc cf = GetRCC(rccID);

			// If we are in multiplayer send request to host, else Instantiate right away
			if (NetworkManager.IsMultiplayer ){
				
				// Request 215 goes only to the host; InstantiateRequest there allocates the IDs,
				// so clients never pick dynamic IDs for networked spawns themselves.
				NetworkManager.Instance.TNObjectSendMessage(true,NetworkManager.SendTarget.Host,false,null,
                                    tnObject, 215, NetworkManager.PlayerID, (byte)rccID, path, objs);
			}else{
				if (prefab){
					uint[] objectIDs = null;
					ChildTNObjects ctno = prefab.GetComponent<ChildTNObjects>();
					if (ctno){ 
						// One ID for the root, one per child TNObject and one per additional
						// object the RCC may create; for example 2 children and 3 additional give
						// 6 IDs: index 0 root, 1 to 2 children, 3 to 5 additional.
						int numRequired = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; 
						objectIDs = new uint[numRequired];
						for(int i=0; i<numRequired; i++){
							objectIDs[i] = Instance.GetUniqueIDForInstantiated();
						}
					}else{
						objectIDs = new uint[1];
						objectIDs[0] = Instance.GetUniqueIDForInstantiated();
					}
					// The same call the 216 broadcast makes on every peer, so single player and
					// multiplayer build the object the same way.
					Instance.NetInstantiate(NetworkManager.PlayerID, (byte)rccID, objectIDs, path, objs);    

				}
			}
		}
	}

	public static uint GetNextObjectID()
	{
		if (++NextObjectID == 0){
			NextObjectID = FirstDynamicNetObjectId;
		}
		return NextObjectID;
	}
	[RFC(220)]
	public void SyncFactionRelations(byte[] relations = null)
	{
		// On the host the argument is ignored and the current relations are packed one byte per
		// faction and sent to the other peers as 220; a non-host client receiving that message
		// copies the bytes back. Outside multiplayer nothing happens.
		if (NetworkManager.IsMultiplayerAndHost){
			relations = new byte[(int)CharacterManager.Faction.NUM_FACTIONS];	
			for(int i=0; i<(int)CharacterManager.Faction.NUM_FACTIONS; i++){
				relations[i] = (byte)CharacterManager.FactionRelations[i];
			}

			NetworkManager.Instance.TNObjectSendMessage(true,NetworkManager.SendTarget.Others,false,null,
				tnObject, 220, relations);
		}else if (NetworkManager.IsMultiplayerAndNotHost){
			for(int i=0; i<(int)CharacterManager.Faction.NUM_FACTIONS; i++){
				CharacterManager.FactionRelations[i] = (Enemy.PlayerRelation)relations[i];
			}
		}
	}


	[RFC(215)]
	[Beebyte.Obfuscator.SkipRenameAttribute]
	void InstantiateRequest (ulong creatingPlayer, byte rccID, string path, object[] objs)
	{
		// Uses the same ID count as the single-player path in Instantiate; if the prefab cannot be
		// loaded no IDs are allocated and no 216 is sent, so the requesting peer gets nothing
		// back.
		if (NetworkManager.IsHost) {
			GameObject prefab = UnityTools.LoadPrefab (path);
			if (prefab) {
				uint[] objectIDs = null;
				ChildTNObjects ctno = prefab.GetComponent<ChildTNObjects> ();
				if (ctno) {
					int numRequired = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; 
					objectIDs = new uint[numRequired];
					for (int i = 0; i < numRequired; i++) {
						objectIDs [i] = GetUniqueIDForInstantiated ();
					}
				} else {
					objectIDs = new uint[1];
					objectIDs [0] = GetUniqueIDForInstantiated ();
				}
				NetworkManager.Instance.TNObjectSendMessage (true, NetworkManager.SendTarget.All, false, null,
				tnObject, 216, creatingPlayer, rccID, objectIDs, path, objs);
			} else {
				Debug.Log ("Unabled to find prefab " + path);
			}
		} else {
			Debug.LogError ("Only host should get InstantiateRequest");
		}
	}



	[RFC(216)]
	[Beebyte.Obfuscator.SkipRenameAttribute]
	void NetInstantiate (ulong creatingPlayer, byte rccID, uint[] objectID, string path, object[] objs)
	{
		// Reset before the RCC runs so that AddAdditionalNetObject calls made during it fill the
		// array from index 0.
		NumAdditionalNetObjectsCreated = 0;
		CachedFunc cf = GetRCC(rccID);

		GameObject go = UnityTools.LoadPrefab(path);

		if (go == null){
			go = UnityTools.GetDummyObject();
			Debug.LogError("[TNet] Unable to find path \"" + path + "\"");
		}

		// Call the custom RCC
		if (cf != null){
			// The RCC receives the prefab first, then the caller's extra objects in order, e.g.
			// prefab, position, rotation for RCC 2; a result that is not a GameObject becomes null
			// and skips the uid setup below.
			var args = new object[objs.Length + 1];
			args[0] = go;
			Array.Copy(objs, 0, args, 1, objs.Length);
			go = cf.Execute(args) as GameObject;
		}
		else go = DefaultInstantiate1(go);

		if (go != null){
			go.SetActive(true);
			ChildTNObjects ctno = go.GetComponent<ChildTNObjects>();
			if (ctno){
				int numChildren = ctno.numChildTNObjects;
				for (int i = 0; i < numChildren; i++) { 
					// A zero ID leaves that child's existing uid and registration alone.
					if (objectID [i + 1] != 0) { 
						TNObject tno = ctno.childTNObjects [i];
						if (tno != null) { 
							tno.uid = objectID [i + 1];
							tno.Register (); 
						}
					} 
				}
				// Additional objects take the IDs after the children, and they are only assigned
				// when the object has ChildTNObjects.
				if ((NumAdditionalNetObjectsCreated + 1 + numChildren) > objectID.Length) {
					Debug.LogError ("Not enough additional object IDs for object: " + go.name);
				}
				for(int i=0; i<NumAdditionalNetObjectsCreated; ++i){
					AdditionalNetObjectsCreated[i].uid = objectID[i + 1 + numChildren];
					AdditionalNetObjectsCreated[i].Register();
				}
			} 
			// Set the correct uid in the main TNObject
			if (objectID [0] != 0) { 
				var obj = go.GetComponent<TNObject>();
				if (obj != null){
					obj.uid = objectID[0];
					obj.Register();
				}
			}
		}

		// Only set here, so after a multiplayer Instantiate it still holds the previous object
		// until the 216 arrives; it is null when creation failed.
		LastInstantiatedObject = go;
	}

	[RCC(1)]
	[Beebyte.Obfuscator.SkipRenameAttribute]
	static GameObject DefaultInstantiate1 (GameObject go) {
		go = (GameObject)Instantiate(go);
		go.SetActive(true);
		return go;
	}

	[RCC(2)]
	[Beebyte.Obfuscator.SkipRenameAttribute]
	static GameObject DefaultInstantiate2 (GameObject go, Vector3 pos, Quaternion rot) {
		go = Instantiate(go, pos, rot) as GameObject;
		go.SetActive(true);
		return go;
	}

	[RCC(3)]
	[Beebyte.Obfuscator.SkipRenameAttribute]
	static GameObject DefaultInstantiate3 (GameObject go, Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularVelocity) {
		go = UnityTools.Instantiate(go, pos, rot, velocity, angularVelocity);
		go.SetActive(true);
		return go;
	}

	void Awake()
	{
		// Sets the static Instance and TNObject that Instantiate and every send in this class rely
		// on; with several managers, the last to wake is the one used.
		Instance = this;
		tnObject = GetComponent<TNObject>();
	}

	public static bool IsDynamic(uint objectID)
	{
		return (objectID >= FirstDynamicNetObjectId);
	}

	public static bool IsAdditionalPredefined(uint objectID)
	{
		// For example 40000 is additional predefined, 132768 is dynamic and 100 is neither.
		return (objectID < FirstDynamicNetObjectId && objectID >= FirstExtraPredifinedNetObjectID);
	}

	public static int NumNewObjects
	{
		get { return NewObjects.Count; }
	}

	public static uint [] GetNewObjectIDs()
	{
		int len = NewObjects.Count;
		uint [] ids = new uint[len];
		for (int i = 0; i < len; ++i){
			ids[i] = NewObjects[i];
		}
		return ids;
	}
	/// <summary>
	/// With assignNewID the object takes the next dynamic ID from the shared counter; either way
	/// its uid is queued for GetNewObjectIDs and NextID.
	/// </summary>
	public static void NewObject(ref TNObject newTNObject, bool assignNewID = false)
	{
		if (assignNewID){
            newTNObject.uid = GetNextObjectID();
		}
		NewObjects.Add(newTNObject.uid);
	}

	public static void ClearNewObjects()
	{
		NewObjects.Clear();
		index = 0;
	}

	public static void SetNewIDs(uint [] ids)
	{
		NewObjects.AddRange(ids);
	}

	/// <summary>
	/// Hands out queued IDs in order; past the end it logs and returns 0, and index still advances,
	/// so every later call also returns 0 until ClearNewObjects.
	/// </summary>
	public static uint NextID()
	{
		uint objectID = 0;
		if (index < NewObjects.Count) {
			objectID = NewObjects [index];
		} else {
			Debug.LogError ("NextID called beyond new object range");
		}
		++index;
		return objectID;
	}

	/// <summary>
	/// Returns null, after logging, when the ID is not in the map.
	/// </summary>
	public static VoxelObject GetVoxelObjectFromID(uint id)
	{
		VoxelObject vo = null;
		if (!VoxelObjects.TryGetValue(id, out vo)) {
			Debug.LogError ("Couldn't find VoxelObject with id: " + id);
		}

		return vo;
	}

	/// <summary>
	/// Null objects are ignored and ID 0 is rejected with a log; an existing entry for the ID is
	/// replaced.
	/// </summary>
	public static void AddVoxelObject(uint id, VoxelObject vo)
	{
		if (vo) {
			if (id == 0) {
				Debug.LogError ("AddVoxelObject id is zero");
			} else {
				VoxelObjects [id] = vo;
			}
		}
	}


	[RFC(85)]
	public void ClientSyncBlocks(uint tnID, byte [] newBlocks)
	{
		// If decompression fails the message is dropped after logging; a missing object, or one
		// without VoxelObject, is skipped without a log.
		if (LZ4.decompressBuffer(newBlocks, ref NewBlocksUncompressed, true)){
			GameObject go = EntityManager.GetGameObjectFromTNetID(tnID);
			if (go) {
				VoxelObject vo = go.GetComponent<VoxelObject>();
				if (vo){
					vo.ClientSyncBlocks(NewBlocksUncompressed, null);
				}
			}
		}else{
			Debug.LogError ("ClientSyncBlocks: Failed to decompress newBlocks data");
		}
	}

	[RFC(86)]
	public void ClientSyncNewChunks(uint tnID, byte [] newBlocks, uint [] newIDs)
	{
		if (LZ4.decompressBuffer(newBlocks, ref NewBlocksUncompressed, true)){
			GameObject go = EntityManager.GetGameObjectFromTNetID(tnID);
			if (go) {
				VoxelObject vo = go.GetComponent<VoxelObject>();
				if (vo){
					vo.ClientSyncNewChunks(NewBlocksUncompressed, null, newIDs);
				}
			}
		}else{
			Debug.LogError ("ClientSyncBlocks: Failed to decompress newBlocks data");
		}
	}

	[RFC(87)]
	void HostReceiveVoxelObjectChange(uint tnID, byte [] newBlocks)
	{
		// Host side of a voxel change; here a missing object is logged, unlike in the two client
		// handlers.
		if (LZ4.decompressBuffer(newBlocks, ref NewBlocksUncompressed, true)){
			if (EntityManager.GetGameObjectFromTNetID(tnID)!=null) {
				
				VoxelObject vo = EntityManager.GetGameObjectFromTNetID(tnID).GetComponent<VoxelObject>();
				if (vo){
					vo.HostReceiveVoxelObjectChange(NewBlocksUncompressed, null);
				}
			}else{
				Debug.LogError ("HostReceiveVoxelObjectChange: Host does not have VoxelObject with ID: " + tnID);
			}
		}else{
			Debug.LogError ("ClientSyncBlocks: Failed to decompress newBlocks data");
		}
	}


	[RFC(52)]
	void SyncEntityEffect(uint parentID, Vector3 position, Quaternion rotation, byte effectType)
	{
		Transform parentTransform = null;
		// Parent 0 means no parent; otherwise it is looked up on the channel of the message being
		// handled, and if it is not found the effect still spawns unparented.
		if (parentID > 0)
		{
			TNObject parentObject = TNObject.Find(TNManager.lastChannelID, parentID);
			if (parentObject)
			{
				parentTransform = parentObject.transform;
			}
		}

		// Effect types other than the four constants do nothing.
		if (effectType == EntityEffectType_BloodWound){
			// The angles vector is built from the rotation's raw x, y and z fields.
			Vector3 angles = new Vector3(rotation.x,rotation.y,rotation.z);
			EntityManager.BluntWoundEffect(parentTransform, position, angles, false);
		}else if (effectType == EntityEffectType_BloodWoundMinor){
			Vector3 angles = new Vector3(rotation.x,rotation.y,rotation.z);
			EntityManager.BluntWoundEffectMinor(parentTransform, position, angles, false);
		}else if (effectType == EntityEffectType_Shockwave){
			JALVIRIOSoundManager.PlayOneShot("Power1Used",position,JALVIRIOSoundManager.SoundType.Effect);
			Instantiate(EntityManager.Instance.pushEffect, position, rotation);
		}else if (effectType == EntityEffectType_SmiteBeam){
			JALVIRIOSoundManager.PlayOneShot("SmiteBeam", position, null, 1f, 1f, 200f, 0.5f, false, JALVIRIOSoundManager.SoundType.Effect);
			GameObject go = (GameObject)GameObject.Instantiate(EntityManager.Instance.smiteBeam,
				position, rotation);
			// Only the smite beam is attached to the parent; the shockwave stays unparented.
			if (parentTransform) {
				go.transform.parent = parentTransform;		
			}
				
		}
	}
}

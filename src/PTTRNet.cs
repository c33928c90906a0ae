using System;
using UnityEngine;
using TNet;
using System.Linq;

/// <summary>
/// Network message ids. RFC ids are single bytes grouped by range. The parameter lists in these
/// comments must match the receiving method's signature in order and type.
/// </summary>
public class PTTRNet
{
	/// <summary>
	/// Upper bound on players in one session.
	/// </summary>
	public const int MaxPlayers = 4;

    /// <summary>
    /// Resource paths of the networked prefabs.
    /// </summary>
    public const string ObjectPlayer = "NetObjects/PTTRPlayer";
    public const string ObjectEnemy = "NetObjects/Biker1";

    //ENEMIES 20-39
    public const byte RFCEnemyKill = 20;                    //Params: 1: Vector3-pos, 2: bool-front
    public const byte RFCEnemyEnableRagdoll = 21;
    public const byte RFCEnemyDisableRagdoll = 22;
    public const byte RFCEnemyApplyForce = 23;              //Params: 1: Vector3-relForce, 2: Vector3-relPos, 3:ForceMode-
    public const byte RFCEnemyKnockdown = 24;               //Params: 1: Vector3-relForce, 2: Vector3-relPos
    public const byte RFCEnemySetFace = 25;                 //Params: 1: Texture-base64, 2: string-name

    public const byte RFC_EnemyPickupAnimation = 26;
    public const byte RFC_SyncEnemyState = 27;              //Params: 1: uint-state, 2: ushort-rot
    public const byte RFC_SyncEnemyMovement = 28;           //Params: 1: Vector3-posDif, 2: Vector2-velocity, 3: ushort-rotation
    public const byte RFC_EnemyPickUpWeapon = 29;           //Params: 1: uint-weaponKey
    public const byte RFC_EnemyAnimationTrigger = 30;       //Params: 1: string-trigger
    public const byte RFC_EnemyDamage = 31;                 //Params: 1: float-enemyDamage, 2: Vector3-forceDir, 3: bool-toBreakConst
    public const byte RFC_SyncEnemyMovementKOed = 32;       //Params: 1: Vector3-posDif, 2: Vector2-velocity
    public const byte RFC_EnemyAttackPlayer = 33;           //Params: 1: uint-playerKey, 2: uint-weaponKey
    public const byte RFC_EnemySetTarget = 34;              //Params: 1: uint-playerKey
    public const byte RFC_EnemySyncHealth = 35;             //Params: 1: float-health
    public const byte RFC_EnemySetClientLOD = 36;           //Params: 1: byte-clientLODIndex
    public const byte RFC_EnemyShock = 37;                  //Params: 1: float-seconds, 2: ushort-rot

    //PLAYER 40-59
    public const byte RFC_PlayerAction = 40;                //Params: 1: string-action, 2: bool-tapRelease
    public const byte RFC_PlayerActionWithData = 41;        //Params: 1: string-action, 2: int-data
    public const byte RFC_PlayerActionWithVec3Data = 42;    //Params: 1: string-action, 2: Vector3-vec3data
    public const byte RFC_PlayerThrowAction = 43;           //Params: 1: int-velX, 2: int-velZ, 3: int-targetID, 4: bool-vertical
    public const byte RFC_ForceWeaponToPlayer = 44;         //Params: 1: uint-playerKey
    public const byte RFC_PlayerSetTransform = 45;          //Params: 1: Vector3-position, 2: Vector3-rotation
	public const byte RFC_PlayerEnteredEnemyTriggerZone = 46; //Params: none

    /// <summary>
    /// Rotation, velocity and angular velocity are half floats packed into ushort, decoded by
    /// OnSync with Mathf.HalfToFloat.
    /// </summary>
    public const byte RFC_SyncRigidbody = 50;               //Params: 1: Vector3-position, 2: ushort-rotx, 3: ushort-roty, 4: ushort-rotz, 5: ushort-velx, 6: ushort-vely, 7: ushort-velz, 8: ushort-angvelx, 9: ushort-angvely, 10: ushort-angvelz
    /// <summary>
    /// Sent as a request with isHost false, then rebroadcast by the host with isHost true.
    /// </summary>
    public const byte RFC_SyncRigidbodyOwnership = 51;      //Params: 1: uint-playeruid, 2: bool-givesOwnership, 3: bool-isHost
    public const byte RFC_SyncEntityEffect = 52;            //Params: 1: bool-add, 2: byte-entityEffectIndex, 3: [float]-duration
    
    //WEAPON 70-89
    public const byte RFC_SyncWeaponDamage = 70;            //Params: 1: Vector3-forceDir, 2: bool-toBreakConst
    public const byte RFC_SyncWeaponBreak = 71;             //Params: none
    public const byte RFC_SyncWeaponShootVisualOnly = 72;   //Params: 1: Vector3-position, 2: Vector3-direction-mask, 3: float-time, 4: uint-enemyHit
    
    //VOXEL OBJECTS 84-89
    public const byte RFC_VoxelObjectSeparateExtraObjects = 84;
    public const byte RFC_VoxelObjectSync = 85;             //Params: 1:byte-chunkNum, 2:bytes-chunkData
    public const byte RFC_VoxelObjectSyncNewChunks = 86;    //Params: 1:byte-numChunks, 2:bytes-chunkNum(2xnumChunks),3:bytes-chunkData
    public const byte RFC_HostReceiveVoxelObjectChange = 87;//Params: 1:bool-SetVoxel, 2:Vector3-voxelPos, 3:byte-val1, 4:byte-val2, 5:byte-val3
    public const byte RFC_ExplodeVoxelObject = 88;          //Params: 1:Vector3-boomPos, 2:float-blastRadius, 3:float-upwardModifier, 4:float-power, 5:bool-IsNortMLOD, 6:byte-LODStage
    public const byte RFC_ShockVoxelObject = 89;            //Params: 1:Vector3-pos 2:Vector3-extent 3:float-damageScale
    
    //CITY TRAPS 90-109
    public const byte RFC_TrapSync = 90;
    public const byte RFC_TrapActivate = 91;                //Params: none
    public const byte RFC_TrapReset = 92;                   //Params: none
    public const byte RFC_TrapSyncLights = 93;           //Params: 1:Byte-trapLightState
    public const byte RFC_TrapSyncState = 94;
    
    public const byte RFC_BreakHandrail = 110;              //Params: 1:Vector3-localPos
    public const byte RFC_SyncDestroyOnHit = 111;           //Params: 1:bool-isDestroyed, 2:HealthLabel-label, 3:GameObject-newHitEffect

    public const byte RFC_SyncDoorOpen = 112;               //Params: 1:bool-open
    public const byte RFC_SharkSpawn = 113;                 //Params: 1:float-yPos,2:float-time,3:float-pitch,4:float-rand1,5:int-seed
    public const byte RFC_SyncButtonPress = 114;            //Params: 1:byte-index
    public const byte RFC_SyncSplash = 115;                 //Params: 1:float-posx,2:float-posy,3:float-posz

    /// <summary>
    /// Two bytes per prop id.
    /// </summary>
    public const byte RFC_UGCPropIDsSync = 120;				//Params: 1:2xByte-PropIDs

    //NETWORK 200-255
    public const byte RFC_Ping = 200;                       //Params: none
    /// <summary>
    /// Ids of 200 and above pass PacketAllowedThisSceneID whatever level id the packet carries.
    /// </summary>
    public const byte RFC_Handshake = 201;                  //Params: 1: string-verificationCode
    public const byte RFC_Chat = 202;                       //Params: 1: string-message
    public const byte RFC_ChatNotification = 203;           //Params: 1: string-message, 2: bool-useTeamChat
    public const byte RFC_ReceiveMessage = 212;             //Params: 1: string-message
    public const byte RFC_TNETPacketHandler = 213;          //Params: 1: uint-playerKey, 2: byte-packetID, 3: object???
    public const byte RFC_InstantiateRequest = 215;            //Params: 1: bool-useTNManagerInstantiate, 2: string-objectName, 3: ushort-UniqueInstantiateID, 4: object-instantiationData
    public const byte RFC_Instantiate = 216;                //Params: 1: ushort-UniqueInstantiateID, 2: object-objectKey
    public const byte RFC_SyncSessionInfo = 217;            //Params: 1: uint-sessionGUID, 2: uint-timestamp, 3: int-levelID, 4: int-gamemode
    public const byte RFC_Disconnect = 218;                 //Params: none
    public const byte RFC_SyncMatchInfo = 219;              //Params: 1: int-redscore, 2: int-bluescore, 3: int-welcomeMessageID, 4: int-tastenOfTheTownRed, 5: bool-useRandomTeam
    public const byte RFC_SyncFactionRelations = 220;       //Params: 1: byte[]-factionRelations 

    /// <summary>
    /// Level-flow messages sit in the 200+ range, so the level filter never drops them.
    /// </summary>
    public const byte RFC_LoadLevel = 230;                  //Params: 1: string-filename, 2: int-mode, 3: int-interNumber
    public const byte RFC_WonLevel = 231;                   //Params: 1: bool-showContinue, 2: bool-hideAchievements
    public const byte RFC_LostLevel = 232;                  //Params: none
    public const byte RFC_BeginLevel = 233;                 //Params: none
    public const byte RFC_ArenaSettings = 234;
	public const byte RFC_UGCLevelTransfer = 235;			//Params: bytes-levelFile

    //Defaults from TNet
	public const byte DefaultInstantiate1 = 1;
    /// <summary>
    /// Ids 1 to 3 belong to TNet's instantiation, so custom RFC ids must stay clear of them.
    /// </summary>
    public const byte DefaultInstantiate2 = 2;
    public const byte DefaultInstantiate3 = 3;

    //Cross-Client Calls(CCC)
    public const byte RCC_EnemySpawn = 40;                 //Params: 1: Vector3-position, 2: Quaternion-rotation, 3: EnemyPattern-pattern, 4: EnemyType-enemySubType
    /// <summary>
    /// RCC ids 40 to 42 reuse the values of the player RFCs and must only be used where
    /// cross-client call ids are expected.
    /// </summary>
    public const byte RCC_WeaponSpawn = 41;                //Params: 1: int-instantiateType, 2: bool-alignWithGround, 3: string-objectName, 4: Vector3-position, 5: Vector3-rotation, 6: WeaponClass-wClass,
    public const byte RCC_NetCreateObject = 42;

    //True if this RFC is "Meta" or if it's from the same scene
    public static bool PacketAllowedThisSceneID(byte packetRFC, uint packetLevelID)
    {
        // For example RFC_Ping (200) is always accepted, while RFC_SyncRigidbody (50) is dropped
        // when its level id differs from the current one.
        return packetRFC >= 200 || packetLevelID == NetworkManager.CurrentLevelPacketID;
    }
}

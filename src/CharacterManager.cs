using UnityEngine;
using System.Collections.Generic;

public static class CharacterManager
{
	// Factions A to Z are the level's groups of enemies; Player is the faction of the player's friends (the level editor's "player" faction).
	public enum Faction
	{
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Player,
		NUM_FACTIONS
	}

	// Enemies attacking a player make it less likely that one more goes after the same player.
	const float AttackersChanceFalloff = 0.5f;

	public static PTTRPlayer player;

	public static List<Enemy> enemies = new List<Enemy>(64);

	public static List<Enemy> enemiesOnFire = new List<Enemy>(16);

	public static int EnemiesKilled = 0;

	// How each faction stands with the players, indexed by faction.
	public static Enemy.PlayerRelation[] FactionRelations = DefaultFactionRelations();

	static Enemy.PlayerRelation[] syncedFactionRelations = DefaultFactionRelations();

	static List<IEnemyTarget> playerTargets = new List<IEnemyTarget>(PTTRNet.MaxPlayers);

	public static int EnemiesRemaining
	{
		get
		{
			int remaining = LevelProgression.EnemiesRemaining;
			if (remaining >= 0)
			{
				return remaining;
			}

			int alive = 0;
			for (int i = 0, iMax = enemies.Count; i < iMax; i++)
			{
				if (enemies[i] != null && !enemies[i].isDead)
				{
					alive++;
				}
			}
			return alive;
		}
	}

	static Enemy.PlayerRelation[] DefaultFactionRelations()
	{
		Enemy.PlayerRelation[] relations = new Enemy.PlayerRelation[(int)Faction.NUM_FACTIONS];
		for (int i = 0; i < relations.Length; i++)
		{
			relations[i] = Enemy.PlayerRelation.Hostile;
		}
		relations[(int)Faction.Player] = Enemy.PlayerRelation.Friendly;
		return relations;
	}

	// Called while the new level is being set up: drops what the old level left behind (its enemies are destroyed by now).
	public static void NewLevel()
	{
		enemies.RemoveAll(e => e == null || e.isDead);
		enemiesOnFire.RemoveAll(e => e == null);
		EnemiesKilled = 0;
		FactionRelations = DefaultFactionRelations();
		syncedFactionRelations = DefaultFactionRelations();
	}

	// Runs every frame on the host (or single player).
	public static void Update()
	{
		enemies.RemoveAll(e => e == null || e.isDead);

		bool relationsChanged = false;
		for (int i = 0; i < FactionRelations.Length; i++)
		{
			if (FactionRelations[i] != syncedFactionRelations[i])
			{
				syncedFactionRelations[i] = FactionRelations[i];
				relationsChanged = true;
			}
		}

		if (relationsChanged && NetworkManager.IsMultiplayerAndHost && NetObjectManager.Instance)
		{
			NetObjectManager.Instance.SyncFactionRelations();
		}
	}

	public static Enemy.PlayerRelation GetRelation(int faction)
	{
		if (faction >= 0 && faction < FactionRelations.Length)
		{
			return FactionRelations[faction];
		}
		return Enemy.PlayerRelation.Hostile;
	}

	// Whether these two characters fight each other.
	public static bool AreHostile(IEnemyTarget a, IEnemyTarget b)
	{
		if (a == null || b == null || a == b)
		{
			return false;
		}

		bool aIsPlayer = a.IsAPlayer();
		bool bIsPlayer = b.IsAPlayer();
		if (aIsPlayer && bIsPlayer)
		{
			return false;
		}
		if (aIsPlayer || bIsPlayer)
		{
			return GetRelation(aIsPlayer ? b.GetFaction() : a.GetFaction()) == Enemy.PlayerRelation.Hostile;
		}

		int factionA = a.GetFaction();
		int factionB = b.GetFaction();
		bool aIsFriend = GetRelation(factionA) == Enemy.PlayerRelation.Friendly;
		bool bIsFriend = GetRelation(factionB) == Enemy.PlayerRelation.Friendly;
		if (aIsFriend || bIsFriend)
		{
			return aIsFriend != bIsFriend;
		}

		// Without a faction everyone is on their own.
		return factionA < 0 || factionB < 0 || factionA != factionB;
	}

	public static void SetEnemyTarget(Enemy enemy, IEnemyTarget target)
	{
		if (enemy == null || enemy.isDead)
		{
			return;
		}
		enemy.SetTarget(target);
	}

	// A random draw that gets less likely the more enemies are already attacking that player.
	public static bool RandomShouldEnemyGoAfterPlayer(ulong playerID)
	{
		int attackers = 0;
		for (int i = 0, iMax = enemies.Count; i < iMax; i++)
		{
			Enemy e = enemies[i];
			if (e != null && !e.isDead && e.inCombat)
			{
				IEnemyTarget t = e.GetTarget();
				if (t != null && t.IsAPlayer() && t.GetPlayerID() == playerID)
				{
					attackers++;
				}
			}
		}
		return Random.value < 1f / (1f + attackers * AttackersChanceFalloff);
	}

	// The players enemies can go after: the local player and, in multiplayer, the others' models.
	public static List<IEnemyTarget> GetPlayerTargets()
	{
		playerTargets.Clear();
		if (NetworkManager.IsMultiplayer && NetworkManager.Instance)
		{
			List<NetworkManager.NetPlayer> netPlayers = NetworkManager.Instance.connectedPlayers;
			for (int i = 0; i < netPlayers.Count; i++)
			{
				IEnemyTarget t = netPlayers[i] != null ? netPlayers[i].GetEnemyTarget() : null;
				if ((t as Object) != null)
				{
					playerTargets.Add(t);
				}
			}
		}
		else if (player)
		{
			playerTargets.Add(player);
		}
		return playerTargets;
	}

	// Finds a player or an enemy by its network id.
	public static IEnemyTarget FindTarget(uint networkID)
	{
		if (networkID == 0)
		{
			return null;
		}

		List<IEnemyTarget> players = GetPlayerTargets();
		for (int i = 0; i < players.Count; i++)
		{
			if (players[i].GetNetworkID() == networkID)
			{
				return players[i];
			}
		}

		for (int i = 0, iMax = enemies.Count; i < iMax; i++)
		{
			if (enemies[i] != null && enemies[i].GetNetworkID() == networkID)
			{
				return enemies[i];
			}
		}
		return null;
	}
}

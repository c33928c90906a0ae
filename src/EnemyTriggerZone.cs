using UnityEngine;
using TNet;

// A trigger around a group of enemies: they wait until a player walks in, then they start fighting.
// A zone without enemies starts the fight for everyone.
public class EnemyTriggerZone : MonoBehaviour
{
	const float StartCombatDelay = 0.3f;

	public Enemy[] enemies;

	bool triggered = false;
	TNObject tnObject;

	void OnEnable()
	{
		tnObject = GetComponent<TNObject>();
	}

	void Start()
	{
		SetupEnemiesArray();
	}

	// Drops missing entries and makes the enemies wait for this zone.
	public void SetupEnemiesArray()
	{
		if (enemies == null)
		{
			enemies = new Enemy[0];
			return;
		}

		int count = 0;
		for (int i = 0; i < enemies.Length; i++)
		{
			if (enemies[i] != null)
			{
				enemies[count++] = enemies[i];
			}
		}
		if (count != enemies.Length)
		{
			System.Array.Resize(ref enemies, count);
		}

		if (!triggered)
		{
			for (int i = 0; i < enemies.Length; i++)
			{
				enemies[i].triggerZone = this;
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (triggered)
		{
			return;
		}

		bool localPlayer = other.GetComponentInParent<PTTRPlayer>() != null;
		bool otherPlayer = !localPlayer && other.GetComponentInParent<NetPlayerModel>() != null;
		if (!localPlayer && !otherPlayer)
		{
			return;
		}

		if (NetworkManager.IsSinglePlayerOrHost)
		{
			Trigger();
		}
		else if (localPlayer && tnObject)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_PlayerEnteredEnemyTriggerZone);
		}
	}

	public void Trigger()
	{
		if (triggered || !NetworkManager.IsSinglePlayerOrHost)
		{
			return;
		}
		triggered = true;

		if (enemies == null || enemies.Length == 0)
		{
			EntityManager.StartCombat();
			return;
		}

		for (int i = 0; i < enemies.Length; i++)
		{
			Enemy e = enemies[i];
			if (e != null && !e.isDead)
			{
				if (e.triggerZone == this)
				{
					e.triggerZone = null;
				}
				e.StartCombat(StartCombatDelay, true);
			}
		}
	}

	[RFC(PTTRNet.RFC_PlayerEnteredEnemyTriggerZone)]
	void PlayerEnteredEnemyTriggerZone()
	{
		Trigger();
	}
}

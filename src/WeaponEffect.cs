using System;
using UnityEngine;

// Effects a weapon shows while it is used: its particles and trails run for a while after it is swung or thrown,
// and some parts show only while a player (or an enemy) holds it. The weapon calls the hooks; nothing else drives it.
public class WeaponEffect : MonoBehaviour
{
	public ParticleSystem[] particles = new ParticleSystem[0];
	public Renderer[] trails = new Renderer[0];
	public GameObject[] showWhenHeldByPlayer = new GameObject[0];
	public GameObject[] showWhenHeldByEnemy = new GameObject[0];
	public float attackEffectTime = 0.4f;
	public float throwEffectTime = 1.5f;

	bool effectOn;
	float effectEndTime;

	void OnEnable()
	{
		SetEffect(false);
	}

	void Update()
	{
		if (effectOn && Time.time >= effectEndTime)
			SetEffect(false);
	}

	public void Attack()
	{
		StartEffect(attackEffectTime);
	}

	public void Throw()
	{
		ShowHeldParts(false, false);
		StartEffect(throwEffectTime);
	}

	public void PlayerPickUp()
	{
		ShowHeldParts(true, false);
	}

	public void EnemyPickUp()
	{
		ShowHeldParts(false, true);
	}

	public void Drop()
	{
		ShowHeldParts(false, false);
		SetEffect(false);
	}

	void StartEffect(float seconds)
	{
		effectEndTime = Time.time + seconds;
		SetEffect(true);
	}

	void SetEffect(bool on)
	{
		effectOn = on;
		if (particles != null)
		{
			for (int i = 0; i < particles.Length; i++)
			{
				if (particles[i] == null)
					continue;
				ParticleSystem.EmissionModule emission = particles[i].emission;
				emission.enabled = on;
				if (on)
					particles[i].Play();
			}
		}
		if (trails != null)
		{
			for (int i = 0; i < trails.Length; i++)
			{
				if (trails[i])
					trails[i].enabled = on;
			}
		}
	}

	void ShowHeldParts(bool byPlayer, bool byEnemy)
	{
		SetActive(showWhenHeldByPlayer, byPlayer);
		SetActive(showWhenHeldByEnemy, byEnemy);
	}

	static void SetActive(GameObject[] objects, bool active)
	{
		if (objects == null)
			return;
		for (int i = 0; i < objects.Length; i++)
		{
			if (objects[i])
				objects[i].SetActive(active);
		}
	}
}

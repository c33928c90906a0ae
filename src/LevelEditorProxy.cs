using System;
using UnityEngine;

public class LevelEditorProxy : MonoBehaviour
{
	private void Awake()
	{
		this.NonSelectLayer();
		VoxelWeapon[] componentsInChildren = base.GetComponentsInChildren<VoxelWeapon>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			UnityEngine.Object.Destroy(componentsInChildren[i]);
		}
		Rigidbody component = base.GetComponent<Rigidbody>();
		if (component)
		{
			UnityEngine.Object.Destroy(component);
		}
	}

	public void NonSelectLayer()
	{
		// Unselected, static-navigation proxies go to the static default layer, and all other
		// proxies go to the unused-weapon layer.
		base.gameObject.layer = ((!this.isStaticNav) ? LayerManager.UnusedWeaponLayer : LayerManager.StaticDefaultLayer);
		foreach (Transform transform in base.transform.GetComponentsInChildren<Transform>(true))
		{
			transform.gameObject.layer = ((!this.isStaticNav) ? LayerManager.UnusedWeaponLayer : LayerManager.StaticDefaultLayer);
		}
	}

	public void SelectLayer()
	{
		// When selected, stairs and static-navigation proxies use the no-particles static layer,
		// and everything else uses the water layer.
		base.gameObject.layer = ((!this.isStairs && !this.isStaticNav) ? LayerManager.WaterLayer : LayerManager.StaticDefaultNoParticlesLayer);
		foreach (Transform transform in base.transform.GetComponentsInChildren<Transform>(true))
		{
			transform.gameObject.layer = ((!this.isStairs && !this.isStaticNav) ? LayerManager.WaterLayer : LayerManager.StaticDefaultNoParticlesLayer);
		}
	}

	public LevelEditorObject levelEditorObject;

	public bool isWeapon;

	public bool isProp;

	public bool isCharacter;

	public bool isPlayer;

	public bool isStairs;

	public bool isStaticNav;

	/// <summary>
	/// Not serialized, so it starts at 0 on every new instance and must be assigned at runtime.
	/// </summary>
	[NonSerialized]
	public ushort id;
}

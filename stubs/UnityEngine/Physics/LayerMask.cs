// Stand-in for UnityEngine's LayerMask (Unity is not here): a real bit mask with the project's layer-name table
// (Unity's built-in layers and the game's own named layers).
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		/// <summary>
		/// These names are fixed here, while Unity takes the layer names from the project's tag and
		/// layer settings.
		/// </summary>
		static readonly string[] names = new string[32];

		static LayerMask()
		{
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			string[] game = {
				"UnusedWeapon", "UnusedWeaponNoCollide", "StaticDefaultNoParticles", "Characters", "EnemyCollide", "PlayerWeapon",
				"HeldWeapon", "EnemyWeapon", "EnvironmentOnly", "VoxelWeapon", "VoxelObject", "VoxelObjectAnimating", "VoxelOnly",
				"VoxelObjectIgnoreOthers", "WeaponHighlight", "Door", "Enemy", "DeadBody", "EnemyNoEnvironment" };
			for (int i = 0; i < game.Length; i++)
			{
				names[8 + i] = game[i];
			}
			names[30] = "StaticDefault";
		}

		int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}

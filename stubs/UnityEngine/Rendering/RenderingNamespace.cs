// Stand-in for the UnityEngine.Rendering types the game names (Unity is not here): CommandBuffer keeps its name (nothing is
// queued or drawn), SphericalHarmonicsL2 keeps its ambient term, the enums carry Unity's values. UnityEngine.Playables is only
// named in a using, so it holds one internal placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}

	public enum TextureDimension
	{
		Tex2D = 2,
		Cube = 4
	}

	public enum ReflectionProbeMode
	{
		Baked = 0,
		Realtime = 1
	}

	public enum ReflectionProbeRefreshMode
	{
		OnAwake = 0,
		ViaScripting = 2
	}

	public enum AmbientMode
	{
		Skybox = 0,
		Trilight = 1
	}

	public class CommandBuffer
	{
		public string name = string.Empty;

		public void Clear() { }

		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }
	}

	// Spherical harmonics of a light probe; only the constant (ambient) term is ever set here.
	public struct SphericalHarmonicsL2
	{
		float m_R0, m_G0, m_B0;

		public void AddAmbientLight(Color color)
		{
			m_R0 += color.r;
			m_G0 += color.g;
			m_B0 += color.b;
		}
	}
}

namespace UnityEngine.Playables
{
	// The game names this namespace in a using only.
	internal static class PlayablesNamespace
	{
	}
}

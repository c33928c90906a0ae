// Stand-in for UnityEngine's lights and scene render settings (Unity is not here): Light, ReflectionProbe, LightProbeGroup,
// LightProbes, LightmapSettings, QualitySettings and RenderSettings keep the values they are given. No lighting is computed.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2
	}

	/// <summary>
	/// Unity's LightShadows also has Soft = 2, which this stub leaves out, so soft shadows cannot
	/// be named here.
	/// </summary>
	public enum LightShadows
	{
		None = 0,
		Hard = 1
	}

	/// <summary>
	/// Unity's LightRenderMode also has ForcePixel = 1, which this stub leaves out; the two kept
	/// members carry Unity's values.
	/// </summary>
	public enum LightRenderMode
	{
		Auto = 0,
		ForceVertex = 2
	}

	/// <summary>
	/// Unity's FogMode also has Linear = 1, which this stub leaves out, so only the two exponential
	/// modes can be set.
	/// </summary>
	public enum FogMode
	{
		Exponential = 2,
		ExponentialSquared = 3
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = new Color(1f, 1f, 1f, 1f);
		public float intensity = 1f;
		public float bounceIntensity = 1f;
		public float range = 10f;
		public LightShadows shadows = LightShadows.None;
		public float shadowStrength = 1f;
		public int cullingMask = -1;
		public Texture cookie;
		public LightRenderMode renderMode = LightRenderMode.Auto;
	}

	public class ReflectionProbe : Behaviour
	{
		public Vector3 size = new Vector3(10f, 10f, 10f);
		public bool boxProjection;
		public float farClipPlane = 1000f;
		public Color backgroundColor;
		public int resolution = 128;
		public bool hdr = true;
		public ReflectionProbeMode mode = ReflectionProbeMode.Baked;
		public ReflectionProbeRefreshMode refreshMode = ReflectionProbeRefreshMode.OnAwake;

		// Nothing is rendered; answers a render id as Unity does.
		public int RenderProbe() { return 0; }
	}

	public class LightProbeGroup : Behaviour
	{
		Vector3[] m_Positions = new Vector3[0];

		public Vector3[] probePositions
		{
			get { return (Vector3[])m_Positions.Clone(); }
			set { m_Positions = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}
	}

	public class LightProbes : Object
	{
		SphericalHarmonicsL2[] m_Baked = new SphericalHarmonicsL2[0];

		public SphericalHarmonicsL2[] bakedProbes
		{
			get { return (SphericalHarmonicsL2[])m_Baked.Clone(); }
			set { m_Baked = value == null ? new SphericalHarmonicsL2[0] : (SphericalHarmonicsL2[])value.Clone(); }
		}

		public int count { get { return m_Baked.Length; } }
	}

	public static class LightmapSettings
	{
		// No probes are baked here.
		public static LightProbes lightProbes = new LightProbes();
	}

	public static class QualitySettings
	{
		public static float shadowDistance = 150f;
		public static int vSyncCount = 1;
		public static int masterTextureLimit;
	}

	public static class RenderSettings
	{
		public static AmbientMode ambientMode = AmbientMode.Skybox;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color ambientSkyColor = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
		public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity = 0.01f;
		public static Material skybox;
	}
}

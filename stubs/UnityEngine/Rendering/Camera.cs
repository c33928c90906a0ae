// Stand-in for UnityEngine's Camera (Unity is not here): keeps its settings and does the projection maths for real
// (perspective or orthographic projection, world/screen/viewport conversions, rays) from its transform, field of view,
// aspect and clip planes; the screen size is Screen's (or the target texture's). Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3
	}

	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0
	}

	public class Camera : Behaviour
	{
		float m_Aspect = -1f;

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture;
		public bool hdr;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public bool useOcclusionCulling = true;
		public DepthTextureMode depthTextureMode;

		// The first enabled camera tagged "MainCamera" in the loaded objects.
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.enabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		int PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		int PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		// Width over height of the target unless set.
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (PixelHeight > 0 ? PixelWidth / (float)PixelHeight : 1f); }
			set { m_Aspect = value; }
		}

		// OpenGL-style projection, as Unity reports it.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				float depth = farClipPlane - nearClipPlane;
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect);
					m.m11 = 1f / orthographicSize;
					m.m22 = -2f / depth;
					m.m23 = -(farClipPlane + nearClipPlane) / depth;
					m.m33 = 1f;
				}
				else
				{
					float f = 1f / TanHalfFov;
					m.m00 = f / aspect;
					m.m11 = f;
					m.m22 = -(farClipPlane + nearClipPlane) / depth;
					m.m23 = -2f * farClipPlane * nearClipPlane / depth;
					m.m32 = -1f;
				}
				return m;
			}
		}

		// World to camera space as Unity has it: camera space looks down -z (the camera's forward is -z).
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
				m.m20 = -m.m20;
				m.m21 = -m.m21;
				m.m22 = -m.m22;
				m.m23 = -m.m23;
				return m;
			}
		}

		float TanHalfFov { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); } }

		// Half the view height at a distance along the forward axis.
		float HalfHeight(float distance) { return orthographic ? orthographicSize : TanHalfFov * distance; }

		// Viewport (0..1, z = distance along forward) to world.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * halfHeight * aspect, (position.y * 2f - 1f) * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
		}

		Vector3 ToViewport(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeight(Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z);
			return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		// Screen pixels, z = distance along forward.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = ToViewport(position);
			return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
		}

		// A ray from the near plane through the point, as Unity gives it.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(new Vector3(position.x / PixelWidth, position.y / PixelHeight, 0f));
		}

		public void SetReplacementShader(Shader shader, string replacementTag) { }

		public void Render() { }

		public bool RenderToCubemap(RenderTexture cubemap, int faceMask) { return false; }

		public bool RenderToCubemap(Cubemap cubemap, int faceMask) { return false; }
	}
}

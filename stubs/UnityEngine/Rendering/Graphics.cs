// Stand-in for UnityEngine's Graphics, GL and Gizmos (Unity is not here): there is no GPU and no editor, so every draw call
// does nothing. Graphics.SetRenderTarget sets RenderTexture.active; GL.modelview, Gizmos.color and Gizmos.matrix are kept.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }

		public static void ExecuteCommandBuffer(CommandBuffer buffer) { }

		public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

		public static void SetRenderTarget(RenderTexture rt, int mipLevel, CubemapFace face) { RenderTexture.active = rt; }
	}

	public static class GL
	{
		public const int TRIANGLES = 4;
		public const int QUADS = 7;
		public const int LINES = 1;

		public static Matrix4x4 modelview = Matrix4x4.identity;

		// The device here is taken to be OpenGL-like, whose projection needs no change.
		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) { return proj; }

		public static void LoadProjectionMatrix(Matrix4x4 mat) { }
		public static void LoadOrtho() { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void MultiTexCoord2(int unit, float x, float y) { }
	}

	public static class Gizmos
	{
		public static Color color = new Color(1f, 1f, 1f, 1f);
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}

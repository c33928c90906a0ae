// Stand-in for UnityEngine's Material and Shader (Unity is not here): a material keeps its shader, property values (by the
// stable ids of Shader.PropertyToID) and keywords; Shader.Find answers a shader of that name; the global shader values are kept.
// No shader is compiled and nothing is drawn (SetPass does nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly HashSet<string> s_Keywords = new HashSet<string>();
		internal static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

		Shader(string name) { this.name = name; }

		public bool isSupported { get { return true; } }

		// The same shader object for the same name (a shader asset is one object in Unity too).
		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			lock (s_Shaders)
			{
				Shader shader;
				if (!s_Shaders.TryGetValue(name, out shader))
				{
					shader = new Shader(name);
					s_Shaders[name] = shader;
				}
				return shader;
			}
		}

		// A stable id per property name for the life of the process.
		public static int PropertyToID(string name)
		{
			lock (s_Ids)
			{
				int id;
				if (!s_Ids.TryGetValue(name ?? string.Empty, out id))
				{
					id = s_Ids.Count + 1;
					s_Ids[name ?? string.Empty] = id;
				}
				return id;
			}
		}

		public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }

		public static void SetGlobalFloat(string name, float value) { s_Globals[PropertyToID(name)] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { s_Globals[PropertyToID(name)] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals[nameID] = value; }
		public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { s_Globals[nameID] = value; }
		public static void SetGlobalTexture(string name, Texture value) { s_Globals[PropertyToID(name)] = value; }
		public static void SetGlobalTexture(int nameID, Texture value) { s_Globals[nameID] = value; }
	}

	public class Material : Object
	{
		static readonly int s_Color = Shader.PropertyToID("_Color");

		Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
		Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
		Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
		HashSet<string> m_Keywords = new HashSet<string>();

		public Shader shader;
		public Vector2 mainTextureOffset = new Vector2(0f, 0f);
		public Vector2 mainTextureScale = new Vector2(1f, 1f);

		public Material(Shader shader)
		{
			this.shader = shader;
			name = string.Empty;
		}

		// A copy of the other material: shader, values and keywords.
		public Material(Material source)
		{
			name = source.name;
			hideFlags = source.hideFlags;
			shader = source.shader;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			m_Floats = new Dictionary<int, float>(source.m_Floats);
			m_Vectors = new Dictionary<int, Vector4>(source.m_Vectors);
			m_Colors = new Dictionary<int, Color>(source.m_Colors);
			m_Textures = new Dictionary<int, Texture>(source.m_Textures);
			m_Keywords = new HashSet<string>(source.m_Keywords);
		}

		// The "_Color" property (white until set).
		public Color color
		{
			get { return GetColor(s_Color); }
			set { SetColor(s_Color, value); }
		}

		public void SetFloat(string name, float value) { m_Floats[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { m_Floats[nameID] = value; }

		public float GetFloat(int nameID)
		{
			float value;
			return m_Floats.TryGetValue(nameID, out value) ? value : 0f;
		}

		public void SetColor(string name, Color value) { m_Colors[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { m_Colors[nameID] = value; }

		Color GetColor(int nameID)
		{
			Color value;
			return m_Colors.TryGetValue(nameID, out value) ? value : new Color(1f, 1f, 1f, 1f);
		}

		public void SetVector(string name, Vector4 value) { m_Vectors[Shader.PropertyToID(name)] = value; }

		public void SetTexture(string name, Texture value) { m_Textures[Shader.PropertyToID(name)] = value; }
		public void SetTexture(int nameID, Texture value) { m_Textures[nameID] = value; }

		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }

		public bool SetPass(int pass) { return true; }
	}
}

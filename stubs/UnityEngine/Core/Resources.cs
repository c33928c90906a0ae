// Stand-in for UnityEngine.Resources and TextAsset (Unity is not here): Load finds text assets in the "Resources" folder
// beside the program (<path>.txt, .bytes, .json or .xml); there are no prefabs or other assets, so anything else is null.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data;

		public TextAsset() { data = new byte[0]; }
		internal TextAsset(byte[] bytes) { data = bytes; }

		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly string[] extensions = { ".txt", ".bytes", ".json", ".xml" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				return null;
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			foreach (string ext in extensions)
			{
				string file = Path.Combine(root, path + ext);
				if (File.Exists(file))
				{
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileName(path);
					return asset;
				}
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}
}

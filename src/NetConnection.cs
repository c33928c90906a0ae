using UnityEngine;
using System.Collections;

/// <summary>
/// Downloads from the web in coroutines: LoadTexture fetches an image (a workshop level's preview) and hands the
/// texture, or the failure, to the callback with the caller's tag. Made on first use and kept across scenes.
/// </summary>
public class NetConnection : MonoBehaviour
{
	public delegate void TextureLoaded(bool success, Texture2D texture, string callbackText);

	private static NetConnection instance;

	public static NetConnection Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<NetConnection>();
				if (instance == null)
				{
					GameObject go = new GameObject("NetConnection");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<NetConnection>();
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void LoadTexture(string url, TextureLoaded callback, string callbackText)
	{
		StartCoroutine(LoadTextureRoutine(url, callback, callbackText));
	}

	IEnumerator LoadTextureRoutine(string url, TextureLoaded callback, string callbackText)
	{
		bool success = false;
		Texture2D texture = null;

		if (!string.IsNullOrEmpty(url))
		{
			WWW www = new WWW(url);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				byte[] data = www.bytes;
				if (data != null && data.Length > 0)
				{
					texture = new Texture2D(2, 2);
					success = texture.LoadImage(data);
					if (!success)
					{
						Destroy(texture);
						texture = null;
					}
				}
			}
			else
			{
				Debug.LogWarning("NetConnection: could not download " + url + ": " + www.error);
			}
			www.Dispose();
		}

		if (callback != null)
		{
			callback(success, texture, callbackText);
		}
	}
}

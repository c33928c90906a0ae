// Stand-in for UnityEngine's textures (Unity is not here): Texture, Texture2D, Cubemap, RenderTexture and Sprite.
// Texture2D keeps its pixels (rows bottom-up as in Unity) and really encodes JPG and decodes PNG/JPG through ImageSharp;
// Cubemap keeps its face pixels; RenderTexture keeps its settings. Nothing is rendered on a GPU, ReadPixels reads nothing.
using System;
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5,
		RGBAHalf = 17
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		ARGBFloat = 11,
		RFloat = 14,
		RHalf = 15
	}

	public enum CubemapFace
	{
		PositiveX = 0,
		NegativeX = 1,
		PositiveY = 2,
		NegativeY = 3,
		PositiveZ = 4,
		NegativeZ = 5
	}

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public class Texture2D : Texture
	{
		Color32[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = Math.Max(width, 0);
			m_Height = Math.Max(height, 0);
			m_Pixels = new Color32[m_Width * m_Height];
			name = string.Empty;
		}

		public Color[] GetPixels()
		{
			Color[] colors = new Color[m_Pixels.Length];
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = m_Pixels[i];
			}
			return colors;
		}

		public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++)
			{
				m_Pixels[i] = colors[i];
			}
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
			{
				return new Color(0f, 0f, 0f, 0f);
			}
			x = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(x, 0, m_Width - 1) : ((x % m_Width) + m_Width) % m_Width;
			y = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(y, 0, m_Height - 1) : ((y % m_Height) + m_Height) % m_Height;
			return m_Pixels[y * m_Width + x];
		}

		// Bilinear filtering at normalized coordinates, with pixel centres at half texels as Unity does.
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * m_Width - 0.5f;
			float y = v * m_Height - 0.5f;
			int x0 = (int)Math.Floor(x);
			int y0 = (int)Math.Floor(y);
			float fx = x - x0;
			float fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}

		// New size, pixels cleared (Unity leaves them undefined).
		public bool Resize(int width, int height)
		{
			m_Width = Math.Max(width, 0);
			m_Height = Math.Max(height, 0);
			m_Pixels = new Color32[m_Width * m_Height];
			return true;
		}

		public void Apply() { }

		// There is no screen or render target to read from: the pixels stay as they are.
		public void ReadPixels(Rect source, int destX, int destY) { }

		public byte[] EncodeToJPG() { return EncodeToJPG(75); }

		public byte[] EncodeToJPG(int quality) { return Encode(new JpegEncoder { Quality = Mathf.Clamp(quality, 1, 100) }); }

		// Replaces size and pixels with the decoded PNG/JPG (and the other formats ImageSharp reads); false if it cannot be read.
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0)
			{
				return false;
			}
			try
			{
				using (Image<Rgba32> image = Image.Load<Rgba32>(data))
				{
					Rgba32[] pixels = new Rgba32[image.Width * image.Height];
					image.CopyPixelDataTo(pixels);
					Resize(image.Width, image.Height);
					for (int row = 0; row < m_Height; row++)
					{
						// Images run top-down, Unity's rows bottom-up.
						int from = (m_Height - 1 - row) * m_Width;
						for (int x = 0; x < m_Width; x++)
						{
							Rgba32 p = pixels[from + x];
							m_Pixels[row * m_Width + x] = new Color32(p.R, p.G, p.B, p.A);
						}
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		byte[] Encode(SixLabors.ImageSharp.Formats.IImageEncoder encoder)
		{
			int w = Math.Max(m_Width, 1);
			int h = Math.Max(m_Height, 1);
			Rgba32[] pixels = new Rgba32[w * h];
			for (int row = 0; row < m_Height; row++)
			{
				int to = (m_Height - 1 - row) * m_Width;
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[row * m_Width + x];
					pixels[to + x] = new Rgba32(c.r, c.g, c.b, c.a);
				}
			}
			using (Image<Rgba32> image = Image.LoadPixelData<Rgba32>(pixels, w, h))
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, encoder);
				return stream.ToArray();
			}
		}
	}

	public class Cubemap : Texture
	{
		readonly Color[][] m_Faces = new Color[6][];

		public TextureFormat format { get; private set; }

		public Cubemap(int width, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = width;
			this.format = format;
			name = string.Empty;
		}

		public void SetPixels(Color[] colors, CubemapFace face)
		{
			if (face >= CubemapFace.PositiveX && face <= CubemapFace.NegativeZ && colors != null)
			{
				m_Faces[(int)face] = (Color[])colors.Clone();
			}
		}

		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		bool m_Created;

		// The render target set by Graphics.SetRenderTarget or directly; there is nothing to read from it.
		public static RenderTexture active;

		public int depth;
		public RenderTextureFormat format;
		public TextureDimension dimension = TextureDimension.Tex2D;
		public bool generateMips;
		public bool useMipMap;
		public bool isPowerOfTwo;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
			name = string.Empty;
		}

		public bool Create()
		{
			m_Created = true;
			return true;
		}
	}

	public class Sprite : Object
	{
	}
}

// Stand-in for the community TextureScale snippet: really resizes a Texture2D's pixels in place (bilinear filtering or
// nearest pixel), then resizes the texture, sets the new pixels and applies them. Single-threaded.
using UnityEngine;

public class TextureScale
{
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
		Scale(tex, newWidth, newHeight, true);
	}

	public static void Point(Texture2D tex, int newWidth, int newHeight)
	{
		Scale(tex, newWidth, newHeight, false);
	}

	private static void Scale(Texture2D tex, int newWidth, int newHeight, bool bilinear)
	{
		int width = tex.width;
		int height = tex.height;
		Color[] source = tex.GetPixels();
		Color[] result = new Color[newWidth * newHeight];
		// Each new pixel samples the source at its centre, mapped back into source pixel space.
		float stepX = (float)width / newWidth;
		float stepY = (float)height / newHeight;
		for (int y = 0; y < newHeight; y++)
		{
			float sy = (y + 0.5f) * stepY - 0.5f;
			for (int x = 0; x < newWidth; x++)
			{
				float sx = (x + 0.5f) * stepX - 0.5f;
				if (bilinear)
				{
					result[y * newWidth + x] = Sample(source, width, height, sx, sy);
				}
				else
				{
					result[y * newWidth + x] = source[Clamp((int)(sy + 0.5f), height) * width + Clamp((int)(sx + 0.5f), width)];
				}
			}
		}
		tex.Resize(newWidth, newHeight);
		tex.SetPixels(result);
		tex.Apply();
	}

	private static Color Sample(Color[] pixels, int width, int height, float x, float y)
	{
		int x0 = (int)System.Math.Floor(x);
		int y0 = (int)System.Math.Floor(y);
		float fx = x - x0;
		float fy = y - y0;
		int x1 = Clamp(x0 + 1, width);
		int y1 = Clamp(y0 + 1, height);
		x0 = Clamp(x0, width);
		y0 = Clamp(y0, height);
		Color bottom = Mix(pixels[y0 * width + x0], pixels[y0 * width + x1], fx);
		Color top = Mix(pixels[y1 * width + x0], pixels[y1 * width + x1], fx);
		return Mix(bottom, top, fy);
	}

	private static Color Mix(Color a, Color b, float t)
	{
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}

	private static int Clamp(int value, int size)
	{
		return value < 0 ? 0 : (value >= size ? size - 1 : value);
	}
}

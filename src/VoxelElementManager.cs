using UnityEngine;

// The voxel colour and specular/gloss palettes. Slot 0 holds MagicaVoxel's default palette, slot 1 the palette of the .vox
// file read last (its own palette, or the default one when the file has none). Colours are indexed by colour number - 1 as
// in a .vox RGBA chunk and kept in linear space as VoxFile reads them; spec/gloss by colour number.
public static class VoxelElementManager
{
	const int PaletteSize = 256;

	public static readonly Vector2 DefaultSpecGloss = new Vector2(0f, 0f);

	public static readonly Color[] DefaultPalette = CreateDefaultPalette();

	public static Color[][] ColourPalettes = new Color[][] { DefaultPalette, DefaultPalette };

	public static Vector2[][] SpecGlossPalettes = new Vector2[][] { CreateDefaultSpecGloss(), CreateDefaultSpecGloss() };

	// MagicaVoxel's default palette: colour 1 to 215 the 6x6x6 cube of ff/cc/99/66/33/00 without black (blue changing
	// fastest, red slowest), then ramps of ee dd bb aa 88 77 55 44 22 11 in red, green, blue and grey.
	static Color[] CreateDefaultPalette()
	{
		Color32[] magica = new Color32[PaletteSize];
		byte[] cube = { 0xff, 0xcc, 0x99, 0x66, 0x33, 0x00 };
		byte[] ramp = { 0xee, 0xdd, 0xbb, 0xaa, 0x88, 0x77, 0x55, 0x44, 0x22, 0x11 };
		int index = 1;
		for (int r = 0; r < cube.Length; r++)
		{
			for (int g = 0; g < cube.Length; g++)
			{
				for (int b = 0; b < cube.Length; b++)
				{
					if (index < 216)
					{
						magica[index++] = new Color32(cube[r], cube[g], cube[b], 255);
					}
				}
			}
		}
		for (int i = 0; i < ramp.Length; i++)
		{
			magica[index++] = new Color32(ramp[i], 0, 0, 255);
		}
		for (int i = 0; i < ramp.Length; i++)
		{
			magica[index++] = new Color32(0, ramp[i], 0, 255);
		}
		for (int i = 0; i < ramp.Length; i++)
		{
			magica[index++] = new Color32(0, 0, ramp[i], 255);
		}
		for (int i = 0; i < ramp.Length; i++)
		{
			magica[index++] = new Color32(ramp[i], ramp[i], ramp[i], 255);
		}

		// Stored as a .vox file's RGBA chunk is read: entry i is colour i + 1, linear, alpha 0.
		Color[] palette = new Color[PaletteSize];
		for (int i = 0; i < PaletteSize; i++)
		{
			Color32 c = magica[(i + 1) % PaletteSize];
			palette[i] = new Color(Mathf.GammaToLinearSpace(c.r / 255f), Mathf.GammaToLinearSpace(c.g / 255f), Mathf.GammaToLinearSpace(c.b / 255f), 0f);
		}
		return palette;
	}

	static Vector2[] CreateDefaultSpecGloss()
	{
		Vector2[] specGloss = new Vector2[PaletteSize];
		for (int i = 0; i < PaletteSize; i++)
		{
			specGloss[i] = DefaultSpecGloss;
		}
		return specGloss;
	}
}

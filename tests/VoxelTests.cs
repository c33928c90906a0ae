using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class VoxelTests : GameTest
{
	// A MagicaVoxel file: a MAIN chunk holding SIZE (x, y, z as Magica counts them), XYZI (x, y, z, colour as Magica
	// writes them) and, if given, RGBA (256 colours, entry i for colour i + 1).
	static byte[] VoxFileBytes(int sizeX, int sizeY, int sizeZ, byte[][] voxels, Color32[] palette)
	{
		MemoryStream children = new MemoryStream();
		BinaryWriter c = new BinaryWriter(children);
		Chunk(c, "SIZE", w => { w.Write(sizeX); w.Write(sizeY); w.Write(sizeZ); });
		Chunk(c, "XYZI", w =>
		{
			w.Write(voxels.Length);
			foreach (byte[] v in voxels)
				w.Write(v);
		});
		if (palette != null)
		{
			Chunk(c, "RGBA", w =>
			{
				for (int i = 0; i < 256; i++)
				{
					Color32 colour = i < palette.Length ? palette[i] : new Color32(0, 0, 0, 255);
					w.Write(new byte[] { colour.r, colour.g, colour.b, colour.a });
				}
			});
		}

		MemoryStream file = new MemoryStream();
		BinaryWriter f = new BinaryWriter(file);
		f.Write(Encoding.ASCII.GetBytes("VOX "));
		f.Write(150);
		f.Write(Encoding.ASCII.GetBytes("MAIN"));
		f.Write(0);
		f.Write((int)children.Length);
		f.Write(children.ToArray());
		return file.ToArray();
	}

	static void Chunk(BinaryWriter writer, string name, Action<BinaryWriter> content)
	{
		MemoryStream body = new MemoryStream();
		content(new BinaryWriter(body));
		writer.Write(Encoding.ASCII.GetBytes(name));
		writer.Write((int)body.Length);
		writer.Write(0);
		writer.Write(body.ToArray());
	}

	// The .vox file as the game ships it: a binary asset in Resources.
	static TextAsset ShipAsResource(byte[] bytes)
	{
		string name = "vox-" + Guid.NewGuid().ToString("N");
		string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
		Directory.CreateDirectory(folder);
		string file = Path.Combine(folder, name + ".bytes");
		File.WriteAllBytes(file, bytes);
		try
		{
			return (TextAsset)Resources.Load(name);
		}
		finally
		{
			File.Delete(file);
		}
	}

	static float Linear(byte value)
	{
		return Mathf.GammaToLinearSpace(value / 255f);
	}

	[Fact]
	public void VoxFileIsReadIntoAVoxelElementAndItsPaletteIntoTheManager()
	{
		Color32[] palette = new Color32[8];
		palette[2] = new Color32(255, 0, 0, 255);	// colour 3
		palette[6] = new Color32(0, 128, 255, 255);	// colour 7
		byte[] vox = VoxFileBytes(3, 4, 2, new[]
		{
			new byte[] { 1, 1, 0, 3 },
			new byte[] { 2, 1, 0, 7 },
			new byte[] { 1, 2, 1, 3 },
		}, palette);
		VoxelAsset asset = new VoxelAsset();
		asset.voxFile = ShipAsResource(vox);
		asset.blockSize = 0.05f;

		GameObject holder = new GameObject("Prop");
		VoxelElement element = asset.ReadAndApplyVoxFile(holder, false, false);

		Assert.Same(element, holder.GetComponent<VoxelElement>());
		Assert.Equal(1, element.palette);
		Assert.Equal(0.05f, element.blockSize);
		// Cropped to the voxels: x 1..2, Magica's z (up) 0..1 is y, Magica's y 1..2 is z.
		Assert.Equal(2, element.width);
		Assert.Equal(2, element.height);
		Assert.Equal(2, element.depth);
		// Index x*h*d + y*d + z; the two colours used became 1 and 2.
		Assert.Equal(1, element.blocks[0]);
		Assert.Equal(2, element.blocks[4]);
		Assert.Equal(1, element.blocks[3]);
		Assert.Equal(255, element.blocks[1]);

		Color[] loaded = VoxelElementManager.ColourPalettes[1];
		Assert.Equal(2, loaded.Length);
		Assert.Equal(Linear(255), loaded[0].r, 4);
		Assert.Equal(0f, loaded[0].b, 4);
		Assert.Equal(Linear(128), loaded[1].g, 4);
		Assert.Equal(Linear(255), loaded[1].b, 4);
	}

	[Fact]
	public void VoxDataIsCroppedItsColoursCompactedMaterialsKeptAndOtherFilesRefused()
	{
		MemoryStream material = new MemoryStream();
		BinaryWriter m = new BinaryWriter(material);
		m.Write(new byte[] { 5, 0, 0, 0, 1, 0, 0, 0 });	// colour 5, metal
		m.Write(0.5f);
		m.Write(new byte[] { 2 | 4, 0, 0, 0 });	// roughness and specular follow
		m.Write(0.25f);
		m.Write(0.75f);
		byte[] vox = VoxFileBytes(4, 4, 4, new[]
		{
			new byte[] { 1, 1, 1, 5 },
			new byte[] { 2, 1, 1, 9 },
			new byte[] { 2, 2, 3, 5 },
		}, null);
		MemoryStream withExtras = new MemoryStream();
		BinaryWriter x = new BinaryWriter(withExtras);
		x.Write(vox);
		Chunk(x, "PACK", w => w.Write(1));
		Chunk(x, "MATT", w => w.Write(material.ToArray()));
		vox = withExtras.ToArray();
		string file = Path.Combine(dataPath, "model.vox");
		File.WriteAllBytes(file, vox);

		VoxFile.VoxData data = VoxFile.VoxDataFromFile(file);
		Assert.Equal(2, data.sizeX);
		Assert.Equal(3, data.sizeY);
		Assert.Equal(2, data.sizeZ);
		Assert.Equal(new byte[] { 1, 2, 1 }, Array.ConvertAll(data.voxelData, v => v.color));
		Assert.Equal(new byte[] { 1, 0, 0 }, new[] { data.voxelData[1].x, data.voxelData[1].y, data.voxelData[1].z });
		Assert.Equal(0, data.colourMap[4]);
		Assert.Equal(1, data.colourMap[8]);
		Assert.False(data.hasCustomPalette);
		Assert.Single(data.materialData);

		VoxelAsset asset = new VoxelAsset();
		asset.voxFile = ShipAsResource(vox);
		asset.ReadAndApplyVoxFile(new GameObject("Prop"), false, true);
		Assert.Same(VoxelElementManager.DefaultPalette, VoxelElementManager.ColourPalettes[1]);
		Assert.Equal(new Vector2(0.75f, 0.75f), VoxelElementManager.SpecGlossPalettes[1][5]);
		Assert.Equal(VoxelElementManager.DefaultSpecGloss, VoxelElementManager.SpecGlossPalettes[1][9]);

		string notVox = Path.Combine(dataPath, "notes.vox");
		File.WriteAllText(notVox, "this is not a voxel model at all");
		Assert.Null(VoxFile.VoxDataFromFile(notVox));
		Assert.Null(VoxFile.VoxDataFromFile(Path.Combine(dataPath, "missing.vox")));
	}
}

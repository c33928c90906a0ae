/*
 * Tests the voxel pipeline from a MagicaVoxel file to a breakable prop. Helpers build .vox bytes
 * chunk by chunk, ship them as a Resources asset or a file, and read them through VoxelAsset or
 * VoxFile to check cropping, axis swapping, colour compaction, palettes and materials. A 4x4x4
 * crate made by CreateCrate is then sliced by planes, swept by a blade and cut in two. The host is
 * stepped so the changed blocks are remeshed or split off, and block values, block counts and mesh
 * heights are read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class VoxelTests : BrawlTest
{
	// A MagicaVoxel file: a MAIN chunk holding SIZE (x, y, z as Magica counts them), XYZI (x, y, z, colour as Magica
	// writes them) and, if given, RGBA (256 colours, entry i for colour i + 1).
	static byte[] VoxFileBytes(int sizeX, int sizeY, int sizeZ, byte[][] voxels, Color32[] palette)
	{
		// Child chunks go into their own stream first, because the MAIN header must state their
		// total length before them.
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
					// An RGBA chunk always holds 256 entries, so any entry past the given colours
					// is filled with opaque black.
					Color32 colour = i < palette.Length ? palette[i] : new Color32(0, 0, 0, 255);
					w.Write(new byte[] { colour.r, colour.g, colour.b, colour.a });
				}
			});
		}

		MemoryStream file = new MemoryStream();
		BinaryWriter f = new BinaryWriter(file);
		// The header is the magic and file version 150, then a MAIN chunk with no content bytes of
		// its own followed by all the children.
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
		// Each chunk is its id, the body length, a zero child length and the body; the body goes
		// to its own stream so its length is known before it is copied.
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
		// A fresh GUID name keeps each call apart from earlier loads; Resources.Load takes the
		// name without the .bytes extension, and the file is deleted only after the load has run.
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

	/// <summary>
	/// The manager's palettes are compared in linear space, so expected byte channels are converted
	/// from gamma the same way.
	/// </summary>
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

		// Palette 1 holds only the used colours in compacted order: entry 0 is Magica colour 3
		// (red), entry 1 is colour 7.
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
		// PACK and MATT are appended after the MAIN chunk, outside the child length in its header;
		// the reader must still take the model and one material.
		Chunk(x, "PACK", w => w.Write(1));
		Chunk(x, "MATT", w => w.Write(material.ToArray()));
		vox = withExtras.ToArray();
		string file = Path.Combine(dataPath, "model.vox");
		File.WriteAllBytes(file, vox);

		VoxFile.VoxData data = VoxFile.VoxDataFromFile(file);
		// Cropping: x 1..2 gives 2, Magica z 1..3 gives sizeY 3, and Magica y 1..2 gives sizeZ 2,
		// so the second voxel (2,1,1) lands at 1,0,0.
		Assert.Equal(2, data.sizeX);
		Assert.Equal(3, data.sizeY);
		Assert.Equal(2, data.sizeZ);
		Assert.Equal(new byte[] { 1, 2, 1 }, Array.ConvertAll(data.voxelData, v => v.color));
		Assert.Equal(new byte[] { 1, 0, 0 }, new[] { data.voxelData[1].x, data.voxelData[1].y, data.voxelData[1].z });
		// colourMap is indexed by Magica colour minus one: colour 5 sits at 4 and maps to 0, and
		// colour 9 sits at 8 and maps to 1.
		Assert.Equal(0, data.colourMap[4]);
		Assert.Equal(1, data.colourMap[8]);
		Assert.False(data.hasCustomPalette);
		Assert.Single(data.materialData);

		VoxelAsset asset = new VoxelAsset();
		asset.voxFile = ShipAsResource(vox);
		asset.ReadAndApplyVoxFile(new GameObject("Prop"), false, true);
		// With no RGBA chunk the shared default palette object is used. Colour 5's material fills
		// its spec/gloss entry, and colour 9 keeps the default.
		Assert.Same(VoxelElementManager.DefaultPalette, VoxelElementManager.ColourPalettes[1]);
		Assert.Equal(new Vector2(0.75f, 0.75f), VoxelElementManager.SpecGlossPalettes[1][5]);
		Assert.Equal(VoxelElementManager.DefaultSpecGloss, VoxelElementManager.SpecGlossPalettes[1][9]);

		// Text that only carries the .vox extension, and a path with no file, both read as null.
		string notVox = Path.Combine(dataPath, "notes.vox");
		File.WriteAllText(notVox, "this is not a voxel model at all");
		Assert.Null(VoxFile.VoxDataFromFile(notVox));
		Assert.Null(VoxFile.VoxDataFromFile(Path.Combine(dataPath, "missing.vox")));
	}

	// A crate of 4x4x4 blocks of a quarter metre, as a breakable prop of the level is set up.
	static VoxelObject CreateCrate(Vector3 position)
	{
		// The crate stays inactive while its size, block size and structure are set, so it sets
		// itself up with these values once activated.
		GameObject crate = new GameObject("Crate");
		crate.SetActive(false);
		crate.transform.position = position;
		crate.AddComponent<MeshFilter>();
		crate.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		VoxelObject voxels = crate.AddComponent<VoxelObject>();
		// Four blocks of 0.25 make a one-metre cube of 64 blocks.
		voxels.width = voxels.height = voxels.depth = 4;
		voxels.blockSize = 0.25f;
		voxels.useParentsMesh = false;
		voxels.internalStructure = VoxelObject.InternalStructure.NonHuman;
		crate.SetActive(true);
		return voxels;
	}

	static float MaxY(Mesh mesh)
	{
		// A mesh without vertices yields float.MinValue.
		float max = float.MinValue;
		foreach (Vector3 vertex in mesh.vertices)
			max = Mathf.Max(max, vertex.y);
		return max;
	}

	[Fact]
	public void SlicingAVoxelObjectRemovesTheBlocksAboveThePlaneAndRebuildsItsMesh()
	{
		BrawlScenes.CreateManagers();
		VoxelObject crate = CreateCrate(new Vector3(2f, 0f, 0f));
		Host.Step();
		// One step fills the blocks and builds the first mesh, whose top is 1 m above the origin.
		Assert.Equal(64, crate.numActiveBlocks);
		Mesh whole = crate.GetComponent<MeshFilter>().sharedMesh;
		Assert.NotEmpty(whole.triangles);
		Assert.Equal(1f, MaxY(whole), 3);

		crate.SliceByPlane(Vector3.up, new Vector3(2f, 0.3f, 0f));
		// Blocks are indexed x*16 + y*4 + z, so i / 4 % 4 is the layer; only layers 0 and 1
		// remain, at value 7, which is 32 blocks.
		Assert.Equal(32, crate.numActiveBlocks);
		for (int i = 0; i < crate.blocks.Length; i++)
			Assert.Equal(i / 4 % 4 < 2 ? 7 : 0, crate.blocks[i]);
		// The mesh is read again only after a step, and its top has fallen to 0.5 m.
		Host.Step();

		Mesh sliced = crate.GetComponent<MeshFilter>().sharedMesh;
		Assert.NotEmpty(sliced.triangles);
		Assert.Equal(0.5f, MaxY(sliced), 3);
		Assert.Empty(errors);
	}

	[Fact]
	public void ABladeSweptThroughAVoxelObjectCutsTheBlocksAlongItsPath()
	{
		BrawlScenes.CreateLevelWithPlayer();
		VoxelObject crate = CreateCrate(new Vector3(2f, 0f, 0f));
		GameObject blade = new GameObject("Blade");
		blade.SetActive(false);
		// The crate spans x 2 to 3. The blade starts left of it, 0.6 m up and 0.6 m deep, and
		// moves to x 3.5, so its path crosses the crate along x.
		blade.transform.position = new Vector3(1.5f, 0.6f, 0.6f);
		blade.AddComponent<Rigidbody>();
		VoxelWeapon cutter = blade.AddComponent<VoxelWeapon>();
		cutter.keepRigidbody = true;
		cutter.lockToParent = false;
		cutter.updateWithoutParentWeapon = true;
		cutter.damageRadius = 0.1f;
		cutter.standaloneDamageAmount = 10f;
		blade.SetActive(true);
		Host.Step();

		blade.transform.position = new Vector3(3.5f, 0.6f, 0.6f);
		// The Rigidbody is moved as well, so physics sees the blade at its new place and not only
		// the transform.
		blade.GetComponent<Rigidbody>().position = blade.transform.position;
		Host.Step();
		blade.SendMessage("OnTriggerEnter", crate.GetComponent<Collider>());
		Host.Step();

		Assert.InRange(crate.numActiveBlocks, 1, 63);
		for (int i = 0; i < crate.blocks.Length; i++)
		{
			// Each block's corner is taken in local metres and its distance from the path in the
			// y-z plane. Block 0 at (0,0,0) is about 0.85 away and must stay 7; block 42 at y 0.5,
			// z 0.5 is about 0.14 away and may be cut.
			Vector3 block = new Vector3(i / 16, i / 4 % 4, i % 4) * crate.blockSize;
			float fromPath = new Vector2(block.y - 0.6f, block.z - 0.6f).magnitude;
			if (crate.blocks[i] == 0)
				Assert.True(fromPath < 0.5f, "block " + i + " cut away from the path");
			else if (fromPath > 0.5f)
				Assert.Equal(7, crate.blocks[i]);
		}
		Assert.Empty(errors);
	}

	[Fact]
	public void ACutThroughTheMiddleSeparatesThePiecesIntoFallingObjectsOfTheirOwn()
	{
		BrawlScenes.CreateLevelWithPlayer();
		VoxelObject crate = CreateCrate(new Vector3(2f, 0f, 0f));
		Host.Step();

		// Only the third layer lies above y 0.3 and below y 0.6.
		crate.SliceByPlane(new[] { Vector3.up, Vector3.down }, new[] { new Vector3(2f, 0.3f, 0f), new Vector3(2f, 0.6f, 0f) });
		// The two planes with opposite normals removed the 16 blocks between them, leaving the top
		// layer unconnected to the two bottom layers.
		Assert.Equal(48, crate.numActiveBlocks);
		// After two frames the crate has no blocks of its own. Its pieces hold 16 and 32 blocks,
		// sorted so their order does not matter.
		Host.Run(2);

		Assert.Equal(0, crate.numActiveBlocks);
		List<VoxelObject> pieces = new List<VoxelObject>(UnityEngine.Object.FindObjectsOfType<VoxelObject>());
		pieces.Remove(crate);
		Assert.Equal(new[] { 16, 32 }, pieces.ConvertAll(p => p.numActiveBlocks).OrderBy(n => n));
		foreach (VoxelObject piece in pieces)
		{
			// Each piece starts at the crate's position with a non-kinematic Rigidbody, so it
			// falls.
			Assert.Equal(crate.transform.position, piece.transform.position);
			Assert.False(piece.GetComponent<Rigidbody>().isKinematic);
			Assert.NotEmpty(piece.GetComponent<MeshFilter>().sharedMesh.triangles);
		}
		Assert.Empty(errors);
	}
}

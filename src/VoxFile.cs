/*
 * Loads VOX voxel files into a VoxelElement on this GameObject. On Start, ReadAndApplyVoxFile
 * opens the file named by voxFile, FromMagica parses its chunks into a VoxData, and Optimise crops
 * the model to its bounding box and compacts its colours. The colours and per-colour
 * specular/gloss values are then written into palette slot 1 of the shared VoxelElementManager
 * palettes, so every component loading this way writes to the same slot. The voxels are then
 * packed into the element's flat block array before its meshes are built. VoxDataFromFile does the
 * same parse and optimise without touching any component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.Rendering;

public class VoxFile : MonoBehaviour 
{
	private VoxData voxData = null;
    public Material templateMaterial;
    public string voxFile = "doom";
    public float voxelSize = 0.04f;
    public float defaultRoughness = 0.75f;
    public float defaultSpecular = 0.2f;

    private Material[] customMaterials = null;

    /// <summary>
    /// Static, so the one-time setup in Awake runs once for all VoxFile instances rather than once
    /// for each.
    /// </summary>
    static bool GlobalInitialised = false;

    static void InitialiseGlobals()
    {
     

        GlobalInitialised = true;
    }

    /// <summary>
    /// Returns null when the file does not exist or holds no voxel chunk; with optimise set, the
    /// result is also cropped and colour-compacted through Optimise.
    /// </summary>
    public static VoxData VoxDataFromFile(string file, bool optimise=true)
    {
        VoxData outData = null;
        if (File.Exists(file))
        {
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(fs);

            outData = VoxFile.FromMagica(r);

            r.Close();
            fs.Close();

            if(optimise && outData != null)
            {
                outData.Optimise();
            }
        }

        return outData;
    }

    void Awake()
    {
        if (!GlobalInitialised)
            InitialiseGlobals();
    }

    void Start()
    {
        ReadAndApplyVoxFile();
    }

    [ContextMenu("Read VOX")]
    public void ReadAndApplyVoxFile()
    {
        // The file name is voxFile with .vox appended; if the file is missing, the component is
        // left unchanged.
        string file = string.Format("E:\\Software\\MagicaVoxel-0.98.1-win-mac-beta\\vox\\{0}.vox", voxFile);
        if (File.Exists(file))
        {
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(fs);

            voxData = VoxFile.FromMagica(r);

            r.Close();
            fs.Close();

            if (voxData != null)
            {
                voxData.Optimise();

#region construct
                // The spec/gloss array is always 256 long so that any raw byte colour from the
                // material chunks can index it; colours without a material keep the default.
                int max_palette_count = 256;
                int palette_count = voxData.materialData.Length;
                Vector2[] specGlosses = new Vector2[max_palette_count];
                for (int i = 0; i < max_palette_count; i++)
                    specGlosses[i] = VoxelElementManager.DefaultSpecGloss;

                // Each material overwrites the default at its own colour index, and a later
                // material with the same index wins.
                for (int i = 0; i < palette_count; i++)
                {
                    //In VOX smoothness or gloss if used the Roughness channel (1-gloss), i was designed for a library that uses specular/roughness
                    specGlosses[voxData.materialData[i].color] = new Vector2(voxData.materialData[i].specular, 1.0f - voxData.materialData[i].rough);
                }

                // Slot 1 is overwritten on every load; without an RGBA chunk the default palette
                // is used.
                VoxelElementManager.ColourPalettes[1] = voxData.hasCustomPalette ? voxData.colours : VoxelElementManager.DefaultPalette;
                VoxelElementManager.SpecGlossPalettes[1] = specGlosses;

                // Reuses an existing VoxelElement or adds one, then points it at palette slot 1.
                VoxelElement t = GetComponent<VoxelElement>();
                if (!t)
                {
                    t = gameObject.AddComponent<VoxelElement>();
                }
                t.palette = 1;

                int w = voxData.sizeX;
                int h = voxData.sizeY;
                int d = voxData.sizeZ;
                // voxel_count is the size of one x-slice (height times depth), so blocks holds
                // width times that.
                int voxel_count = h * d;

                t.width = w;
                t.height = h;
                t.depth = d;

                int data_count = voxData.voxelData.Length;
                t.blocks = new byte[w * voxel_count];

                for (int i = 0; i < data_count; i++)
                {
                    MagicaVoxelData data = voxData.voxelData[i];

                    // Colour 0 marks empty space and is left as the zero the array starts with.
                    if (data.color > 0)
                    {
                        // X-major layout: with h = 4 and d = 3, voxel (2, 1, 2) lands at 2*12 +
                        // 1*3 + 2 = 29.
                        int index = data.x * voxel_count + (data.y * d + data.z);
                        t.blocks[index] = data.color;
                    }
                }
                
                // The map from original palette index to compacted index travels with the blocks.
                t.colourMap = voxData.colourMap;

                // Meshes are built only after the dimensions, blocks and palette are all set.
                t.CreateMeshes();
#endregion construct
            }
        }
    }

    void OnDestroy()
    {
        if (customMaterials != null && customMaterials.Length > 0)
        {
            for (int i = 0; i < 256; i++)
            {
                if (customMaterials[i] != null)
                    DestroyImmediate(customMaterials[i]);
            }
        }
    }

    /// <summary>
    /// Parsed model holding the voxel list, materials, an optional 256-colour palette and the
    /// bounding size, filled by FromMagica and reshaped by Optimise.
    /// </summary>
    public class VoxData
    {
        public MagicaVoxelData[] voxelData = null;
        public MagicaMaterialData[] materialData;
        public Color[] colours = null;
        /// <summary>
        /// After Optimise, holds the original palette index (colour minus 1) for each compacted
        /// slot, in first-seen order.
        /// </summary>
        public byte[] usedColours;
        /// <summary>
        /// After Optimise, is indexed by original palette index and gives the compacted slot;
        /// entries for colours that were never seen stay 0.
        /// </summary>
        public byte[] colourMap = null;
        public bool hasCustomPalette = false;
        public int sizeX;
        public int sizeY;
        public int sizeZ;

        /// <summary>
        /// Crops to the occupied bounding box and, when optimisePalette is set, renumbers colours
        /// in order of first appearance. For example, voxel colours 5, 9, 5 give usedColours 4, 8,
        /// colourMap[4] = 0 and colourMap[8] = 1, and the voxels become 1, 2, 1.
        /// </summary>
        public void Optimise(bool optimisePalette = true, bool logOptimisation = false)
        {
            // Minima start above the byte range and maxima below it, so the first voxel sets both.
            int minX = 256;
            int minY = 256, minZ = 256;
            int maxX = -1, maxY = -1, maxZ = -1;

            int w = sizeX, h = sizeY, d = sizeZ;

            usedColours = new byte[256];
            colourMap = new byte[256];

            int uC = 0;
            int c = voxelData.Length;

            for(int i = 0; i < c; i++)
            {
                if (voxelData[i].x < minX) minX = voxelData[i].x;
                if (voxelData[i].y < minY) minY = voxelData[i].y;
                if (voxelData[i].z < minZ) minZ = voxelData[i].z;

                if (voxelData[i].x > maxX) maxX = voxelData[i].x;
                if (voxelData[i].y > maxY) maxY = voxelData[i].y;
                if (voxelData[i].z > maxZ) maxZ = voxelData[i].z;

                byte colour = voxelData[i].color;
                bool already = false;
                // Linear search over the colours seen so far; there are at most 256 distinct byte
                // values.
                for (int j = 0; j < uC; j++)
                {
                    if(usedColours[j] == (colour - 1))
                    {
                        if (optimisePalette)
                            voxelData[i].color = (byte)(j + 1);

                        already = true;
                        break;
                    }
                }

                if (!already)
                {
                    usedColours[uC] = (byte)(colour - 1);

                    if (optimisePalette)
                    {
                        colourMap[colour - 1] = (byte)uC;
                        voxelData[i].color = (byte)(uC + 1);
                    }
                    else
                        colourMap[colour - 1] = (byte)(voxelData[i].color - 1);

                    uC++;
                }
            }

            // Sizes become the occupied extent: x from 3 to 7 gives sizeX 5, and the loop below
            // shifts each x down by 3 so the model starts at 0.
            this.sizeX = maxX - minX + 1;
            this.sizeY = maxY - minY + 1;
            this.sizeZ = maxZ - minZ + 1;

            for (int i = 0; i < c; i++)
            {
                voxelData[i].x -= (byte)minX;
                voxelData[i].y -= (byte)minY;
                voxelData[i].z -= (byte)minZ;
            }

            // With a file palette, colours shrinks to the uC used entries in compacted order, so
            // compacted slot i reads original colour usedColours[i], and usedColours becomes 0 to
            // uC-1.
            if (hasCustomPalette && optimisePalette)
            {
                byte[] newUsedColoured = new byte[uC];
                Color[] newColours = new Color[uC];
                for (int i = 0; i < uC; i++)
                {
                    newColours[i] = colours[usedColours[i]];
                    newUsedColoured[i] = (byte)i;
                }

                colours = newColours;
                usedColours = newUsedColoured;
            }
            else
                Array.Resize(ref usedColours, uC);

            // Logs the new size against the size before cropping, plus the used colour count when
            // a palette was loaded.
            if (logOptimisation && hasCustomPalette)
                Debug.Log(string.Format("Size Optimisation: {0}/{3}, {1}/{4}, {2}/{5}. Colour Optimisation: {6}/256", this.sizeX, this.sizeY, this.sizeZ, w, h, d, uC));
            else if(logOptimisation)
                Debug.Log(string.Format("Size Optimisation: {0}/{3}, {1}/{4}, {2}/{5}", this.sizeX, this.sizeY, this.sizeZ, w, h, d));

        }
    }

    /// <summary>
    /// Four-byte voxel record whose colour is 1-based, so colour - 1 is the palette index.
    /// </summary>
    public struct MagicaVoxelData
    {
        public byte x;
        public byte y;
        public byte z;
        public byte color;

        /// <summary>
        /// Consumes exactly four bytes; the file's second and third bytes go to z and y
        /// respectively.
        /// </summary>
        public MagicaVoxelData(BinaryReader stream)
        {
            x = stream.ReadByte();
            z = stream.ReadByte();//Magica originally swapped z/y
            y = stream.ReadByte();
            color = stream.ReadByte();

        }
    }

    /// <summary>
    /// Material properties from one material chunk; the fields for values that are absent stay 0.
    /// </summary>
    public struct MagicaMaterialData
    {
        public byte color;
        public byte type;
        public float metal;
        public float glass;
        public float emissive;
        public float rough;
        public float specular;
        public float refract;
        public float attenuate;
        public float power;
        public float glow;
        public bool plastic;
        public bool total;

        /// <summary>
        /// Reads the colour index and the type, each followed by three skipped bytes, then at most
        /// one type-specific float, then a flag byte whose bits 2 to 64 each gate one float read in
        /// field order. For example, flags 6 reads rough and then specular, and leaves the other
        /// floats at 0.
        /// </summary>
        public MagicaMaterialData(BinaryReader stream, int size)
        {
            this.color = stream.ReadByte();

            stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();

            this.type = stream.ReadByte();

            stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();

            metal = glass = emissive = 0.0f;
            // Types 1, 2 and 3 each read one float into metal, glass or emissive; any other type
            // reads nothing here.
            if (this.type > 0)
            {
                if(this.type == 1)
                {
                    metal = stream.ReadSingle();
                }
                else if( this.type == 2)
                {
                    glass = stream.ReadSingle();
                }
                else if(this.type == 3)
                {
                    emissive = stream.ReadSingle();
                }
            }

            // Flag values 1 and 128 are plain booleans and read no float.
            byte flags = stream.ReadByte();

            stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();

            plastic = (flags & 1) == 1;
            rough = (flags & 2) == 2 ? stream.ReadSingle() : 0.0f;
            specular = (flags & 4) == 4 ? stream.ReadSingle() : 0.0f;
            refract = (flags & 8) == 8 ? stream.ReadSingle() : 0.0f;
            attenuate = (flags & 16) == 16 ? stream.ReadSingle() : 0.0f;
            power = (flags & 32) == 32 ? stream.ReadSingle() : 0.0f;
            glow = (flags & 64) == 64 ? stream.ReadSingle() : 0.0f;
            total = (flags & 128) == 128;
        }
    }

    /// <summary>
    /// Walks the file as a flat sequence of chunks, each with a 4-character id, a content size and
    /// a child count. Children are not skipped separately, so a chunk with no content of its own is
    /// followed directly by its children on the next pass. Returns null when the header does not
    /// match or no XYZI chunk was found. With zForward false, y and z are swapped and the new y is
    /// flipped.
    /// </summary>
    public static VoxData FromMagica(BinaryReader stream, bool zForward=true)
    {
        VoxData outData = new VoxData();

        string header = new string(stream.ReadChars(4));
        // The version is read only to move past it.
        int version = stream.ReadInt32();

        if(header == "VOX ")
        {
            outData.sizeX = outData.sizeY = outData.sizeZ = 0;
            List<MagicaMaterialData> materialData = new List<MagicaMaterialData>(10);

            while (stream.BaseStream.Position < stream.BaseStream.Length)
            {
                char[] chunkType = stream.ReadChars(4);
                int chunkSize = stream.ReadInt32();
                int childChunks = stream.ReadInt32();

                string chunkName = new string(chunkType);

                if (chunkName == "SIZE")
                {
                    outData.sizeX = stream.ReadInt32();
                    outData.sizeZ = stream.ReadInt32();
                    outData.sizeY = stream.ReadInt32();

                    // Skips whatever follows the three sizes, so the next chunk id lines up.
                    stream.ReadBytes(chunkSize - 12);
                }
                else if (chunkName == "XYZI")
                {
                    // Each voxel takes four bytes, so the chunk is consumed by count records.
                    int count = stream.ReadInt32();
                    outData.voxelData = new MagicaVoxelData[count];

                    for(int i = 0; i < count; i++)
                    {
                        outData.voxelData[i] = new MagicaVoxelData(stream);

                        // Uses sizeZ from the SIZE chunk, so SIZE must come first for this flip:
                        // with sizeZ 10, z 2 and y 5 become z 5 and y 8.
                        if (!zForward)
                        {
                            byte zCache = outData.voxelData[i].z;
                            byte yCache = outData.voxelData[i].y;
                            outData.voxelData[i].z = yCache;
                            outData.voxelData[i].y = (byte)(outData.sizeZ - zCache);
                        }
                    }
                }
                else if (chunkName == "RGBA")
                {
                    // Always 256 entries, converted from gamma to linear space; the fourth byte is
                    // read to keep the stream aligned, and the stored alpha is 0.
                    outData.colours = new Color[256];
                    outData.hasCustomPalette = true;
                    for(int i = 0; i < 256; i++)
                    {

                        byte r = stream.ReadByte();
                        byte g = stream.ReadByte();
                        byte b = stream.ReadByte();
                        byte a = stream.ReadByte();

                        outData.colours[i] = new Color(Mathf.GammaToLinearSpace(r / 255.0f), Mathf.GammaToLinearSpace(g / 255.0f), Mathf.GammaToLinearSpace(b / 255.0f), 0);
                    }
                }
                else if (chunkName == "MATT")
                {
                    // Measures how much the material parser consumed and skips the rest of the
                    // chunk: chunkSize 30 with 22 bytes parsed skips 8.
                    long cP = stream.BaseStream.Position;
                    materialData.Add(new MagicaMaterialData(stream, chunkSize));
                    long eP = stream.BaseStream.Position;
                    stream.ReadBytes(chunkSize - (int)(eP - cP));
                }
                else
                {
                    // Chunks with any other id are skipped whole.
                    stream.ReadBytes(chunkSize);
                }
            }

            outData.materialData = materialData.ToArray();

        }

        return outData.voxelData != null ? outData : null;
    }
}

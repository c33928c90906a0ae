/*
 * Loads a MagicaVoxel file held by this asset into a VoxelElement on a given object, turning the
 * parsed voxels into a flat byte grid and pushing its colours and material values into palette
 * slot 1 of VoxelElementManager's shared palette arrays. The palette step changes shared static
 * state, so every element set to palette 1 shows the colours of the file loaded most recently.
 * After the grid is filled, empty cells on the box's faces are marked as outside. The asset's
 * render settings are then copied onto the element, and its meshes are built unless the caller
 * opts out.
 */
using UnityEngine;
using System.IO;

public class VoxelAsset : ScriptableObject
{
    /// <summary>
    /// Per-type settings that can be edited in the inspector; GroupNames lists the Group values in
    /// declaration order, so (int)group indexes its label.
    /// </summary>
    [System.Serializable]
    public class BlockType
    {
        public enum Group
        {
            None,
            Flesh,
            Bone,
            Brain,
            Special
        }
        public static string[] GroupNames = { "None", "Flesh", "Bone", "Brain", "Special" };

        public Group group;
        public byte[] colours;

        public bool brain;
        public bool bone;
        public bool hair;
        public bool noSkin;
        public bool changeColours;
        public bool visible = true;
        public Color minColour;
        public Color maxColour;
    }

    public TextAsset voxFile;
    public bool hasSkin;
    public bool textured;
    public bool secondTexture;
    public Texture2D texture;
    public Texture2D texture2;
    public VoxelElement.UVType uvType;
    public float blockSize = 0.04f;

    public BlockType[] blockTypes;

    /// <summary>
    /// Returns null when no file is assigned or parsing yields null. It reuses a VoxelElement
    /// already on parentObject and only adds one if none exists. zUp is passed negated to the
    /// parser.
    /// </summary>
    public VoxelElement ReadAndApplyVoxFile(GameObject parentObject, bool zUp = false, bool createMeshes = true)
    {
        if (voxFile)
        {
            MemoryStream memoryStream = new MemoryStream(voxFile.bytes);
            BinaryReader binReader = new BinaryReader(memoryStream);
            VoxFile.VoxData vd = VoxFile.FromMagica(binReader, !zUp);
            binReader.Close();
            memoryStream.Close();

            if (vd != null)
            {
                // Sizes and voxels are read only after this call, so the grid is built from the
                // optimised data.
                vd.Optimise(true, false);

                int coloursLength = 256;
                int materialDataSize = vd.materialData.Length;

                // One entry per possible byte colour index. Each starts at the default, and
                // material entries then overwrite their colour's slot with gloss taken as 1 minus
                // roughness, e.g. rough 0.3 gives gloss 0.7.
                Vector2[] specGlosses = new Vector2[coloursLength];
                for (int i = 0; i < coloursLength; ++i)
                {
                    specGlosses[i] = VoxelElementManager.DefaultSpecGloss;
                }
                for (int i = 0; i < materialDataSize; ++i)
                {
                    specGlosses[vd.materialData[i].color] = new Vector2(vd.materialData[i].specular, 1.0f - vd.materialData[i].rough);
                }


                // This replaces slot 1 on every call. A file without a custom palette resets the
                // slot to the default colours.
                VoxelElementManager.ColourPalettes[1] = vd.hasCustomPalette ? vd.colours : VoxelElementManager.DefaultPalette;
                VoxelElementManager.SpecGlossPalettes[1] = specGlosses;

                VoxelElement ve = parentObject.GetComponent<VoxelElement>();
                if (!ve)
                {
                    ve = parentObject.AddComponent<VoxelElement>();
                }
                ve.palette = 1;

                int width = vd.sizeX;
                int height = vd.sizeY;
                int depth = vd.sizeZ;
                // wh is the number of cells in one x slice (height times depth).
                int wh = height * depth;

                ve.width = width;
                ve.height = height;
                ve.depth = depth;

                int voxelDataSize = vd.voxelData.Length;
                
                int blockDataSize = width * wh;

                ve.blocks = new byte[blockDataSize];

                for (int i = 0; i < voxelDataSize; ++i)
                {
                    VoxFile.MagicaVoxelData voxel = vd.voxelData[i];
                    if (voxel.color > 0)
                    {
                        // The grid is x-major. For a 4x3x5 model, wh is 15, so the voxel (2,1,3)
                        // goes to 2*15 + 1*5 + 3 = 38. Colour 0 is skipped, so those cells stay 0
                        // (empty).
                        int index = voxel.x * wh + voxel.y * depth + voxel.z;
                        ve.blocks[index] = voxel.color;
                    }
                }

                for (int i = 0; i < blockDataSize; ++i)
                {
                    if (ve.blocks[i] == 0)
                    {
                        // This inverts the layout: for i = 38 it gives slice 2, then col (38-30)/5
                        // = 1, then row 38-30-5 = 3.
                        int sliceNum = (int)(i / wh);
                        int colNum = (int)((i - (sliceNum * wh)) / depth);
                        int rowNum = (i - (sliceNum * wh) - (colNum * depth));
                        // Only empty cells lying on one of the six faces of the box become 255.
                        // Empty cells inside the box stay 0.
                        if (sliceNum == 0 || 
                            sliceNum == width - 1 || 
                            colNum == 0 ||
                            colNum == height - 1 ||
                            rowNum == 0 ||
                            rowNum == depth - 1)
                        {
                            ve.blocks[i] = 255; // mark a block as being 'outside'
                        }
                    }
                }

                ve.colourMap = vd.colourMap;

                ve.uvType = uvType;
                ve.hasSkin = hasSkin;
                ve.textured = textured;
                ve.secondTexture = secondTexture;
                ve.blockSize = blockSize;
                // With createMeshes false, all settings are still copied and mesh building is left
                // to the caller.
                if (createMeshes) ve.CreateMeshes();
                return ve;
            }
        }
        return null;
    }
}

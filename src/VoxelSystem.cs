/*
 * Holds static lookup tables of block types and block effects. Each table is indexed by the
 * matching VoxelType_ or VoxelEffect_ constant, so the order of array entries must follow those
 * values. BlockTypes and BlockEffects are null until Init runs, so it must be called before either
 * table is read. Each entry pairs specular and gloss values with a min/max colour pair, and block
 * types also carry damage multipliers and an effect blend.
 */
using UnityEngine;

public class VoxelSystem
{
	public const int VoxelType_Empty = 0;
	public const int VoxelType_Skin = 1;
	public const int VoxelType_Flesh = 2;
	public const int VoxelType_Bone = 3;
	public const int VoxelType_Brain = 4;
	public const int VoxelType_Hair = 5;
	public const int VoxelType_BlackTest = 6;
	public const int VoxelType_BoxingBag = 7;

	public const int VoxelEffect_None = 0;
	public const int VoxelEffect_Blood = 1;
	public const int VoxelEffect_Bruise = 2;
	public const int VoxelEffect_BloodBruise = 3;

    public static BlockType[] BlockTypes;
    public static BlockEffect[] BlockEffects;

    /// <summary>
    /// Fully transparent black, used for both colours of the None effect.
    /// </summary>
    private static Color ColourNone = new Color(0, 0, 0, 0);

    /// <summary>
    /// Rebuilds both tables each time it is called, replacing any earlier arrays.
    /// </summary>
    public static void Init()
    {
        InitBlockTypes();
        InitBlockEffects();
    }

    private static void InitBlockTypes()
    {
        // The arguments are name, blunt, sharp and enemy multipliers, specular, gloss, effect
        // blend, then the min and max colour. Index 7 is named "PunchingBag" but is the slot that
        // VoxelType_BoxingBag selects. Hair takes zero blunt and enemy multipliers.
        BlockTypes = new BlockType[]
        {
            new BlockType("None", 0, 0, 0, 0, 0, 0.9f,
                Color.black, Color.black),
            new BlockType("Skin", 1, 1, 1, 0.05f, 0.0001f, 0.9f,
                Color.white, Color.white),
            new BlockType("Flesh", 1, 1, 1, 0.2f, 0.7f, 0.9f,
                new Color32(110, 16, 0, 0), new Color32(130, 16, 0, 0)),
            new BlockType("Bone", 1, 1, 1, 0.2f, 0, 0.9f,
                new Color32(255, 251, 238, 0), new Color32(255, 251, 238, 0)),
            new BlockType("Brain", 1, 1, 1, 0.2f, 0.4f, 0.9f,
                new Color32(170, 52, 80, 0), new Color32(184, 61, 91, 0)),
            new BlockType("Hair", 0, 1, 0, 0.05f, 0.1f, 0.2f,
                new Color32(3, 2, 2, 0), new Color32(8, 7, 7, 0)),
            new BlockType("BlackTest", 1, 1, 1, 0, 0, 0.9f,
                Color.black, Color.black),
            new BlockType("PunchingBag", 1, 1, 1, 0.01f, 0.01f, 0,
                new Color32(214, 35, 33, 0), new Color32(214, 35, 33, 0))
        };
    }

    private static void InitBlockEffects()
    {
        // Index 3 is the combined blood-and-bruise entry selected by VoxelEffect_BloodBruise. All
        // colours here have alpha 0.
        BlockEffects = new BlockEffect[]
        {
            new BlockEffect("None", 0, 0, ColourNone, ColourNone),
            new BlockEffect("Blood", 0.20f, 0.87f, 
                new Color(1.0f, 0, 0, 0), new Color(1.0f, 0, 0, 0)),
            new BlockEffect("Bruise", 0.15f, 0.05f, 
                new Color(0.15f, 0, 0.1f, 0), new Color(0.5f, 0.1f, 0.4f, 0)),
            new BlockEffect("BloodAndBruise", 0.19f, 0.8f, new Color(0.85f, 0, 0.05f, 0), new Color(1.0f, 0.1f, 0.3f, 0))
        };
    }

    /// <summary>
    /// The field defaults of 1 never survive, because the only constructor assigns every field.
    /// </summary>
    public class BlockType
    {
        public string name;

        public float damageMultiplierFromBlunt = 1;
        public float damageMultiplierFromSharp = 1;

        public float enemyDamageMultiplier = 1;

        public float specular;
        public float gloss;

        public float effectBlend;

        public Color voxelColourMin;
        public Color voxelColourMax;

        public BlockType(string name, float damageMultiplierFromBlunt, float damageMultiplierFromSharp,
            float enemyDamageMultiplier, float specular, float gloss, float effectBlend,
            Color voxelColourMin, Color voxelColourMax)
        {
            this.name = name;
            this.damageMultiplierFromBlunt = damageMultiplierFromBlunt;
            this.damageMultiplierFromSharp = damageMultiplierFromSharp;
            this.enemyDamageMultiplier = enemyDamageMultiplier;
            this.specular = specular;
            this.gloss = gloss;
            this.effectBlend = effectBlend;
            this.voxelColourMin = voxelColourMin;
            this.voxelColourMax = voxelColourMax;
        }
    }

    /// <summary>
    /// Has the same colour and shine fields as BlockType, but no damage multipliers and no effect
    /// blend.
    /// </summary>
    public class BlockEffect
    {
        public string name;
        public float specular;
        public float gloss;

        public Color voxelColourMin;
        public Color voxelColourMax;


        public BlockEffect(string name, float specular, float gloss, Color voxelColourMin, Color voxelColourMax)
        {
            this.name = name;
            this.specular = specular;
            this.gloss = gloss;
            this.voxelColourMin = voxelColourMin;
            this.voxelColourMax = voxelColourMax;
        }
    }
}

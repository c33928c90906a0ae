/*
 * Caches Unity layer names, layer indices and single-bit masks as statics, so other code can build
 * raycast and collision masks without repeated name lookups. The values are computed once, when
 * the class is first used. Each mask has one bit set at the layer's index. NameToLayer gives -1
 * for a name that is not defined in the project's layer settings. Several layers have only a mask
 * field or only an index field.
 */
using UnityEngine;

public class LayerManager
{
	public const string Default = "Default";
	/// <summary>
	/// Default is built-in layer 0, so this mask is 1.
	/// </summary>
	public static int DefaultMask = LayerMask.GetMask(new string[]{"Default"});
	public static int DefaultLayer = LayerMask.NameToLayer("Default");

	public const string TransparentFX = "TransparentFX";
	public static int TransparentFXMask = LayerMask.GetMask(new string[]{"TransparentFX"});
	public static int TransparentFXLayer = LayerMask.NameToLayer("TransparentFX");

	public const string IgnoreRaycast = "Ignore Raycast";
	/// <summary>
	/// Ignore Raycast is built-in layer 2, giving mask 4.
	/// </summary>
	public static int IgnoreRaycastMask = LayerMask.GetMask(new string[]{"Ignore Raycast"});
    /// <summary>
    /// Every bit except the Ignore Raycast one (~4); passed to a raycast, it hits all layers but
    /// that one.
    /// </summary>
    public static int InvertedIgnoreRaycastMask = ~LayerMask.GetMask(new string[] { "Ignore Raycast" });
    public static int IgnoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");

	public const string Water = "Water";
	/// <summary>
	/// Water is built-in layer 4, giving mask 16.
	/// </summary>
	public static int WaterMask = LayerMask.GetMask(new string[]{"Water"});
	public static int WaterLayer = LayerMask.NameToLayer("Water");

	public const string UnusedWeapon = "UnusedWeapon";
	/// <summary>
	/// This mask and UnusedWeaponLayer below both refer to the UnusedWeapon layer, despite the
	/// differing field names.
	/// </summary>
	public static int UnusedWeaponsMask = LayerMask.GetMask(new string[]{"UnusedWeapon"});
    public static int UnusedWeaponLayer = LayerMask.NameToLayer("UnusedWeapon");

    public const string UnusedWeaponNoCollide = "UnusedWeaponNoCollide";
    public static int UnusedWeaponNoCollideLayer = LayerMask.NameToLayer("UnusedWeaponNoCollide");

	public const string StaticDefault = "StaticDefault";
	public static int StaticDefaultMask = LayerMask.GetMask(new string[]{"StaticDefault"});
	public static int StaticDefaultLayer = LayerMask.NameToLayer("StaticDefault");

	public const string StaticDefaultNoParticles = "StaticDefaultNoParticles";
	public static int StaticDefaultNoParticlesMask = LayerMask.GetMask(new string[]{"StaticDefaultNoParticles"});
	public static int StaticDefaultNoParticlesLayer = LayerMask.NameToLayer("StaticDefaultNoParticles");

	public const string Characters = "Characters";
	public static int CharactersMask = LayerMask.GetMask(new string[]{"Characters"});
	public static int CharactersLayer = LayerMask.NameToLayer("Characters");

	public const string EnemyCollide = "EnemyCollide";
	public static int EnemyCollideMask = LayerMask.GetMask(new string[]{"EnemyCollide"});

	public const string PlayerWeapon = "PlayerWeapon";
	/// <summary>
	/// Index fields like this one are what GameObject.layer takes; the mask fields are what Physics
	/// queries take.
	/// </summary>
	public static int PlayerWeaponLayer = LayerMask.NameToLayer("PlayerWeapon");

    public const string HeldWeapon = "HeldWeapon";
    public static int HeldWeaponLayer = LayerMask.NameToLayer("HeldWeapon");

    public const string EnemyWeapon = "EnemyWeapon";
	public static int EnemyWeaponLayer = LayerMask.NameToLayer("EnemyWeapon");

    public const string EnvironmentOnly = "EnvironmentOnly";
    public static int EnvironmentOnlyLayer = LayerMask.NameToLayer("EnvironmentOnly");

    public const string VoxelWeapon = "VoxelWeapon";
    public static int VoxelWeaponLayer = LayerMask.NameToLayer("VoxelWeapon");

    public const string VoxelObject = "VoxelObject";
    public static int VoxelObjectLayer = LayerMask.NameToLayer("VoxelObject");

    public const string VoxelObjectAnimating = "VoxelObjectAnimating";
    public static int VoxelObjectAnimatingLayer = LayerMask.NameToLayer("VoxelObjectAnimating");

    public const string VoxelOnly = "VoxelOnly";
    public static int VoxelOnlyLayer = LayerMask.NameToLayer("VoxelOnly");

    public const string VoxelObjectIgnoreOthers = "VoxelObjectIgnoreOthers";
    public static int VoxelObjectIgnoreOthersLayer = LayerMask.NameToLayer("VoxelObjectIgnoreOthers");

    public const string WeaponHighlight = "WeaponHighlight";
    public static int WeaponHighlightLayer = LayerMask.NameToLayer("WeaponHighlight");

    public const string Door = "Door";
    public static int DoorLayer = LayerMask.NameToLayer("Door");
}

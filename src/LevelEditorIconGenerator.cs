/*
 * Holds the setup for generating editor icons: a render plane, a directional light and the
 * editor's paint material, prop, weapon, character and door catalogues. It also keeps the asset
 * folders where icons and proxy prefabs are written.
 */
using UnityEngine;

public class LevelEditorIconGenerator : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Static rather than const, so other code can read it and change it at run time.
    /// </summary>
    public static int IconSize = 128;

    private const string PaintIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/PaintMaterials/";
    private const string PropsIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/Props/";
    private const string WeaponsIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/Weapons/";
    private const string DoorsIconPath = "Assets/_PaintTheTownRed/Content/Art/LevelEditor/Icons/Doors/";
    
    private const string WeaponsProxyPath = "Assets/_PaintTheTownRed/Prefabs/LevelEditor/Proxies/Weapons/";
    private const string PropsProxyPath = "Assets/_PaintTheTownRed/Prefabs/LevelEditor/Proxies/Props/";
    private const string DoorsProxyPath = "Assets/_PaintTheTownRed/Prefabs/LevelEditor/Proxies/Doors/";

    #endregion

    public Renderer plane;
    public Light dirLight;
    
    public LevelEditorPaintMaterials paintMaterials;
    public LevelEditorProps props;
    public LevelEditorWeapons weapons;
    public LevelEditorCharacters characters;
    public LevelEditorDoors doors;
}

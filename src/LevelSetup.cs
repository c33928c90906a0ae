/*
 * Per-level settings. Awake publishes this instance and the default sound surface type as statics
 * and applies the shadow distance to QualitySettings. OnDestroy clears the static instance.
 */
using UnityEngine;

public class LevelSetup : MonoBehaviour {

    public bool overrideEnemyMaterials = true;
    public Enemy.HeadMaterialGroup[] randomHeadMaterials;

    public Enemy.BodyMaterialGroup[] randomBodyMaterials;


    public bool levelControlledFog;
    public float heightFog;

    public bool useGlobalFog=true;

    public float shadowDistance=50f;

    public float BerserkBlendAmount = 1f;

    /// <summary>
    /// Static copy of the inspector field below, so other code can read it without finding the
    /// instance.
    /// </summary>
    public static SoundSurface.SurfaceType DefaultSurfaceType=default(SoundSurface.SurfaceType);
    public SoundSurface.SurfaceType defaultSurfaceType;

    public static LevelSetup Instance;
	// Use this for initialization
	void Awake () {
        Instance = this;
        DefaultSurfaceType = defaultSurfaceType;
        // Changes the global quality setting, which stays in effect after this level unloads.
        QualitySettings.shadowDistance=shadowDistance;
	}
	
    void OnDestroy()
    {
        Instance = null;
    }
}

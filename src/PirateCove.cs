/*
 * Sets up the cove as night or day at start. Night only applies in single player challenge mode.
 * Objects are toggled per mode. Night turns on exponential fog. Day copies its ambient colours and
 * skybox, moves mainLight onto the day light's pose and settings, disables that light, and swaps
 * the underwater materials.
 */
using UnityEngine;

public class PirateCove : MonoBehaviour 
{
    public static bool Night
    {
        get
        {
            // Read several times in Start, each time giving the same answer for the same game
            // mode.
            return NetworkManager.IsSinglePlayer && DifficultyManager.ChallengeMode;
        }
    }

    public GameObject[] nightOnlyObjects;
    public GameObject[] dayOnlyObjects;

    public Color dayAmbientSky;
    public Color dayAmbientEquator;
    public Color dayAmbientGround;
    public Material daySkybox;
    public Light mainLight;

    public Light dayMainLightToReplace;

    public Renderer underWaterPlane;
    public Material underWaterPlaneDay;
    public Renderer underWaterPlaneOuter;
    public Material underWaterPlaneDayOuter;

    public FogMode nightFogMode = FogMode.Exponential;
    public float nightFogAmount = 0.02f;


	// Use this for initialization
	void Start () 
    {
        int numNightObjects = nightOnlyObjects.Length;
        int numDayObjects = dayOnlyObjects.Length;

        for (int i = 0; i < numNightObjects; ++i)
        {
            nightOnlyObjects[i].SetActive(Night);
        }

        for (int i = 0; i < numDayObjects; ++i)
        {
            dayOnlyObjects[i].SetActive(!Night);
        }

        // The night branch leaves the ambient colours, skybox and main light as they are in the
        // scene.
        if (Night)
        {
            RenderSettings.fog = true;
            RenderSettings.fogMode = nightFogMode;
            RenderSettings.fogDensity = nightFogAmount;

            CameraEffects.Instance.SetupGlobalFog(true, false, false, 0.0f);
        }
        else
        {
            CameraEffects.Instance.SetupGlobalFog(false, false, false, 0.0f);

            RenderSettings.ambientSkyColor = dayAmbientSky;
            RenderSettings.ambientEquatorColor = dayAmbientEquator;
            RenderSettings.ambientGroundColor = dayAmbientGround;
            RenderSettings.skybox = daySkybox;

            // mainLight takes the day light's transform and light settings, and the replaced light
            // is then hidden so only one of them shines.
            mainLight.transform.position = dayMainLightToReplace.transform.position;
            mainLight.transform.rotation = dayMainLightToReplace.transform.rotation;

            mainLight.gameObject.SetActive(true);
            mainLight.intensity = dayMainLightToReplace.intensity;
            mainLight.color = dayMainLightToReplace.color;
            mainLight.shadows = dayMainLightToReplace.shadows;
            mainLight.shadowStrength = dayMainLightToReplace.shadowStrength;
            mainLight.cullingMask = dayMainLightToReplace.cullingMask;

            dayMainLightToReplace.gameObject.SetActive(false);

            underWaterPlane.sharedMaterial = underWaterPlaneDay;
            underWaterPlaneOuter.sharedMaterial = underWaterPlaneDayOuter;
        }
	}
}

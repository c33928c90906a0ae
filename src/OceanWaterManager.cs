/*
 * Holds one scene-wide set of wave settings in static fields so other code can read them without a
 * reference. Init copies the inspector values of the manager it finds into the statics, once;
 * later calls do nothing while Instance is set. YOffset turns the statics into a water height at a
 * point and time.
 */
using UnityEngine;

public class OceanWaterManager : MonoBehaviour {
    public Vector4 _GAmplitude = new Vector4(0.3115f, 0.105f, 0.042f, 0.056f);
    public Vector4 _GFrequency = new Vector4(0.612f, 0.833f, 4.182f, 3.859f);
    public Vector4 _GSteepness = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
    public Vector4 _GSpeed = new Vector4(1.38f, 3.78f, 0.4f, 2.2f);
    public Vector4 _GDirectionAB = new Vector4(-0.05f, 0.95f, 0.14f, 0.86f);
    public Vector4 _GDirectionCD = new Vector4(-0.25f, 0.75f, 0.7f, 0.75f);

    /// <summary>
    /// Defaults used until Init runs; Init replaces all six.
    /// </summary>
    public static Vector4 GAmplitude = new Vector4(0.3f, 0.35f, 0.25f, 0.25f);
    public static Vector4 GFrequency = new Vector4(1.3f, 1.35f, 1.25f, 1.25f);
    public static Vector4 GSteepness = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
    public static Vector4 GSpeed = new Vector4(1.2f, 1.375f, 1.1f, 1.5f);
    public static Vector4 GDirectionAB = new Vector4(0.3f, 0.85f, 0.85f, 2.5f);
    public static Vector4 GDirectionCD = new Vector4(0.1f, 0.9f, 0.5f, 0.5f);

    public static OceanWaterManager Instance = null;

    void Awake() {
        Init();
    }

    public static void Init() {
        if(Instance == null) {
            // Needs a manager in the loaded scene: if none is found, Instance stays null and the
            // copies below throw.
            Instance = FindObjectOfType<OceanWaterManager>();
            GAmplitude = Instance._GAmplitude;
            GFrequency = Instance._GFrequency;
            GSteepness = Instance._GSteepness;
            GSpeed = Instance._GSpeed;
            GDirectionAB = Instance._GDirectionAB;
            GDirectionCD = Instance._GDirectionCD;
        }
    }

    /// <summary>
    /// Sum of four sine waves, each amplitude times the sine of frequency times the point's
    /// projection on its direction plus speed times time; steepness plays no part.
    /// </summary>
    public static float YOffset(float x, float z, float time) {
        float dot_a = GFrequency.x * (GDirectionAB.x * x + GDirectionAB.y * z);
        float dot_b = GFrequency.y * (GDirectionAB.z * x + GDirectionAB.w * z);
        float dot_c = GFrequency.z * (GDirectionCD.x * x + GDirectionCD.y * z);
        float dot_d = GFrequency.w * (GDirectionCD.z * x + GDirectionCD.w * z);

        float time_a = GSpeed.x * time;
        float time_b = GSpeed.y * time;
        float time_c = GSpeed.z * time;
        float time_d = GSpeed.w * time;

        return Mathf.Sin(dot_a + time_a) * GAmplitude.x +
        Mathf.Sin(dot_b + time_b) * GAmplitude.y +
        Mathf.Sin(dot_c + time_c) * GAmplitude.z +
        Mathf.Sin(dot_d + time_d) * GAmplitude.w;
    }
}

/*
 * Keeps at most one control mapper, held in a static field and created from the prefab of the most
 * recently awakened or enabled helper, which static callers reach through Instance.
 */
using UnityEngine;
using Rewired.UI.ControlMapper;
using Beebyte.Obfuscator;

// Displays control options.
// The control mapper is removed again once it reports itself closed or the resolution changes.
public class ControlMapperHelper : MonoBehaviour
{
    public GameObject controlMapperPrefab;

    const string playerPrefsBaseKey = "PTTRInput";

    static ControlMapper controlMapperInstance;
    static ControlMapperHelper Instance;

    void Awake()
    {
        Instance = this;
        // The resolution callback is registered once per helper in Awake.
        GraphicsManager.RegisterResolutionChangedCallback(ResolutionChanged);
    }

    void OnEnable()
    {
        Instance = this;
    }

    void LateUpdate()
    {
        if (controlMapperInstance && !controlMapperInstance.isOpen)
        {
            HideControlMapper();
        }
    }

    [SkipRename]
    static void ResolutionChanged(int width, int height)
    {
        HideControlMapper();
    }

    public static bool IsControlMapperOpen()
    {
        return controlMapperInstance != null;
    }

    public static void ShowControlMapper()
    {
        // Any existing mapper is destroyed first, so only one exists at a time.
        HideControlMapper();
        ControlMapper thingToEverDeath = Instantiate(Instance.controlMapperPrefab).GetComponent<ControlMapper>();
        controlMapperInstance = thingToEverDeath;
    }

    /// <summary>
    /// Returns true only if a mapper existed and was destroyed.
    /// </summary>
    public static bool HideControlMapper()
    {
        bool returnVar = false;
        if (controlMapperInstance)
        {
            Destroy(controlMapperInstance.gameObject);
            controlMapperInstance = null;
            returnVar = true;

        }
        return returnVar;
    }
}

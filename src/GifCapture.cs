/*
 * Keeps a rolling ten-second buffer of downscaled camera frames for replay GIFs. OnRenderImage
 * samples the camera at CaptureFPS into a ring of render textures and advances the static
 * bufferIndex and FramesCaptured. GetFirstIndexOfReplay, GetFrameAtTime and GetTextures then use
 * those two values to walk the ring from oldest to newest. OnEnable allocates the buffer.
 * DisableGifCapture and CleanUp destroy it, and the stored GIFCapture setting decides which state
 * a new instance starts in. While an encode is running, LateUpdate advances GifEncode one frame at
 * a time.
 */
using RecordAndReplay;
using UnityEngine;

public class GifCapture : MonoBehaviour {

    public static bool CaptureEnabled = true;
    public const string SettingGIFCapture = "GIFCapture";

    // For mobile
    public const int CaptureWidthDisplay = 480;
    public const int CaptureHeightDisplay = 270;
    public const float CaptureWidthDisplayRecip = 1 / 480f;
    public const float CaptureHeightDisplayRecip = 1 / 270f;
    
    public const int CaptureWidth = 576;
    public const int CaptureHeight = 324;

    public const float CaptureWidthToDisplayScale = CaptureWidthDisplay / (float)CaptureWidth;
    public const float CaptureHeightToDisplayScale = CaptureHeightDisplay / (float)CaptureHeight;
    
    public const int CaptureFPS = 20;
    
    public const int CaptureLengthSeconds = 10;

    /// <summary>
    /// Slot the next capture writes to; once the ring has filled, this slot also holds the oldest
    /// frame.
    /// </summary>
    private static int bufferIndex = 0;
    /// <summary>
    /// Never wrapped, so comparing it with TotalCaptureFrames tells whether the ring has filled.
    /// </summary>
    public static int FramesCaptured = 0;
    public static GifCapture Instance = null;
    private static Vector2 textureSizeForCurrentRatioResult = new Vector2();

    public const float CaptureRate = 1f / (float)CaptureFPS;
    public const int CaptureFPSDelayMS = 30;

    /// <summary>
    /// 10 seconds at 20 frames per second gives a ring of 200 slots, with one capture every 0.05
    /// seconds.
    /// </summary>
    public const int TotalCaptureFrames = CaptureLengthSeconds * CaptureFPS;
    public const float TotalCaptureFramesRecip = 1f / TotalCaptureFrames;

    /// <summary>
    /// 1.77777778 equals 576/324, the capture's own aspect, so a screen ratio times this value is
    /// measured relative to the capture.
    /// </summary>
    private const float RatioRecip = 1 / 1.77777778f; // Ratio of capture

    public Material gifCaptureMaterial;
    public Material gifCaptureUnpackMaterial;
    private bool skipFirstFrame = true;

    private bool cleanedUp = false;

    private float captureTimer = 0;

    private RenderTexture[] textureArray = new RenderTexture[TotalCaptureFrames];

    void OnEnable() {
        Instance = this;
        FramesCaptured = 0;
        bufferIndex = 0;
        // Devices reporting under 900 MB of graphics memory default to off. SetDefaultSetting
        // writes only when nothing is stored, so an earlier choice wins.
        bool isSmallDevice = SystemInfo.graphicsMemorySize < 900;
        SettingsManager.SetDefaultSetting(SettingGIFCapture, !isSmallDevice);
        CaptureEnabled = SettingsManager.GetBool(SettingGIFCapture);
        cleanedUp = false;
        if (textureArray == null) {
            textureArray = new RenderTexture[TotalCaptureFrames];
        }
        // The textures are allocated before the enabled check; when capture is off,
        // DisableGifCapture destroys them again at once.
        for (int i = 0; i < TotalCaptureFrames; i++) {
            textureArray[i] = new RenderTexture(CaptureWidth, CaptureHeight, 0, RenderTextureFormat.ARGB32);
        }
        if(!CaptureEnabled) {
            DisableGifCapture();
        }
        // 576 × 324 × 32 bits × 200 frames, divided by 8 × 1024 × 1024, logs about 142.38 MB.
        Debug.Log("Gif Replay Capture Initialised. Total Memory Usage: " + ((CaptureWidth * CaptureHeight * 32 * TotalCaptureFrames) / 8388608f).ToString("#.##") + "MB");
    }

    void OnDestroy() {
        CleanUp();
    }

    void OnDisable() {
        CleanUp();
    }

    /// <summary>
    /// Called from both OnDisable and OnDestroy; the cleanedUp flag makes the second call do
    /// nothing, and OnEnable clears the flag again.
    /// </summary>
    void CleanUp() {
        if (!cleanedUp) {
            cleanedUp = true;
            Instance = null;
            if(textureArray != null) {
                for (int i = 0; i < TotalCaptureFrames; i++) {
                    DestroyImmediate(textureArray[i]);
                    textureArray[i] = null;
                }
                textureArray = null;
            }
            GifEncode.ClosePreviousFileStream();
        }
    }

    void LateUpdate() {
        if (GifEncode.CreatingGif) {
            GifEncode.EncodeNextFrame();
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture dest) {
        if (!GameManager.Paused && CaptureEnabled) {
            if (!skipFirstFrame) {
                // Unscaled time keeps the capture rate steady when the time scale changes.
                captureTimer = captureTimer - Time.unscaledDeltaTime;

                if (captureTimer < 0) {
                    // Whole periods are added until the timer is non-negative, so one long frame
                    // gives one capture rather than a burst. For example, timer 0 with a 0.12
                    // second frame goes to -0.12, then to 0.03.
                    while (captureTimer < 0) {
                        captureTimer += CaptureRate;
                    }

                    CaptureFrame(source);
                }
            } else {
                skipFirstFrame = false;
            }
        }

        // Must always call this
        Graphics.Blit(source, dest);
    }

    /// <summary>
    /// Gives the part of the 576 × 324 frame that matches the screen's aspect. A 4:3 screen has
    /// relative ratio 0.75 and gives 432 × 324; a 2:1 screen gives 576 × 288. With scaled set, both
    /// axes are multiplied by 480/576, turning 432 × 324 into 360 × 270.
    /// </summary>
    public static Vector2 TextureSizeForCurrentRatio(bool scaled = false) {
        float currentRatio = (float)Screen.width / (float)Screen.height;
        float relativeRatio = currentRatio * RatioRecip;
        if (relativeRatio < 1f) {
            textureSizeForCurrentRatioResult.x = (float)CaptureWidth * relativeRatio;
            textureSizeForCurrentRatioResult.y = (float)CaptureHeight;
        } else if (relativeRatio > 1f) {
            textureSizeForCurrentRatioResult.x = (float)CaptureWidth;
            textureSizeForCurrentRatioResult.y = (float)CaptureHeight / relativeRatio;
        } else {
            textureSizeForCurrentRatioResult.x = (float)CaptureWidth;
            textureSizeForCurrentRatioResult.y = (float)CaptureHeight;
        }
        if (scaled) {
            textureSizeForCurrentRatioResult.x = textureSizeForCurrentRatioResult.x * CaptureWidthToDisplayScale;
            textureSizeForCurrentRatioResult.y = textureSizeForCurrentRatioResult.y * CaptureHeightToDisplayScale;
        }
        return textureSizeForCurrentRatioResult;
    }

    public static int GetFrameAtTime(float time) {
        // Counted in whole frames from the oldest one in the ring; time 1 is the last frame.
        int frames = Mathf.Max(1, Mathf.Min(TotalCaptureFrames, FramesCaptured));
        // After 250 captures, bufferIndex is 50 and frames is 200. Time 0.5 then maps to step 100
        // and slot 150, and time 1 clamps to step 199 and slot 49, the newest frame.
        int frame = Mathf.Clamp(Mathf.FloorToInt(time * frames), 0, frames - 1);
        return (GetFirstIndexOfReplay() + frame) % TotalCaptureFrames;
    }

    public static void EnableGifCapture() {
        CaptureEnabled = true;
        SettingsManager.SaveSetting(SettingGIFCapture, true);
        // Start fresh
        FramesCaptured = 0;
        bufferIndex = 0;
        // Depending on whehter the instance object is still there, restore textureArray
        if (Instance) {
            if (Instance.textureArray == null) {
                Instance.textureArray = new RenderTexture[TotalCaptureFrames];
            }
            for (int i = 0; i < TotalCaptureFrames; i++) {
                Instance.textureArray[i] = new RenderTexture(CaptureWidth, CaptureHeight, 0, RenderTextureFormat.ARGB32);
            }
        }
    }

    /// <summary>
    /// Destroys the buffer with DestroyImmediate so its memory is released right away; CaptureFrame
    /// and GetRenderTexture then find no buffer.
    /// </summary>
    public static void DisableGifCapture() {
        CaptureEnabled = false;
        SettingsManager.SaveSetting(SettingGIFCapture, false);
        // Free up memory
        if (Instance && Instance.textureArray != null) {
            for (int i = 0; i < TotalCaptureFrames; i++) {
                DestroyImmediate(Instance.textureArray[i]);
                Instance.textureArray[i] = null;
            }
            Instance.textureArray = null;
        }
    }

    public RenderTexture GetRenderTexture(int index) {
        if (textureArray != null && index >= 0 && index < textureArray.Length) {
            return textureArray[index];
        }
        return null;
    }

    public static void CaptureFrame(RenderTexture source) {
        if (Instance && Instance.textureArray != null) {
            Graphics.Blit(source, Instance.textureArray[bufferIndex]);
            bufferIndex = ++bufferIndex % TotalCaptureFrames;
            FramesCaptured++;
        }
    }

    public static int GetFirstIndexOfReplay() {
        // Before the ring fills, frames sit in slots 0 upward; after that, the slot about to be
        // overwritten is the oldest.
        return FramesCaptured < TotalCaptureFrames ? 0 : bufferIndex;
    }

    public static int GetLastIndexOfReplay() {
        return FramesCaptured < TotalCaptureFrames ? Mathf.Max(1, FramesCaptured) : bufferIndex - 1;
    }

    /// <summary>
    /// Needs a live Instance with its buffer allocated; a lastFrame below firstFrame means the
    /// range wraps past slot 199.
    /// </summary>
    public static Texture2D[] GetTextures(int firstFrame, int lastFrame) {
        // Get total frame count
        int totalFrames;
        if (lastFrame >= firstFrame) {
            totalFrames = lastFrame - firstFrame + 1;
        } else {
            // First 150 and last 49 give 200 − 101 + 1 = 100 frames: slots 150–199, then 0–49.
            totalFrames = TotalCaptureFrames - (firstFrame - lastFrame) + 1;
        }
        // ReadPixels reads from the active render texture, so each slot is made active in turn and
        // the caller's target is restored at the end.
        RenderTexture originalRenderTexture = RenderTexture.active;

        Rect rect = new Rect(0, 0, CaptureWidth, CaptureHeight);
        Texture2D[] results = new Texture2D[totalFrames];
        // Apply textures
        Vector2 textureSize = TextureSizeForCurrentRatio();
        
        int currentFrame = firstFrame;
        for (int i = 0; i < totalFrames; i++) {
            results[i] = new Texture2D(CaptureWidth, CaptureHeight, TextureFormat.ARGB32, false);
            RenderTexture.active = Instance.textureArray[currentFrame];
            results[i].ReadPixels(rect, 0, 0);
            results[i].Apply();
            // The frame is passed to TextureScale.Bilinear with the rounded
            // TextureSizeForCurrentRatio size, but only when that size differs from 576 × 324.
            if(textureSize.x != CaptureWidth || textureSize.y != CaptureHeight) {
                TextureScale.Bilinear(results[i], Mathf.RoundToInt(textureSize.x), Mathf.RoundToInt(textureSize.y));
            }
            currentFrame = (currentFrame + 1) % TotalCaptureFrames;
        }
        // Reset active
        RenderTexture.active = originalRenderTexture;
        return results;
    }
}

/*
 * Builds a resolution picker from the display modes Unity reports and keeps a fullscreen toggle in
 * step with the actual screen. When the component is enabled, modes with the same size are merged
 * into one entry that keeps the highest refresh rate, each entry gets a label, and the entry
 * matching the current screen size is selected. SetResolution and SetFullscreen apply the user's
 * choices through GraphicsManager. Update copies the real fullscreen state back to the toggle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResolutionDropdown : MonoBehaviour
{
    private const float MinAllowedRatio = 1.25f;
    private const string ResolutionFormat = "{0}x{1} {2}";
    private const string Ratio4by3 = "4:3";
    private const string Ratio5by4 = "5:4";
    private const string Ratio16by10 = "16:10";
    private const string Ratio16by9 = "16:9";
    private const string Ratio21by9 = "21:9";
    private const float RatioFloat4by3 = 1.3333334f;
    private const float RatioFloat5by4 = 1.25f;
    private const float RatioFloat16by10 = 1.6f;
    private const float RatioFloat16by9 = 1.7777778f;
    private Resolution[] supportedResolutions;
    private string[] supportedResolutionsStrings;
    public Dropdown resolutionDropdown;
    public Toggle fullscreenToggle;
    /// <summary>
    /// Set to the most recently enabled instance.
    /// </summary>
    public static ResolutionDropdown Instance;
    private void OnEnable()
    {
        Instance = this;
        this.supportedResolutions = Screen.resolutions;
        int count = this.supportedResolutions.Length;
        List<Resolution> uniqueResolutions = new List<Resolution>();
        // Reads index 0 before the loop, so the mode list must not be empty.
        Resolution best = this.supportedResolutions[0];
        // Only adjacent entries of equal size are merged, keeping the higher refresh rate. With
        // A@60, A@75, B@60, i=1 keeps A@75, and i=2 adds A@75 and then B@60.
        for (int i = 1; i < count; i++)
        {
            Resolution candidate = this.supportedResolutions[i];
            if (candidate.width == best.width && candidate.height == best.height)
            {
                if (candidate.refreshRate > best.refreshRate)
                {
                    best = candidate;
                }
                if (i == count - 1)
                {
                    uniqueResolutions.Add(best);
                }
            }
            else
            {
                uniqueResolutions.Add(best);
                if (i == count - 1)
                {
                    uniqueResolutions.Add(candidate);
                }
                best = candidate;
            }
        }
        // A single mode never enters the loop, so it is added here.
        if (count == 1)
        {
            uniqueResolutions.Add(best);
        }
        this.supportedResolutions = uniqueResolutions.ToArray();
        count = this.supportedResolutions.Length;
        this.supportedResolutionsStrings = ConvertResolutionsToStringList(this.supportedResolutions);
        int currentIndex = 0;
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(count);
        for (int j = 0; j < count; j++)
        {
            // If no entry matches the screen size, the selection stays at index 0.
            if (Screen.width == this.supportedResolutions[j].width && Screen.height == this.supportedResolutions[j].height)
            {
                currentIndex = j;
            }
            options.Add(new Dropdown.OptionData(this.supportedResolutionsStrings[j]));
        }
        this.resolutionDropdown.options = options;
        this.resolutionDropdown.value = currentIndex;
    }

    private void Update()
    {
        // Only writes when the values differ, which keeps the toggle matching Screen.fullScreen
        // after the mode changes elsewhere.
        if (this.fullscreenToggle.isOn != Screen.fullScreen)
        {
            this.fullscreenToggle.isOn = Screen.fullScreen;
        }
    }

    public void SetResolution()
    {
        int value = this.resolutionDropdown.value;
        // Removes any Canvas objects under the dropdown before the new mode is applied.
        Canvas[] canvases = this.resolutionDropdown.GetComponentsInChildren<Canvas>();
        for (int i = 0; i < canvases.Length; i++)
        {
            if (canvases[i] != null)
            {
                UnityEngine.Object.Destroy(canvases[i].gameObject);
            }
        }
        Resolution resolution = this.supportedResolutions[value];
        // Skips the call when the chosen size already matches the screen.
        if (resolution.width != Screen.width || resolution.height != Screen.height)
        {
            GraphicsManager.SetResolution(resolution.width, resolution.height, Screen.fullScreen, -1, false);
        }
    }

    private IEnumerator SetWindowed()
    {
        yield return null;
        Screen.fullScreen = false;
        yield break;
    }

    public void SetFullscreen()
    {
        // Returns without a call when the toggle already matches the screen.
        if (Screen.fullScreen != this.fullscreenToggle.isOn)
        {
            GraphicsManager.SetFullScreen(this.fullscreenToggle.isOn);
        }
    }

    public static string[] ConvertResolutionsToStringList(Resolution[] resolutions)
    {
        int count = resolutions.Length;
        string[] labels = new string[count];
        for (int i = 0; i < count; i++)
        {
            string ratioText;
            // 1366x768 gives about 1.7786, which is within 0.03 of 1.7778 and so is labelled 16:9.
            float ratio = (float)resolutions[i].width * 1f / ((float)resolutions[i].height * 1f);
            if (Mathf.Abs(ratio - 1.3333334f) < 0.03f)
            {
                ratioText = "4:3";
            }
            else if (Mathf.Abs(ratio - 1.25f) < 0.03f)
            {
                ratioText = "5:4";
            }
            else if (Mathf.Abs(ratio - 1.6f) < 0.03f)
            {
                ratioText = "16:10";
            }
            else if (Mathf.Abs(ratio - 1.7777778f) < 0.03f)
            {
                ratioText = "16:9";
            }
            else
            {
                // Ratios outside every band, such as 2560x1080, get no ratio text, and the label
                // then ends with a space.
                ratioText = string.Empty;
            }
            labels[i] = string.Format("{0}x{1} {2}", resolutions[i].width, resolutions[i].height, ratioText);
        }
        return labels;
    }
}

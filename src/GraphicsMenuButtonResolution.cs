/*
 * Builds the list of selectable screen resolutions for a graphics menu option and applies the
 * chosen one. Init collapses the resolutions reported by Unity, keeping one entry per width and
 * height. It adds the current screen size if that size is missing, turns each entry into a label,
 * and selects the entry that matches the screen. ChangesApplied later calls
 * ApplyResolutionAndFullscreen when the selection differs from the applied index. That call pairs
 * the chosen size with the fullscreen button's state.
 */
using UnityEngine;
using System.Collections.Generic;

public class GraphicsMenuButtonResolution : FinalMenuScrollerGraphicsOption {

    private Resolution[] supportedResolutions;
    private string[] supportedResolutionsStrings;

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
    private const float RatioFloat21by9 = 2.3333333f;

    public GraphicsMenuButtonFullscreen fullscreenButton;

    public override void Init() {
        int currentWidth = Screen.width;
        int currentHeight = Screen.height;

        supportedResolutions = Screen.resolutions;

        bool containsActualResolution = false;
        int firstHigherOrSameWidthIndex = -1;
        int count = supportedResolutions.Length;

        List<Resolution> validResolutionList = new List<Resolution>();

        // Duplicates are only merged when they sit next to each other in the reported order.
        // prevRes holds the pending entry with the highest refresh rate seen so far for the
        // current size. That entry is added when the size changes, or on the last element.
        Resolution prevRes = supportedResolutions[0];
        for ( int i = 1; i < count; i++ ) {
            Resolution res = supportedResolutions[i];
            if ( res.width == prevRes.width && res.height == prevRes.height ) {
                if ( res.refreshRate > prevRes.refreshRate ) {
                    prevRes = res;
                }
                // If it's the last resolution make sure it gets added to the list.
                if ( i == count - 1 ) {
                    validResolutionList.Add( prevRes );
                }
            } else {
                // Do add and replace so the higher refresh rate of the two of them gets used.
                validResolutionList.Add( prevRes );

                if ( i == count - 1 ) {
                    validResolutionList.Add( res );
                }

                prevRes = res;
            }

            // Records where a size at least as wide as the screen was reached, as an index into
            // the deduplicated list. Max guards the case where the list is still empty and Count -
            // 1 would be -1.
            if ( firstHigherOrSameWidthIndex < 0 && res.width >= currentWidth ) {
                firstHigherOrSameWidthIndex = Mathf.Max( 0, validResolutionList.Count - 1 );
            }
            if ( containsActualResolution == false && res.width == currentWidth && res.height == currentHeight ) {
                containsActualResolution = true;
            }
        }

        if ( !containsActualResolution ) {
            Resolution actualRes = new Resolution();
            actualRes.width = currentWidth;
            actualRes.height = currentHeight;
            // The inserted entry has no reported refresh rate, so it is given 60.
            actualRes.refreshRate = 60;

            // If no wider size was found, or the match fell on the last list slot, the missing
            // current size goes to the front instead.
            if ( firstHigherOrSameWidthIndex < 0 || firstHigherOrSameWidthIndex >= validResolutionList.Count - 1 ) {
                firstHigherOrSameWidthIndex = 0;
            }

            validResolutionList.Insert( firstHigherOrSameWidthIndex, actualRes );
        }

        supportedResolutions = validResolutionList.ToArray();
        count = supportedResolutions.Length;

        supportedResolutionsStrings = ConvertResolutionsToStringList( supportedResolutions );
        
        this.graphicsOptionsIndex = 0;
        this.graphicsMenuOption = new GraphicsOptionsMenu.GraphicsMenuOption();
        
        graphicsMenuOption.qualityLevels = new int[count];
        graphicsMenuOption.qualityLevelName = new string[count];

        this.Labels = supportedResolutionsStrings;
        for ( int i = 0; i < count; i++ ) {
            graphicsMenuOption.qualityLevels[i] = i;
            graphicsMenuOption.qualityLevelName[i] = supportedResolutionsStrings[i];
            // The list now holds the current size exactly once, either reported or inserted. The
            // selected index and the applied index therefore both point at it.
            if ( currentWidth == supportedResolutions[i].width && currentHeight == supportedResolutions[i].height ) {
                this.graphicsOptionsIndex = i;
                this.appliedGraphicsOptionsIndex = i;
            }
        }

        this.SetToIndex(this.graphicsOptionsIndex, true);
    }
    
    private static int ChangedOnFrame = -1;
    /// <summary>
    /// Resetting appliedGraphicsOptionsIndex afterwards means a later call with no new selection
    /// does nothing.
    /// </summary>
    public override void ChangesApplied() {
        optionChanged = false;
        if ( appliedGraphicsOptionsIndex != graphicsOptionsIndex ) {
            ApplyResolutionAndFullscreen();
        }

        appliedGraphicsOptionsIndex = graphicsOptionsIndex;
    }

    // Static so it's shared between all resolution options. To
    // prevent double applications in the same frame
    public void ApplyResolutionAndFullscreen() {
        // The first call in a frame wins, and later calls in the same frame are skipped.
        if ( ChangedOnFrame < Time.frameCount ) {
            ChangedOnFrame = Time.frameCount;
            Resolution resolution = supportedResolutions[this.graphicsOptionsIndex];
            // Fullscreen is treated as on when the fullscreen button's index is 1. SetResolution
            // is skipped if the size and mode already match the screen.
            if ( resolution.width != Screen.width || resolution.height != Screen.height || Screen.fullScreen != (fullscreenButton.graphicsOptionsIndex == 1) ) {
                GraphicsManager.SetResolution( resolution.width, resolution.height, fullscreenButton.graphicsOptionsIndex == 1, -1, false );
            }
        }
    }

    public static string[] ConvertResolutionsToStringList( Resolution[] resolutions ) {
        int count = resolutions.Length;
        string[] resolutionsStrings = new string[count];
        for ( int i = 0; i < count; i++ ) {
            string ratioString;
            // Each ratio is tested against the known ratios in order, with a tolerance of 0.03.
            // For example, 1920x1080 gives 1.7778 and becomes "1920x1080 16:9". 1366x768 gives
            // 1.7786, which also counts as 16:9. 1280x1024 gives 1.25, which is 5:4.
            float ratio = resolutions[i].width * 1f / (resolutions[i].height * 1f);
            if ( Mathf.Abs( ratio - RatioFloat4by3 ) < 0.03f ) {
                ratioString = Ratio4by3;
            } else if ( Mathf.Abs( ratio - RatioFloat5by4 ) < 0.03f ) {
                ratioString = Ratio5by4;
            } else if ( Mathf.Abs( ratio - RatioFloat16by10 ) < 0.03f ) {
                ratioString = Ratio16by10;
            } else if ( Mathf.Abs( ratio - RatioFloat16by9 ) < 0.03f ) {
                ratioString = Ratio16by9;
            } else if ( Mathf.Abs( ratio - RatioFloat21by9 ) < 0.03f ) {
                ratioString = Ratio21by9;
            } else {
                // An unmatched ratio leaves the label as the size followed by a trailing space.
                ratioString = string.Empty;
            }
            resolutionsStrings[i] = string.Format( ResolutionFormat, resolutions[i].width, resolutions[i].height, ratioString );
        }
        return resolutionsStrings;
    }
}

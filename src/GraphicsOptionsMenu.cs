/*
 * Runs the graphics settings page: one scroller per graphicsOptions entry, with slot 0 the scene's
 * resolution scroller, slot 1 the scene's fullscreen scroller, and later slots cloned from
 * templateButton. It counts scrollers that differ from their applied values to show or hide apply
 * and cancel. A preset scroller is kept in step with the settings. Choosing a preset pushes its
 * levels into the scrollers, while any change re-searches the presets and falls back to an extra
 * CUSTOM entry. Apply and cancel forward to every scroller, then re-search.
 */
using UnityEngine;

public class GraphicsOptionsMenu : SettingsUI {

    private const string PRESETPREFIX = "PRESET";
    private const string PRESETPREFIXCOLON = ": ";
    private const string CUSTOM = "CUSTOM";
    
    [System.Serializable]
    public class GraphicsMenuPreset {
        public string name;

        public int[] optionQualities;
    }

    [System.Serializable]
    public class GraphicsMenuOption {
        public string name;

        public int[] qualityLevels;
        public string[] qualityLevelName;

        public short graphicsOption = -1;
    }

    public GraphicsMenuPreset[] presets;
    public GraphicsMenuOption[] graphicsOptions;
    private FinalMenuScrollerGraphicsOption[] graphicsMenuButtons;

    public GameObject resolutionScroller;
    public GameObject fullscreenScroller;

    public GameObject templateButton;
    /// <summary>
    /// Vertical step between rows: row i sits at the template's y plus i times this, so the default
    /// -50 stacks rows downward.
    /// </summary>
    public float yOffset = -50f;
    public RectTransform scrollContent;

    public GameObject applyButton;
    public GameObject cancelButton;

    public FinalMenuScrollerButton presetScroller;
    /// <summary>
    /// Holds -1 before the first search; a value equal to presets.Length means CUSTOM.
    /// </summary>
    private int selectedPreset = -1;

    /// <summary>
    /// Counts scrollers whose value differs from the applied one; apply and cancel are shown only
    /// while it is above 0.
    /// </summary>
    private int numOptionsChanged = 0;

    private GameObject previouslySelectedObject;
    private float previousHorizontalInput;

    public bool hasSetup = false;

    protected override void OnEnable() {
        base.OnEnable();

        templateButton.SetActive(false);

        // Building runs once per instance; later enables only re-sync the preset scroller.
        if ( !hasSetup ) {
            int count = graphicsOptions.Length;
            graphicsMenuButtons = new FinalMenuScrollerGraphicsOption[count];

            Transform baseTransform = templateButton.transform;
            // Starts at 1 because slot 0, the resolution scroller, is wired after the loop. Slot 1
            // reuses the scene's fullscreen scroller and every later slot clones the template.
            for ( int i = 1; i < count; i++ ) {
                GraphicsMenuOption graphicsOption = graphicsOptions[i];
                GameObject newButton;
                if ( i > 1 ) {
                    // Create new button
                    newButton = Instantiate( templateButton );
                } else {
                    // Use fullscreen button created in inspector
                    newButton = fullscreenScroller;
                }
                newButton.SetActive( true );
                Transform newTransform = newButton.transform;
                newTransform.SetParent( baseTransform.parent );

                Vector3 newPosition = baseTransform.localPosition;
                newPosition.y += yOffset * i;
                newTransform.localPosition = newPosition;

                newTransform.localRotation = baseTransform.localRotation;
                newTransform.localScale = baseTransform.localScale;

                // Initialising ready for use
                FinalMenuScrollerGraphicsOption finalMenuButton = newButton.GetComponent<FinalMenuScrollerGraphicsOption>();
                // The fullscreen scroller only gets its menu and label here; its Init waits until
                // the resolution button is set up and linked.
                if ( i == 1 ) {
                    GraphicsMenuButtonFullscreen fs = (GraphicsMenuButtonFullscreen) finalMenuButton;
                    fs.graphicsOptionsMenu = this;
                    graphicsMenuButtons[i] = fs;
                    fs.Label = graphicsOption.name.ToUpper();
                } else {
                    graphicsMenuButtons[i] = finalMenuButton;
                    finalMenuButton.graphicsOptionsMenu = this;
                    finalMenuButton.graphicsMenuOption = graphicsOption;
                    finalMenuButton.Label = graphicsOption.name.ToUpper();
                    finalMenuButton.Init();
                }
            }

            Vector2 scrollSize = scrollContent.GetComponent<RectTransform>().sizeDelta;
            // Content height is one row of |yOffset| per option plus 20; for example, 8 options at
            // -50 give 420.
            scrollSize.y = count * Mathf.Abs( yOffset ) + 20f;
            scrollContent.GetComponent<RectTransform>().sizeDelta = scrollSize;


            GraphicsMenuButtonResolution resolutionButton = resolutionScroller.GetComponent<GraphicsMenuButtonResolution>();
            // The two buttons reference each other: the resolution button reads fullscreen's index
            // when applying, and fullscreen hands applying back to it.
            resolutionButton.fullscreenButton = (GraphicsMenuButtonFullscreen) graphicsMenuButtons[1];
            graphicsMenuButtons[0] = resolutionButton;
            resolutionButton.graphicsOptionsMenu = this;
            resolutionButton.doTranslation = false;
            resolutionButton.Label = graphicsOptions[0].name.ToUpper();
            resolutionButton.Init();

            ((GraphicsMenuButtonFullscreen)graphicsMenuButtons[1]).resolutionButton = resolutionButton;

            graphicsMenuButtons[1].Init();

            hasSetup = true;
          
        }
        // Runs on every enable, so the preset scroller reflects settings changed while the page
        // was hidden.
        FindPresetForCurrentSettings();

        applyButton.SetActive( numOptionsChanged > 0 );
        cancelButton.SetActive( numOptionsChanged > 0 );
    }

    void OnDisable() {
        // Re-runs Init on each scroller. For resolution and fullscreen this re-reads the screen,
        // dropping unapplied choices before the page is next shown.
        for ( int i = 0; i < graphicsMenuButtons.Length; i++ ) {
            graphicsMenuButtons[i].Init();
        }
    }

    void Update() {
        // So the scroller always keeps it's selected status
        GameObject currentSelectedObject = InputSystem.SelectedUIObject();
        // When nothing is selected, the last selected object is restored. When the selection is
        // inactive, it moves to the apply button if shown, otherwise to templateButton.
        if ( currentSelectedObject == null || !currentSelectedObject.activeSelf) {
            if ( currentSelectedObject && !currentSelectedObject.activeSelf ) {
                if ( !applyButton.activeSelf ) {
                    InputSystem.SelectUIObject( templateButton );
                    previouslySelectedObject = templateButton;
                } else {
                    InputSystem.SelectUIObject( applyButton );
                    previouslySelectedObject = applyButton;
                }
            } else {
                InputSystem.SelectUIObject( previouslySelectedObject );
            }
        } else {
            previouslySelectedObject = currentSelectedObject;
        }

        // Polled input: button 28 runs ApplyChanges and button 17 runs CancelChanges.
        if ( InputSystem.GetButtonDown( 28 ) ) {
            ApplyChanges();
        } else if ( InputSystem.GetButtonDown( 17 ) ) {
            CancelChanges();
        }

        // Any preset scroller index that differs from selectedPreset is applied. The CUSTOM index
        // changes no scrollers, because ApplyPreset skips indices at or past presets.Length.
        if ( presetScroller.Index != selectedPreset ) {
            selectedPreset = presetScroller.Index;
            ApplyPreset();
        }
    }

    public void ChangeMade() {
        FindPresetForCurrentSettings();
    }

    public void OptionChanged() {
        // Calls must pair up per scroller: the buttons appear on the step from 0 to 1 and hide on
        // the step from 1 to 0.
        if ( numOptionsChanged == 0 ) {
            applyButton.SetActive(true);
            cancelButton.SetActive(true);
        }
        numOptionsChanged++;
    }

    public void OptionUnchanged() {
        numOptionsChanged--;
        if ( numOptionsChanged == 0 ) {
            applyButton.SetActive(false);
            cancelButton.SetActive(false);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ApplyChanges() {
        // The counter is reset because every scroller is about to commit. The resolution and
        // fullscreen commits share one display change per frame through ChangedOnFrame.
        numOptionsChanged = 0;

        applyButton.SetActive(false);
        cancelButton.SetActive(false);

        int count = graphicsOptions.Length;
        for ( int i = 0; i < count; i++ ) {
            graphicsMenuButtons[i].ChangesApplied();
        }

        FindPresetForCurrentSettings();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void CancelChanges() {
        numOptionsChanged =0;

        applyButton.SetActive(false);
        cancelButton.SetActive(false);

        int count = graphicsOptions.Length;
        for (int i=0; i<count; i++ ) {
            graphicsMenuButtons[i].ChangesCancelled();
        }

        FindPresetForCurrentSettings();
    }

    /// <summary>
    /// Picks the first preset whose non-negative levels all equal the scrollers' current indices; a
    /// preset whose length differs from graphicsOptions is logged and skipped. For example,
    /// {-1,1,2} matches any resolution with fullscreen at 1 and option 2 at 2.
    /// </summary>
    public void FindPresetForCurrentSettings() {
        int lastSelectedPreset = selectedPreset;
        selectedPreset = -1;

        int optionCount = graphicsOptions.Length;
        int presetCount = presets.Length;
        for ( int i=0; i<presetCount; i++ ) {
            if ( optionCount != presets[i].optionQualities.Length ) {
                Debug.LogError( "Preset has incorrect number of options. " + presets[i].name);
            } else {
                int j;
                for ( j=0; j<optionCount; j++ ) {
                    
                    // Ignore options that don't have a quality set for this preset
                    if ( presets[i].optionQualities[j] < 0 ) {
                        continue;
                    }
                    if ( presets[i].optionQualities[j] == graphicsMenuButtons[j].graphicsOptionsIndex ) {
                        continue;
                    } else {
                        break;
                    }
                }
                // j reaches optionCount only when no option broke out of the inner loop.
                if ( j >= optionCount ) {
                    selectedPreset = i;
                    break;
                }
            }
        }

        if ( selectedPreset < 0 ) {
            // With no match the labels gain CUSTOM at index presets.Length and the scroller moves
            // there.
            selectedPreset = presetCount; // Custom is always the last value
            string[] presetNames = new string[presets.Length + 1];
            for ( int i=0; i<presets.Length; i++ ) {
                presetNames[i] = presets[i].name;
            }
            presetNames[presets.Length] = CUSTOM;
            presetScroller.Labels = presetNames;
            presetScroller.Index = selectedPreset;
        } else {
            // With a match the CUSTOM label is dropped, so that entry disappears from the
            // scroller.
            string[] presetNames = new string[presets.Length];
            for ( int i=0; i<presets.Length; i++ ) {
                presetNames[i] = presets[i].name;
            }
            presetScroller.Labels = presetNames;
            // Make sure everything is set to the preset
            if ( lastSelectedPreset != selectedPreset ) {
                ApplyPreset();
            }
        }

    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ApplyPreset() {
        int presetCount = presets.Length;
        int optionCount = graphicsOptions.Length;

        presetScroller.Index = selectedPreset;

        if ( selectedPreset < presetCount ) {
            for ( int i=0; i<optionCount; i++ ) {
                
                // Ignore options that don't have a quality set for this preset
                if ( presets[selectedPreset].optionQualities[i] >= 0 ) {
                    graphicsMenuButtons[i].SetOption(presets[selectedPreset].optionQualities[i]);   
                }
            }
        }
    }

    private static string GetPrefix() {
        return LocalisationManager.Translate(PRESETPREFIX) + PRESETPREFIXCOLON;
    }
}

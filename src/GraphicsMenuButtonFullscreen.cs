/*
 * Presents fullscreen as a two-entry graphics option, 0 for windowed and 1 for fullscreen, seeded
 * from Screen.fullScreen. It never changes the display itself. On apply it hands off to the linked
 * resolution button, which sends size and fullscreen together in one GraphicsManager.SetResolution
 * call.
 */
using UnityEngine;

public class GraphicsMenuButtonFullscreen : FinalMenuScrollerGraphicsOption {

    public GraphicsMenuButtonResolution resolutionButton;

    public override void Init() {

        this.graphicsOptionsIndex = Screen.fullScreen ? 1 : 0;
        // Starting the applied index equal to the current one means nothing counts as changed
        // until the user scrolls.
        this.appliedGraphicsOptionsIndex = this.graphicsOptionsIndex;
        this.graphicsMenuOption = new GraphicsOptionsMenu.GraphicsMenuOption();

        graphicsMenuOption.qualityLevels = new int[2];
        graphicsMenuOption.qualityLevels[0] = 0;
        graphicsMenuOption.qualityLevels[1] = 1;

        graphicsMenuOption.qualityLevelName = new string[2];
        graphicsMenuOption.qualityLevelName[0] = "WINDOW";
        graphicsMenuOption.qualityLevelName[1] = "FULLSCREEN";

        this.Labels = new string[] { "WINDOW", "FULLSCREEN" };

        this.SetToIndex(this.graphicsOptionsIndex, true);
    }

    public override void ChangesApplied() {
        optionChanged = false;
        if ( appliedGraphicsOptionsIndex != graphicsOptionsIndex ) {
            resolutionButton.ApplyResolutionAndFullscreen();
        }

        appliedGraphicsOptionsIndex = graphicsOptionsIndex;
    }

}

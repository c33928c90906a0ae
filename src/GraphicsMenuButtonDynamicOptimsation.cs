/*
 * Binds a two-position scroller to the dynamic optimiser setting, where index 1 means on and 0
 * means off. The index is synced from GraphicsManager on enable and every frame. The scroller's
 * index-changed callback writes the choice back and clears the first-time flag.
 */
using UnityEngine;

public class GraphicsMenuButtonDynamicOptimsation : OptionsMenuToggleButton {

    private FinalMenuScrollerButton scroller;

    private void OnEnable() {
        scroller = GetComponent<FinalMenuScrollerButton>();

        scroller.Index = GraphicsManager.UseDynamicOptimiser ? 1 : 0;
        scroller.indexChangedCallback = ButtonPressed;
    }

    private void Update() {
        if ( scroller.Index != (GraphicsManager.UseDynamicOptimiser ? 1 : 0)) {
            scroller.Index = GraphicsManager.UseDynamicOptimiser ? 1 : 0;
        }
    }


    [Beebyte.Obfuscator.SkipRenameAttribute]
    public override void ButtonPressed() {
        GraphicsManager.SetDynamicOptimisation( scroller.Index == 1 );
        GraphicsManager.SetDynamicOptimisationFirstTime(false);
        // The setting is re-read after writing it, so the scroller shows what GraphicsManager
        // actually kept.
        scroller.Index = GraphicsManager.UseDynamicOptimiser ? 1 : 0;

        if ( GraphicsManager.UseDynamicOptimiser ) {
            DynamicOptimiser.OptimisationLevel = 0;
        }
    }
}

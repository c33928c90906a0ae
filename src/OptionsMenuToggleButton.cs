/*
 * Base class for tick-box option buttons: subclasses override ButtonPressed to flip a setting and
 * show it through tickImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuToggleButton : MonoBehaviour {
    public Image tickImage;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public virtual void ButtonPressed() {
    }
}

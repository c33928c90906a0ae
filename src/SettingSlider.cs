/*
 * Binds a slider to a named float setting: it loads the stored value on enable, saves it on every
 * change, and can append the value to a translated header.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class SettingSlider : MonoBehaviour
{
    private const string FloatStringFormat = "#.##";
    private const string SuffixTextFormat = " ({0})";
    public string settingName;
    public Slider slider;
    public bool suffixValue;
    public string defaultText;
    public Text headerText;

    private void OnEnable()
    {
        this.slider.value = SettingsManager.GetFloat(this.settingName);
        if (this.suffixValue)
        {
            this.SetSuffixText();
        }
    }
    [SkipRename]
    public void SliderChanged()
    {
        SettingsManager.SaveSetting(this.settingName, this.slider.value);
        if (this.suffixValue)
        {
            this.SetSuffixText();
        }
    }

    public void SetSuffixText()
    {
        // The "#.##" format keeps up to two decimals and drops a leading zero, e.g. 1.256 shows as
        // "1.26" and 0.5 as ".5".
        this.headerText.text = LocalisationManager.Translate(this.defaultText) + string.Format(" ({0})", this.slider.value.ToString("#.##"));
    }
}

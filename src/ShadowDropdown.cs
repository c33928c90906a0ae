/*
 * Presents three shadow choices and stores the picked index as the quality for graphics option 55.
 * On enable it reads that value back to select the current choice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShadowDropdown : MonoBehaviour
{
    public Dropdown shadowDropdown;

    private void OnEnable()
    {
        // The option order must match the stored quality values: index 0 is soft, 1 is hard and 2
        // is none.
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(3);
        options.Add(new Dropdown.OptionData("SOFT SHADOWS"));
        options.Add(new Dropdown.OptionData("HARD SHADOWS"));
        options.Add(new Dropdown.OptionData("NO SHADOWS"));
        this.shadowDropdown.options = options;
        this.shadowDropdown.value = GraphicsManager.GetGraphicsOptionQuality(55);
    }

    public void SetShadowQuality()
    {
        int value = this.shadowDropdown.value;
        GraphicsManager.SetGraphicsOptionQuality(55, value);
        DropdownFixer fixer = base.GetComponent<DropdownFixer>();
        if (fixer)
        {
            fixer.Hide();
        }
    }
}

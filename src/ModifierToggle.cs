/*
 * Binds a UI Toggle to one LevelModifiers modifier. It reads the modifier's state on enable and
 * writes it back on every change. Turning it on clears the toggles listed in disableWhenEnabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModifierToggle : MonoBehaviour
{
	public LevelModifiers.Modifier modifier;
	public ModifierToggle[] disableWhenEnabled;
	
	void OnEnable ()
	{
		// With no modifier set, the modifier is looked up from the GameObject name with the
		// "Toggle-" prefix removed.
		if (modifier == LevelModifiers.Modifier.None)
		{
			modifier = LevelModifiers.FindModifierFromString (name.Replace ("Toggle-", string.Empty));
		}

		GetComponent<Toggle>().isOn = LevelModifiers.IsModifierSet (modifier);
		GetComponent<Toggle>().onValueChanged.AddListener (ToggleModifier);
	}

	public void ToggleModifier (bool isChecked)
	{
		if (isChecked)
		{
			for (int a = 0; a < disableWhenEnabled.Length; a++)
			{
				// Each listed toggle is unchecked, and its modifier is cleared explicitly through
				// its own ToggleModifier.
				disableWhenEnabled[a].GetComponent <Toggle >().isOn = false;
				disableWhenEnabled[a].ToggleModifier (false);
			}
		}
		
		// Writes the toggle's current isOn, not the isChecked argument.
		LevelModifiers.SetModifier (modifier, GetComponent<Toggle>().isOn);
	}
}

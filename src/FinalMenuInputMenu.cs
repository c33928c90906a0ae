/*
 * Opens the input remapping screen through ControlMapperHelper.
 */
using UnityEngine;
using Beebyte.Obfuscator;

public class FinalMenuInputMenu : MonoBehaviour
{
	[SkipRename]
	public void InputRemapper()
	{
		ControlMapperHelper.ShowControlMapper();
	}
}

/*
 * Hide destroys the game object of every Canvas on the Dropdown's object or its active children,
 * and does nothing if no Dropdown was found on enable. HideAllDropdowns calls Hide on each
 * DropdownFixer below a given transform.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class DropdownFixer : MonoBehaviour
{
	private Dropdown dropdown;

	private void OnEnable()
	{
		dropdown = GetComponent<Dropdown>();
	}

	public void Hide()
	{
		if( dropdown )
		{
			Canvas[] canvases = dropdown.GetComponentsInChildren<Canvas>();
			for( int i = 0; i < canvases.Length; ++i )
				if( canvases[ i ] )
					Destroy( canvases[ i ].gameObject );
		}
	}

	public static void HideAllDropdowns( Transform parentTransform )
	{
		var dropdownFixers = parentTransform.GetComponentsInChildren<DropdownFixer>();
		for( int i = 0; i < dropdownFixers.Length; ++i )
			if( dropdownFixers[ i ] )
				dropdownFixers[ i ].Hide();
	}

}

using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuElement : MonoBehaviour
{
	// Used to determine how many lines this element takes up. Obviously separate from the RectTransform::sizeDelta.
	public float height;

	// Returns the height of this element
	public virtual float Place( float xPosition, float yPosition, float desiredWidth, out float width )
	{
		// The base element places nothing and reports zero width and zero vertical expansion.
		// Subclasses override this.
		float verticalExpansion = 0f;
		width = 0f;

		return verticalExpansion;
	}
}

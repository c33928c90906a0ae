/*
 * Shows the child play button only while the thumbnail's JALVIRIOButton is highlighted, checked
 * each LateUpdate, and forwards Play to the MenuElementUGCLevel above it.
 */
using UnityEngine;
using UnityEngine.UI;
using FullSerializer;
using UnityEngine.EventSystems;

public class MenuElementUGCThumbnail : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
	public GameObject playButton;
	private JALVIRIOButton jalvirioButton;

	void Awake()
	{
		if (playButton)
		{
			// Hidden from the start so it doesn't show before the first LateUpdate.
			playButton.SetActive(false);
		}
		jalvirioButton = GetComponent<JALVIRIOButton>();
	}
	
	void LateUpdate()
	{
		if (playButton) {
			playButton.SetActive (jalvirioButton.IsHighlighted ());
		}
	}

	/// <summary>
	/// Hover is read from the button in LateUpdate, so these handlers do nothing.
	/// </summary>
	public void OnPointerEnter (PointerEventData eventData)
	{
	}

	public void OnPointerExit (PointerEventData eventData)
	{
	}

	[Beebyte.Obfuscator.SkipRename]
	public void Play()
	{
		GetComponentInParent<MenuElementUGCLevel>().Play();
	}
}

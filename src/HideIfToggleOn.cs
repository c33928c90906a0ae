/*
 * Mirrors a Toggle in LateUpdate. When the toggle is on, this Image goes transparent if
 * doImageHide is set, scaleIfOn is applied, showImageIfOn is enabled and hideImageIfOn is
 * disabled. When it is off, the colour and both images are reversed.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideIfToggleOn : MonoBehaviour
{
	private Color normalColour;
	private Color alphaColour;
	private Toggle toggle;

	private Image image;
	public bool doImageHide = true;
	public Image showImageIfOn; 
	public Image hideImageIfOn;

	public Vector3 scaleIfOn = new Vector3(1f, 1f, 1f);

	void OnEnable()
	{
		toggle = GetComponent<Toggle>();
		image = GetComponent<Image>();
		if(image)
		{
			// The colour is captured once on enable and restored whenever the toggle is off, so
			// doImageHide needs an Image here.
			normalColour = image.color;
			alphaColour = image.color;
			alphaColour.a = 0f;
		}
	}

	void LateUpdate()
	{
		if(toggle.isOn)
		{
			if(doImageHide)
			{
				image.color = alphaColour;
			}
			transform.localScale = scaleIfOn;

			if(showImageIfOn) { showImageIfOn.enabled = true; }
			if(hideImageIfOn) { hideImageIfOn.enabled = false; }
		}
		else
		{
			if(doImageHide)
			{
				image.color = normalColour;
			}

			if(showImageIfOn) { showImageIfOn.enabled = false; }
			if(hideImageIfOn) { hideImageIfOn.enabled = true; }
		}
	}
}

/*
 * Fades its CanvasGroup in or out to follow GamepadBackButton.AllowBackButton. After each frame
 * renders, it triggers that flag's per-frame reset.
 */
using UnityEngine;
using System.Collections;

public class GamepadBackButtonElement : MonoBehaviour
{
	private CanvasGroup canvasGroup;
	
	void OnEnable()
	{
		canvasGroup = GetComponent<CanvasGroup>();
	}
	
	IEnumerator Start()
	{
		WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
		
		while(enabled)
		{
			yield return wfeof;
			
			GamepadBackButton.Update();
		}
	}
	
	void LateUpdate()
	{
		// Alpha changes only when it is exactly 0 or 1, so values in between are left alone.
		if(GamepadBackButton.AllowBackButton && canvasGroup.alpha == 0f)
		{
			canvasGroup.alpha = 1f;
		}
		else if(!GamepadBackButton.AllowBackButton && canvasGroup.alpha == 1f)
		{
			canvasGroup.alpha = 0f;
		}
	}
}

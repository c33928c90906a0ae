/*
 * Acts as the hub of the final menu and keeps a static menu clock. Enabling it publishes the
 * instance, resets the clock, flags GameManager as in a menu and caps the frame rate at 60;
 * destroying it lifts the cap. Buttons register through AddFinalMenuButton. Each frame Update
 * advances the clock and reselects a UI element when nothing is selected or a recheck is
 * requested. The static sound helpers stay silent until the clock passes 0.2 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinalMenu : MonoBehaviour
{
	private List<FinalMenuButton> finalMenuButtons = new List<FinalMenuButton>();
	public Image pttrLogo;
	private float fadeLogoSpeed = 8f;
	public static FinalMenu Instance;
	/// <summary>
	/// Static so the static sound helpers can read it. OnEnable resets it, so opening the menu
	/// mutes select, back and rollover sounds for the first 0.2 seconds.
	/// </summary>
	private static float MenuTime = 0f; 
	public const string SoundSelect = "FinalMenu_Select";
	public const string SoundBack = "FinalMenu_Back";
	public const string SoundRollover = "FinalMenu_Rollover";

    private void OnEnable()
	{
		FinalMenu.Instance = this;
		FinalMenu.MenuTime = 0f;
		GameManager.InMenu = true;
        Application.targetFrameRate = 60;
    }

    private void OnDestroy()
    {
        // -1 returns Unity to its platform default frame rate.
        Application.targetFrameRate = -1;
    }

    private void Update()
    {
		FinalMenu.MenuTime += Time.deltaTime;
		if (InputSystem.SelectedUIObject() == null || FinalMenuSelectElement.RequireCheck)
		{
			FinalMenuSelectElement.SelectElement();
		}
	}
	
	public void AddFinalMenuButton(FinalMenuButton finalMenuButton)
	{
		if (!this.finalMenuButtons.Contains(finalMenuButton))
		{
			this.finalMenuButtons.Add(finalMenuButton);
		}
	}
	
	/// <summary>
	/// Clears the Selected flag of every registered button before setting the one passed in, so
	/// passing null deselects them all.
	/// </summary>
	public void SelectFinalMenuButton(FinalMenuButton finalMenuButton)
	{
		for (int i = 0; i < this.finalMenuButtons.Count; i++)
		{
			this.finalMenuButtons[i].Selected = false;
		}
		if (finalMenuButton)
		{
			finalMenuButton.Selected = true;
		}
	}
	
	public static void SelectSound()
	{
		if (FinalMenu.MenuTime > 0.2f)
		{
			JALVIRIOSoundManager.PlayOneShot2D(FinalMenu.SoundSelect, JALVIRIOSoundManager.SoundType.Notification);
		}
	}
	
	public static void BackSound()
	{
		if (FinalMenu.MenuTime > 0.2f)
		{
			JALVIRIOSoundManager.PlayOneShot2D(FinalMenu.SoundBack, JALVIRIOSoundManager.SoundType.Notification);
		}
	}
	
	public static void RolloverSound()
	{
		if (FinalMenu.MenuTime > 0.2f)
		{
			JALVIRIOSoundManager.PlayOneShot2D(FinalMenu.SoundRollover, JALVIRIOSoundManager.SoundType.Notification);
		}
	}
}

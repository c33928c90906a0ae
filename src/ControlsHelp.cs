/*
 * Builds two on-screen lists of control prompts and keeps them current during play. The first list
 * covers kick, drop or pick-up, throw, power once the player has 20 power, and a swing reminder.
 * Update rebuilds it only when a value cached in a private field differs from the live game state.
 * The second list shows movement and combat inputs: fully while paused or for the first 8 seconds
 * of level time, then fading out. Both lists hide whenever the static ShowControlsHelp flag is
 * off, and SetHelpVisibility also saves that flag as a setting.
 */
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ControlsHelp : MonoBehaviour
{
	public const string ControlsHelpSetting = "ControlsHelp";
	public enum ShowControlsHelpSetting { Off, On }

	public Text controlText;
	public Text controlText2;
	private const string TextSwingDumbass = "HOLD ATTACK BUTTON TO SWING WEAPON";
	private const string TextThrow = " - THROW (HOLD TO CHARGE)";
	private const string TextDrop = " - DROP WEAPON";
	private const string TextPickUp = " - PICK UP WEAPON";
	private const string TextPressButton = " - PRESS BUTTON";
	private const string TextPower = " - USE POWER";
	private const string TextKick = " - KICK";
	private const string TextThrust = " (TAP) - THRUST";
	private const string TextSwing = " (HOLD) -  SWING";
	private const string TextBlock = " -  BLOCK";
	private const string TextJump = " -   JUMP";
	private const string TextCrouch = " - CROUCH";
	private const string TextRun = " -    RUN";
	private const string NewLine = "\n";
	private const string DPad = "DPAD";
	public static bool ShowControlsHelp = false;
	/// <summary>
	/// Seconds without a swing after which the swing reminder returns, even once two swings have
	/// been made.
	/// </summary>
	private const float ShowDumbassTextAfterNoSwingTime = 40f;
	/// <summary>
	/// Last values used to build controlText; Update compares the live values with these and
	/// rebuilds only on a difference.
	/// </summary>
	private bool powerAvailable;
	private bool playerHasWeapon;
	private bool wasPaused;
	private bool wasControllerFocused;
	private bool wasButtonHighlighted;
	/// <summary>
	/// Unscaled seconds driving the second text's fade; it is held at zero while paused and for the
	/// first 8 seconds of level time, so the text fades over 1.5 s after either ends.
	/// </summary>
	private float timeSincePaused;
	private bool showingSwingHelp;
	private Color colour = new Color( 1f, 1f, 1f, 1f );

	private const float Text2StartShowTime = 8f;
	private const float Text2FadeTime = 1.5f;
	private const float Text2FadeTimeRecip = 1f / Text2FadeTime;

	private void OnEnable()
	{
		controlText.enabled = ShowControlsHelp;
		controlText2.enabled = false;
		SetControlsText();
		SetControlsText2();
	}

	private IEnumerator Start()
	{
		// Waits at least 10 frames, and longer while paused, then rebuilds both texts; it then
		// does the same again after at least 50 more frames.
		for( int i = 0; i < 10 || GameManager.Paused; ++i )
			yield return null;

		// Set again to make sure it appears
		SetControlsText();
		SetControlsText2();

		for( int i = 0; i < 50 || GameManager.Paused; ++i )
			yield return null;

		SetControlsText();
		SetControlsText2();
	}

	public static void SetHelpVisibility( bool show )
	{
		ShowControlsHelp = show;
		SettingsManager.SaveSetting( ControlsHelpSetting, ShowControlsHelp ? 1 : 0 );
	}

	private void Update()
	{
		// While paused the fade timer is reset and wasPaused is set, so the first unpaused frame
		// rebuilds both texts and the second text starts its fade from full opacity.
		if( GameManager.Paused )
		{
			timeSincePaused = 0f;
			wasPaused = true;

			if( !ShowControlsHelp )
			{
				if( controlText.enabled )
					controlText.enabled = false;

				if( controlText2.enabled )
					controlText2.enabled = false;
			}
			else
			{
				if( !controlText.enabled )
					controlText.enabled = true;

				if( !controlText2.enabled )
					controlText2.enabled = true;

				colour.a = 1f;
				controlText2.color = colour;
			}
		}
		else
		{
			// Update the stuff now in case it changed when we were paused
			if( ShowControlsHelp != controlText.enabled ) controlText.enabled = ShowControlsHelp;

			if( ShowControlsHelp )
			{
				bool hasWeapon = EntityManager.MainPlayer.HasWeapon();
				// Power counts as available from 20 upward; this local hides the field of the same
				// name, which is written below when it changes.
				bool powerAvailable = EntityManager.MainPlayer.power >= 20f;

				// A change in weapon, power availability or button highlight rebuilds only the
				// first text, since the second text uses none of them.
				if( powerAvailable != this.powerAvailable || hasWeapon != playerHasWeapon || wasButtonHighlighted != ( EntityManager.HighlightedButton != null ) )
				{
					// It's changed significantly, redo the text
					playerHasWeapon = hasWeapon;
					wasButtonHighlighted = EntityManager.HighlightedButton != null;
					this.powerAvailable = powerAvailable;
					SetControlsText();
				}
				else if( wasPaused || wasControllerFocused != InputSystem.ControllerFocused )
				{
					// We've been paused, make sure text is up-to-date just in case it changed
					SetControlsText();
					// After a pause, or a switch in controller focus, both texts are rebuilt
					// because the input names they show may differ.
					SetControlsText2();
				}
				else if( ( !showingSwingHelp && ( WeaponAttack.timesSwung < 2 || WeaponAttack.timeSinceSwing > ShowDumbassTextAfterNoSwingTime ) ) ||
						 ( showingSwingHelp && WeaponAttack.timesSwung >= 2 && WeaponAttack.timeSinceSwing < ShowDumbassTextAfterNoSwingTime ) )
				{
					// Rebuilds only when the reminder's condition flips: fewer than two swings, or
					// more than 40 s since the last swing, adds it, and it is removed once neither
					// holds.
					SetControlsText();
				}
			}

			wasPaused = false;

			if( ShowControlsHelp )
			{
				if( GameManager.LevelTime < Text2StartShowTime )
				{
					if( !controlText2.enabled )
						controlText2.enabled = true;

					colour.a = 1f;
					controlText2.color = colour;

					timeSincePaused = 0f;
				}
				else
				{
					timeSincePaused += Time.unscaledDeltaTime;

					if( timeSincePaused < Text2FadeTime )
					{
						if( !controlText2.enabled )
							controlText2.enabled = true;

						// Quadratic fade over 1.5 s: at 0.75 s lerp is 0.5 and alpha is 0.25; from
						// 1.5 s on the text is disabled.
						float lerp = 1f - timeSincePaused * Text2FadeTimeRecip;
						colour.a = lerp * lerp;
						controlText2.color = colour;
					}
					else if( controlText2.enabled )
						controlText2.enabled = false;
				}
			}
			else if( controlText2.enabled )
				controlText2.enabled = false;
		}
	}

	/// <summary>
	/// Reads the cached playerHasWeapon and powerAvailable fields, not the player, so callers set
	/// them first; it also records controller focus and whether the swing reminder was added.
	/// </summary>
	private void SetControlsText()
	{
		wasControllerFocused = InputSystem.ControllerFocused;

		var stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append( InputSystem.GetInputName( 6 ).ToUpper() );
		stringBuilder.Append( TextKick );
		stringBuilder.Append( NewLine );

		if( playerHasWeapon )
		{
			stringBuilder.Append( InputSystem.GetInputName( 4 ).ToUpper() );
			stringBuilder.Append( TextDrop );
			stringBuilder.Append( NewLine );

			stringBuilder.Append( InputSystem.GetInputName( 5 ).ToUpper() );
			stringBuilder.Append( TextThrow );
		}
		else
		{
			stringBuilder.Append( InputSystem.GetInputName( 3 ).ToUpper() );

			// Without a weapon, this input is labelled as pressing a button when one is
			// highlighted, otherwise as picking up a weapon.
			if( EntityManager.HighlightedButton )
				stringBuilder.Append( TextPressButton );
			else
				stringBuilder.Append( TextPickUp );
		}


		if( powerAvailable )
		{
			stringBuilder.Append( NewLine );
			if( !wasControllerFocused )
				stringBuilder.Append( InputSystem.GetInputName( 18 ).ToUpper() );
			else
				stringBuilder.Append( DPad );
			stringBuilder.Append( TextPower );
		}

		if( WeaponAttack.timesSwung < 2 || WeaponAttack.timeSinceSwing > ShowDumbassTextAfterNoSwingTime )
		{
			showingSwingHelp = true;
			stringBuilder.Append( NewLine );
			stringBuilder.Append( TextSwingDumbass );
		}
		else
			showingSwingHelp = false;


		controlText.text = stringBuilder.ToString();
	}

	private void SetControlsText2()
	{
		wasControllerFocused = InputSystem.ControllerFocused;

		var stringBuilder = new System.Text.StringBuilder();

		string attackPrompt = InputSystem.GetInputName( 2 ).ToUpper();

		stringBuilder.Append( attackPrompt );
		stringBuilder.Append( TextThrust );
		stringBuilder.Append( NewLine );

		stringBuilder.Append( attackPrompt );
		stringBuilder.Append( TextSwing );
		stringBuilder.Append( NewLine );

		stringBuilder.Append( InputSystem.GetInputName( 7 ).ToUpper() );
		stringBuilder.Append( TextBlock );
		stringBuilder.Append( NewLine );

		stringBuilder.Append( InputSystem.GetInputName( 11 ).ToUpper() );
		stringBuilder.Append( TextJump );
		stringBuilder.Append( NewLine );

		stringBuilder.Append( InputSystem.GetInputName( 23 ).ToUpper() );
		stringBuilder.Append( TextCrouch );
		stringBuilder.Append( NewLine );

		stringBuilder.Append( InputSystem.GetInputName( 10 ).ToUpper() );
		stringBuilder.Append( TextRun );

		controlText2.text = stringBuilder.ToString();
	}
}

/*
 * Switches a Button's sprite states and an Image's sprite or colour between the scenario and arena
 * looks whenever BaseMenu.CurrentMenuGameMode changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetSpriteStateForGameMode : MonoBehaviour
{
	public Button button;
	public Image image;
	/// <summary>
	/// Starts at 0, so a mode of 0 at startup triggers nothing, and the serialized look stays until
	/// the mode changes.
	/// </summary>
	private int gameMode;

	[Header("Scenarios")]
	public SpriteState scenarioSpriteState;

	[Header("Arena")]
	public SpriteState arenaSpriteState;
	
	public Sprite scenarioSprite;
	public Sprite arenaSprite;

	public bool colourOnly = false;

	public Color scenarioImageColour;
	public Color arenaImageColour;

	private void OnValidate()
	{
		// Runs in the editor and overwrites both references with components from this same object.
		button = GetComponent<Button>();
		image = GetComponent<Image>();
	}

	private void Update()
	{
		if(gameMode != BaseMenu.CurrentMenuGameMode)
		{
			gameMode = BaseMenu.CurrentMenuGameMode;
			// Mode 0 selects the scenario look and mode 1 the arena look; other modes are recorded
			// but change nothing.
			if(gameMode == 0)
			{
				if(button)
				{
					button.spriteState = scenarioSpriteState;
				}
				if(image)
				{
					// With colourOnly set, only the Image colour changes and the sprite stays.
					if(!colourOnly)
						image.sprite = scenarioSprite;
					else
						image.color = scenarioImageColour;
				}
			}
			else if(gameMode == 1)
			{
				if(button)
				{
					button.spriteState = arenaSpriteState;
				}
				if(image)
				{
					if(!colourOnly)
						image.sprite = arenaSprite;
					else
						image.color = arenaImageColour;
				}
			}
		}
	}
}

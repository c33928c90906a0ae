/*
 * A left/right selector for one graphics option. It keeps a pending index into the option's
 * quality levels and the index last applied, tints its label cyan while the two differ, and tells
 * the owning GraphicsOptionsMenu about the first change and about the return to unchanged. Init
 * finds the current quality through GraphicsManager. The step methods move the pending index and
 * then call SetGraphicsOption, which updates the menu, the label and the arrows. ChangesApplied
 * writes the pending quality to GraphicsManager, and ChangesCancelled restores the applied index.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsMenuButton : MonoBehaviour
{
    [System.NonSerialized]    
    public GraphicsOptionsMenu graphicsOptionsMenu;

	public Text buttonText;
	public Button buttonLeft;
	public Button buttonRight;

	public int graphicsOptionsIndex;
	/// <summary>
	/// Position in qualityLevels of the quality that GraphicsManager last applied; the pending
	/// graphicsOptionsIndex is compared against it to decide whether the option counts as changed.
	/// </summary>
	protected int appliedGraphicsOptionsIndex;

	[System.NonSerialized]
	public GraphicsOptionsMenu.GraphicsMenuOption graphicsMenuOption;

	protected static Color NormalTextColour = Color.white;
	protected static Color ChangedTextColour = Color.cyan;

	/// <summary>
	/// True while this button has reported a pending change, so OptionChanged and OptionUnchanged
	/// are each sent once per transition rather than on every step.
	/// </summary>
	protected bool optionChanged = false;

	public bool doTranslation = true;

	public virtual void Init()
	{
		if(graphicsMenuOption != null && graphicsMenuOption.graphicsOption >= 0)
		{
			int quality = GraphicsManager.GetGraphicsOptionQuality(graphicsMenuOption.graphicsOption);
			int numQualities = graphicsMenuOption.qualityLevels.Length;
			bool found = false;
			// Maps the stored quality value back to its position; with qualityLevels {0, 2, 4} and
			// a current quality of 2, both indices become 1.
			for(int index = 0; index < numQualities; index++)
			{
				if(graphicsMenuOption.qualityLevels[index] == quality)
				{
					appliedGraphicsOptionsIndex = index;
					graphicsOptionsIndex = appliedGraphicsOptionsIndex;
					buttonText.text = LocalisationManager.Translate(graphicsMenuOption.qualityLevelName[graphicsOptionsIndex]);
					found = true;
					break;
				}
			}
			// When no level matches, both indices and the label keep their previous values.
			if(!found)
			{
				Debug.LogError("GraphicsMenuButton.Init did not find quality");
			}
		}

		SetLeftRightButtonStates();
	}

	public virtual bool IsChanged()
	{
		if(appliedGraphicsOptionsIndex != graphicsOptionsIndex)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public virtual void IncrementOption()
	{
		graphicsOptionsIndex++;
		// Clamps at the last level instead of wrapping, unlike NextOption.
		if(graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length)
		{
			graphicsOptionsIndex = graphicsMenuOption.qualityLevels.Length - 1;
		}

		SetGraphicsOption();
	}

	[Beebyte.Obfuscator.SkipRename]
	public virtual void DecrementOption()
	{
		graphicsOptionsIndex--;
		if(graphicsOptionsIndex < 0)
		{
			graphicsOptionsIndex = 0;
		}
		
		SetGraphicsOption();
	}

	[Beebyte.Obfuscator.SkipRename]
	public virtual void NextOption()
	{
		graphicsOptionsIndex++;
		if(graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length)
		{
			// Wraps round; with three levels, index 2 steps to 0.
			graphicsOptionsIndex = 0;
		}
		
		SetGraphicsOption();
	}

	[Beebyte.Obfuscator.SkipRename]
	public virtual void SetOption(int index)
	{
		// The index is used directly to look up the label, so it must lie within qualityLevels;
		// passing true to SetGraphicsOption skips ChangeMade.
		graphicsOptionsIndex = index;
		SetGraphicsOption(true);
	}
	
	public virtual void SetGraphicsOption(bool ignoreChange = false)
	{
		// Moving away from the applied index reports a change once; moving back onto it withdraws
		// the report and restores the normal colour.
		if(appliedGraphicsOptionsIndex != graphicsOptionsIndex)
		{
			if(!optionChanged)
			{
				graphicsOptionsMenu.OptionChanged();
			}
			optionChanged = true;
			buttonText.color = ChangedTextColour;
		}
		else if(optionChanged)
		{
			graphicsOptionsMenu.OptionUnchanged();
			optionChanged = false;
			buttonText.color = NormalTextColour;
		}

		if(!ignoreChange)
		{
			graphicsOptionsMenu.ChangeMade();
		}
		if(doTranslation)
		{
			buttonText.text = LocalisationManager.Translate(graphicsMenuOption.qualityLevelName[graphicsOptionsIndex]);
		}
		else
		{
			buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];
		}

		SetLeftRightButtonStates();
	}

	/// <summary>
	/// Each arrow button needs a CanvasGroup, which is dimmed to 0.25 alpha at the matching end of
	/// the range; with no graphicsMenuOption the right arrow stays enabled.
	/// </summary>
	protected virtual void SetLeftRightButtonStates()
	{
		if(graphicsOptionsIndex <= 0)
		{
			buttonLeft.interactable = false;
			buttonLeft.GetComponent<CanvasGroup>().alpha = 0.25f;
		}
		else
		{
			buttonLeft.interactable = true;
			buttonLeft.GetComponent<CanvasGroup>().alpha = 1f;
		}

		if(graphicsMenuOption != null && graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length - 1)
		{
			buttonRight.interactable = false;
			buttonRight.GetComponent<CanvasGroup>().alpha = 0.25f;
		}
		else
		{
			buttonRight.interactable = true;
			buttonRight.GetComponent<CanvasGroup>().alpha = 1f;
		}
	}

	public virtual void ChangesApplied()
	{
		optionChanged = false;

		// GraphicsManager is only written when the pending index differs from the applied one, and
		// dynamic optimisation is switched off before the new quality is set.
		if(appliedGraphicsOptionsIndex != graphicsOptionsIndex && graphicsMenuOption != null)
		{
			GraphicsManager.SetDynamicOptimisation(false);
			GraphicsManager.SetGraphicsOptionQuality(graphicsMenuOption.graphicsOption, graphicsMenuOption.qualityLevels[graphicsOptionsIndex]);
		}

		appliedGraphicsOptionsIndex = graphicsOptionsIndex;
		
		buttonText.color = NormalTextColour;

		SetLeftRightButtonStates();
	}

	public virtual void ChangesCancelled()
	{
		graphicsOptionsIndex = appliedGraphicsOptionsIndex;
		optionChanged = false;

		buttonText.color = NormalTextColour;
		if(graphicsMenuOption != null)
		{
			buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];
		}

		SetLeftRightButtonStates();
	}
}

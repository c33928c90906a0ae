/*
 * A menu row that steps through a list of labels using left and right arrows, a click, or
 * horizontal input, and tracks a graphics quality choice that stays pending until it is applied or
 * cancelled. Setup registers ButtonClicked on the attached JALVIRIOButton and shows the current
 * index. LateUpdate merges button highlight with arrow hover, reads horizontal input while
 * highlighted, and fades the row and arrow highlights. Every index change goes through SetToIndex,
 * which clamps or wraps the index, updates both texts and the arrows, and calls SetGraphicsOption
 * when the index moved. SetGraphicsOption tells the owning GraphicsOptionsMenu whether this row
 * differs from the applied value, and ChangesApplied or ChangesCancelled commit or roll back, so
 * graphicsOptionsMenu must be set before the index changes at runtime.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FinalMenuScrollerGraphicsOption : FinalMenuElement, IPointerExitHandler, IPointerEnterHandler
{
	public CanvasGroup canvasGroup;

	public string label;

	/// <summary>
	/// Seconds between repeated steps while the stick is held; a fresh push past the 0.25 dead zone
	/// steps at once without waiting.
	/// </summary>
	const float MinTimeBetweenButtonSelectChanges = 0.5f;
	public string[] labels;
	
	public int index;
	
	public Text textHeaderLabel;	// Optional
	public Text text1;
	public Text text2;
	
	public CanvasGroup rightButtonOff;
	public CanvasGroup rightButtonOn;
	
	public CanvasGroup leftButtonOff;
	public CanvasGroup leftButtonOn;
	
	public bool allowWrap;
	
	public delegate void ButtonClickedCallback();
	public ButtonClickedCallback clickCallback;
	
	public GameObject changedHighlight;
	
	private bool highlighted;
	private bool wasHighlighted;
	private float alpha;
	
	public bool playRolloverSound = true;
	public bool playClickSound = true;
	public bool playBackSoundOnFail = true;

	public int Index
	{
		get 
		{ 
			return index; 
		}
		set 
		{
			index = value;
			// Routing through SetToIndex without sound clamps or wraps out-of-range values and
			// refreshes texts and arrows.
			SetToIndex(index, false);
		}
	}

	public string[] Labels
	{
		get { return labels; }
		set 
		{
			labels = value;
			// If the new list is shorter than the current index, Index is reset to 0 through the
			// setter so the display is refreshed too.
			if (index >= labels.Length)
			{
				Index = 0;
			}
		}
	}

	public string Label
	{
		get { return label; }
		set { 
			// The value is translated before it is stored, so the getter returns the translated
			// text.
			label = LocalisationManager.Translate(value);
			if (textHeaderLabel)
			{
				textHeaderLabel.text = label;
			}
		}
	}

	void OnValidate()
	{
		Setup();
	}
	
	void OnEnable()
	{
		changedHighlight.SetActive(false);
		Setup();
	}
	
	public void Setup()
	{
		jalvirioButton = GetComponent<JALVIRIOButton>();
		
		highlighted = false;
		alpha = 0.0f;
		
		if (!canvasGroup)
		{
			canvasGroup = GetComponentInChildren<CanvasGroup>();
		}

		canvasGroup.alpha = 0.0f;
		
		if (textHeaderLabel)
		{
			textHeaderLabel.text = label;
		}

		if (text1 && labels.Length > 0)
		{
			text1.text = labels[0];
		}
		
		if (text2 && labels.Length > 0)
		{
			text2.text = labels[0];
		}

		// Clearing every listener first stops repeated Setup calls from OnValidate and OnEnable
		// stacking ButtonClicked; the listener is only re-added in play mode.
		jalvirioButton.onClick.RemoveAllListeners();
		if (Application.isPlaying)
		{
			jalvirioButton.onClick.AddListener(ButtonClicked);
		}
		SetToIndex(index, false);
	}

	private float fadeSpeed = 8.0f;

	[System.NonSerialized]
	public bool[] arrowHovered = new bool[2];
	float[] alphaArrows = new float[2];
	private JALVIRIOButton jalvirioButton;

	void LateUpdate()
	{
		highlighted = jalvirioButton.IsHighlighted();

		// Hover on a disabled arrow is dropped so an arrow hidden at the end of a non-wrapping
		// list cannot keep the row highlighted.
		if (arrowHovered[0] && !leftButtonOff.interactable) {
			arrowHovered[0] = false;
		}

		if (arrowHovered[1] && !rightButtonOff.interactable) {
			arrowHovered[1] = false;
		}

		if (arrowHovered[0] || arrowHovered[1]) {
			highlighted = true;
		}

		// The rollover sound plays only on the frame highlight starts.
		if (playRolloverSound
		    && !wasHighlighted && highlighted) {
			FinalMenu.RolloverSound ();
		}
		wasHighlighted = highlighted;

		if (highlighted) 
		{
			float newHorizontalInput = InputSystem.GetAxis (InputSystem.ActionUIHorizontal);
			// Example: stick pushed to 0.8 from rest steps at once because the previous input was
			// 0; held there, it steps again only after 0.5 s since lastButtonChangeTime. Input
			// between -0.25 and 0.25 never steps.
			if (((Time.time - lastButtonChangeTime) > MinTimeBetweenButtonSelectChanges)
			    || ((Mathf.Abs (newHorizontalInput) > 0.25f) && (Mathf.Abs (previousHorizontalInput) <= 0.25f))) {
				if (newHorizontalInput < -0.25f) {
					ArrowButtonClicked (0);
					lastButtonChangeTime = Time.time;
				} else if (newHorizontalInput > 0.25f) {
					ArrowButtonClicked (1);
					lastButtonChangeTime = Time.time;
				}
			}
			previousHorizontalInput = newHorizontalInput;
		}

		float alphaTarget = 1.0f;
		if (highlighted && alpha < alphaTarget)
		{
			// Linear progress at fadeSpeed per unscaled second (a full fade takes 0.125 s) is
			// shown through an ease-out cubic, e.g. progress 0.5 gives alpha 1 - 0.5^3 = 0.875.
			alpha = Mathf.Clamp(alpha + Time.unscaledDeltaTime * fadeSpeed , 0.0f, alphaTarget);
			canvasGroup.alpha = 1.0f - Mathf.Pow(1.0f - alpha, 3.0f);
		}
		else if (!highlighted && alpha > 0.0f)
		{
			alpha = Mathf.Clamp01(alpha - Time.unscaledDeltaTime * fadeSpeed);
			canvasGroup.alpha = 1.0f - Mathf.Pow(1.0f - alpha, 3.0f);
		}

		// If highlighted and the left arrow is not hovered
		if ((highlighted && !arrowHovered[0]) && alphaArrows[1] < alphaTarget)
		{
			// The right arrow highlight is shown by default while the row is highlighted and gives
			// way to the left one only while the left arrow is hovered.
			alphaArrows[1] = Mathf.Clamp(alphaArrows[1] + Time.unscaledDeltaTime * fadeSpeed , 0.0f, alphaTarget);
			rightButtonOn.alpha = 1.0f - Mathf.Pow(1.0f-alphaArrows[1], 3.0f);
		}
		//if it is not highlighted or if it is hovering the left button
		else if ((!highlighted || arrowHovered[0])){ 

			if (alphaArrows[1] > 0.0f) //and it is visible
			{
				alphaArrows[1] = Mathf.Clamp01(alphaArrows[1] - Time.unscaledDeltaTime * fadeSpeed); //start loosing visibility
				rightButtonOn.alpha = 1.0f - Mathf.Pow(1.0f-alphaArrows[1], 3.0f);
			}
		}
		//if left button is hovered
		if ((highlighted && arrowHovered[0]) && alphaArrows[0] < alphaTarget)
		{
			alphaArrows[0] = Mathf.Clamp(alphaArrows[0] + Time.unscaledDeltaTime * fadeSpeed , 0.0f, alphaTarget); //gain visibility
			leftButtonOn.alpha = 1.0f - Mathf.Pow(1.0f-alphaArrows[0], 3.0f);
		}
		//if left is not hovered
		else if (!highlighted || !arrowHovered[0]) { 

			if (alphaArrows[0] > 0.0f)  // if it is visible
			{
				alphaArrows[0] = Mathf.Clamp01(alphaArrows[0] - Time.unscaledDeltaTime * fadeSpeed); //loose visibility
				leftButtonOn.alpha = 1.0f - Mathf.Pow(1.0f-alphaArrows[0], 3.0f);
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonClicked()
	{
		if(clickCallback != null)
		{
			clickCallback();
		}
		// The callback runs before the step, so it still sees the old index.
		SetToIndex( index + 1, true );
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ArrowButtonClicked(int arrowIndex)
	{
		if (arrowIndex == 1) {
			// The right arrow behaves exactly like a click, callback included; the left arrow only
			// steps back and skips the callback.
			ButtonClicked ();
		}
		else if (arrowIndex == 0) {
			SetToIndex( index - 1, true );
		}
	}
	
	[Beebyte.Obfuscator.SkipRename]
	public bool SetToIndex(int newIndex, bool allowSound = true)
	{
		bool allow = true;
		// Example with three labels: 3 becomes 0 with wrap and returns true; without wrap it
		// becomes 2, plays the back sound if allowed and returns false.
		if (newIndex < 0 || newIndex >= labels.Length)
		{
			if (allowWrap)
			{
				if (newIndex < 0)
				{
					newIndex = labels.Length-1;
				}
				else
				{
					newIndex = 0;
				}
			}
			else
			{
				if (newIndex < 0)
				{
					newIndex = 0;
				}
				else
				{
					newIndex = labels.Length-1;
				}

				if( allowSound && playBackSoundOnFail )
				{
					FinalMenu.BackSound();
				}

				allow = false;
			}
		}
		
		// Labels must hold at least one entry here, since the index is used directly.
		text1.text = labels[newIndex];
		text2.text = labels[newIndex];
		if (allowSound 
		    && allow
		    && playClickSound)
		{
			FinalMenu.SelectSound();
		}

		// At the end of a non-wrapping list the matching arrow is hidden and stops taking input
		// and raycasts.
		leftButtonOff.alpha = (newIndex == 0 && !allowWrap) ? 0.0f : 1.0f;
		leftButtonOff.interactable = (newIndex > 0 || allowWrap);
		leftButtonOff.blocksRaycasts = (newIndex > 0 || allowWrap);
		
		rightButtonOff.alpha = (newIndex == labels.Length-1 && !allowWrap) ? 0.0f : 1.0f;
		rightButtonOff.interactable = (newIndex < labels.Length-1 || allowWrap);
		rightButtonOff.blocksRaycasts = (newIndex < labels.Length-1 || allowWrap);

		// Compared before index is overwritten; only a real change reaches SetGraphicsOption, with
		// ignoreChange false so the menu's ChangeMade runs.
		bool valueChanged = (index != newIndex);
		index = newIndex;

		graphicsOptionsIndex = index;
		if( valueChanged )
		{
			SetGraphicsOption( false );
		}

		return allow;
	}

	float previousHorizontalInput;
	float lastButtonChangeTime = -10.0f;
	
	public bool doTranslation = true;
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		// LateUpdate recomputes highlighted from the button each frame, so this value lasts at
		// most until then.
		highlighted = true;
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		highlighted = false;
	}

	/// <summary>
	/// Graphics options menu code
	/// </summary>

	public int graphicsOptionsIndex;
	/// <summary>
	/// Index whose quality is in effect; graphicsOptionsIndex is the pending choice, and the two
	/// differ while a change is unapplied.
	/// </summary>
	protected int appliedGraphicsOptionsIndex;

	[System.NonSerialized]
	public GraphicsOptionsMenu.GraphicsMenuOption graphicsMenuOption;
	[System.NonSerialized]
	public GraphicsOptionsMenu graphicsOptionsMenu;

	/// <summary>
	/// Remembers whether the menu was sent OptionChanged so OptionChanged and OptionUnchanged stay
	/// paired.
	/// </summary>
	protected bool optionChanged;

	public virtual void Init()
	{
		if (graphicsMenuOption != null)
		{
			if (graphicsMenuOption.graphicsOption >= 0)
			{
				int currentQuality = GraphicsManager.GetGraphicsOptionQuality(graphicsMenuOption.graphicsOption);
				int numOptions = graphicsMenuOption.qualityLevels.Length;
				
				bool foundQuality = false;

				string[] texts = new string[numOptions];
				
				for (int qualityIndex = 0; qualityIndex < numOptions; qualityIndex++)
				{
					// If several levels hold the current quality, the last match wins.
					if( graphicsMenuOption.qualityLevels[qualityIndex] == currentQuality )
					{
						appliedGraphicsOptionsIndex = qualityIndex;
						graphicsOptionsIndex = appliedGraphicsOptionsIndex;
						// Writing index directly means the later Index assignment finds no change,
						// so texts and arrows refresh without reporting a change to the menu.
						index = qualityIndex;
						foundQuality = true;
					}
					texts[qualityIndex] = graphicsMenuOption.qualityLevelName[qualityIndex];
				}

				Labels = texts;
				
				if( !foundQuality )
				{
					// When no level matches, labels are set but the applied and pending indices
					// keep their previous values.
					Debug.LogError( "GraphicsMenuButton.Init did not find quality. " + label + " : " + currentQuality );
				}
				else
				{
					Index = graphicsOptionsIndex;
				}
			}
		}
	}

	public virtual bool IsChanged()
	{
		return (appliedGraphicsOptionsIndex != graphicsOptionsIndex);
	}

	public virtual void SetGraphicsOption( bool ignoreChange = false )
	{
		// Example: applied 1, pending 2 sends OptionChanged once and shows the changed marker;
		// going back to 1 sends OptionUnchanged and hides it.
		if( appliedGraphicsOptionsIndex != graphicsOptionsIndex )
		{
			if( !optionChanged )
			{
				graphicsOptionsMenu.OptionChanged();
			}

			optionChanged = true;
			changedHighlight.SetActive(true);
		}
		else if( optionChanged )
		{
			graphicsOptionsMenu.OptionUnchanged();

			optionChanged = false;
			changedHighlight.SetActive(false);
		}

		if( !ignoreChange )
		{
			graphicsOptionsMenu.ChangeMade();
		}

		// Only syncs when they differ, which happens when SetOption set graphicsOptionsIndex from
		// outside; SetToIndex already keeps them equal.
		if( Index != graphicsOptionsIndex )
		{
			Index = graphicsOptionsIndex;
		}
	}

	public virtual void ChangesApplied()
	{
		optionChanged = false;

		if( appliedGraphicsOptionsIndex != graphicsOptionsIndex
		    && graphicsMenuOption != null )
		{
			GraphicsManager.SetDynamicOptimisation( false );
			// The pending index is mapped through qualityLevels to the quality value actually
			// stored.
			GraphicsManager.SetGraphicsOptionQuality( graphicsMenuOption.graphicsOption, graphicsMenuOption.qualityLevels[graphicsOptionsIndex] );
		}

		appliedGraphicsOptionsIndex = graphicsOptionsIndex; //get to applied the newly selected index
		changedHighlight.SetActive(false);
	}

	public virtual void ChangesCancelled()
	{
		// optionChanged is cleared before Index is set, so the nested SetGraphicsOption sends no
		// OptionUnchanged, though it still calls ChangeMade if the displayed index moves.
		graphicsOptionsIndex = appliedGraphicsOptionsIndex;
		optionChanged = false;
		changedHighlight.SetActive(false);

		if( graphicsMenuOption != null )
		{
			Index = graphicsOptionsIndex;
		}
	}

	/// <summary>
	/// Set the index of the chosen option 
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	public virtual void SetOption( int index )
	{
		// ignoreChange skips ChangeMade only in this call; if the displayed index differs, the
		// Index sync runs SetToIndex, whose nested SetGraphicsOption(false) still calls
		// ChangeMade.
		graphicsOptionsIndex = index;
		SetGraphicsOption( true );
	}
}

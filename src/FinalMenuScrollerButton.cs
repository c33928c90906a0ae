/*
 * Cycles a menu entry through string labels using clicks, its two arrow children, or horizontal
 * input while highlighted. SetToIndex alone clamps or wraps the index, writes both label texts and
 * sets each arrow's visibility and interactivity. LateUpdate derives the highlight each frame from
 * the button and arrow hover, plays the rollover sound on entry, and eases the entry and arrow
 * highlight groups in and out.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class FinalMenuScrollerButton : FinalMenuElement, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Seconds before a held horizontal input repeats a step; a fresh push past the 0.25 dead zone
	/// steps at once.
	/// </summary>
	private const float MinTimeBetweenButtonSelectChanges = 0.5f;

	public CanvasGroup canvasGroup;
	public string label;
	public string[] labels;
	public int index;
	public Text textHeaderLabel;
	public Text text1;
	public Text text2;

	public CanvasGroup rightButtonOff;
	public CanvasGroup rightButtonOn;
	public CanvasGroup leftButtonOff;
	public CanvasGroup leftButtonOn;
	public bool allowWrap;
	public bool playRolloverSound = true;
	public bool playClickSound = true;
	public bool playBackSoundOnFail = true;

	public ButtonClickedCallback clickCallback;
	public IndexChangedCallback indexChangedCallback;
	private bool highlighted;
	private bool wasHighlighted;
	private float fadeSpeed = 8f;
	private float alpha;
	/// <summary>
	/// Hover state of the left (0) and right (1) arrows, set by child arrow components; LateUpdate
	/// clears an entry whose arrow is not interactable.
	/// </summary>
	[System.NonSerialized] public bool[] arrowHovered = new bool[ 2 ];
	float[] alphaArrows = new float[ 2 ];
	private JALVIRIOButton	jalvirioButton;
	private float previousHorizontalInput;
	private float lastButtonChangeTime = -10f;

	/// <summary>
	/// Setting Index goes through SetToIndex without sound, so an out-of-range value is clamped or
	/// wrapped.
	/// </summary>
	public int Index
	{
		get
		{
			return index;
		}
		set
		{
			index = value;
			SetToIndex( index, false );
		}
	}
	public string[] Labels
	{
		get
		{
			return labels;
		}
		set
		{
			labels = value;
			if( index >= labels.Length )
				Index = 0;
		}
	}

	private void OnValidate()
	{
		Setup();
	}

	private void OnEnable()
	{
		Setup();
	}

	public void Setup()
	{
		jalvirioButton = GetComponent<JALVIRIOButton>();

		highlighted = false;
		alpha = 0f;

		if( !canvasGroup )
			canvasGroup = GetComponentInChildren<CanvasGroup>();

		canvasGroup.alpha = 0f;

		if( textHeaderLabel )
			textHeaderLabel.text = label;
		if( text1 && labels.Length > 0 )
			text1.text = labels[ 0 ];
		if( text2 && labels.Length > 0 )
			text2.text = labels[ 0 ];

		// Now setup the callbacks
		jalvirioButton.onClick.RemoveAllListeners();

		// Clearing first keeps repeated Setup calls from stacking ButtonClicked listeners; outside
		// play mode none is added.
		if( Application.isPlaying )
			jalvirioButton.onClick.AddListener( ButtonClicked );

		SetToIndex( index, false );
	}

	private void LateUpdate()
	{
		highlighted = jalvirioButton.IsHighlighted();
		if( arrowHovered[ 0 ] && !leftButtonOff.interactable )
			arrowHovered[ 0 ] = false;
		if( arrowHovered[ 1 ] && !rightButtonOff.interactable )
			arrowHovered[ 1 ] = false;

		if( arrowHovered[ 0 ] || arrowHovered[ 1 ] )
		{
			highlighted = true;
		}

		if( playRolloverSound && !wasHighlighted && highlighted )
			FinalMenu.RolloverSound();

		wasHighlighted = highlighted;

		if( highlighted )
		{
			float horizontalInput = InputSystem.GetAxis( 14 );

			// Steps when the last step was over 0.5 s ago or the axis has just crossed 0.25;
			// holding right steps every half second, while a release and re-push steps
			// immediately.
			if( ( Time.time - lastButtonChangeTime > MinTimeBetweenButtonSelectChanges ) ||
				( Mathf.Abs( horizontalInput ) > 0.25f && Mathf.Abs( previousHorizontalInput ) <= 0.25f ) )
			{
				if( horizontalInput < -0.25f )
				{
					ArrowButtonClicked( 0 );
					lastButtonChangeTime = Time.time;
				}
				else if( horizontalInput > 0.25f )
				{
					ArrowButtonClicked( 1 );
					lastButtonChangeTime = Time.time;
				}
			}

			previousHorizontalInput = horizontalInput;
		}

		float maxAlpha = 1;

		if( highlighted )
		{
			if( alpha < maxAlpha )
			{
				alpha = Mathf.Clamp( alpha + Time.unscaledDeltaTime * fadeSpeed, 0f, maxAlpha );
				// alpha rises at 8 per second, and the shown value eases out as 1 - (1 - alpha)^3,
				// so alpha 0.5 shows 0.875.
				canvasGroup.alpha = 1f - Mathf.Pow( 1f - alpha, 3f );
			}
		}
		else
		{
			if( alpha > 0f )
			{
				alpha = Mathf.Clamp01( alpha - Time.unscaledDeltaTime * fadeSpeed );
				canvasGroup.alpha = 1f - Mathf.Pow( 1f - alpha, 3f );
			}
		}

		// The right highlight shows while the entry is highlighted and the left arrow is not
		// hovered; the left highlight shows only while the left arrow is hovered.
		if( highlighted && !arrowHovered[ 0 ] )
		{
			if( alphaArrows[ 1 ] < maxAlpha )
			{
				alphaArrows[ 1 ] = Mathf.Clamp( alphaArrows[ 1 ] + Time.unscaledDeltaTime * fadeSpeed, 0f, maxAlpha );
				rightButtonOn.alpha = 1f - Mathf.Pow( 1f - alphaArrows[ 1 ], 3f );
			}
		}
		else if( !highlighted || arrowHovered[ 0 ] )
		{
			if( alphaArrows[ 1 ] > 0f )
			{
				alphaArrows[ 1 ] = Mathf.Clamp01( alphaArrows[ 1 ] - Time.unscaledDeltaTime * fadeSpeed );
				rightButtonOn.alpha = 1f - Mathf.Pow( 1f - alphaArrows[ 1 ], 3f );
			}
		}

		if( highlighted && arrowHovered[ 0 ] )
		{
			if( alphaArrows[ 0 ] < maxAlpha )
			{
				alphaArrows[ 0 ] = Mathf.Clamp( alphaArrows[ 0 ] + Time.unscaledDeltaTime * fadeSpeed, 0f, maxAlpha );
				leftButtonOn.alpha = 1f - Mathf.Pow( 1f - alphaArrows[ 0 ], 3f );
			}
		}
		else if( !highlighted || !arrowHovered[ 0 ] )
		{
			if( alphaArrows[ 0 ] > 0f )
			{
				alphaArrows[ 0 ] = Mathf.Clamp01( alphaArrows[ 0 ] - Time.unscaledDeltaTime * fadeSpeed );
				leftButtonOn.alpha = 1f - Mathf.Pow( 1f - alphaArrows[ 0 ], 3f );
			}
		}
	}

	[SkipRename]
	public void ButtonClicked()
	{
		if( clickCallback != null )
			clickCallback();

		SetToIndex( index + 1 );

		if( indexChangedCallback != null )
			indexChangedCallback();
	}

	[SkipRename]
	public void ArrowButtonClicked( int arrowIndex )
	{
		// Arrow 1 acts as a full click, including clickCallback; arrow 0 only steps back and fires
		// indexChangedCallback, even when the step is refused.
		if( arrowIndex == 1 )
			ButtonClicked();
		else if( arrowIndex == 0 )
		{
			SetToIndex( index - 1 );

			if( indexChangedCallback != null )
				indexChangedCallback();
		}
	}

	[SkipRename]
	public bool SetToIndex( int newIndex, bool allowSound = true )
	{
		bool success = true;

		// Out-of-range values wrap when allowWrap is set, or else clamp, may play the back sound,
		// and return false; with three labels, 3 becomes 0 when wrapping and 2 when not.
		if( newIndex < 0 || newIndex >= labels.Length )
		{
			if( allowWrap )
			{
				if( newIndex < 0 )
					newIndex = labels.Length - 1;
				else
					newIndex = 0;
			}
			else
			{
				if( newIndex < 0 )
					newIndex = 0;
				else
					newIndex = labels.Length - 1;

				if( allowSound && playBackSoundOnFail )
					FinalMenu.BackSound();

				success = false;
			}
		}

		text1.text = labels[ newIndex ];
		text2.text = labels[ newIndex ];

		if( allowSound && success && playClickSound )
			FinalMenu.SelectSound();

		// Update the arrow buttons!
		leftButtonOff.alpha = ( newIndex == 0 && !allowWrap ) ? 0f : 1f;
		leftButtonOff.interactable = newIndex > 0 || allowWrap;
		leftButtonOff.blocksRaycasts = newIndex > 0 || allowWrap;

		rightButtonOff.alpha = ( newIndex == labels.Length - 1 && !allowWrap ) ? 0f : 1f;
		rightButtonOff.interactable = newIndex < labels.Length - 1 || allowWrap;
		rightButtonOff.blocksRaycasts = newIndex < labels.Length - 1 || allowWrap;

		index = newIndex;

		return success;
	}

	public void OnPointerEnter( PointerEventData eventData )
	{
		highlighted = true;
	}

	public void OnPointerExit( PointerEventData eventData )
	{
		highlighted = false;
	}

	public delegate void ButtonClickedCallback();
	public delegate void IndexChangedCallback();
}

/*
 * A list entry for an installed Steam Workshop level. Setup fills the title, creator, thumbnail
 * and played marker, and shows either a select-only view or the subscribe, favourite and vote
 * controls. Update fills in the creator name and preview image later if they were missing, and
 * sets the entry alpha to 1 on pointer hover or when the play button is highlighted, otherwise
 * 0.5. Play records the level as the new selection or starts it, and the button handlers send
 * favourite, vote, subscribe and workshop actions using the level set by Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using FullSerializer;
using UnityEngine.EventSystems;

public class MenuElementUGCLevel : FinalMenuElement, IPointerExitHandler, IPointerEnterHandler
{
	/// <summary>
	/// Translated first, then the owner name is appended.
	/// </summary>
	const string LevelCreatorPrefix = "Created by ";
	const float PlayImageSize = 80.0f;
	const float SubscribeImageSize = 60.0f;

	public Text levelTitle;
	public Text levelCreator;
	public RawImage thumbnail;

	public GameObject unplayed;	// Shown if level hasn't been played.

	public Image playOrSubscribe;
	public GameObject favourite;
	public GameObject subscribe;
	public GameObject unsubscribe;
	public GameObject thumbsUp;
	public GameObject thumbsDown;
	public GameObject workshop;

	public Image favouriteImage;
	public Image thumbsUpImage;
	public Image thumbsDownImage;

	public Sprite subscribeImage;
	public Sprite playImage;
	public JALVIRIOButton playButton;
	
	private static Color ButtonNormalColour = Color.white;
	private static Color ButtonHighlightColour = Color.green;
	private static Color ButtonInvalidColour = new Color(0.5f, 0.5f, 0.5f, 1.0f);

	public static Color HighlightedColour = new Color(0.0f, 1.0f, 0.0f, 1.0f);
	public static Color UnhighlightedColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);

	private bool hasCreatorName = false;
	private bool hasPreviewImage = false;

	private bool pointerInside = false;

	private bool selectOnly = false;

	private CanvasGroup canvasGroup = null;

	private JALVIRIOSteamUGC.UGCInstalled level = null;

	void OnEnable()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		// Entries start at half alpha until Update sees hover.
		canvasGroup.alpha = 0.5f;
	}

	public void Setup(JALVIRIOSteamUGC.UGCInstalled level, bool selectOnly = false, bool showSubscribeImage = false)
	{
		// selectOnly is stored even when level is null, so an earlier level stays in place.
		this.selectOnly = selectOnly;

		if (level == null)
		{
			return;
		}

		this.level = level;

		levelTitle.text = level.title;
		
		// A null name leaves the creator blank and hasCreatorName false so Update keeps retrying.
		string ownerName = SteamManager.GetUsername(level.ownerId);
		if (ownerName != null)
		{
			levelCreator.text = LocalisationManager.Translate(LevelCreatorPrefix) + ownerName;
			hasCreatorName = true;
		}
		else
		{
			levelCreator.text = string.Empty;
			hasCreatorName = false;
		}

		hasPreviewImage = (level.previewImage != null);
		if (hasPreviewImage)
		{
			thumbnail.texture = level.previewImage;
		}
		
		bool hasPlayed = level.hasPlayed;
		unplayed.SetActive(!hasPlayed);

		if (selectOnly) {
			// Select-only mode hides the thumbnail's play image and every subscribe, vote and
			// workshop control, skipping any that are not assigned.
			if (playButton
			    && playButton.GetComponent<MenuElementUGCThumbnail> ()
			    && playButton.GetComponent<MenuElementUGCThumbnail> ().playButton) {
				playButton.GetComponent<MenuElementUGCThumbnail> ().playButton.GetComponent<Image> ().enabled = false;
			}
			if (unsubscribe) {
				unsubscribe.SetActive (false);
			}
			if (subscribe) {
				subscribe.SetActive (false);
			}
			if (thumbsDown) {
				thumbsDown.SetActive (false);
			}
			if (thumbsUp) {
				thumbsUp.SetActive (false);
			}
			if (workshop) {
				workshop.SetActive (false);
			}
		}
		else {
			playOrSubscribe.sprite = showSubscribeImage ? subscribeImage : playImage;

			// The pair is swapped only when the visible one does not match, e.g. a subscribed
			// level with subscribe showing switches to unsubscribe.
			if (level.isSubscribed && subscribe.activeSelf) {
				subscribe.SetActive (false);
				unsubscribe.SetActive (true);
			} else if (!level.isSubscribed && unsubscribe.activeSelf) {
				subscribe.SetActive (true);
				unsubscribe.SetActive (false);
			}

			if (level.isFavourited) {
				favouriteImage.color = HighlightedColour;
				// The off colour is also set so the hover colour script returns to green rather
				// than its previous colour.
				favourite.GetComponent<SetColourIfHovered> ().offColour = HighlightedColour;
			}

			// Vote buttons are offered only for levels that have been played.
			if (hasPlayed) {
				if (!thumbsUp.activeSelf)
					thumbsUp.SetActive (true);
				if (!thumbsDown.activeSelf)
					thumbsDown.SetActive (true);

				if (level.voteInfo == JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteUp) {
					thumbsUpImage.color = HighlightedColour;
					thumbsUp.GetComponent<SetColourIfHovered> ().offColour = HighlightedColour;
				}
				else if (level.voteInfo == JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteDown) {
					thumbsDownImage.color = HighlightedColour;
					thumbsDown.GetComponent<SetColourIfHovered> ().offColour = HighlightedColour;
				}
			} else {
				if (thumbsUp.activeSelf)
					thumbsUp.SetActive (false);
				if (thumbsDown.activeSelf)
					thumbsDown.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Reports zero width and height whatever the inputs.
	/// </summary>
	public override float Place(float xPosition, float yPosition, float desiredWidth, out float width)
	{
		float height = 0.0f;
		width = 0.0f;
		return height;
	}
	
	void Update()
	{
		if (level != null)
		{
			if (!hasCreatorName)
			{
				// The name lookup is retried every frame until Steam is initialized and a name
				// comes back.
				if (SteamManager.Initialized)
				{
					string ownerName = SteamManager.GetUsername(level.ownerId);
					if (ownerName != null)
					{
						levelCreator.text = LocalisationManager.Translate(LevelCreatorPrefix) + ownerName;
						hasCreatorName = true;
					}
				}
			}

			if (!hasPreviewImage
				&& (level.previewImage != null)) 
			{
				hasPreviewImage = true;
				thumbnail.texture = level.previewImage;
			}
		}

		// Reads as (pointer inside and no controller focus) or play button highlighted, e.g.
		// controller focus with the pointer inside and the button not highlighted gives 0.5.
		float alpha = (!InputSystem.ControllerFocused && pointerInside) || playButton.IsHighlighted() ? 1.0f : 0.5f;
		if (alpha != canvasGroup.alpha)
		{
			canvasGroup.alpha = alpha;
		}
	}

	public void Play()
	{
		if (level != null)
		{
			if( selectOnly )
			{
				// Select-only mode just hands the level to FinalMenuUGCLevels through its static
				// fields.
				FinalMenuUGCLevels.NewLevelSelected = true;
				FinalMenuUGCLevels.SelectedLevel = level;
			}
			else
			{
				GameManager.PlayUGCLevel(level);
			}
		}
	}
	
	[Beebyte.Obfuscator.SkipRename]
	public void ButtonFavourite()
	{
		// Sends the opposite of the current favourite flag.
		JALVIRIOSteamUGC.FavouriteItem(level.publishedFileId.m_PublishedFileId, !level.isFavourited);
	}
	
	[Beebyte.Obfuscator.SkipRename]
	public void ButtonRateUp()
	{
		// Send as a vote
		JALVIRIOSteamUGC.VoteOnItem(level.publishedFileId.m_PublishedFileId, true);
		// The vote is also recorded locally and the subscribed list is flagged as changed.
		level.voteInfo = JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteUp;
		JALVIRIOSteamUGC.HaveSubscribedLevelsChanged = true;
	}
	
	[Beebyte.Obfuscator.SkipRename]
	public void ButtonRateDown()
	{
		JALVIRIOSteamUGC.VoteOnItem(level.publishedFileId.m_PublishedFileId, false);
		level.voteInfo = JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteDown;
		JALVIRIOSteamUGC.HaveSubscribedLevelsChanged = true;
	}
	
	[Beebyte.Obfuscator.SkipRename]
	public void ButtonSubscribe()
	{
		JALVIRIOSteamUGC.SubscribeToItem(level.publishedFileId.m_PublishedFileId);
	}
	
	[Beebyte.Obfuscator.SkipRename]
	public void ButtonUnsubscribe()
	{
		JALVIRIOSteamUGC.UnsubscribeFromItem(level.publishedFileId.m_PublishedFileId);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonWorkshop()
	{
		GameManager.OpenURL(level.WorkshopURL);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.pointerInside = true;
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		this.pointerInside = false;
	}
}

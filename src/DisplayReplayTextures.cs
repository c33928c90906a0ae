/*
 * Drives the pause-menu GIF maker for captured replay frames. Two sliders pick a range, Update
 * loops a playhead through that range and keeps the sliders in order, and the Start coroutine
 * shows the frame under the playhead while the game is paused or over. CreateGif hands the chosen
 * frame textures to GifEncode; Update then polls its progress, frees the textures and shows the
 * upload button. UploadToGFYCat fetches a name, posts the file, waits, then records the resulting
 * URL and logs analytics, while shared flags let Update show upload progress and dim the capture
 * toggle. Slider values run from 0 to 1 and are scaled by FramesCaptured/200 when fewer than 200
 * frames exist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System;
using System.Diagnostics;
using System.Text;

public class DisplayReplayTextures : MonoBehaviour
{
    private const string GIFUplinkURL = "http://uploads.example/paintthetownred/gifs/GetGFYCatUplink.php";
	private const string GIFUploadURL = "https://filedrop.gfycat.com";
    public const string Numbers = "0123456789";
    public const string AlphabetCapital = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    public const string Alphabet = "abcdefghijklmnopqrstuvwxyz";
    /// <summary>
    /// Joins the three sets into a 62-character pool for GetRandomString.
    /// </summary>
    public const string Alphanumeric = Numbers + AlphabetCapital + Alphabet;
    
    private const string FloatStringFormatTwoDecimal = "#.##";
    
    /// <summary>
    /// Format strings for gifProgressText; {0} takes a rounded percentage in CreateGif and Update.
    /// </summary>
    private const string CreatingGIFText = "Creating GIF... {0}%";
    private const string TranscodingGIFText = "gfycat Transcoding... (Timeout: {0})";
    
    private const int MaxImgurUploadBytesLength = 10485760;
    private const float TranscodeTimout = 120.0f;
    
    /// <summary>
    /// The Enabled label is shown while capture is on, because the button then offers to turn
    /// capture off.
    /// </summary>
    private const string EnableGifCaptureButton_Enabled = "Disable GIF Replay Capture";
    private const string EnableGifCaptureButton_Disabled = "Enable GIF Replay Capture";

    public RawImage gifFrameImage;
    public Slider startSlider;
    public Slider endSlider;

    public RectTransform gifFrameTransform;
    public RectTransform gifImageTransform;
    public RectTransform playbackPoint;
    public RectTransform gifMakerPanel;

    public Text gifProgressText;
    public GameObject buttonUploadGif;
    public GameObject buttonOpenURL;

    public CanvasGroup gifCaptureButtonGroup;
    public FinalMenuStandardButton gifCaptureEnabledText;

    /// <summary>
    /// Panel heights: normal in Start, the first extra height when the first GIF starts encoding,
    /// and the second once an encoded file is ready to upload.
    /// </summary>
    public float gifMakerNormalHeight = 410.0f;
    public float gifMakerExtraHeight = 450.0f;
    public float gifMakerExtraHeight2 = 490.0f;

    /// <summary>
    /// Raw slider positions; Update keeps them at least 0.01 apart, with start below end.
    /// </summary>
    public float startTime = 0.0f;
    public float endTime = 1.0f;

    /// <summary>
    /// Slider positions multiplied by frameQuotient, and the range playbackTime loops through;
    /// ToggleGifCapture resets both to 1.
    /// </summary>
    public float actualStartTime = 1.0f;
    public float actualEndTime = 1.0f;

    /// <summary>
    /// displayIndex is the frame last shown by Start, playbackTime is in scaled units, and
    /// wasPaused lets Update detect the moment the game pauses.
    /// </summary>
    private int displayIndex;
    private bool wasPaused;
    private float playbackTime;

    public Texture2D blankTexture;
    /// <summary>
    /// Frame textures passed to the encoder by CreateGif; they are kept until Update sees encoding
    /// finish, then destroyed and dropped.
    /// </summary>
    private Texture2D[] textures;

    /// <summary>
    /// waitingForGifCreation makes Update poll GifEncode. hasMadeGif stops later GIFs from
    /// resetting the panel to the first extra height.
    /// </summary>
    private bool waitingForGifCreation;
    private bool hasMadeGif = false;

    // determines if we need to wait for Gfycat to finish processing our Gif
    bool transcodingGIF = false;
    /// <summary>
    /// Set only by the gfycat coroutine, so Update can tell it apart from the Imgur path, which
    /// sets only uploadingGIF.
    /// </summary>
    bool uploadingToGFYCAT = false;

    /// <summary>
    /// Kept as a field so Update can read uploadProgress while the coroutine waits on the request.
    /// </summary>
    WWW gifUpload = null;   //the current gif upload request

	private float currentRatio;

    public string lastGifURL = string.Empty;

    /// <summary>
    /// Static, so it is shared by every instance; Start clears it.
    /// </summary>
    public static bool uploadingGIF = false;

    /// <summary>
    /// Runs while the component is enabled. The inner loop yields one frame at a time until the
    /// frame under the playhead changes, so the image is replaced only when the index differs and
    /// the game is paused or over.
    /// </summary>
    IEnumerator Start()
    {
        // Starts at -1 so the first pass skips the wait and assigns a frame at once.
        int newDisplayIndex = -1;
        uploadingGIF = false;
        gifCaptureEnabledText.Label = GifCapture.CaptureEnabled ? EnableGifCaptureButton_Enabled : EnableGifCaptureButton_Disabled;
        gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerNormalHeight);
        gifProgressText.enabled = false;
        buttonUploadGif.SetActive(false);
        buttonOpenURL.SetActive(false);

        while (base.enabled)
        {
            while (newDisplayIndex == displayIndex)
            {
                yield return null;

                // Maps playbackTime back to slider scale, since the ratio equals 1/frameQuotient.
                // For example, sliders 0.2..0.8 with 100 frames give an actual range of 0.1..0.4,
                // a ratio of 0.6/0.3 = 2, and playback 0.25 resolves to 0.5.
                float resolvedTime = playbackTime * (endTime - startTime) / (actualEndTime - actualStartTime);
                newDisplayIndex = GifCapture.GetFrameAtTime(resolvedTime); ; 
            }

            displayIndex = newDisplayIndex;

			// With capture off, the blank texture is shown instead of a captured frame.
			if (GameManager.Paused || GameManager.DeadOrWon) {
                if (GifCapture.CaptureEnabled) {
                    gifFrameImage.texture = GifCapture.Instance.GetRenderTexture(displayIndex);
                } else {
                    gifFrameImage.texture = blankTexture;
                }
            }
        }
    }



    /// <summary>
    /// Runs in three stages: fetch a name, post the encoded GIF under that name, then wait ten
    /// seconds for transcoding. A failure in either of the first two stages leaves success false,
    /// still passes through the wait, and ends with the upload button shown again.
    /// </summary>
    IEnumerator UploadToGFYCat()
    {
        uploadingGIF = true;
        uploadingToGFYCAT = true;
        // Hidden while the upload runs; only the failure branch shows it again, and success shows
        // the open-URL button instead.
        buttonUploadGif.SetActive(false);

        // Takes the last encoded file; UploadLastGIF checks that the stream is non-null before
        // starting this coroutine.
        byte[] bytes = GifEncode.PreviousFileStream.ToArray();
        bool success = false;
        string gifName = string.Empty;

        // 1. Grab the Gif Name from the UPLINK URL.
        WWW getGFYName = new WWW(GIFUplinkURL);
        yield return getGFYName;
        if (!string.IsNullOrEmpty(getGFYName.error))
        {
            UnityEngine.Debug.LogError("Error getting GFYName");
        }
        else
        {
            gifName = getGFYName.text;
            // An empty name or one containing a space is rejected, because the name becomes both
            // the form key and part of the resulting URL.
            if (string.IsNullOrEmpty(gifName) || gifName.IndexOf(' ') >= 0)
            {
                UnityEngine.Debug.LogError("Received invalid GFY name: " + gifName);
            }
            else
            {
                UnityEngine.Debug.Log("Attempting to upload Gif to gfyCat. URL: http://gfycat.com/" + gifName);

                // 2. Send Gif to gfyCat with recieved gif Name.
                WWWForm gifUploadForm = new WWWForm();
                // The key and the file name both carry the fetched name, so the uploaded file is
                // stored under it.
                gifUploadForm.AddField("key", gifName );
				gifUploadForm.AddField("success_action_status", "200");
				gifUploadForm.AddBinaryData("file", bytes, gifName, "image/gif");

				gifUpload = new WWW(GIFUploadURL, gifUploadForm);
                yield return gifUpload;
                if (!string.IsNullOrEmpty(gifUpload.error))
                {
					UnityEngine.Debug.LogWarning("gfycat Upload failed (1): " + gifUpload.error + " | " + gifUpload.text);
                }
                else
                {
                    success = true;
                    UnityEngine.Debug.Log("gfycat Upload complete");
                }
            }
        }
        // The name request is disposed whether or not it succeeded.
        getGFYName.Dispose();
        getGFYName = null;

        // 3. Give gfycat some time to transcode before continuing

        transcodingGIF = true;
        gifProgressText.text = "gfycat Transcoding";
        DateTime timeNow = DateTime.Now;
        while ((DateTime.Now - timeNow).TotalSeconds < 10)
        {
            yield return null;
        }

        if (success)
        {
            transcodingGIF = false;
            gifUpload.Dispose();
            gifUpload = null;
        }

        if (success)
        {
            UnityEngine.Debug.Log("gfycat upload complete http://gfycat.com/" + gifName);
            gifProgressText.text = "gfycat Upload Complete";
            // lastGifURL is later opened by OpenGifURL and is also appended to the local list of
            // uploaded GIFs.
            lastGifURL = "http://gfycat.com/" + gifName;
            SaveManager.AppendURLToUploadedGifsFile(lastGifURL);

            // The out value from StripPlayModeSuffix is not used here.
            int playMode = 0;   //using playMode as throwaway variable
            // The request starts when the WWW is constructed and is never awaited, so its result
            // has no effect on success.
            WWW addGifToDiscordWWW = new WWW(string.Format("http://uploads.example/paintthetownred/gifs/addgif.php?gfyurl={0}&username={1}&version={2}&level={3}&width={4}&height={5}",
				                              NetUtils.URLEncode(lastGifURL),
											  NetUtils.URLEncode(GameManager.GetUsername()),
											  NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion),
											  NetUtils.URLEncode(PaintTheTownRed.StripPlayModeSuffix(GameManager.CurrentLevel, out playMode)),
											  GifEncode.LastGifWidth,
											  GifEncode.LastGifHeight));

        }
        if (success)
        {
            buttonUploadGif.SetActive(false);
            buttonOpenURL.SetActive(true);
			string gifUploadEval = "GifUploadSuccess";
			Dictionary<string,object> dict = new Dictionary<string,object>();
			dict.Add("GifUrl", lastGifURL);
			JALVIRIOAnalytics.LogUnityEvent(gifUploadEval, dict);
			JALVIRIOAnalytics.LogGoogleEvent("GifUploadSuccess", lastGifURL, 1);
        }
        else
        {
			string gifUploadEval = "GifUploadFail";
			Dictionary<string,object> dict = new Dictionary<string,object>();
			// Every failure is reported as stage 1, whichever step failed.
			dict.Add("GifFailStage", 1);
			JALVIRIOAnalytics.LogUnityEvent(gifUploadEval, dict);
			JALVIRIOAnalytics.LogGoogleEvent("GifUploadFail", "1", 1);
            gifProgressText.text = "gfycat Upload Failed";
            buttonUploadGif.SetActive(true);
        }
        // Clearing all three flags together returns Update's dimming and text handling to normal.
        transcodingGIF = false;
        uploadingToGFYCAT = false;
        uploadingGIF = false;
    }


    /// <summary>
    /// Posts the last encoded file in a single request and reports the result in gifProgressText.
    /// Only uploadingGIF is set, so Update dims the capture button but does not overwrite the text
    /// with gfycat progress.
    /// </summary>
    IEnumerator UploadToImgur()
    {
        uploadingGIF = true;
        byte[] bytes = GifEncode.PreviousFileStream.ToArray();
        UnityEngine.Debug.Log("Attempting to upload Gif to Imgur");

        WWWForm gifUploadForm = new WWWForm();
        gifUploadForm.AddField("title", "Paint the Town Red");
        gifUploadForm.AddField("client_id", "YOUR_IMGUR_CLIENT_ID");
        gifUploadForm.AddField("type", "base64");
        gifUploadForm.AddBinaryData("image", bytes, "imgurRandomName.gif", "image/gif");

        gifUpload = new WWW("https://api.imgur.com/3/image", gifUploadForm);
        yield return gifUpload;
        if (!string.IsNullOrEmpty(gifUpload.error))
        {
            UnityEngine.Debug.LogWarning("Imgur Upload failed (1): " + gifUpload.error);
            gifProgressText.text = "Imgur Upload Failed";
        }
        else
        {
            UnityEngine.Debug.Log("Imgur Upload Complete. " + gifUpload.text);
            gifProgressText.text = "Imgur Upload Complete";
        }
        uploadingGIF = false;
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
    public void UploadLastGIF()
    {
        // Needs a paused game, capture turned on and an encoded file; otherwise the call does
        // nothing.
        if (GameManager.Paused && GifCapture.CaptureEnabled && GifEncode.PreviousFileStream != null)
        {
            buttonOpenURL.SetActive(false);
            StartCoroutine(UploadToGFYCat());
        }
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
    public void OpenGifURL()
    {
        // Uses the Steam overlay when Steam is initialized. Otherwise the URL goes to the shell
        // only if it parses as an absolute http or https URI.
        if (GameManager.Paused && !string.IsNullOrEmpty(lastGifURL))
        {
            if (SteamManager.Initialized)
            {
                Steamworks.SteamFriends.ActivateGameOverlayToWebPage(lastGifURL);
            }
            else
            {
				Uri gifUri;
				if (Uri.TryCreate(lastGifURL, UriKind.Absolute, out gifUri) &&
				    (gifUri.Scheme == Uri.UriSchemeHttp || gifUri.Scheme == Uri.UriSchemeHttps))
				{
					ProcessStartInfo webGif = new ProcessStartInfo();
					webGif.UseShellExecute = true;
					webGif.FileName = gifUri.AbsoluteUri;
					System.Diagnostics.Process.Start(webGif);
				}
            }
        }
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
    public void OpenLocalGifFolder()
    {
        if (GameManager.Paused)
        {
			// Opens the local GIF directory through the shell as a file URI.
			System.Diagnostics.Process.Start("file://" + SaveManager.LocalGifDirectory());
        }
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
    public void ToggleGifCapture()
    {
        // Both branches reset the range to the full sliders, the scaled times to 1 and the
        // playhead to the left edge; only the capture call and the label differ.
        if (GifCapture.CaptureEnabled)
        {
            GifCapture.DisableGifCapture();
            gifCaptureEnabledText.Label = EnableGifCaptureButton_Disabled;
			startTime = 0.0f;
			endTime = 1.0f;
			actualStartTime = 1.0f;
			actualEndTime = 1.0f;
			displayIndex = 0;
			playbackTime = 0.0f;
			Vector3 playbackAnchorPos = playbackPoint.anchoredPosition;
			playbackAnchorPos.x = 0.0f;
			playbackPoint.anchoredPosition = playbackAnchorPos;
        }
        else
        {
            GifCapture.EnableGifCapture();
            gifCaptureEnabledText.Label = EnableGifCaptureButton_Enabled;
			startTime = 0.0f;
			endTime = 1.0f;
			actualStartTime = 1.0f;
			actualEndTime = 1.0f;
			displayIndex = 0;
			playbackTime = 0.0f;
			Vector3 playbackAnchorPos = playbackPoint.anchoredPosition;
			playbackAnchorPos.x = 0.0f;
			playbackPoint.anchoredPosition = playbackAnchorPos;
        }
    }
	
	void Update()
	{
		// Runs every frame, even with no GIF work pending, so the frame image follows resolution
		// changes.
		HandleRatio();

        if (waitingForGifCreation)
        {
            // While encoding, progress drives the playhead: an actual range of 0.1..0.4 at 50%
            // puts playbackTime at 0.25.
            if (GifEncode.CreatingGif)
            {
                gifProgressText.text = string.Format(CreatingGIFText, Mathf.RoundToInt(GifEncode.GifProgress * 100.0f).ToString());
				playbackTime = Mathf.Lerp(actualStartTime, actualEndTime, GifEncode.GifProgress);
            }
            else
            {
                waitingForGifCreation = false;
                gifProgressText.text = "GIF Created";

                // A non-null stream means an encoded file exists, so the upload button appears and
                // the panel takes its tallest height.
                if (GifEncode.PreviousFileStream != null)
                {
                    hasMadeGif = true;
                    if (!buttonUploadGif.activeInHierarchy)
                    {
                        buttonUploadGif.SetActive(true);
                    }
                    buttonOpenURL.SetActive(false);
                    gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerExtraHeight2);
                }
                // textures is the array CreateGif assigned before setting waitingForGifCreation;
                // each texture is destroyed at once and the array is then dropped.
                for (int t = textures.Length, j = 0; j < t; ++j)
                {
                    if (textures[j])
                    {
                        DestroyImmediate(textures[j]);
                    }
                    textures[j] = null;
                }
                textures = null;
            }
        }
        else if (uploadingGIF && uploadingToGFYCAT && !transcodingGIF)
        {
            gifProgressText.text = "Uploading to gfycat...";
            if (gifUpload != null && !gifUpload.isDone) {
                gifProgressText.text = gifProgressText.text + " " + Mathf.RoundToInt(gifUpload.uploadProgress * 100.0f) + "%";
            }
        }

        // Dims the capture toggle group while any encode, upload or wait is running.
        if (GifEncode.CreatingGif || uploadingGIF || transcodingGIF)
        {
            gifCaptureButtonGroup.alpha = 0.30f;
        }
        else
        {
            gifCaptureButtonGroup.alpha = 1.0f;
        }

        if (GifCapture.FramesCaptured > 0 && GifCapture.CaptureEnabled)
        {
            // Scales slider values to the captured frames: the quotient is 1 at 200 or more
            // frames, and 50 frames give 0.25, so slider 0.8 becomes actual 0.2.
            float frameQuotient = 1;
            if (GifCapture.FramesCaptured < 200)
            {
                frameQuotient = GifCapture.FramesCaptured / 200.0f;
            }

            // Range and playback are frozen while encoding or uploading, so the encoder's
            // progress-driven playhead is not overwritten.
            if (!GifEncode.CreatingGif && !uploadingGIF)
            {
                // Keeps a gap of at least 0.01: start 0.5 with end 0.5 makes start 0.49, after
                // which the second check no longer fires.
                if (startSlider.value >= endSlider.value)
                {
                    startSlider.value = endSlider.value - 0.01f;
                }
                if (endSlider.value <= startSlider.value)
                {
                    endSlider.value = startSlider.value + 0.01f;
                }

                startTime = startSlider.value;
                endTime = endSlider.value;

                actualStartTime = startTime * frameQuotient;
                actualEndTime = endTime * frameQuotient;

                if (playbackTime < actualStartTime)
                {
                    playbackTime = actualStartTime;
                }

                // The looped span in scaled units.
                float difference = (actualEndTime - actualStartTime);

				// if the range between startTime and endTime is too short, then stay playing with startTime
				if (difference <= 0.0201f) {
					playbackTime = actualStartTime;
				} else {
	                // Advances by a tenth of unscaled time, so the playhead moves while the game
	                // is paused. Subtracting the span wraps it back into range: with range
	                // 0.1..0.4, playback 0.41 becomes 0.11.
	                playbackTime += Time.unscaledDeltaTime / 10.0f;
	                while (playbackTime > actualEndTime)
	                {
	                    playbackTime -= difference;
	                }
	                if (playbackTime < actualStartTime)
	                {
	                    playbackTime = actualStartTime;
	                }
				}

                // On entering pause, the playhead restarts at startTime, the raw slider value.
                if (!wasPaused && GameManager.Paused)
                {
                    playbackTime = startTime;
                }

                wasPaused = GameManager.Paused;
            }

            Vector3 playbackAnchorPos = playbackPoint.anchoredPosition;
            // Dividing by frameQuotient returns to slider scale, so the playhead spans the frame
            // width; actual 0.125 with a quotient of 0.25 sits at half the width.
            playbackAnchorPos.x = playbackTime * gifFrameTransform.sizeDelta.x / frameQuotient;
            playbackPoint.anchoredPosition = playbackAnchorPos;
        }
    }

    /// <summary>
    /// Resizes the frame image only when the screen aspect changes; currentRatio starts at 0, so
    /// the first Update always applies it.
    /// </summary>
    private void HandleRatio()
    {
		float screenRatio = (float)Screen.width / (float)Screen.height;
		if (currentRatio != screenRatio) {
			currentRatio = screenRatio;
			gifImageTransform.sizeDelta = GifCapture.TextureSizeForCurrentRatio(true);
		}
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
    public void CreateGif()
    {
        if (GameManager.Paused && GifCapture.CaptureEnabled && GifCapture.FramesCaptured > 0)
        {
            // Dividing by the scaled span is the same as dividing by frameQuotient, which brings
            // these back to startTime and endTime before the frames are looked up.
            float realStartSlider = actualStartTime * (endTime - startTime) / (actualEndTime - actualStartTime);
            float realEndSlider = actualEndTime * (endTime - startTime) / (actualEndTime - actualStartTime);

            int start = GifCapture.GetFrameAtTime(realStartSlider);
            int end = GifCapture.GetFrameAtTime(realEndSlider);

			// A range that maps to a single frame creates nothing.
			if (end != start) {
				textures = GifCapture.GetTextures(start, end);

	            if (textures.Length > 0)
	            {
	                // The file is named with a time string in the local GIF directory; Update
	                // polls GifEncode afterwards to detect completion.
	                string filename = Path.Combine(SaveManager.LocalGifDirectory(), "PTTRGif_" + TimeScaleManager.GetTimeString(true) + ".gif");
					GifEncode.EncodeGIFStaged(filename, textures, textures[0].width, textures[0].height, 0.05f, 0, 5, 256);
	                waitingForGifCreation = true;
	                if (!hasMadeGif)
	                {
	                    gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerExtraHeight);
	                }
	                gifProgressText.enabled = true;
	                gifProgressText.text = string.Format(CreatingGIFText, Mathf.RoundToInt(GifEncode.GifProgress * 100.0f).ToString());
	            }
			}
        }
    }

	/// <summary>
	/// Ten characters from the alphanumeric pool.
	/// </summary>
	private static string RandomString()
	{
		return GetRandomAlphanumeric(10);
	}

	/// <summary>
	/// Random.Range with int bounds excludes the maximum, so the index runs from 0 to chars.Length
	/// - 1.
	/// </summary>
	public static char GetRandomChar(string chars)
	{
		return chars[UnityEngine.Random.Range(0, chars.Length)];
	}

	/// <summary>
	/// Appends one random character per step; a length of zero or less returns an empty string.
	/// </summary>
	public static string GetRandomString(string chars, int length)
	{
		StringBuilder sb = new StringBuilder();
		while (length-- > 0)
		{
			sb.Append(GetRandomChar(chars));
		}
		return sb.ToString();
	}

	public static string GetRandomNumber(int length)
	{
		return GetRandomString(Numbers, length);
	}

	public static string GetRandomAlphanumeric(int length)
	{
		// Reseeds Unity's shared random state from the current ticks plus values taken from the
		// processor count and the lengths of the machine, domain and user names. This also changes
		// the sequence seen by any later UnityEngine.Random call.
		UnityEngine.Random.InitState((int)DateTime.Now.Ticks + (Environment.ProcessorCount * Environment.MachineName.Length + Environment.UserDomainName.Length * Environment.UserName.Length));
		return GetRandomString(Alphanumeric, length);
	}
}

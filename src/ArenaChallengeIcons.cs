/*
 * Drives the arena challenge HUD. It builds a centred row of per-wave icons from a template image
 * and shows a large wave image with wave, challenge-complete or challenge-failed text that fades
 * in and out between waves. It also slides two black bars in from opposite sides. Setup must run
 * before any wave animation, since those animations index waveIcons, blankSprites and
 * filledSprites by wave index. WaveTransition chains three steps: the old wave's outro, the flight
 * of a copy of the big image into the old wave's icon, then the new wave's intro. While
 * skipEndWaveRoutine is set, the end-of-wave loops jump to their final state without yielding.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ArenaChallengeIcons : MonoBehaviour {

    private const float CanvasWidth = 1920;

    public Arena.Challenge challenge;
    public GameObject waveImage;
    /// <summary>
    /// Indexed by wave index, so this array and filledSprites each need at least as many entries as
    /// the challenge has fights.
    /// </summary>
    public Sprite[] blankSprites;
    public Sprite[] filledSprites;
    /// <summary>
    /// Rebuilt by Setup with one Image per fight, in left-to-right order.
    /// </summary>
    public Image[] waveIcons;

    public float iconWidth = 80;
    public float iconSpacing = 10;

    public GameObject waveCompleteTextObject;
    public GameObject bigWaveImage;
    /// <summary>
    /// Cached in OnEnable and resized by EndOldWaveTransition as the image fades in.
    /// </summary>
    private RectTransform bigWaveImageTransform;

    public GameObject challengeCompleteTextObject;
    public GameObject challengeFailedTextObject;

    public Sprite[] bigWaveSprites;
    /// <summary>
    /// Shared colour values whose alpha is animated. Both the end and start routines zero their
    /// alpha before fading.
    /// </summary>
    private Color waveCompleteTextColour = Color.white;
    private Color bigWaveImageColour = Color.white;

    public Image blackBarTop;
    public Image blackBarBottom;
    private RectTransform blackBarTopTransform;
    private RectTransform blackBarBottomTransform;

    /// <summary>
    /// Only EndWaveAnimationRoutine resets this to false. The other routines only read it.
    /// </summary>
    public bool skipEndWaveRoutine = false;

    void OnEnable()
    {
        blackBarBottom.enabled = true;
        blackBarTop.enabled = true;

        blackBarTopTransform = blackBarTop.GetComponent<RectTransform>();
        blackBarBottomTransform = blackBarBottom.GetComponent<RectTransform>();
        // Both bars are stretched to the canvas width here, and again in Start one frame later
        // once the canvas has its final size.
        float canvasWidth = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;
        blackBarBottomTransform.sizeDelta = new Vector2(canvasWidth, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(canvasWidth, blackBarTopTransform.sizeDelta.y);

        bigWaveImageTransform = bigWaveImage.GetComponent<RectTransform>();
    }

    IEnumerator Start()
    {
        yield return null;//Wait a frame to get the proper canvas size
        float canvasWidth = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;
        blackBarBottomTransform.sizeDelta = new Vector2(canvasWidth, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(canvasWidth, blackBarTopTransform.sizeDelta.y);
    }

    [ContextMenu("Setup")]
    public void Setup()
    {
        if (challenge != null)
        {
            waveImage.SetActive(true);
            // Only this first instance of the Link child is destroyed after the loop. Icons cloned
            // from it keep their own copy.
            GameObject prefabGO = waveImage.transform.FindChild("Link").gameObject;
            Vector3 sizeDelta = new Vector3();
            Vector3 localScale = new Vector3(1, 1, 1);

            int waveCount = challenge.fights.Count;

            waveIcons = new Image[waveCount];
            // waveNumber stays 0, so every icon starts with its blank sprite.
            int waveNumber = 0;

            // The template itself becomes icon 0. Each pass positions the current waveImage,
            // stores its Image and, except on the last pass, clones it. waveImage therefore ends
            // up referring to the last icon, whose parent WaveCompleteIconThing later uses.
            for (int i = 0; i < waveCount; i++)
            {
                sizeDelta.x = GetIconXPosition(i, waveCount);
                waveImage.transform.localPosition = sizeDelta;

                waveIcons[i] = waveImage.GetComponent<Image>();
                waveIcons[i].sprite = i < waveNumber ? filledSprites[i] : blankSprites[i];

                if (i < (waveCount - 1))
                {
                    Transform parent = waveImage.transform.parent;
                    waveImage = Instantiate(waveImage);
                    waveImage.transform.SetParent(parent);
                    // Scale is reset after reparenting so each clone matches the template's unit
                    // scale.
                    waveImage.transform.localScale = localScale;
                }
            }
            Destroy(prefabGO);
        }
        else
        {
            Debug.LogError("Null Challenge");
        }
    }

    /// <summary>
    /// Returns the x offset that centres icon index in a row of max icons, with a step of iconWidth
    /// + iconSpacing. Example with 80 and 10 (step 90) and max 4: brackets is 2, and the indices
    /// give -135, -45, 45 and 135.
    /// </summary>
    float GetIconXPosition(int index, int max)
    {
        float position = 0;
        if (max == 0)
        {
            position = 0;
        }
        else if ((max % 2) == 0)
        {
            int brackets = max / 2;
            position = (-((iconSpacing + iconWidth) * 0.5f) + (((iconSpacing + iconWidth) * -(brackets - (index + 1)))));
        }
        else
        {
            // For an odd count the middle icon sits at 0. For example, max 3 gives brackets 2 and
            // offsets -90, 0 and 90.
            int brackets = Mathf.CeilToInt(max / 2.0f);
            position = (((iconSpacing + iconWidth) * (-(brackets - (index + 1)))));
        }
        return position;
    }

    public void SetBigWaveImage(int waveIndex)
    {
        // bigWaveSprites is indexed by wave, so it needs one sprite per fight.
        bigWaveImage.GetComponent<Image>().sprite = bigWaveSprites[waveIndex];
        bigWaveImage.SetActive(true);
    }

    [ContextMenu("Fill Random Icon")]
    void FillRandomIcon()
    {
        // Editor-only trigger that plays the fill animation on a random icon.
        StartCoroutine(WaveCompleteIconThing(Random.Range(0,waveIcons.Length)));
    }

    public void WaveTransition(int toWaveIndex)
    {
        StartCoroutine(WaveTransitionRoutine(toWaveIndex));
    }

    /// <summary>
    /// For wave 0 there is no previous wave, so only the intro plays. Otherwise the outro and the
    /// icon fill are awaited in turn. The intro is started without waiting, so this routine
    /// finishes while the intro runs.
    /// </summary>
    IEnumerator WaveTransitionRoutine(int toWaveIndex)
    {
        int fromWaveIndex = toWaveIndex - 1;

        if (fromWaveIndex < 0)
        {
            StartCoroutine(StartNewWaveTransition(toWaveIndex));
        }
        else
        {
            yield return StartCoroutine(EndOldWaveTransition(fromWaveIndex));
            yield return StartCoroutine(WaveCompleteIconThing(fromWaveIndex));
            StartCoroutine(StartNewWaveTransition(toWaveIndex));
        }
    }

    public void EndWaveAnimation(int toWaveIndex)
    {
        StartCoroutine(EndWaveAnimationRoutine(toWaveIndex));
    }

    /// <summary>
    /// Unlike WaveTransitionRoutine, this does not start the next wave. It also skips filling the
    /// icon when everyone is dead.
    /// </summary>
    IEnumerator EndWaveAnimationRoutine(int toWaveIndex)
    {
        int fromWaveIndex = toWaveIndex - 1;
        yield return StartCoroutine(EndOldWaveTransition(fromWaveIndex));
        if (!GameManager.AllDead)
        {
            yield return StartCoroutine(WaveCompleteIconThing(fromWaveIndex));
        }
        skipEndWaveRoutine = false;
    }

    public void FillIconAnimation(int fromWaveIndex)
    {
        StartCoroutine(WaveCompleteIconThing(fromWaveIndex));
    }

    public void StartWaveAnimation(int toWaveIndex)
    {
        StartCoroutine(StartNewWaveTransition(toWaveIndex));
    }

    /// <summary>
    /// Clones the big wave image and hides the original and the wave text. It then moves and
    /// shrinks the clone onto the finished wave's icon over about one second, easing in with t*t.
    /// The icon shows its blank sprite during the flight and its filled sprite afterwards.
    /// </summary>
    IEnumerator WaveCompleteIconThing(int fromWaveIndex)
    {
        waveIcons[fromWaveIndex].sprite = blankSprites[fromWaveIndex];

        // Clears the highlight outline that StartNewWaveTransition put on the active wave's icon.
        for (int i = 0; i < waveIcons.Length; i++)
        {
            waveIcons[i].GetComponent<Outline>().enabled = false;
        }

        RectTransform iconTransform = ((GameObject)Instantiate(bigWaveImage)).GetComponent<RectTransform>();
        iconTransform.gameObject.SetActive(true);
        iconTransform.SetParent(waveImage.transform.parent);
        iconTransform.localScale = Vector3.one;

        bigWaveImage.SetActive(false);
        waveCompleteTextObject.SetActive(false);

        Vector2 startPos = new Vector2(0, (-540 - iconTransform.parent.localPosition.y) + bigWaveImage.transform.localPosition.y);
        Vector2 endPos = waveIcons[fromWaveIndex].rectTransform.anchoredPosition;

        Vector2 startSize = iconTransform.sizeDelta;
        Vector2 endSize = waveIcons[fromWaveIndex].rectTransform.sizeDelta;

        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime;
            // While skipping, t is forced to 1, so the clone snaps straight to the icon. With no
            // yield, the loop ends in the same frame.
            if (t > 1 || skipEndWaveRoutine)
                t = 1;
            iconTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, t * t);
            iconTransform.sizeDelta = Vector2.Lerp(startSize, endSize, t * t);
            if (!skipEndWaveRoutine)
                yield return null;
        }

        Destroy(iconTransform.gameObject);
        waveIcons[fromWaveIndex].GetComponent<Outline>().enabled = false;
        waveIcons[fromWaveIndex].sprite = filledSprites[fromWaveIndex];
    }

    IEnumerator EndOldWaveTransition(int fromWaveIndex)
    {
        // A negative index means no wave has finished, so nothing is shown.
        if (fromWaveIndex >= 0)
        {
            bool challengeFailed = GameManager.AllDead;
            // Failure takes precedence. Completion means the finished wave is the last fight of
            // Arena.CurrentChallenge. For example, with 5 fights, fromWaveIndex 4 shows the
            // challenge-complete text.
            bool challengeComplete = !challengeFailed && fromWaveIndex >= Arena.CurrentChallenge.fights.Count-1;
            if (challengeFailed)
            {
                challengeFailedTextObject.SetActive(true);
            }
            else if (challengeComplete)
            {
                challengeCompleteTextObject.SetActive(true);
            }
            else
            {
                waveCompleteTextObject.SetActive(true);
            }

            if (!challengeFailed)
            {
                SetBigWaveImage(fromWaveIndex);
            }
            else
            {
                bigWaveImage.SetActive(false);
            }

            

            // Picks the Text belonging to whichever of the three objects was just activated.
            Text waveCompleteText = challengeFailed? challengeFailedTextObject.GetComponent<Text>() : (challengeComplete? challengeCompleteTextObject.GetComponent<Text>(): waveCompleteTextObject.GetComponent<Text>());
            Image bigWaveImageImage = bigWaveImage.GetComponent<Image>();

            bigWaveImageColour.a = 0;
            waveCompleteTextColour.a = 0;

            if (!challengeFailed)
            {
                bigWaveImageImage.color = bigWaveImageColour;  
            }
            waveCompleteText.color = waveCompleteTextColour;

            float t = 0;
            while (t < 1)
            {
                // Setting t to 1 before the increment lets the clamp below hold it at 1, so the
                // fade finishes in this pass without yielding.
                if (skipEndWaveRoutine)
                    t = 1;
                // Fade-in runs at 2.5 per second (about 0.4 s) for single player or host, and at
                // 3.5 per second (about 0.29 s) otherwise. The image alpha follows t*t, and its
                // size shrinks from 1000 to 500 square.
                t += Time.deltaTime * (NetworkManager.IsSinglePlayerOrHost? 2.5f : 3.5f);
                if (t > 1)
                {
                    t = 1;
                }
                bigWaveImageColour.a = t * t;
                waveCompleteTextColour.a = t;
                if (!challengeFailed)
                {
                    bigWaveImageImage.color = bigWaveImageColour;
                    bigWaveImageTransform.sizeDelta = Vector2.Lerp(new Vector2(1000, 1000), new Vector2(500, 500), t * t);
                }
                waveCompleteText.color = waveCompleteTextColour;

                if(!skipEndWaveRoutine)
                    yield return null;
            }
            
            // Hold phase: t rises at 0.3 per second (about 3.3 s) or 0.8 per second (1.25 s), and
            // the phase is skipped entirely while skipEndWaveRoutine is set.
            t = 0;
            while (t < 1 && !skipEndWaveRoutine)
            {
                t += Time.deltaTime * (NetworkManager.IsSinglePlayerOrHost? 0.3f : 0.8f);
                if (t > 1)
                {
                    t = 1;
                }
                yield return null;
                
            }

            // Only the text fades out, over about a second. The big image stays visible until
            // WaveCompleteIconThing hides it.
            while (t > 0)
            {
                t -= Time.deltaTime;
                if (skipEndWaveRoutine)
                    t = 0;
                if (t < 0)
                {
                    t = 0;
                }
                waveCompleteTextColour.a = t;
                waveCompleteText.color = waveCompleteTextColour;
                if(!skipEndWaveRoutine)
                    yield return null;
            }

            // All three texts are deactivated whichever one was shown.
            challengeFailedTextObject.SetActive(false);
            challengeCompleteTextObject.SetActive(false);
            waveCompleteTextObject.SetActive(false);
        }
    }

    IEnumerator StartNewWaveTransition(int toWaveIndex)
    {
        // Indices past the last icon only wait one frame.
        if (toWaveIndex <= waveIcons.Length - 1)
        {
            // Highlights the new wave's icon. WaveCompleteIconThing removes the highlight when
            // that wave finishes.
            waveIcons[toWaveIndex].GetComponent<Outline>().enabled = true;
            if (toWaveIndex >= 0)
            {
                SetBigWaveImage(toWaveIndex);

                Text waveCompleteText = waveCompleteTextObject.GetComponent<Text>();
                Image bigWaveImageImage = bigWaveImage.GetComponent<Image>();

                bigWaveImageColour.a = 0;
                waveCompleteTextColour.a = 1;

                bigWaveImageImage.color = bigWaveImageColour;
                waveCompleteText.color = waveCompleteTextColour;

                // The image fades in over 0.25 s, holds for about 2.9 s at 0.35 per second, then
                // fades out with the text over one second. None of these loops read
                // skipEndWaveRoutine.
                float t = 0;
                while (t < 1)
                {
                    t += Time.deltaTime * 4f;
                    if (t > 1)
                    {
                        t = 1;
                    }
                    bigWaveImageColour.a = t * t;
                    bigWaveImageImage.color = bigWaveImageColour;
                    yield return null;
                }
                
                t = 0;
                while (t < 1)
                {
                    t += Time.deltaTime * 0.35f;
                    if (t > 1)
                    {
                        t = 1;
                    }
                    yield return null;
                }

                while (t > 0)
                {
                    t -= Time.deltaTime;
                    if (t < 0)
                    {
                        t = 0;
                    }
                    bigWaveImageColour.a = t;
                    waveCompleteTextColour.a = t;
                    bigWaveImageImage.color = bigWaveImageColour;
                    waveCompleteText.color = waveCompleteTextColour;
                    yield return null;
                }

                waveCompleteTextObject.SetActive(false);
                bigWaveImage.SetActive(false);
            }
        }
        else
        {
            yield return null;
        }
    }

    public void BlackBarsIn()
    {
        StartCoroutine(BlackBarsInRoutine());
    }

    /// <summary>
    /// The bottom bar slides in from the left and the top bar from the right, each over one third
    /// of a second with a t*t ease. t2 starts at -0.54, so the top bar begins 0.18 s later. The
    /// loop runs until both reach 1.
    /// </summary>
    IEnumerator BlackBarsInRoutine()
    {
        blackBarBottom.enabled = true;
        blackBarTop.enabled = true;
        float canvasWidth = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;
        blackBarBottomTransform.sizeDelta = new Vector2(canvasWidth, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(canvasWidth, blackBarTopTransform.sizeDelta.y);
        canvasWidth += 1;//Just a bit of leniency

        Vector2 startBottom = new Vector2(-canvasWidth, blackBarBottomTransform.anchoredPosition.y);
        Vector2 endBottom = new Vector2(0, blackBarBottomTransform.anchoredPosition.y);
        Vector2 startTop = new Vector2(canvasWidth, blackBarTopTransform.anchoredPosition.y);
        Vector2 endTop = new Vector2(0, blackBarTopTransform.anchoredPosition.y);

        float t1 = 0;
        float t2 = -0.54f;

        while (t1 < 1 || t2 < 1)
        {
            t1 += Time.deltaTime * 3;
            t2 += Time.deltaTime * 3;
            float t1L = Mathf.Clamp01(t1);
            float t2L = Mathf.Clamp01(t2);

            blackBarBottomTransform.anchoredPosition = Vector2.Lerp(startBottom, endBottom, t1L * t1L);
            blackBarTopTransform.anchoredPosition = Vector2.Lerp(startTop, endTop, t2L * t2L);
            yield return null;
        }
    }
    public void BlackBarsOut()
    {
        StartCoroutine(BlackBarsOutRoutine());
    }

    /// <summary>
    /// Reverses BlackBarsInRoutine, this time delaying the bottom bar by 0.18 s. Both bars are
    /// disabled once they are off screen.
    /// </summary>
    IEnumerator BlackBarsOutRoutine()
    {
        float canvasWidth = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;
        blackBarBottomTransform.sizeDelta = new Vector2(canvasWidth, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(canvasWidth, blackBarTopTransform.sizeDelta.y);
        canvasWidth += 1;//Just a bit of leniency

        Vector2 startBottom = new Vector2(0, blackBarBottomTransform.anchoredPosition.y);
        Vector2 endBottom = new Vector2(-canvasWidth, blackBarBottomTransform.anchoredPosition.y);
        Vector2 startTop = new Vector2(0, blackBarTopTransform.anchoredPosition.y);
        Vector2 endTop = new Vector2(canvasWidth, blackBarTopTransform.anchoredPosition.y);

        float t1 = -0.54f;
        float t2 = -0.0f;

        while (t1 < 1 || t2 < 1)
        {
            t1 += Time.deltaTime * 3;
            t2 += Time.deltaTime * 3;
            float t1L = Mathf.Clamp01(t1);
            float t2L = Mathf.Clamp01(t2);

            blackBarBottomTransform.anchoredPosition = Vector2.Lerp(startBottom, endBottom, t1L * t1L);
            blackBarTopTransform.anchoredPosition = Vector2.Lerp(startTop, endTop, t2L * t2L);
            yield return null;
        }

        blackBarBottom.enabled = false;
        blackBarTop.enabled = false;
    }
}

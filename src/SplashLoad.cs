/*
 * Runs the splash screen: it shows build text, fades the screen in, holds it, fades it out, then
 * loads the menu scene, or the scene named in LevelLoadOverride when that is set. A skip button
 * jumps straight to the same scene once 0.3 seconds of real time have passed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashLoad : MonoBehaviour
{
    public Image fadeImage;
    public Text earlyAccessVersionText;
    public Text buildInfoText;
    public static string LevelLoadOverride = string.Empty;
    private void Awake()
    {
        GameManager.InMenu = true;
        PaintTheTownRed.ReadBuildInfo();
        this.earlyAccessVersionText.text = "Early Access";
        this.buildInfoText.text = "v" + PaintTheTownRed.RuntimeVersion + "     r" + PaintTheTownRed.RuntimeBuildID;
    }
    private IEnumerator Start()
    {
        Color fadeColour = this.fadeImage.color;
        fadeColour.a = 1f;
        this.fadeImage.color = fadeColour;
        float t = 1f;
        while (t >= 0f)
        {
            t -= Time.deltaTime;
            // Alpha is t squared, which falls from 1 to 0 over about one second, e.g. t = 0.5
            // gives 0.25.
            fadeColour.a = t * t;
            this.fadeImage.color = fadeColour;
            yield return null;
        }
        t = 4f;
        while (t >= 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }
        fadeColour.a = 1f;
        t = 1f;
        while (t >= 0f)
        {
            t -= Time.deltaTime;
            fadeColour.a = 1f - t * t;
            this.fadeImage.color = fadeColour;
            yield return null;
        }
        // Forces alpha to exactly 1, because the last loop step can leave t slightly below 0 and
        // alpha just under 1.
        fadeColour.a = 1f;
        this.fadeImage.color = fadeColour;
        t = 0.1f;
        while (t >= 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }
        if (!string.IsNullOrEmpty(SplashLoad.LevelLoadOverride))
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(SplashLoad.LevelLoadOverride);
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("FinalMenu");
        }
        yield break;
    }
    private void Update()
    {
        // The 0.3 second real-time guard ignores presses made right at startup.
        if (Time.realtimeSinceStartup > 0.3f && InputSystem.GetButtonDown(20))
        {
            if (!string.IsNullOrEmpty(SplashLoad.LevelLoadOverride))
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(SplashLoad.LevelLoadOverride);
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("FinalMenu");
            }
        }
    }
}

/*
 * Runs the in-game phone: showing and hiding it, stepping through a fixed set of message objects,
 * and timed sniper and win texts. Each visible change calls Vibrate to play the vibrate clip.
 * Phone.Instance is set in OnEnable so that static DoWonMessages can reach the active phone. The
 * sniper text uses a timer field shared by the show and hide calls, and a hide request ends the
 * running routine on its next frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Phone : MonoBehaviour
{
	public AudioClip vibrateClip;
    public GameObject phoneRenderer;
    public GameObject[] messages;
    /// <summary>
    /// Cached in OnEnable, so changes to the messages array after that are not seen.
    /// </summary>
    int numMessages;
    int currentMessage = 0;

    public GameObject sniperMessage;
    public GameObject wonMessage1;
    public GameObject wonMessage2;
    float sniperTextTimer = 0f;

    public static Phone Instance;

    private void OnEnable()
    {
        Instance = this;
        numMessages = messages.Length;
	}

    [ContextMenu("Show Phone")]
    public void ShowPhone()
    {
        phoneRenderer.SetActive(true);
    }

    [ContextMenu("Hide Phone")]
    public void HidePhone()
    {
        phoneRenderer.SetActive(false);
    }

    [ContextMenu("Next Message")]
    public void NextMessage()
    {
        // Stops on the last message: with 3 messages and currentMessage 2, 3 <= 3 returns.
        if(numMessages <= currentMessage + 1)
            return;

        StartCoroutine(NextMessageRoutine());
    }

    IEnumerator NextMessageRoutine()
    {
        Vibrate();
        // The vibration plays 0.2 seconds before the message changes.
        yield return new WaitForSeconds(0.2f);

        messages[currentMessage].SetActive(false);
        currentMessage++;
        messages[currentMessage].SetActive(true);
    }

    public void ShowSniperTxt()
    {
        // Resetting the shared timer restarts the five-second countdown of any routine already
        // running.
        sniperTextTimer = 0;
        StartCoroutine(SniperTxtRoutine());
    }

    public void HideSniperTxt()
    {
        // Setting the timer to its limit makes a running SniperTxtRoutine leave its loop on the
        // next frame.
        sniperTextTimer = 5f;
        if(sniperMessage)
        {
            sniperMessage.SetActive(false);
        }
    }

    IEnumerator SniperTxtRoutine()
    {
        sniperMessage.SetActive(true);
        Vibrate();

        while(sniperTextTimer < 5f)
        {
            sniperTextTimer += Time.deltaTime;
            yield return null;
        }
        sniperMessage.SetActive(false);
    }

	public void Vibrate()
	{
		JALVIRIOSoundManager.PlayOneShot(vibrateClip, transform.position, JALVIRIOSoundManager.SoundType.Effect);
	}

    public static void DoWonMessages()
    {
        // The coroutine runs on Instance, so it needs a Phone that has been enabled.
        Instance.StartCoroutine(Instance.WonMessagesRoutine());
    }

    IEnumerator WonMessagesRoutine()
    {
        wonMessage1.SetActive(true);
        Vibrate();
        float t = 0;
        // After five seconds of scaled time the first win message is swapped for the second.
        while(t < 5f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        wonMessage1.SetActive(false);
        wonMessage2.SetActive(true);
        Vibrate();
    }
}

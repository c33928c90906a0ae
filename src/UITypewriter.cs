/*
 * Reveals a Text's authored string one character at a time after an initial delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITypewriter : MonoBehaviour
{
    public Text text;
    public float charWait = 0.1f;
    public float timeBeforeStart;
    private IEnumerator Start()
    {
        int numChars = this.text.text.Length;
        string finalText = this.text.text;
        string newText = string.Empty;
        this.text.text = newText;
        yield return new WaitForSeconds(this.timeBeforeStart);
        for (int i = 0; i < numChars; i++)
        {
            // Total time is timeBeforeStart plus one charWait per character, e.g. 10 characters at
            // 0.1 s take 1 second after the delay.
            yield return new WaitForSeconds(this.charWait);
            newText += finalText[i];
            this.text.text = newText;
        }
        this.text.text = finalText;
        yield break;
    }
}

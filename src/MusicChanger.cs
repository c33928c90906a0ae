/*
 * Stops every audio source at start and picks a random clip index. Pressing M then advances to the
 * next clip, wrapping to 0, and plays it on all sources at once.
 */
using UnityEngine;
public class MusicChanger : MonoBehaviour {
    public AudioClip[] clips;
    public AudioSource[] sources;
    public int currentIndex;
	/// <summary>
	/// Start only stops the sources. No clip plays until M is pressed or ChangeMusic is called.
	/// </summary>
	void Start () {
        currentIndex = Random.Range(0, clips.Length);
        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].Stop();
        }
	}
	void Update () {
        if (Input.GetKeyDown(KeyCode.M))
        {
            currentIndex = currentIndex + 1;
            if (currentIndex >= clips.Length)
            {
                currentIndex = 0;
            }
                ChangeMusic(currentIndex);
        }
	}
    public void ChangeMusic(int musicId)
    {
        // An index past the end of clips wraps to 0.
        if (musicId >= clips.Length)
            musicId = 0;
        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].Stop();
            sources[i].clip = clips[musicId];
            sources[i].Play();
        }
    }
}

/*
 * Pairs track names with audio clips by matching array index.
 */
using UnityEngine;

public class LevelEditorMusic : MonoBehaviour
{
    public string[] names;
    public AudioClip[] clips;
}

/*
 * When a new level has just been loaded, resets game state for the active scene once, clears the
 * flag, then removes this component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AddMissingManagers : MonoBehaviour
{
    public GameObject managersPrefab;

    public void Awake()
    {
        if (GameManager.LoadedNewLevel)
        {
            GameManager.FullResetForNewLevel(SceneManager.GetActiveScene().name);
            GameManager.LoadedNewLevel = false;
        }

        Destroy(this);
    }
}

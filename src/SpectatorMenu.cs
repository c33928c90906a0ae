/*
 * Shows a spectator panel in multiplayer while the local player is dead and play is still going
 * on, and hides it otherwise. OnEnable starts the panel hidden, and Update changes it only when
 * the game state no longer matches the showing flag. The two camera methods pass through to the
 * level's spectator camera only if a LevelProgression instance exists.
 */
using UnityEngine;
using Beebyte.Obfuscator;



public class SpectatorMenu : MonoBehaviour
{
    public GameObject textHost;
    public GameObject textClient;

    private CanvasGroup canvasGroup;

    /// <summary>
    /// Lets Update set up the panel once per showing instead of every frame.
    /// </summary>
    private bool showing = false;

    private static Vector2 HostSize = new Vector2(770f, 250f);
    private static Vector2 ClientSize = new Vector2(770f, 183f);

    void OnEnable()
    {
        if (NetworkManager.IsSinglePlayer)
        {
            // Disabling first keeps Update from running before Destroy removes the object at the
            // end of the frame.
            enabled = false;
            Destroy(gameObject);
            return;
        }

        showing = false;
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
    }

    void Update()
    {
        if (!showing && GameManager.IsDead && !GameManager.AllDead && !GameManager.HasWon && (!GameManager.IsArena || !GameManager.ArenaEnd))
        {
            showing = true;
            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;

            // The host panel is 250 units tall and the client panel 183; both are 770 wide.
            GetComponent<RectTransform>().sizeDelta = NetworkManager.IsHost ? HostSize : ClientSize;

            textHost.SetActive(NetworkManager.IsMultiplayerAndHost);
            textClient.SetActive(NetworkManager.IsMultiplayerAndNotHost);
        }
        else if (showing && (!GameManager.IsDead || GameManager.AllDead || GameManager.HasWon || (GameManager.IsArena && GameManager.ArenaEnd)))
        {
            // This hide test is the exact negation of the show test above, so the panel cannot
            // switch back and forth between frames.
            showing = false;
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }
    }

    [SkipRename]
    public void NextCamera()
    {
        if (LevelProgression.Instance)
        {
            LevelProgression.Instance.NextSpectatorCameraPosition();
        }
    }

    [SkipRename]
    public void PreviousCamera()
    {
        if (LevelProgression.Instance)
        {
            LevelProgression.Instance.PreviousSpectatorCameraPosition();
        }
    }
}

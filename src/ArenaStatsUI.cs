/*
 * Controls the arena stats panel shown between waves and at the end of a challenge. Which buttons
 * appear depends on whether the challenge ended and on the network role: single player,
 * multiplayer host or multiplayer client. The panel is hidden and shown through its CanvasGroup
 * alpha, raycast and interactable flags rather than by deactivation, so NextWave and ResturnToMenu
 * check alpha to act only while it is visible. Show also triggers the wave stats, picks a default
 * selected control and sets the panel height.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArenaStatsUI : MonoBehaviour
{
    private const float SinglePlayerHeight = 180;
    private const float MultiplayerHeight = 320;

    public GameObject firstOption;
    public GameObject nextWaveButton;
    public GameObject nextLevelButton;
    public GameObject quitToMenuButton;
    public GameObject restartChallengeButton;
    public GameObject returnToMenuButton;
    public FinalMenuAnyLevelSelect anyLevelSelect;

    public GameObject[] multiplayerObjects;

    CanvasGroup canvasGroup;

    bool showing = false;
    /// <summary>
    /// Set by Show so that ResturnToMenu can ignore presses made within half a second of the panel
    /// appearing.
    /// </summary>
    float showTime = 0;

    void OnEnable()
    {
        // The same button rules as Show, but keyed on whether everyone is dead.
        nextWaveButton.SetActive(!GameManager.AllDead && NetworkManager.IsSinglePlayerOrHost);
        quitToMenuButton.SetActive(!GameManager.AllDead);
        restartChallengeButton.SetActive(GameManager.AllDead && NetworkManager.IsSinglePlayer);
        anyLevelSelect.gameObject.SetActive(GameManager.AllDead && NetworkManager.IsMultiplayerAndHost);
        nextLevelButton.SetActive(GameManager.AllDead && NetworkManager.IsMultiplayerAndHost);
        returnToMenuButton.SetActive(GameManager.AllDead);
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void OnDisable()
    {
    }

    public void Show(bool endChallenge)
    {
        showTime = Time.unscaledTime;
        showing = true;
        nextWaveButton.SetActive(!endChallenge && NetworkManager.IsSinglePlayerOrHost);
        quitToMenuButton.SetActive(!endChallenge);
        restartChallengeButton.SetActive(endChallenge && NetworkManager.IsSinglePlayer);
        anyLevelSelect.gameObject.SetActive(endChallenge && NetworkManager.IsMultiplayerAndHost);
        nextLevelButton.gameObject.SetActive(endChallenge && NetworkManager.IsMultiplayerAndHost);
        returnToMenuButton.SetActive(endChallenge);
        GetComponent<EndOfArenaWaveStats>().ShowStats();
        ShowGroup(endChallenge);

        // Default selection: a host at challenge end gets the level scroller, a client gets the
        // return or quit button, and single player gets next wave or restart.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            if (endChallenge)
            {
                InputSystem.SelectUIObject(anyLevelSelect.scrollerMode.gameObject);
            }
            else
            {
                InputSystem.SelectUIObject(nextWaveButton);
            }
        }else if (NetworkManager.IsMultiplayerAndNotHost)
        {
            InputSystem.SelectUIObject(endChallenge ? returnToMenuButton : quitToMenuButton);
        }
        else
        {
            if (!endChallenge)
            {
                InputSystem.SelectUIObject(nextWaveButton);
            }
            else
            {
                InputSystem.SelectUIObject(restartChallengeButton);
            }
        }
    }

    public void Hide()
    {
        HideGroup();
        showing = false;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void RestartChallenge()
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            anyLevelSelect.LoadLevel();
        }
        else if (NetworkManager.IsSinglePlayer)
        {
            GameManager.RestartLevel();
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void NextWave()
    {
        if (canvasGroup.alpha > 0 && NetworkManager.IsSinglePlayerOrHost)
        {
            Arena arena = FindObjectOfType<Arena>();
            arena.BeginNextWave();
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void ResturnToMenu()
    {
        // For example, if Show ran at an unscaled time of 10.0, presses count only after 10.5.
        if (canvasGroup.alpha > 0 && showTime < Time.unscaledTime - 0.5f)
        {
            GameManager.LoadMenu(true);
        }
    }

    void HideGroup()
    {
        // Changes state only when the panel is currently visible.
        if (canvasGroup.alpha > 0)
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }
    }

    void ShowGroup(bool showLevelOptions)
    {
        // The level select is reset to the current level only when the panel goes from hidden to
        // shown.
        if (canvasGroup.alpha < 1)
        {
            anyLevelSelect.SetToCurrentLevel();
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
            // The taller 320 height with multiplayerObjects shown is used only for a host at
            // challenge end. Every other case gets 180 with those objects hidden.
            if (NetworkManager.IsMultiplayerAndHost && showLevelOptions)
            {
                ObjectUtils.ActivateGameobjects(multiplayerObjects);
                RectTransform panelRectTransform = GetComponent<RectTransform>();
                Vector2 sizeDelta = panelRectTransform.sizeDelta;
                sizeDelta.y = MultiplayerHeight;
                panelRectTransform.sizeDelta = sizeDelta;
            }
            else
            {
                ObjectUtils.DeactivateGameobjects(multiplayerObjects);
                RectTransform panelRectTransform = GetComponent<RectTransform>();
                Vector2 sizeDelta = panelRectTransform.sizeDelta;
                sizeDelta.y = SinglePlayerHeight;
                panelRectTransform.sizeDelta = sizeDelta;
            }
        }
    }
}

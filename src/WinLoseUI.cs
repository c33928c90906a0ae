/*
 * Shows the end-of-level panel when the level is won or everyone is dead outside arena mode, and
 * hides it otherwise. On the first frame it is shown, it records the time, shows stats, and sets
 * buttons and focus for one of three cases: multiplayer host, multiplayer client or single player.
 * The restart and return buttons act only while the panel is visible. The return button also waits
 * half a second of unscaled time after the panel appears.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WinLoseUI : MonoBehaviour
{
    private const string ButtonText_ReturnToEditor = "RETURN TO EDITOR";
    private const float SinglePlayerHeight = 280f;
    private const float MultiplayerHeight = 450f;
    public GameObject firstOption;
    public Text winText;
    public Text loseText;
    private CanvasGroup canvasGroup;
    public GameObject restartButton;
    public GameObject nextLevelButton;
    public FinalMenuStandardButton returnToMenuText;
    public Dropdown levelDropdown;
    public GameObject[] multiplayerObjects;
    private bool showing;
    private float showTime;
    private FinalMenuAnyLevelSelect anyLevelSelect;
    private void OnEnable()
    {
        this.canvasGroup = base.GetComponent<CanvasGroup>();
        this.anyLevelSelect = base.GetComponentInChildren<FinalMenuAnyLevelSelect>();
        if (GameManager.IsUGC && LevelEditor.TestingLevel)
        {
            // When GameManager.IsUGC is set and the level is being tested from the editor, the
            // return button is relabelled to go back there.
            this.returnToMenuText.Label = LocalisationManager.Translate("RETURN TO EDITOR");
        }
    }

    private void LateUpdate()
    {
        if (GameManager.DeadOrWon && !GameManager.IsArena)
        {
            // The showing flag makes this setup run once rather than every frame.
            if (!this.showing)
            {
                this.showTime = Time.unscaledTime;
                this.showing = true;
                base.GetComponent<EndOfLevelStats>().ShowStats();
                this.ShowGroup();
                // The host picks the next level with the level selector, clients get only the
                // return button, and single player gets restart with focus.
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    this.anyLevelSelect.SetToCurrentLevel();
                    this.restartButton.SetActive(false);
                    this.nextLevelButton.SetActive(true);
                    InputSystem.SelectUIObject(this.anyLevelSelect.scrollerMode.gameObject);
                }
                else if (NetworkManager.IsMultiplayerAndNotHost)
                {
                    this.restartButton.SetActive(false);
                    this.nextLevelButton.SetActive(false);
                    InputSystem.SelectUIObject(this.returnToMenuText.gameObject);
                }
                else
                {
                    this.restartButton.SetActive(true);
                    this.nextLevelButton.SetActive(false);
                    InputSystem.SelectUIObject(this.restartButton);
                }
                this.winText.enabled = GameManager.HasWon;
                this.loseText.enabled = GameManager.AllDead;
            }
            // Each frame, the host's next-level button is hidden only when the selector is on
            // index 2 and no FinalMenuUGCLevels level is selected.
            if (NetworkManager.IsMultiplayerAndHost)
            {
                this.nextLevelButton.SetActive(this.anyLevelSelect.scrollerMode.index != 2 || FinalMenuUGCLevels.SelectedLevel != null);
            }
        }
        else
        {
            this.HideGroup();
        }
    }
    [Beebyte.Obfuscator.SkipRename]
    public void RestartLevel()
    {
        // Clicks while the panel is hidden do nothing, and for a multiplayer client neither branch
        // runs.
        if (this.canvasGroup.alpha > 0f)
        {
            if (NetworkManager.IsMultiplayerAndHost)
            {
                this.anyLevelSelect.LoadLevel();
            }
            else if (NetworkManager.IsSinglePlayer)
            {
                GameManager.RestartLevel();
            }
        }
    }
    [Beebyte.Obfuscator.SkipRename]
    public void ResturnToMenu()
    {
        // Unscaled time keeps the 0.5 second guard independent of slow motion, so a press carried
        // over from the moment the panel appeared is ignored.
        if (this.canvasGroup.alpha > 0f && this.showTime < Time.unscaledTime - 0.5f)
        {
            if (LevelEditor.TestingLevel && SceneManager.GetActiveScene().name == "LevelEditorPlay")
            {
                GameManager.LoadLevelEditor();
            }
            else
            {
                GameManager.LoadMenu(true);
            }
        }
    }

    private void HideGroup()
    {
        // Hiding also blocks raycasts and interaction, and the alpha check skips the writes when
        // the panel is already hidden.
        if (this.canvasGroup.alpha > 0f)
        {
            this.canvasGroup.alpha = 0f;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.interactable = false;
        }
    }

    private void ShowGroup()
    {
        if (this.canvasGroup.alpha < 1f)
        {
            this.canvasGroup.alpha = 1f;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.interactable = true;
            // The host layout shows the multiplayer objects and grows the panel to 450 high.
            // Clients and single player hide those objects and use 280.
            if (NetworkManager.IsMultiplayerAndHost)
            {
                ObjectUtils.ActivateGameobjects(this.multiplayerObjects);
                RectTransform rectTransform = base.GetComponent<RectTransform>();
                Vector2 sizeDelta = rectTransform.sizeDelta;
                sizeDelta.y = 450f;
                rectTransform.sizeDelta = sizeDelta;
                return;
            }
            ObjectUtils.DeactivateGameobjects(this.multiplayerObjects);
            RectTransform singleRectTransform = base.GetComponent<RectTransform>();
            Vector2 singleSizeDelta = singleRectTransform.sizeDelta;
            singleSizeDelta.y = 280f;
            singleRectTransform.sizeDelta = singleSizeDelta;
        }
    }
}

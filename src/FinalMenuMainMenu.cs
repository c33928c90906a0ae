/*
 * Drives the top-level menu by switching which CanvasGroups are visible and accept input. Awake
 * hides every section group and then shows the menu's own child groups. Each section method hides
 * the menu, turns one section group fully on, starts that section's transition, and records which
 * main-menu button should get focus later. Show later turns the child groups back on, turns all
 * sections off and selects that recorded button. Update jumps straight to the coop section once
 * the menu has existed for over a second, is showing, and a multiplayer session is active.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuMainMenu : MonoBehaviour
{
    public CanvasGroup[] childGroups;
    private FinalMenuTransition transition;

    public CanvasGroup[] sectionGroups;
    public CanvasGroup scenariosSoloGroup;
    public CanvasGroup arenaSoloGroup;
    public CanvasGroup coopGroup;
    public CanvasGroup optionsGroup;
    public CanvasGroup userLevelsGroup;
    public CanvasGroup creditsGroup;
    public CanvasGroup beneathGroup;

    public GameObject selectThisButton;

    public GameObject scenarioButton;
    public GameObject beneathButton;
    public GameObject arenaButton;
    public GameObject ugcButton;
    public GameObject optionsButton;
    public GameObject creditsButton;

    void Awake()
    {
        transition = GetComponent<FinalMenuTransition>();

        // Sections start invisible and ignore clicks and raycasts, so only the main menu's own
        // groups can take input until a section method opens one.
        for (int i = 0; i < sectionGroups.Length; ++i)
        {
            sectionGroups[i].alpha = 0f;
            sectionGroups[i].interactable = false;
            sectionGroups[i].blocksRaycasts = false;
        }

        // Show uses the transition fetched above and the section loop, so this call has to come
        // after both.
        Show();
    }

    void OnEnable()
    {
        // The sibling FinalMenuTransition is fetched again on every enable, so Show, Hide and
        // Update have it even when enabling happens before Awake has run.
        transition = GetComponent<FinalMenuTransition>();
    }

    /// <summary>
    /// Counts unscaled seconds since this component was created, so it keeps advancing when
    /// Time.timeScale is zero. Nothing shown resets it, so the one-second delay in Update applies
    /// only once per instance.
    /// </summary>
    private float timeInMenu = 0f;
    void Update()
    {
        // ScenariosCoop runs on every frame in which all three conditions hold, not just once.
        if (timeInMenu > 1f && transition.Showing && NetworkManager.IsMultiplayer)
        {
            ScenariosCoop();
        }

        timeInMenu += Time.unscaledDeltaTime;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ScenariosSolo()
    {
        Hide();

        scenariosSoloGroup.alpha = 1f;
        scenariosSoloGroup.interactable = true;
        scenariosSoloGroup.blocksRaycasts = true;
        scenariosSoloGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        // Show reads this field to return focus to the button that opened the section. Both
        // scenario sections share scenarioButton.
        selectThisButton = scenarioButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ArenaSolo()
    {
        Hide();

        arenaSoloGroup.alpha = 1f;
        arenaSoloGroup.interactable = true;
        arenaSoloGroup.blocksRaycasts = true;
        arenaSoloGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        selectThisButton = arenaButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ScenariosCoop()
    {
        Hide();

        coopGroup.alpha = 1f;
        coopGroup.interactable = true;
        coopGroup.blocksRaycasts = true;
        coopGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        // The coop section opened from scenarios gives focus back to the scenario button.
        // ArenaCoop opens the same group but records the arena button.
        selectThisButton = scenarioButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ArenaCoop()
    {
        Hide();

        coopGroup.alpha = 1f;
        coopGroup.interactable = true;
        coopGroup.blocksRaycasts = true;
        coopGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        selectThisButton = arenaButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Options()
    {
        Hide();

        optionsGroup.alpha = 1f;
        optionsGroup.interactable = true;
        optionsGroup.blocksRaycasts = true;
        optionsGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        selectThisButton = optionsButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void UserLevels()
    {
        Hide();

        userLevelsGroup.alpha = 1f;
        userLevelsGroup.interactable = true;
        userLevelsGroup.blocksRaycasts = true;
        userLevelsGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        selectThisButton = ugcButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Credits()
    {
        Hide();

        creditsGroup.alpha = 1f;
        creditsGroup.interactable = true;
        creditsGroup.blocksRaycasts = true;
        creditsGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        selectThisButton = creditsButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Beneath()
    {
        Hide();

        beneathGroup.alpha = 1f;
        beneathGroup.interactable = true;
        beneathGroup.blocksRaycasts = true;
        beneathGroup.GetComponent<FinalMenuTransition>().TransitionOn();

        selectThisButton = beneathButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void LevelEditor()
    {
        // Loads the editor scene directly. This menu does not hide or transition itself first.
        GameManager.LoadLevel("LevelEditor", false, -1, 0ul);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Quit()
    {
        GameManager.Quit();
    }
    
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Show()
    {
        for (int i = 0; i < childGroups.Length; ++i)
        {
            childGroups[i].alpha = 1f;
            childGroups[i].interactable = true;
            childGroups[i].blocksRaycasts = true;
        }
        
        // Child groups become interactable before the transition starts, so input is accepted
        // while the menu is still fading in.
        transition.TransitionOn();
        
        // Section alpha is left as it is here. Only input is cut, and each section's own
        // transition is run off to hide it.
        for (int i = 0; i < sectionGroups.Length; ++i)
        {
            sectionGroups[i].interactable = false;
            sectionGroups[i].blocksRaycasts = false;
            sectionGroups[i].GetComponent<FinalMenuTransition>().TransitionOff();
        }

        // FinalMenu.Instance may be absent, and the selection is cleared only when it exists.
        if (FinalMenu.Instance)
        {
            FinalMenu.Instance.SelectFinalMenuButton(null);
        }
        // Focus goes to the button of the last opened section. Before any section has been opened,
        // this is whatever the field was set to in the inspector, which may be null.
        InputSystem.SelectUIObject(selectThisButton);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Hide()
    {
        for (int i = 0; i < childGroups.Length; ++i)
        {
            childGroups[i].alpha = 0f;
            childGroups[i].interactable = false;
            childGroups[i].blocksRaycasts = false;
        }

        transition.TransitionOff();
        
        // Clears UI focus so a hidden main-menu button cannot stay selected by a controller while
        // the section is showing.
        InputSystem.SelectUIObject(null);
    }
}

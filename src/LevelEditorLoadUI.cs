/*
 * Rebuilds a scrolling list of level buttons by cloning a template once per level name. Each clone
 * is stacked 50 units below the previous one and loads its level by list index when clicked. The
 * content height is then resized to fit.
 */
using UnityEngine;

public class LevelEditorLoadUI : MonoBehaviour
{
    public RectTransform scrollContent;
    public GameObject templateButton;
    public GameObject[] buttons;

    /// <summary>
    /// A negative step places each button below the one before; its size matches the 50 used for
    /// the content height.
    /// </summary>
    private float offsetY = -50f;

    public void SetupLevelButtons(string[] levelNames)
    {
        // Buttons from the previous call are destroyed first; this needs buttons to be a non-null
        // array.
        for (int i = 0; i < buttons.Length; ++i)
        {
            Destroy(buttons[i]);
        }

        buttons = new GameObject[levelNames.Length];

        for (int i = 0; i < levelNames.Length; ++i)
        {
            RectTransform templateRect = templateButton.GetComponent<RectTransform>();
            
            buttons[i] = Instantiate(templateButton) as GameObject;
            RectTransform buttonRect = buttons[i].GetComponent<RectTransform>();
            // The clone is activated explicitly, so the template itself can stay inactive.
            buttons[i].SetActive(true);
            
            buttons[i].GetComponent<FinalMenuStandardButton>().Label = levelNames[i];
            
            buttonRect.SetParent(templateRect.parent);
            
            Vector2 pos = templateRect.anchoredPosition;
            
            // For i = 2, the button sits 100 units below the template.
            pos.y += offsetY * i;
            
            buttonRect.anchoredPosition = pos;
            buttonRect.sizeDelta = templateRect.sizeDelta;
            
            buttonRect.right = templateRect.right;
            buttonRect.localScale = templateRect.localScale;
            
            JALVIRIOButton button = buttons[i].GetComponent<JALVIRIOButton>();
            UnityEngine.UI.Button.ButtonClickedEvent evt = new UnityEngine.UI.Button.ButtonClickedEvent();
            // A per-iteration copy is captured; the loop variable is shared across iterations, so
            // capturing i would give every listener the final value.
            int thisI = i;
            evt.AddListener( () => { LoadLevel(thisI); } );
            // This replaces onClick entirely, dropping any listeners the clone copied from the
            // template.
            button.onClick = evt;
        }
        
        Vector2 sizeDelta = scrollContent.GetComponent<RectTransform>().sizeDelta;
        // Four levels give 4 × 50 + 20 = 220 units of height.
        sizeDelta.y = levelNames.Length * 50.0f + 20f;
        scrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void LoadLevel(int index)
    {
        LevelEditor.Instance.LoadLevel(index);
        LevelEditorUI.Instance.ButtonCloseMenuOverlay();
    }
}

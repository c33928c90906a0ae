/*
 * Icon picker panel that groups textures into categories and subcategories and shows one toggle
 * per icon in a four-column grid. Setup stores the categories with the full icon set in slot 0,
 * and SetCategory rebuilds the grid by cloning a template item. Select and SelectionChanged
 * translate between grid slots and icon indices through the subcategory's iconIndices, and
 * currentIndex holds the chosen icon across category switches. Hide and Show fade the CanvasGroup
 * and park or restore the shared LevelEditorUI selector setting. The navigation methods wrap
 * around and then call SetCategory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorSelector : MonoBehaviour
{
    [Serializable]
    public struct PanelSubCategory
    {
        public string name;
        /// <summary>
        /// Each entry is an icon index into the current category's icon array; its position in this
        /// array is the grid slot.
        /// </summary>
        public int[] iconIndices;

        public PanelSubCategory(string name, params int[] iconIndices)
        {
            this.name = name;
            this.iconIndices = iconIndices;
        }
    }

    [Serializable]
    public struct PanelCategory
    {
        public string name;
        public PanelSubCategory[] panelSubCategories;

        public PanelCategory(string name, params PanelSubCategory[] subCategories)
        {
            this.name = name;
            this.panelSubCategories = subCategories;
        }
    }

    [Serializable]
    public struct PanelItem
    {
        public GameObject gameObject;
        public RawImage image;
        public Toggle toggle;
    }

    public UnityEngine.UI.Text headerText;
    public UnityEngine.UI.Text categoryText;

    public PanelItem panelItemTemplate;

    public int currentCategory;
    public int currentSubCategory;
    /// <summary>
    /// Icon index of the selection, not a grid slot, so it survives category changes and Select can
    /// reselect it.
    /// </summary>
    public int currentIndex;

    public RectTransform scrollContent;

    [NonSerialized]
    public PanelCategory[] panelCategories;

    /// <summary>
    /// One array per category; slot 0 comes from Setup, others from SetIconsForCagegory, and unset
    /// slots stay null.
    /// </summary>
    [NonSerialized]
    public Texture2D[][] icons;

    public bool showing;

    public ToggleGroup toggleGroup;

    /// <summary>
    /// Clones made by SetCategory, in iconIndices order, so list position i matches iconIndices[i].
    /// </summary>
    private List<PanelItem> panelItems = new List<PanelItem>();

    private CanvasGroup canvasGroup;
    /// <summary>
    /// Holds the setting Hide cleared so Show can put it back.
    /// </summary>
    private LevelEditorUI.SelectorWindowSetting previousSetting;

    public void OnEnable()
    {
        // Hiding here means the panel starts invisible every time it is enabled.
        canvasGroup = GetComponent<CanvasGroup>();
        Hide();
    }

    [Beebyte.Obfuscator.SkipRename]
    public void Hide()
    {
        previousSetting = LevelEditorUI.CurrentSelectorSetting;
        LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.None;

        if (canvasGroup)
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            showing = false;
        }
        
    }

    [Beebyte.Obfuscator.SkipRename]
    public void Show()
    {
        // Restore only if nothing else chose a setting while the panel was hidden.
        if (LevelEditorUI.CurrentSelectorSetting == LevelEditorUI.SelectorWindowSetting.None)
        {
            LevelEditorUI.CurrentSelectorSetting = previousSetting;
        }
        if (canvasGroup)
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            showing = true;
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void Setup(Texture2D[] icons, params PanelCategory[] categories)
    {
        this.icons = new Texture2D[categories.Length][];
        // The default category must be first, and include all icons
        this.icons[0] = icons;
        panelCategories = categories;
        currentCategory = 0;
        currentSubCategory = 0;
        // SetCategory ends by calling Select(currentIndex), so the stale index is used before the
        // range check below.
        SetCategory(currentCategory, currentSubCategory);
        int count = 0;
        // Sums the lengths of all non-null icon arrays; e.g. 10 icons only in slot 0 and
        // currentIndex 12 resets it to 0.
        for (int i = 0; i < this.icons.Length; ++i)
            if (this.icons[i] != null)
                count += this.icons[i].Length;

        if (currentIndex >= count)
            currentIndex = 0;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void SelectionChanged()
    {
        // The first toggle that is on wins; with none on, currentIndex is left as it was.
        for (int i = 0; i < panelItems.Count; ++i)
        {
            if (panelItems[i].toggle.isOn)
            {
                currentIndex = panelCategories[currentCategory].panelSubCategories[currentSubCategory].iconIndices[i];
                break;
            }
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void SetIconsForCagegory(int category, Texture2D[] icons)
    {
        this.icons[category] = icons;
    }

    /// <summary>
    /// The grid is four columns, each cell offset 90 right and 90 down from the template.
    /// </summary>
    const int iconCountPerRow = 4;
    const float xStep = 90f;
    const float yStep = -90f;

    [Beebyte.Obfuscator.SkipRename]
    public void SetCategory(int category, int subCategory)
    {
        // Indices past the end clamp to the last entry; negative indices are not clamped.
        if (category >= panelCategories.Length)
            category = panelCategories.Length - 1;
        PanelCategory panelCategory = panelCategories[category];

        if (subCategory >= panelCategory.panelSubCategories.Length)
            subCategory = panelCategory.panelSubCategories.Length - 1;
        PanelSubCategory panelSubCategory = panelCategory.panelSubCategories[subCategory];

        currentCategory = category;
        currentSubCategory = subCategory;

        headerText.text = panelCategory.name;
        categoryText.text = panelSubCategory.name;

        int iconCount = panelSubCategory.iconIndices.Length;
        // Must scroll further for more icons
        Vector2 sizeDelta = scrollContent.sizeDelta;
        // Content height grows by row: 9 icons give ceil(9/4) = 3 rows, so 3 * 90 + 5 = 275.
        sizeDelta.y = (Mathf.Ceil((float)iconCount / iconCountPerRow) * -yStep) + 5;
        scrollContent.sizeDelta = sizeDelta;
        // Scroll back to the top after each rebuild.
        scrollContent.anchoredPosition = new Vector2(0, 0);

        // Will skip template
        for (int i = 0; i < panelItems.Count; ++i)
            GameObject.Destroy(panelItems[i].gameObject);
        panelItems.Clear();

        // The template is active only while cloning so the clones start active, and it is switched
        // off again afterwards.
        panelItemTemplate.gameObject.SetActive(true);
        for (int i = 0; i < iconCount; ++i)
        {
            // For i = 5: row 1, col 1, so the item sits 90 right and 90 down from the template.
            int row = Mathf.FloorToInt((float)i / iconCountPerRow);
            int col = i % iconCountPerRow;

            PanelItem panelItem = new PanelItem();
            GameObject newPanelItem = GameObject.Instantiate(panelItemTemplate.gameObject);

            var rectTransform = newPanelItem.GetComponent<RectTransform>();
            // Clones share the template's parent and have their scale reset to one.
            rectTransform.SetParent(panelItemTemplate.gameObject.transform.parent);
            rectTransform.localScale = Vector3.one;

            Vector2 pos = panelItemTemplate.gameObject.GetComponent<RectTransform>().anchoredPosition;
            pos.x += xStep * col;
            pos.y += yStep * row;
            rectTransform.anchoredPosition = pos;

            panelItem.gameObject = newPanelItem;
            panelItem.toggle = newPanelItem.GetComponent<Toggle>();
            panelItem.toggle.group = toggleGroup;
            panelItem.image = panelItem.toggle.targetGraphic as RawImage;
            // The current category's icon array must exist and cover every index in iconIndices.
            panelItem.image.texture = icons[currentCategory][panelSubCategory.iconIndices[i]];

            panelItems.Add(panelItem);
        }
        panelItemTemplate.gameObject.SetActive(false);

        // If the remembered icon is not in this subcategory, every toggle stays off.
        Select(currentIndex);
    }

    [Beebyte.Obfuscator.SkipRename]
    public void NextCategory()
    {
        // The subcategory name is remembered so that a same-named subcategory at the same position
        // in the next category stays selected.
        string whatSubCategory = string.Empty;
        if (panelCategories.Length > 1)
            whatSubCategory = panelCategories[currentCategory].panelSubCategories[currentSubCategory].name;
        int newCategoryIndex = currentCategory + 1;
        if (newCategoryIndex >= panelCategories.Length)
            newCategoryIndex = 0;

        // With a single category the index wraps back to itself and nothing changes.
        if (newCategoryIndex != currentCategory)
        {
            currentCategory = newCategoryIndex;
            PanelCategory panelCategory = panelCategories[currentCategory];
            // E.g. leaving "Walls" at position 1 keeps position 1 only if the new category also
            // has "Walls" there; otherwise it falls back to 0.
            if (panelCategory.panelSubCategories.Length <= currentSubCategory || panelCategory.panelSubCategories[currentSubCategory].name != whatSubCategory)
                currentSubCategory = 0;

            SetCategory(currentCategory, currentSubCategory);
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void PreviousCategory()
    {
        string whatSubCategory = string.Empty;
        if (panelCategories.Length > 1)
            whatSubCategory = panelCategories[currentCategory].panelSubCategories[currentSubCategory].name;
        int newCategoryIndex = currentCategory - 1;
        // Wraps from the first category to the last.
        if (newCategoryIndex < 0)
            newCategoryIndex = panelCategories.Length - 1;

        if (newCategoryIndex != currentCategory)
        {
            currentCategory = newCategoryIndex;
            PanelCategory panelCategory = panelCategories[currentCategory];
            if (panelCategory.panelSubCategories.Length <= currentSubCategory || panelCategory.panelSubCategories[currentSubCategory].name != whatSubCategory)
                currentSubCategory = 0;

            SetCategory(currentCategory, currentSubCategory);
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void NextSubCategory()
    {
        int newSubCategoryIndex = currentSubCategory + 1;
        // Wraps from the last subcategory to the first.
        if (newSubCategoryIndex >= panelCategories[currentCategory].panelSubCategories.Length)
            newSubCategoryIndex = 0;

        if (newSubCategoryIndex != currentSubCategory)
        {
            currentSubCategory = newSubCategoryIndex;
            SetCategory(currentCategory, currentSubCategory);
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void PreviousSubCategory()
    {
        int newSubCategoryIndex = currentSubCategory - 1;
        if (newSubCategoryIndex < 0)
            newSubCategoryIndex = panelCategories[currentCategory].panelSubCategories.Length - 1;

        if (newSubCategoryIndex != currentSubCategory)
        {
            currentSubCategory = newSubCategoryIndex;
            SetCategory(currentCategory, currentSubCategory);
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public bool Select(int selectIndex)
    {
        // Stored even before Setup, so the first SetCategory can reselect it.
        currentIndex = selectIndex;

        if (panelCategories == null || panelCategories.Length == 0)
            return false;

        // Clearing first leaves at most one toggle on.
        toggleGroup.SetAllTogglesOff();
        PanelSubCategory panelSubCategory = panelCategories[currentCategory].panelSubCategories[currentSubCategory];
        for (int i = 0, iCount = panelSubCategory.iconIndices.Length; i < iCount; ++i)
        {
            if (panelSubCategory.iconIndices[i] == selectIndex)
            {
                // Grid slot i is the icon at iconIndices[i].
                panelItems[i].toggle.isOn = true;
                return true;
            }
        }
        return false;
    }

    public int FirstItemInCurrentSubCategory()
    {
        // Returns the first entry's icon index, or -1 for a null or empty subcategory.
        PanelSubCategory panelSubCategory = panelCategories[currentCategory].panelSubCategories[currentSubCategory];
        if (panelSubCategory.iconIndices != null && panelSubCategory.iconIndices.Length > 0)
            return panelSubCategory.iconIndices[0];

        return -1;
    }
}

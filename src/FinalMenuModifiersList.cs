/*
 * Shows the names of the currently active level modifiers, one per line, and grows the container
 * to fit them. LateUpdate compares the global modifier bitmask with a cached copy and rebuilds
 * only when it differs. Setup refreshes that copy first.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuModifiersList : MonoBehaviour
{
    private const float AdditionalContainerSize = 100;
    private const float MinContainerSize = 300;

    public RectTransform containerTransform;
    public Text listText;

    private ulong modifiersBitmask;

    void OnEnable()
    {
        Setup();
    }

    void LateUpdate()
    {
        if (LevelModifiers.ModifiersBitmask != modifiersBitmask)
        {
            Setup();
        }
    }


    [ContextMenu("Setup")]
    private void Setup()
    {
        modifiersBitmask = LevelModifiers.ModifiersBitmask;

        var activeModifierNames = LevelModifiers.GetActiveNames();
        int n = activeModifierNames.Length;

        var str = string.Empty;
        if (n > 0)
        {
            // Every name except the last gets a trailing newline, so the text never ends in an
            // empty line. With no active modifiers the text is empty.
            for (int i = 0; i < n - 1; ++i)
            {
                str += activeModifierNames[i] + "\n";
            }

            str += activeModifierNames[n - 1];
        }

        listText.text = str;

        // Only the height changes, and it is max(300, preferredHeight + 100). For example, a text
        // height of 150 gives 300, and a text height of 260 gives 360.
        containerTransform.sizeDelta = new Vector2(
            containerTransform.sizeDelta.x,
            Mathf.Max(MinContainerSize, listText.preferredHeight + AdditionalContainerSize));
    }
}

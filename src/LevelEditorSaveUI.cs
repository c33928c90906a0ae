/*
 * Keeps the save panel's buttons and label in step with the editor's level state every frame, and
 * forwards clicks to the editor. Start prefills the name field with the current level's simple
 * name; Overwrite saves the current level, and Save saves under the typed name only when it is
 * non-empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorSaveUI : MonoBehaviour
{
    public JALVIRIOButton overwriteButton;
    public JALVIRIOButton saveButton;
    public FinalMenuStandardButton saveButtonFM;
    public InputField nameInputField;

    void Start()
    {
        nameInputField.text = LevelEditor.CurrentLevelSimpleName;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void Overwrite()
    {
        LevelEditor.Instance.SaveCurrentLevel();
    }

    [Beebyte.Obfuscator.SkipRename]
    public void Save()
    {
        if (nameInputField.text.Length > 0)
            LevelEditor.Instance.SaveLevel(nameInputField.text);
    }

    void Update()
    {
        // Overwrite is usable only while a current level file is set.
        if (!string.IsNullOrEmpty(LevelEditor.CurrentLevelFile))
            overwriteButton.interactable = true;
        else
            overwriteButton.interactable = false;

        if (nameInputField.text.Length > 0)
        {
            // A taken name equal to the current level's own name disables Save; any other taken
            // name keeps Save enabled but relabels it to overwrite that level.
            if (LevelEditor.IsUniqueLevelSaveName(nameInputField.text))
            {
                saveButton.interactable = true;
                saveButtonFM.Label = "SAVE NEW";
            }
            else if (LevelEditor.CurrentLevelSimpleName == nameInputField.text)
            {
                saveButton.interactable = false;
                saveButtonFM.Label = "SAVE NEW";
            }
            else
            {
                saveButton.interactable = true;
                saveButtonFM.Label = "OVERWRITE EXISTING";
            }
        }
        else
            saveButton.interactable = false;
    }
}

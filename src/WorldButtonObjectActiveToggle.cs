using UnityEngine;

/// <summary>
/// Activates the gameObject on press and deactivates it on unpress
/// </summary>
public class WorldButtonObjectActiveToggle : WorldButtonAction {
    public GameObject objectToToggle;
    
    public override void DoPressAction()
    {
        // objectToToggle must be assigned; it follows the button, including the state set on
        // enable.
        objectToToggle.SetActive(true);
    }
    
    public override void DoUnpressAction()
    {
        objectToToggle.SetActive(false);
    }
}

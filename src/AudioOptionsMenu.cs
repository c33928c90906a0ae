/*
 * An empty subclass that adds nothing to the SettingsUI it inherits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AudioOptionsMenu : SettingsUI
{
}

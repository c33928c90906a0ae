/*
 * Shows a panel listing the active level modifiers when a level that is not the arena or Sandbox
 * starts in standard mode. Start is a coroutine: it fades the panel in over about one second,
 * holds it for about eight, and fades it out over about two. It then waits for
 * GameManager.DeadOrWon and shows the panel again at full alpha. canvasGroup is fetched in
 * OnEnable, which runs before Start. With no active modifiers the panel is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ModifiersListUI : MonoBehaviour
{
	private CanvasGroup canvasGroup;
	public Text modifierListLabel;

	private void OnEnable ()
	{
		canvasGroup = GetComponent<CanvasGroup> ();
	}

	private IEnumerator Start ()
	{
		if (!GameManager.IsArena && GameManager.CurrentLevel != "Sandbox" && DifficultyManager.StandardMode) {
			string[] activeNames = LevelModifiers.GetActiveNames ();
			int activeNamesLength = activeNames.Length;

			if (activeNamesLength > 0) {
				modifierListLabel.text = "MODIFIERS\n\n";

				// The names are joined with newlines; the last one is added without a trailing
				// newline.
				for (int i = 0; i < activeNamesLength - 1; i++) {
					modifierListLabel.text += activeNames [i] + "\n";
				}

				modifierListLabel.text += activeNames [activeNamesLength - 1];

				float t = 0;

				while (t < 1) {
					t += Time.deltaTime;
					canvasGroup.alpha = t;
					yield return null;
				}

				canvasGroup.alpha = 1;
				t = 0;

				while (t < 8) {
					t += Time.deltaTime;
					yield return null;
				}
				// t counts down from 2, so the fade-out lasts about two seconds, with alpha above
				// 1 during the first.
				t = 2;

				while (t > 0) {
					t -= Time.deltaTime;
					canvasGroup.alpha = t;
					yield return null;
				}
				canvasGroup.alpha = 0;

				while (!GameManager.DeadOrWon) {
					yield return null;
				}

				// This lets the panel show even when a parent CanvasGroup hides its children.
				canvasGroup.ignoreParentGroups = true;
				canvasGroup.alpha = 1;
			} else {
				canvasGroup.alpha = 0;
			}
		}
	}
}

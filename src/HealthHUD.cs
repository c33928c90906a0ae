/*
 * Draws the player's health as a bar whose width is health times 600 units, plus a reveal bar that
 * shows recently lost health and shrinks back after a delay. Each LateUpdate compares health to
 * the last value it saw; a change resizes both bars and restarts a vertical squash driven by
 * hitAnimationCurve.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HealthHUD : MonoBehaviour {
	private const float HealthBarWidthMax = 600f;

	public Image healthBar;
	public Image healthBarReveal;
	[Header("Bar Hit Scale Animation")]
	public AnimationCurve hitAnimationCurve;

	public float revealCatchupSpeed = 1f;
	public float revealCatchupWaitTime = 0.5f;
	public float hitAnimationSpeed = 4f;

	public float scaleModifier = 1f;

	float timeSinceHit = 1f;

	Vector3 healthBarScale = new Vector3(1f, 1f, 1f);

	float previousHealth = 1f;

	float timeUntilRevealCatchup;
	bool catchingUp = false;

	void OnEnable() {
		if(SceneManager.GetActiveScene().name == "Arena") {
			var position = GetComponent<RectTransform>().anchoredPosition;
			position.y -= 40;

			GetComponent<RectTransform>().anchoredPosition = position;
		}
	}

	void LateUpdate() {
		float health = CharacterManager.player.health;

		timeUntilRevealCatchup -= Time.deltaTime;

		if(timeSinceHit < 1) {
			timeSinceHit += Time.deltaTime * hitAnimationSpeed;

			if(timeSinceHit > 1) {
				timeSinceHit = 1;
			}

			healthBarScale.y = 1f;
			healthBar.transform.localScale = healthBarScale;
		}

		if(previousHealth != health) {
			// The catch-up wait restarts only when the reveal bar is not already shrinking and the
			// previous wait has run out.
			if(!catchingUp && timeUntilRevealCatchup < 0) {
				timeUntilRevealCatchup = revealCatchupWaitTime;
			}

			var size = healthBar.rectTransform.sizeDelta;
			size.x = health * HealthBarWidthMax;
			healthBar.rectTransform.sizeDelta = size;

			var size2 = healthBarReveal.rectTransform.sizeDelta;
			// Lost health is added to the reveal width, so a drop from 1 to 0.8 adds 0.2 × 600 =
			// 120 units, while a heal shrinks it.
			size2.x += (previousHealth - health) * HealthBarWidthMax;
			healthBarReveal.rectTransform.sizeDelta = size2;

			previousHealth = health;
			timeSinceHit = 0;
		}

		if(timeSinceHit < 1) {
			healthBarScale.y = (hitAnimationCurve.Evaluate(timeSinceHit) - 1f) * scaleModifier + 1f;
			healthBar.transform.localScale = healthBarScale;
		}

		if(timeUntilRevealCatchup < 0) {
			var size = healthBarReveal.rectTransform.sizeDelta;
			// revealCatchupSpeed is in width units per second, and the width never goes below 0.
			size.x = Mathf.Max(size.x - Time.deltaTime * revealCatchupSpeed, 0);
			catchingUp = size.x > 0;

			healthBarReveal.rectTransform.sizeDelta = size;
		}
	}
}

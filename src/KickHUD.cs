/*
 * Shows the player's kick cooldown as a bar up to 250 units wide and an icon that dims while
 * recharging. When the cooldown reaches exactly 1, the icon pulses and a sound plays. A
 * CanvasGroup alpha fades the panel in while it recharges and out once it is ready.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class KickHUD : MonoBehaviour {
	private const float HealthBarWidthMax = 250f;

	public Image kickCooldownBar;
	public RawImage kickIcon;

	public Color kickIconColourNotReady = new Color(1,1,1,0.2f);
	public Color kickIconColourReady = new Color(1,1,1,0.95f);

	public JALVIRIOSoundSource kickFullAudio;

	Vector3 kickIconScale = new Vector3(1f, 1f, 1f);
	Vector3 kickIconScaleLarge = new Vector3(1.3f, 1.3f, 1.3f);

	float iconScaleSpeed = 8f;
	float iconScaleTime;

	float previousCooldown = 1f;

	float fadeTime;
	CanvasGroup canvasGroup;

	void OnEnable() {
		if(SceneManager.GetActiveScene().name == "Arena") {
			var position = GetComponent<RectTransform>().anchoredPosition;
			position.y -= 40;

			GetComponent<RectTransform>().anchoredPosition = position;
		}

		canvasGroup = GetComponent<CanvasGroup>();
		// fadeTime doubles as the CanvasGroup alpha, so re-enabling restores the last fade level.
		canvasGroup.alpha = fadeTime;
	}

	void LateUpdate() {
		float kickCooldown = CharacterManager.player.kickCooldown;

		if(iconScaleTime < 2) {
			iconScaleTime += Time.unscaledDeltaTime * iconScaleSpeed;

			if(iconScaleTime >= 2) {
				iconScaleTime = 2;
				kickIcon.transform.localScale = kickIconScale;
			} else {
				// iconScaleTime runs from 0 to 2 and PingPong maps it to 0→1→0, so the icon grows
				// to 1.3 and shrinks back in 0.25 s of unscaled time at speed 8.
				var icomscale = Mathf.PingPong(iconScaleTime, 1f);
				kickIcon.transform.localScale = Vector3.Lerp(kickIconScale, kickIconScaleLarge, icomscale * icomscale);
			}
		}

		if(previousCooldown != kickCooldown) {
			var size = kickCooldownBar.rectTransform.sizeDelta;
			size.x = kickCooldown * HealthBarWidthMax;
			kickCooldownBar.rectTransform.sizeDelta = size;

			kickIcon.color = kickCooldown >= 1 ? kickIconColourReady : kickIconColourNotReady;

			if(previousCooldown < 1 && kickCooldown == 1) {
				iconScaleTime = 0;

				kickFullAudio.Play();
			}

			previousCooldown = kickCooldown;
		}

		if(kickCooldown >= 1 && fadeTime > 0) {
			fadeTime -= Time.deltaTime;
			if(fadeTime < 0) {
				fadeTime = 0;
			}

			canvasGroup.alpha = fadeTime;
		} else if(kickCooldown < 1 && fadeTime < 1) {
			// Fading in runs three times faster than fading out, about 0.33 s against 1 s.
			fadeTime += Time.deltaTime * 3;
			if(fadeTime > 1) {
				fadeTime = 1;
			}

			canvasGroup.alpha = fadeTime;
		}
	}
}

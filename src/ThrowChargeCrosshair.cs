/*
 * Draws the throw charge as a radial fill on its Image. The crosshair fades in while charging and
 * fades out once the charge drops to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrowChargeCrosshair : MonoBehaviour
{
    private const float MaxAlpha = 0.45f;
    private const float CrosshairFadeSpeed = 4f;
    private Image crosshairImage;
    private float fadeAmount;
    private Color imageColour = new Color(1f, 1f, 1f, 0f);

    private void OnEnable()
    {
        this.crosshairImage = base.GetComponent<Image>();
        this.imageColour.a = 0f;
        this.crosshairImage.color = this.imageColour;
    }

    private void LateUpdate()
    {
        PTTRPlayer mainPlayer = EntityManager.MainPlayer;
        if (mainPlayer)
        {
            float charge = mainPlayer.ThrowCharge();
            this.crosshairImage.fillAmount = charge;
            // The colour is written only while a fade is in progress, not every frame.
            if (charge > 0f && this.fadeAmount < 1f)
            {
                // The fade advances 4 per second of scaled time, so it reaches full in 0.25
                // seconds. Alpha is fadeAmount times 0.45, e.g. 0.5 gives 0.225.
                this.fadeAmount += Time.deltaTime * 4f;
                if (this.fadeAmount > 1f)
                {
                    this.fadeAmount = 1f;
                }
                this.imageColour.a = this.fadeAmount * 0.45f;
                this.crosshairImage.color = this.imageColour;
            }
            else if (charge <= 0f && this.fadeAmount > 0f)
            {
                this.fadeAmount -= Time.deltaTime * 4f;
                if (this.fadeAmount < 0f)
                {
                    this.fadeAmount = 0f;
                }
                this.imageColour.a = this.fadeAmount * 0.45f;
                this.crosshairImage.color = this.imageColour;
            }
        }
        else
        {
            Debug.LogError("ThrowChargeCrosshair.LateUpdate: No Player found");
        }
    }
}

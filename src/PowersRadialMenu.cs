/*
 * Runs a radial power menu each frame. Holding button 18 or pushing axes 21 and 22 opens the menu,
 * slows time in single player, and lets the pointer direction highlight one of four sectors.
 * Releasing the input closes the menu, restores time and fires whichever power's image currently
 * shows its highlight texture, so the textures themselves carry the selection between frames.
 * GameManager.UsingRadialMenu records whether the menu is open.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class PowersRadialMenu : MonoBehaviour
{
    /// <summary>
    /// Half-width in degrees of each selection sector around its centre direction.
    /// </summary>
    private const float MinAngle = 30f;
    private const string PowerHighlightedSound = "HighlightPower";
    public CanvasGroup group;
    public RawImage flexImage;
    public Texture2D flex;
    public Texture2D flexUnavailable;
    public Texture2D flexHighlight;
    public RawImage berserkImage;
    public Texture2D berserk;
    public Texture2D berserkUnavailable;
    public Texture2D berserkHighlight;
    public RawImage smiteImage;
    public Texture2D smite;
    public Texture2D smiteUnavailable;
    public Texture2D smiteHighlight;
    public RawImage cancelImage;
    public Texture2D cancel;
    public Texture2D cancelHighlight;
    private Color colour;
    private void OnEnable()
    {
        GameManager.UsingRadialMenu = false;
    }

    private void Start()
    {
        group.alpha = 0f;
        SetImages();
    }
    /// <summary>
    /// Set when the action button closes the menu. The menu then cannot reopen until button 18 is
    /// released and both axes return near centre.
    /// </summary>
    private bool requireActionPowerRaise = false;
    private float previousPower = 0f;
    private void Update()
    {
        if (requireActionPowerRaise && !InputSystem.GetButton(18) && Mathf.Abs(InputSystem.GetAxis(21)) < 0.1f && Mathf.Abs(InputSystem.GetAxis(22)) < 0.1f)
        {
            requireActionPowerRaise = false;
        }
        bool actionPressed = PTTRPlayer.CanControl && InputSystem.GetButtonDown(2);
        // The menu counts as held only while the player can act and no release is pending. An
        // action press this frame forces the close branch.
        bool menuHeld = PTTRPlayer.CanControl && !requireActionPowerRaise && (InputSystem.GetButton(18) || Mathf.Abs(InputSystem.GetAxis(21)) > 0.1f || Mathf.Abs(InputSystem.GetAxis(22)) > 0.1f);
        if (!EntityManager.MainPlayer.sniping && !EntityManager.MainPlayer.raging && menuHeld && !actionPressed)
        {
            if (!NetworkManager.IsMultiplayer && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
            {
                TimeScaleManager.DesiredTimeScale = 0.2f;
            }
            if (!GameManager.UsingRadialMenu)
            {
                SetImages();
            }
            GameManager.UsingRadialMenu = true;
            group.alpha = 0.9f;
            // Mouse input is a raw per-frame delta, so it must move 5 units within one frame to
            // register, while the stick axes only need 0.5.
            float deadZone = 5f;
            Vector2 direction;
            if (InputSystem.GetButton(18))
            {
                direction = new Vector2(ReInput.controllers.Mouse.GetAxisRaw(0), ReInput.controllers.Mouse.GetAxisRaw(1));
            }
            else
            {
                deadZone = 0.5f;
                direction = new Vector2(InputSystem.GetAxis(22), InputSystem.GetAxis(21));
            }
            PTTRPlayer mainPlayer = EntityManager.MainPlayer;
            // Refreshes the availability images whenever the player's power value changes while
            // the menu is open.
            if (previousPower != mainPlayer.power)
            {
                SetImages();
            }
            previousPower = mainPlayer.power;
            float magnitude = direction.magnitude;
            // Below the dead zone, or in the gaps between sectors, no branch runs. The previous
            // highlight then stays in place, so releasing still fires it.
            if (magnitude >= deadZone)
            {
                direction /= magnitude;
                // Atan2(x, y) measures clockwise from straight up, e.g. (1, 0) gives 90 and (-1,
                // 0) gives -90, which becomes 270. So up selects berserk, right smite, down cancel
                // and left flex.
                float angle = Mathf.Atan2(direction.x, direction.y) * 57.29578f;
                if (angle < 0f)
                {
                    angle = 360f + angle;
                }
                if (mainPlayer.CanDoPower2())
                {
                    // The up sector spans above 330 and 0 to 30. Since angle is never negative
                    // here, the Abs only covers the 0 to 30 side.
                    if (angle > 330f || Mathf.Abs(angle) <= MinAngle)
                    {
                        // The sound and HUD change run only when the highlight first moves onto
                        // this sector; on later frames the texture already equals the highlight.
                        if (berserkImage.texture != berserkHighlight)
                        {
                            JALVIRIOSoundManager.PlayOneShot2D(PowerHighlightedSound, base.transform.position, JALVIRIOSoundManager.SoundType.Notification);
                            PowerHUD.Instance.UnHighlightAllBits();
                            PowerHUD.Instance.HighlightBits(0, 40);
                        }
                        // SetImages resets every image to its normal or unavailable texture before
                        // this one is highlighted, so only one highlight exists at a time.
                        SetImages();
                        berserkImage.texture = berserkHighlight;
                        return;
                    }
                }
                if (mainPlayer.CanDoPower3() && Mathf.Abs(angle - 90f) <= MinAngle)
                {
                    if (smiteImage.texture != smiteHighlight)
                    {
                        JALVIRIOSoundManager.PlayOneShot2D(PowerHighlightedSound, base.transform.position, JALVIRIOSoundManager.SoundType.Notification);
                        PowerHUD.Instance.HighlightBits(0, 60);
                    }
                    SetImages();
                    smiteImage.texture = smiteHighlight;
                    return;
                }
                if (Mathf.Abs(angle - 180f) <= MinAngle)
                {
                    if (cancelImage.texture != cancelHighlight)
                    {
                        JALVIRIOSoundManager.PlayOneShot2D(PowerHighlightedSound, base.transform.position, JALVIRIOSoundManager.SoundType.Notification);
                        PowerHUD.Instance.UnHighlightAllBits();
                    }
                    SetImages();
                    cancelImage.texture = cancelHighlight;
                    return;
                }
                if (mainPlayer.CanDoPower1() && Mathf.Abs(angle - 270f) <= MinAngle)
                {
                    if (flexImage.texture != flexHighlight)
                    {
                        JALVIRIOSoundManager.PlayOneShot2D(PowerHighlightedSound, base.transform.position, JALVIRIOSoundManager.SoundType.Notification);
                        PowerHUD.Instance.UnHighlightAllBits();
                        PowerHUD.Instance.HighlightBits(0, 20);
                    }
                    SetImages();
                    flexImage.texture = flexHighlight;
                    return;
                }
            }
        }
        else
        {
            if (GameManager.UsingRadialMenu)
            {
                // An action press that closes the menu arms the release requirement checked at the
                // top of Update.
                if (actionPressed)
                {
                    requireActionPowerRaise = true;
                }
                // Time scale is restored only if the player is neither sniping nor raging.
                if (!EntityManager.MainPlayer.sniping && !EntityManager.MainPlayer.raging)
                {
                    TimeScaleManager.DesiredTimeScale = 1f;
                }
                // The power fires before SetImages clears the highlight textures, because
                // UseHighlightedPower reads those textures to find the choice.
                UseHighlightedPower();
                SetImages();
            }
            GameManager.UsingRadialMenu = false;
            group.alpha = 0f;
        }
    }

    private void SetImages()
    {
        PTTRPlayer mainPlayer = EntityManager.MainPlayer;
        cancelImage.texture = cancel;
        flexImage.texture = ((!mainPlayer.CanDoPower1()) ? flexUnavailable : flex);
        berserkImage.texture = ((!mainPlayer.CanDoPower2()) ? berserkUnavailable : berserk);
        smiteImage.texture = ((!mainPlayer.CanDoPower3()) ? smiteUnavailable : smite);
    }

    /// <summary>
    /// Picks the power whose image holds its highlight texture and checks again that it is still
    /// available. The cancel sector matches no branch, so choosing it fires nothing.
    /// </summary>
    private void UseHighlightedPower()
    {
        PowerHUD.Instance.UnHighlightAllBits();
        PTTRPlayer mainPlayer = EntityManager.MainPlayer;
        if (flexImage.texture == flexHighlight && mainPlayer.CanDoPower1())
        {
            mainPlayer.Power1();
        }
        else if (berserkImage.texture == berserkHighlight && mainPlayer.CanDoPower2())
        {
            mainPlayer.Power2();
        }
        else if (smiteImage.texture == smiteHighlight && mainPlayer.CanDoPower3())
        {
            mainPlayer.Power3();
        }
    }
}

/*
 * Shows the held gun's ammo as a row of bar characters capped at ten, and hides the text when the
 * ammo is zero or less or the current weapon is not a gun.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class AmmoCount : MonoBehaviour
{
    private Text text;
    /// <summary>
    /// Entry n holds n bars, and LateUpdate reads only entries 0 to 10 because the ammo is capped
    /// at 10.
    /// </summary>
    static public string[] ammoTexts = { String.Empty, "|", "||", "|||", "||||", "|||||", "||||||", "|||||||", "||||||||", "|||||||||", "||||||||||", "|||||||||||" };
    int previousAmmo = 0;

    void OnEnable()
    {
        text = GetComponent<Text>();
        text.enabled = false;//turned off by default
        Color col = text.color;
        // The text is drawn at 30% opacity.
        col.a = 0.3f;
        text.color = col;
    }
    void LateUpdate()
    {
        if (CharacterManager.player)
        {
            WeaponBase weaponBase= CharacterManager.player.CurrentWeapon();
            if (weaponBase is WeaponGun)
            {
                WeaponGun weaponGun = (WeaponGun)weaponBase;
                int ammo = Mathf.Min(weaponGun.ammo, 10);
                // The text is rewritten only when the capped count changes. Because previousAmmo
                // starts at 0, nothing shows until a gun reports ammo above zero.
                if (previousAmmo != ammo)
                {
                    if (ammo > 0)
                    {
                        this.text.enabled = true;
                        this.text.text = ammoTexts[ammo];
                    }
                    else
                    {
                        this.text.enabled = false;
                    }
                    previousAmmo = ammo;
                }
            }
            else
            {
                this.text.enabled = false;
                // Resetting to 0 makes the next gun's count, if positive, differ from the stored
                // value, so it gets drawn.
                previousAmmo = 0;
            }
        }
    }
}

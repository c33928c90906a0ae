/*
 * Enables the crosshair while the main player snipes or holds a WeaponGun, or while
 * InputSystem.PermanentCrosshair is set; the shown flag limits writes to state changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairUI : MonoBehaviour
{
	public Text crosshair;
	private bool shown;

	private void Update()
	{
		bool requireCrosshair = EntityManager.MainPlayer && ( EntityManager.MainPlayer.sniping || ( EntityManager.MainPlayer.HasWeapon() && EntityManager.MainPlayer.CurrentWeapon() is WeaponGun ) );
		bool permanentCrosshair = InputSystem.PermanentCrosshair;
		if( !shown && ( requireCrosshair || permanentCrosshair ) )
		{
			crosshair.enabled = true;
			shown = true;
		}

		if( shown && !requireCrosshair && !permanentCrosshair )
		{
			crosshair.enabled = false;
			shown = false;
		}
	}
}

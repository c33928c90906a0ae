/*
 * Fires a cannonball when the world button is pressed. A local press plays the sound, spawns a
 * full cannonball at shootPoint, and starts the recoil animation, smoke and a short muzzle flare.
 * In multiplayer it also sends RFC 114 to the other peers, whose handler repeats the effects but
 * makes its ball visual only. The pressed flag lets the local press fire once, and this class
 * never clears it.
 */
using UnityEngine;
using System.Collections;

public class Cannon : WorldButtonAction
{
	public GameObject cannonball;

	public Animation cannonballAnimation;
	public GameObject cannonballSmoke;
	public GameObject cannonballMuzzleFlare;

	public Transform shootPoint;
	public JALVIRIOSoundSource cannonSound;

	private bool pressed;

	private TNet.TNObject tnObject;
	
	void OnEnable()
	{
		tnObject = GetComponent<TNet.TNObject>();
	}
	
	public override void DoPressAction()
	{
		if (!pressed)
		{
			if (NetworkManager.IsMultiplayer)
			{
				// Peers are told before the local effects run; the byte sent is ignored by the
				// handler.
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null,tnObject, 114, new object[]{ (byte)1 });
			}

			cannonSound.Play();

			pressed = true;
			Object.Instantiate(cannonball,shootPoint.position, shootPoint.rotation);
			cannonballAnimation.Play();
			cannonballSmoke.SetActive(true);
			StartCoroutine(MuzzleFlare());
		}
	}
	
	public override void DoUnpressAction()
	{
	}

	/// <summary>
	/// The flare stays on for about 0.2 seconds of frame time, and at least one frame passes before
	/// it hides.
	/// </summary>
	private IEnumerator MuzzleFlare()
	{
		cannonballMuzzleFlare.SetActive(true);

		float t = 0f;
		while(t < 0.2f)
		{
			yield return null;
			t += Time.deltaTime;
		}

		cannonballMuzzleFlare.SetActive(false);
	}

	[TNet.RFC(114)]
	public void ButtonPressOnOther(byte nothing)
	{
		cannonSound.Play();
		
		pressed = true;
		GameObject ballObject = Object.Instantiate(cannonball,shootPoint.position, shootPoint.rotation) as GameObject;
		Bullet ball = ballObject.GetComponent<Bullet>();
		// Peers get a ball that only looks like one, so the shot's effect comes from the pressing
		// peer alone.
		ball.MakeVisualOnly();
		cannonballAnimation.Play();
		cannonballSmoke.SetActive(true);
		StartCoroutine(MuzzleFlare());
	}
}

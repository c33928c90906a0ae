/*
 * Shows a player's name in a connection list and animates two spinner images while that player is
 * connecting. Set starts the animation coroutine only on the change into connecting. It stops the
 * coroutine and hides both images on the change out. A repeated call with the same state only
 * updates the name and its colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ConnectedPlayerEntryUI : MonoBehaviour
{
	public Text textName;
	public Text textStatus;

	public Image connectingImage1;
	public Image connectingImage2;
	private RectTransform connectingImage1Rect;
	private RectTransform connectingImage2Rect;

	private bool connecting;
	/// <summary>
	/// Keeps the exact coroutine instance started by Set, so that StopCoroutine can end it.
	/// </summary>
	private IEnumerator connectingUpdate;

	public Color connectingTextColour = new Color(1f, 1f, 1f, 0.6f);
	public Color connectedTextColour = new Color(1f, 1f, 1f, 1f);

	private WaitForSeconds waitForSeconds = new WaitForSeconds(0.5f);

	void OnEnable()
	{
		connectingImage1Rect = connectingImage1.GetComponent<RectTransform>();
		connectingImage2Rect = connectingImage2.GetComponent<RectTransform>();
		connectingImage1.enabled = false;
		connectingImage2.enabled = false;
	}

	public void Set(string name, bool connecting)
	{
		textName.text = name;

		if(connecting && !this.connecting)
		{
			this.connecting = connecting;
			connectingUpdate = ConnectingUpdate();
			StartCoroutine(connectingUpdate);
		}
		else if(!connecting && this.connecting)
		{
			this.connecting = connecting;
			if(connectingUpdate != null)
			{
				StopCoroutine(connectingUpdate);
			}
			connectingUpdate = null;
			connectingImage1.enabled = false;
			connectingImage2.enabled = false;
		}
		textName.color = connecting ? connectingTextColour : connectedTextColour;
	}

	private IEnumerator ConnectingUpdate()
	{
		connectingImage1Rect.localRotation = Quaternion.identity;
		connectingImage2Rect.localRotation = connectingImage1Rect.localRotation;

		// The loop also ends by itself once Set clears connecting, after its current wait.
		while(connecting)
		{
			connectingImage1.enabled = true;
			connectingImage2.enabled = false;

			// The two images alternate every half second, so one pass of the loop takes one
			// second.
			yield return waitForSeconds;
			
			connectingImage2.enabled = true;
			connectingImage1.enabled = false;

			yield return waitForSeconds;
			
			// After each on/off pair, both images turn a quarter turn clockwise, so the pattern
			// repeats every four seconds.
			connectingImage1Rect.Rotate(0f, 0f, -90f, Space.Self);
			connectingImage2Rect.localRotation = connectingImage1Rect.localRotation;
		}
	}
}

/*
 * Shows the level exit once every enemy is dead and hides it again after the level is won. It is
 * hidden when enabled, and LateUpdate checks LevelProgression each frame. When the exit is shown,
 * a player entering its trigger wins the level. In multiplayer a message is first sent to the
 * other peers.
 */
using UnityEngine;

[RequireComponent (typeof(TNet.TNObject))]
public class LevelExitZone : MonoBehaviour {
	
	Renderer thisRenderer;
	Collider thisCollider;
	LevelProgression levelProgression;
	bool showing;
	
	[System.NonSerialized]
	public Renderer[] alternateRenderers;

	void OnEnable(){
		thisRenderer = GetComponent<Renderer>();
		thisCollider = GetComponent<Collider>();
		levelProgression = FindObjectOfType<LevelProgression>();
		Hide();
	}
	
	void LateUpdate () 
	{
		// The showing flag makes each branch run only on a change of state, not every frame.
		if (!showing && !GameManager.HasWon && levelProgression.AreAllEnemiesDead()) 
		{
			Show();
		}
		else if (showing && GameManager.HasWon)
		{
			Hide();
		}
	}
	
	public void Show()
	{
		showing = true;
		if (alternateRenderers!=null && alternateRenderers.Length>0){
			for (int i=0; i<alternateRenderers.Length; i++){
				alternateRenderers[i].enabled = true;
			}
		}else{
			thisRenderer.enabled = true;
		}
		// The collider is switched with the renderers, so the exit can't be triggered while it is
		// hidden.
		thisCollider.enabled = true;
	}
	
	public void Hide()
	{
		showing = false;
		if (alternateRenderers!=null && alternateRenderers.Length>0){
			for (int i=0; i<alternateRenderers.Length; i++){
				alternateRenderers[i].enabled = false;
			}
		}else{
			thisRenderer.enabled = false;
		}
		thisCollider.enabled = false;
	}
	
	void OnTriggerEnter (Collider otherCollider)
	{
		if (showing) 
		{
			PTTRPlayer player = otherCollider.GetComponentInParent<PTTRPlayer>();
			if (player && !GameManager.HasWon)
			{
				if (NetworkManager.IsMultiplayer){
					// The message is sent before LevelWon runs locally, so the other peers hear of
					// the win too.
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetSceneManager.Instance.tnObject, 231);
				}
				NetSceneManager.Instance.LevelWon();
			}
		}
	}
}

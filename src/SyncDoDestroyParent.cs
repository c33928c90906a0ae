/*
 * Syncs destruction of child DestroyOnHit objects: each child reports to this parent, which sends
 * the child's array index to other peers as RFC 111. The array must list the same objects in the
 * same order on every peer.
 */
using UnityEngine;

public class SyncDoDestroyParent : MonoBehaviour
{
	public DestroyOnHit[] destroyOnHits;

	TNet.TNObject tnObject;

	void OnEnable ()
	{
		tnObject = GetComponent<TNet.TNObject> ();
		var l = destroyOnHits.Length;
		for (int i = 0; i < l; i++) {
			if (destroyOnHits [i]) {
				destroyOnHits [i].SetSyncParent (this);
			}
		}
	}

	public void ChildDestroyed (DestroyOnHit destroyThis)
	{
		int destroyThisIndex = -1;
		var l = destroyOnHits.Length;
		for (int i = 0; i < l; i++) {
			if (destroyOnHits [i] == destroyThis) {
				destroyThisIndex = i;
				break;
			}
		}

		if (destroyThisIndex >= 0) {
			NetworkManager.Instance.TNObjectSendMessage (true, NetworkManager.SendTarget.Others, false, null, tnObject, 111, destroyThisIndex);
		}
	}

	[TNet.RFC(111)]
	void SyncDestroy (int index)
	{
		// Out-of-range indexes and empty slots are ignored.
		if (index >= 0 && index < destroyOnHits.Length) {
			var destroyThis = destroyOnHits [index];
			if (destroyThis != null) {
				destroyThis.DoDestroy (false);
			}
		}
	}
}

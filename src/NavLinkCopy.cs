using UnityEngine;

/** Copies an off mesh link settings to an A* link settings */
public class NavLinkCopy : MonoBehaviour {

	void Awake()
	{
		UnityEngine.OffMeshLink navLink = GetComponent<UnityEngine.OffMeshLink>();
		if (navLink){
			// The A* link goes on the start transform. The Unity link and this component are then
			// destroyed, so the conversion runs only once.
			Pathfinding.NodeLink2 link = navLink.startTransform.gameObject.AddComponent<Pathfinding.NodeLink2>();
			link.end=navLink.endTransform;
			link.oneWay=!navLink.biDirectional;

			Destroy(navLink);
			Destroy(this);
		}
	}
}

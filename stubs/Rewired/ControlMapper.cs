// Stand-in for Rewired's ControlMapper (the control remapping screen): plain, with no UI it is never open, so the game
// closes it again at once.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
	public class ControlMapper : MonoBehaviour
	{
		/// <summary>
		/// Always false here; Rewired's reports whether the screen is open.
		/// </summary>
		public bool isOpen { get { return false; } }
	}
}

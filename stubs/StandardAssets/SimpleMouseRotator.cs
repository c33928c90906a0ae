// Stand-in for the Standard Assets' SimpleMouseRotator, as the game names it (global namespace): the mouse-look rotator on
// the player's camera rig. No mouse moves here, so it only keeps the rotation it started with and returns to it on Reset().
using UnityEngine;

public class SimpleMouseRotator : MonoBehaviour
{
	Quaternion m_OriginalRotation;

	void Start()
	{
		m_OriginalRotation = transform.localRotation;
	}

	public void Reset()
	{
		transform.localRotation = m_OriginalRotation;
	}
}

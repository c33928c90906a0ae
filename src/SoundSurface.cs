using UnityEngine;

// Marks a collider's surface for footstep and landing sounds; colliders without one use the level's default surface.
public class SoundSurface : MonoBehaviour
{
	public enum SurfaceType
	{
		Default,
		Wood,
		Carpet,
		Sand,
		Metal,
		Grate
	}

	public SurfaceType surfaceType = SurfaceType.Default;
}

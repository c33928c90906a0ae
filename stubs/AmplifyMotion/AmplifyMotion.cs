// Stand-in for Amplify Motion (camera and per-object motion blur): plain components; no motion vectors are rendered.
// OnUpdateTransform stays internal virtual, as the game's AmplifyMotionFake overrides it.
using UnityEngine;
using UnityEngine.Rendering;

public class AmplifyMotionEffectBase : MonoBehaviour
{
}

// The camera's motion blur; keeps its strength.
public class AmplifyMotionEffect : AmplifyMotionEffectBase
{
	public float MotionScale { get; set; } = 3f;
}

// Per-object motion data; the effect would call OnUpdateTransform to record the object's motion each frame.
public class AmplifyMotionObjectBase : MonoBehaviour
{
	internal virtual void OnUpdateTransform(AmplifyMotionEffectBase inst, Camera camera, CommandBuffer updateCB, bool starting)
	{
	}
}

// Stand-in for the deferred custom-light sample (CustomLight, CustomLightRenderer): the light keeps its range and the
// renderer keeps the flag the shadow code sets while it renders shadow maps; no light is rendered.
using UnityEngine;

public class CustomLight : MonoBehaviour
{
	public float m_Range = 10f;
}

public class CustomLightRenderer : MonoBehaviour
{
	public static bool CreatingShadowMaps;
}

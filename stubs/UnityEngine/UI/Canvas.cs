// Stand-in for UnityEngine's Canvas, CanvasGroup and CanvasRenderer and UnityEngine.UI's CanvasScaler and GraphicRaycaster
// (Unity is not here): they keep their values; nothing is drawn and nothing is raycast.
using System;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases()
		{
		}
	}

	// Selectable.IsInteractable reads interactable up the parents.
	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		float m_Alpha = 1f;

		public void SetAlpha(float alpha) { m_Alpha = alpha; }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public class CanvasScaler : UIBehaviour
	{
		public float matchWidthOrHeight { get; set; }
	}

	public class GraphicRaycaster : UIBehaviour
	{
	}
}

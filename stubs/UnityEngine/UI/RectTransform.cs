// Stand-in for UnityEngine's RectTransform (Unity is not here): pivot and sizeDelta are kept and the anchors sit at the
// parent's centre; rect is computed from them; anchoredPosition is read from and written to the Transform's localPosition,
// measured from the anchor reference point in the parent's rect. No layout or canvas rebuilds.
using System;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { Vector2 p = anchoredPosition; m_Pivot = value; anchoredPosition = p; }
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector3 lp = localPosition;
				return new Vector2(lp.x, lp.y) - AnchorReference();
			}
			set
			{
				Vector2 p = value + AnchorReference();
				localPosition = new Vector3(p.x, p.y, localPosition.z);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 parentSize = Vector2.zero;
				RectTransform p = parent as RectTransform;
				if (p != null)
				{
					parentSize = p.rect.size;
				}
				float w = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x;
				float h = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		// The point in the parent's local space that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			RectTransform p = parent as RectTransform;
			if (p == null)
			{
				return Vector2.zero;
			}
			Rect pr = p.rect;
			float ax = Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x);
			float ay = Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y);
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}
	}
}

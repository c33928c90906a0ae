/*
 * Keeps a static list of enabled select elements sorted deepest first in the transform hierarchy,
 * so SelectElement gives UI focus to the firstElement of the deepest valid one. Each element
 * measures its depth on enable and leaves the list on disable. If no selection results,
 * SelectElement falls back to InputSystem's first UI object and sets RequireCheck for half a
 * second of unscaled time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class FinalMenuSelectElement : MonoBehaviour
{
	public class FinalMenuSelectElementDepthComparer : IComparer<FinalMenuSelectElement>
	{
		/// <summary>
		/// Nulls sort first, then larger depth comes before smaller, so sorting puts the most
		/// nested elements at the front.
		/// </summary>
		public int Compare(FinalMenuSelectElement x, FinalMenuSelectElement y)
		{
			if(x == null && y == null)
			{
				return 0;
			}
			
			if(x == null)
			{
				return -1;
			}
			
			if(y == null)
			{
				return 1;
			}
			
			if(x.depth == y.depth)
			{
				return 0;
			}
			
			if(x.depth < y.depth)
			{
				return 1;
			}
			
			return -1;
		}
	}

    public static List<FinalMenuSelectElement> FinalMenuSelectElements = new List<FinalMenuSelectElement>(10);

    public CanvasGroup requireCanvasGroupAlpha;
    public GameObject firstElement;
    private int depth;


	private void OnEnable()
	{
		Transform parent = transform.parent;
		// Depth counts ancestors: a root object is 0 and its child is 1.
		depth = 0;

		while(parent != null)
		{
			parent = parent.parent;
			++depth;
		}

		if(!FinalMenuSelectElements.Contains(this))
		{
			FinalMenuSelectElements.Add(this);
			// The list is re-sorted on each add so it stays deepest first; depth is not measured
			// again if the object is reparented while enabled.
			FinalMenuSelectElements.Sort(new FinalMenuSelectElementDepthComparer());
		}
	}

	private void OnDisable()
	{
		if(FinalMenuSelectElements.Contains(this))
		{
			FinalMenuSelectElements.Remove(this);
		}
	}

	public bool Valid()
	{
		// Valid only with a target, while active in the hierarchy and while the required
		// CanvasGroup's alpha is above 0.
		return (firstElement != null && gameObject.activeInHierarchy && requireCanvasGroupAlpha != null && requireCanvasGroupAlpha.alpha > 0.0f);
	}

    public static bool RequireCheck = false;
    private static float StopRequiringCheckTime = 0.0f;

    public static void SelectElement()
    {
        // RequireCheck is cleared on the first call made after the 0.5 second window set below has
        // passed.
        if(RequireCheck && Time.unscaledTime > StopRequiringCheckTime)
        {
            RequireCheck = false;
        }

        int count = FinalMenuSelectElements.Count;
        for(int i = 0; i < count; i++)
        {
            if(FinalMenuSelectElements[i] != null && FinalMenuSelectElements[i].Valid())
            {
                InputSystem.SelectUIObject(FinalMenuSelectElements[i].firstElement);
                break;
            }
        }

        // Covers both no valid element and a chosen element that did not end up selected.
        if(InputSystem.SelectedUIObject() == null)
        {
            InputSystem.SelectFirstUIObject();
            RequireCheck = true;
            StopRequiringCheckTime = Time.unscaledTime + 0.5f;
        }
    }
}

/*
 * Shows the object groups whose index equals the scroller's current index and hides all others,
 * doing so on enable and whenever the index changes.
 */
using System;
using UnityEngine;

public class FinalMenuScrollerBasedObjects : MonoBehaviour
{
	[Serializable]
	public struct ScrollerIndexObjects
	{
		public int index;
		public GameObject[] objects;
	}

	public FinalMenuScrollerButton scroller;
	public ScrollerIndexObjects[] scrollerObjects;
	private int previousIndex = -1;

	private void OnEnable()
	{
		Set();
	}

	private void LateUpdate()
	{
		if(previousIndex != scroller.index)
		{
			Set();
		}
	}

	private void Set()
	{
		for(int i = 0; i < scrollerObjects.Length; i++)
		{
			// If two entries share an object, that object ends in the state set by the later entry
			// in the array.
			if(scrollerObjects[i].index != scroller.index)
			{
				ObjectUtils.DeactivateGameobjects(scrollerObjects[i].objects);
			}
			else
			{
				ObjectUtils.ActivateGameobjects(scrollerObjects[i].objects);
			}
		}

		previousIndex = scroller.index;
	}
}

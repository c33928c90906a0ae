/*
 * Places child transforms on a grid. Each placed child gets the origin plus the three axis offsets
 * scaled by counters x, y and z. x rolls over into y at maxFirstAxis, y rolls over into z at
 * maxSecondAxis, and z has no limit. Children in specificOrderChildren are placed first, in array
 * order; then, unless onlySortSpecificOrderChildren is set, the remaining children continue from
 * the same counters.
 */
using UnityEngine;

public class GridPlaceChildren : MonoBehaviour {

	public bool sortOnAwake = false;
	public bool sortOnStart = false;

	public bool onlySortSpecificOrderChildren = false;
	public int maxFirstAxis = 10;
	public int maxSecondAxis = 10;

	public Transform[] specificOrderChildren;
	public Transform[] ignoreChildren;

	public bool setAsLocalPosition = true;
	public Vector3 origin = new Vector3(0, 0, 0);
	public Vector3 firstAxisOffset = new Vector3(10, 0, 0);
	public Vector3 secondAxisOffset = new Vector3(0, 10, 0);
	public Vector3 thirdAxisOffset = new Vector3(0, 0, 10);

	public bool onlyImmediateChildren = true;

	void Awake () {
		if (sortOnAwake) {
			Sort();
		}
	}

	void Start () {
		if (sortOnStart) {
			Sort();
		}
	}

	[ContextMenu("Sort")]
	public void Sort() {
		// Without the includeInactive flag, inactive objects are left out; the list also holds
		// this object's own transform, which the loop below skips.
		Transform[] transforms = GetComponentsInChildren<Transform>();
		int x = 0;
		int y = 0;
		int z = 0;
		int numTransforms = transforms.Length;
		int ignoredLength = ignoreChildren.Length;
		bool isIgnoringChildren = ignoredLength > 0;
		int specificOrderChildrenCount = specificOrderChildren.Length;
		bool onlySpecificOrderChildren = specificOrderChildren.Length > 0;

		for (int j = 0; j < specificOrderChildrenCount; ++j) {
			Transform childTransform = specificOrderChildren[j];

			Vector3 position = origin + firstAxisOffset * x + secondAxisOffset * y + thirdAxisOffset * z;
			if (setAsLocalPosition) {
				childTransform.localPosition = position;	
			} else {
				childTransform.position = position;
			}

			// With the defaults (10 per row, offsets of 10 on X and Y), the twelfth child placed
			// has x=1 and y=1, so it lands at (10, 10, 0).
			++x;
			if (x >= maxFirstAxis) {
				x = 0;
				++y;
				if (y >= maxSecondAxis) {
					y = 0;
					++z;
				}
			}
		}

		if (!onlySortSpecificOrderChildren) {
			for (int i = 0; i < numTransforms; ++i) {
				Transform childTransform = transforms[i];

				if (childTransform == transform) {
					continue;
				}

				if (onlyImmediateChildren && childTransform.parent != transform) {
					continue;
				}

				bool skipChild = false;
				if (isIgnoringChildren) {
					for (int j = 0; j < ignoredLength; ++j) {
						if (ignoreChildren[j] == childTransform) {
							skipChild = true;
							break;
						}
					}
				}

				// Children already placed by the first loop are skipped here, so none is
				// positioned twice.
				if (onlySpecificOrderChildren) {
					for (int j = 0; j < specificOrderChildrenCount; ++j) {
						if (specificOrderChildren[j] == childTransform) {
							skipChild = true;
							break;
						}
					}
				}

				if (skipChild) {
					continue;
				}

				Vector3 position = origin + firstAxisOffset * x + secondAxisOffset * y + thirdAxisOffset * z;
				if (setAsLocalPosition) {
					childTransform.localPosition = position;
				} else {
					childTransform.position = position;
				}

				++x;
				if (x >= maxFirstAxis) {
					x = 0;
					++y;
					if (y >= maxSecondAxis) {
						y = 0;
						++z;
					}
				}
			}
		}

	}
}

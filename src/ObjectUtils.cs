using UnityEngine;

// Switches groups of menu objects on or off; missing arrays and empty slots are skipped.
public static class ObjectUtils
{
	public static void ActivateGameobjects(GameObject[] objects)
	{
		SetActive(objects, true);
	}

	public static void DeactivateGameobjects(GameObject[] objects)
	{
		SetActive(objects, false);
	}

	static void SetActive(GameObject[] objects, bool active)
	{
		if (objects == null)
		{
			return;
		}
		for (int i = 0; i < objects.Length; i++)
		{
			if (objects[i] != null)
			{
				objects[i].SetActive(active);
			}
		}
	}
}

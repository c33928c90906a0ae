/*
 * On single player or host, outside user-generated content, keeps one random entry of combs,
 * destroys the others and has the kept one spawn its prefab through InstantiateNetWeapon when
 * present.
 */
using System;
using UnityEngine;
using UnityEngine.Events;



public class Afro : MonoBehaviour
{
    public GameObject[] combs;

    private void Start()
    {
        if (NetworkManager.IsSinglePlayerOrHost && !GameManager.IsUGC && combs != null)
        {
            // Rolls 0 to 4 whatever combs.Length is; with three combs a roll of 4 destroys all
            // three.
            int num2 = UnityEngine.Random.Range(0, 5);
            int i = 0;
            int num3 = combs.Length;
            while (i < num3)
            {
                if (combs[i] != null)
                {
                    if (num2 != i)
                    {
                        UnityEngine.Object.Destroy(combs[i]);
                    }
                    else
                    {
                        InstantiateNetWeapon component = combs[i].GetComponent<InstantiateNetWeapon>();
                        if (component)
                        {
                            component.InstantiateThePrefab();
                        }
                    }
                }
                i++;
            }
        }
    }
}

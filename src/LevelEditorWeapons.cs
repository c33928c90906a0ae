/*
 * Holds weapon prefabs by category, plus lookup arrays. GetProxyForWeapon finds a prefab's
 * position in all and returns the proxy at that same index.
 */
using UnityEngine;

[System.Serializable]
public class LevelEditorWeapon : LevelEditorObject {
	public bool fixedInPlace = false;
	public bool unbreakable = false;
	public bool canBePickedUpByEnemies = true;
}

public class LevelEditorWeapons : MonoBehaviour {

	public GameObject[] bikerBar, disco, prison, pirateCove, arena, other;
	[Header("Auto-Filled")]
	public GameObject[] all;
	public Texture2D[] icons;
	public GameObject[] proxies;

	public int[] indicesAll;
	public int[] indicesBikerBar;
	public int[] indicesDisco;
	public int[] indicesPrison;
	public int[] indicesPirateCove;
	public int[] indicesArena;
	public int[] indicesOther;

	/// <summary>
	/// An index at or beyond all.Length returns null instead of throwing, but a negative index
	/// still throws.
	/// </summary>
	public GameObject GetWeapon(int index){ return index < all.Length ? all[index] : null; }
	public GameObject GetProxyForWeapon(GameObject weapon){
		for(int i = 0 ; i < all.Length; i ++){
			if(all[i] == weapon) return proxies[i];
		}
		return null;
	}

}

/*
 * Scene singleton that owns every Decal2 it creates: each frame it ages them, fades their material
 * alpha once lifeTime passes and destroys them decalFadeTime seconds later. Types are found by
 * name through a map built in Start. While testMeshF is set, it also spawns an upward "Blood"
 * decal on that mesh each frame at a random world point with x and z between -5 and 5.
 */
using UnityEngine;
using System.Collections.Generic;

public class DecalManager : MonoBehaviour {
	public DecalType[] decalTypes;
    public MeshFilter testMeshF;
	Dictionary<string,int> decalMap = new Dictionary<string,int>();
	List<Decal2> decals = new List<Decal2>();

    public float decalLifetime = 15;
    public float decalFadeTime = 2;

	static DecalManager instance;

	public static DecalManager Instance { get { return instance; } }

	void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		for (int i = 0; i < decalTypes.Length; i++) {
			string name = decalTypes[i].name;
			if (!decalMap.ContainsKey(name)) {
				// With duplicate names the first entry wins and later ones are only logged.
				decalMap[name] = i;
			} else {
				Debug.Log("Multiple Decal Types in Decal Manager with the same name");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
        if (testMeshF != null) {
            CreateDecal("Blood", testMeshF.transform, testMeshF.sharedMesh,
                new Vector3(Random.Range(-5f, 5f), 0, Random.Range(-5f, 5f)), 
                Vector3.up, Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.right);
        }

		// Looping backward keeps indices valid while RemoveAt shortens the list.
		for (int i = decals.Count-1; i >= 0; i--) {
            Decal2 decal = decals[i];
			decal.Update();
			if (decal.TimeAlive > decal.lifeTime) {
				if (decal.DecalRenderer != null) {
					// Reading material gives the renderer its own copy, so the fade leaves the
					// shared material asset alone.
					Color col = decal.DecalRenderer.material.color;
					// Alpha falls linearly: with lifeTime 15 and decalFadeTime 2, age 16 gives 1 -
					// 0.5 = 0.5.
					col = new Color(col.r, col.g, col.b, 1 - (Mathf.Lerp(0, 1, Mathf.Clamp((decal.TimeAlive - decal.lifeTime) / decalFadeTime, 0, 1))));
					decal.DecalRenderer.material.color = col;
				}
				
				if (decal.TimeAlive > decal.lifeTime  + decalFadeTime) {
					DeleteDecal(decal);
					decals.RemoveAt(i);
				}
			}
		}
	}

	public Decal2 CreateDecal (string decalType, Transform attachTo, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent) {
		if (!decalMap.ContainsKey(decalType)) {
			// Unknown type names return null and create nothing.
			return null;
		}

		DecalType type = decalTypes[decalMap[decalType]];
		return CreateDecal(type.name, type.decalMaterial, type.lifeTime, type.size, attachTo, hitMesh, position, normal, tangent);
	}

    public Decal2 CreateDecal(string pName, Material pDecalMaterial, float pLifeTime, Vector3 pSize, Transform attachTo, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent) {
		Decal2 decal = new Decal2(pName, pDecalMaterial, pLifeTime, pSize, attachTo, hitMesh, position, normal, tangent);
		decals.Add(decal);
		return decal;
	}

	public void DestroyDecal(Decal2 decal) {
		for (int i = decals.Count-1; i >= 0; i--) {
			Decal2 d = decals[i];
			if(d == decal) {
				DeleteDecal(decal);
				decals.RemoveAt (i);
			}
		}
	}

	public void DestroyDecalImmediately(Decal2 decal) {
		for (int i = decals.Count-1; i >= 0; i--) {
			Decal2 d = decals[i];
			if(d == decal) {
				DeleteDecal(decal, true);
				decals.RemoveAt (i);
			}
		}
	}

	void DeleteDecal(Decal2 decal) {
		DeleteDecal(decal, false);
	}
	void DeleteDecal(Decal2 decal, bool immediate) {
		if (!immediate) {
			// The mesh is destroyed separately because destroying the GameObject does not free a
			// mesh made at runtime; Destroy defers both to the end of the frame.
			GameObject.Destroy(decal.DecalMesh);
			GameObject.Destroy(decal.GOB);
		} else {
			GameObject.DestroyImmediate(decal.DecalMesh);
			GameObject.DestroyImmediate(decal.GOB);
		}
	}
}

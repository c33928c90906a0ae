/*
 * Catalogue of enemy types and character prefab lists for the editor; LevelEditorCharacter indexes
 * enemyTypes by a character's enemyType to find a default appearance.
 */
using UnityEngine;

public class LevelEditorCharacters : MonoBehaviour
{
    [System.Serializable]
    public class EnemyType
    {
        public string name;
        public EnemySettings settings;
        public EnemyAppearance appearance;
        public GameObject enemyObject;
        public bool human = true;
    }
    
    public EnemyType[] enemyTypes;
    public GameObject humanProxy;

    public GameObject[] beneath;

    [Header("Auto-Filled")]
    public GameObject[] all;
    public Texture2D[] icons;
    public GameObject[] proxies;
    public int[] indicesAll;
    public int[] indicesHumans;
    public int[] indicesBeneath;
    
}

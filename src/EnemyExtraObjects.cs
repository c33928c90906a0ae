/*
 * Asset holding only a list of extra enemy objects, set in the inspector.
 */
using UnityEngine;


public class EnemyExtraObjects : ScriptableObject
{
    public Enemy.ExtraObject[] extraObjects;
}

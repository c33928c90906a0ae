/*
 * An empty, serializable LevelEditorObject subtype used to mark props.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelEditorProp : LevelEditorObject
{
}

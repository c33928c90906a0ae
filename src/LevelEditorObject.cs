/*
 * A serializable record of one placed editor object: a catalogue index, an id, and a position and
 * rotation stored as separate floats. The Vector3 and Quaternion properties replace NaN components
 * on both read and write.
 */
using UnityEngine;

[System.Serializable]
public class LevelEditorObject
{
    public ushort objectIndex;
    public ushort id;

    public float positionX;
    public float positionY;
    public float positionZ;

    /// <summary>
    /// Reading also writes the repaired zeros back into the fields.
    /// </summary>
    public Vector3 position
    {
        get
        {
            if (float.IsNaN(positionX))
            {
                positionX = 0f;
            }

            if (float.IsNaN(positionY))
            {
                positionY = 0f;
            }

            if (float.IsNaN(positionZ))
            {
                positionZ = 0f;
            }
            return new Vector3 (positionX, positionY, positionZ);
        }
        set
        {
            if (float.IsNaN(value.x))
            {
                value.x = 0f;
            }

            if (float.IsNaN(value.y))
            {
                value.y = 0f;
            }

            if (float.IsNaN(value.z))
            {
                value.z = 0f;
            }
            this.positionX = value.x;
            this.positionY = value.y;
            this.positionZ = value.z;
        }
    }
    
    public float rotationX;
    public float rotationY;
    public float rotationZ;
    public float rotationW;

    /// <summary>
    /// A NaN w becomes 1, so an all-NaN rotation turns into identity (0,0,0,1); only NaN parts are
    /// replaced and the result is not renormalized.
    /// </summary>
    public Quaternion rotation
    {
        get
        {
            if (float.IsNaN(rotationX))
            {
                rotationX = 0f;
            }

            if (float.IsNaN(rotationY))
            {
                rotationY = 0f;
            }

            if (float.IsNaN(rotationZ))
            {
                rotationZ = 0f;
            }

            if (float.IsNaN(rotationW))
            {
                rotationW = 1f;
            }
            return new Quaternion (rotationX, rotationY,rotationZ, rotationW);
        }
        set
        {
            if (float.IsNaN(value.x))
            {
                value.x = 0f;
            }

            if (float.IsNaN(value.y))
            {
                value.y = 0f;
            }

            if (float.IsNaN(value.z))
            {
                value.z = 0f;
            }

            if (float.IsNaN(value.w))
            {
                value.w = 1f;
            }
            
            this.rotationX = value.x;
            this.rotationY = value.y;
            this.rotationZ = value.z;
            this.rotationW = value.w;
        }
    }

    /// <summary>
    /// The link to the spawned scene object is kept out of serialization, so it is null after
    /// loading.
    /// </summary>
    [System.NonSerialized]
    public GameObject gameObject;
}

/*
 * Scales this object from 0.3 to 20 over one second while fading its shader impact intensity from
 * 1.5 to 0, then destroys it. It draws with its own copy of the child renderer's material, freed
 * in OnDestroy.
 */
using UnityEngine;

public class PushEffect : MonoBehaviour {

    const string Intensity = "_ImpactIntensity";
    
    float t;
    Material mat;
    int intensityHash;

    Vector3 startScale = new Vector3(0.3f, 0.3f, 0.3f);
    Vector3 endScale = new Vector3(20.0f, 20.0f, 20.0f);
    float scaleSpeed = 1.0f;

    void OnEnable()
    {
        Renderer rend = GetComponentInChildren<Renderer>();
        mat = new Material(rend.sharedMaterial);
        rend.sharedMaterial = mat;

        intensityHash = Shader.PropertyToID(Intensity);
        mat.SetFloat(intensityHash, 0.0f);
    }

    private void OnDestroy()
    {
        DestroyImmediate(mat);
    }

    // Update is called once per frame
    void Update ()
    {
        t += Time.deltaTime * scaleSpeed;
        if (t > 1.0)
        {
            Destroy(gameObject);
        }
        else
        {
            // Quadratic ease: at t = 0.5 the scale is 0.3 + 0.25 * 19.7 = 5.225 and the intensity
            // is 0.25 * 1.5 = 0.375.
            transform.localScale = Vector3.Lerp(startScale, endScale, t * t);
            mat.SetFloat(intensityHash, Mathf.Pow(1.0f - t, 2.0f) * 1.5f);
        }
    }
}

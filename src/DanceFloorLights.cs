/*
 * Colours child lights from a floor texture: OnEnable collects them, sets their intensity and maps
 * each light's world x and z into texture coordinates between two corner transforms, and
 * SetLightColours then samples the texture bilinearly at those coordinates. OnEnable must run
 * before SetLightColours.
 */
using UnityEngine;

public class DanceFloorLights : MonoBehaviour {
	public float lightIntensity = 2f;
	public Transform lowerLeftCorner,upperRightCorner;
	private AdvancedLight[] lights;
	private Vector2[] lightUVs;
	private int numLights = 0;
	
	void OnEnable(){
		lights = GetComponentsInChildren<AdvancedLight>();
		numLights = lights.Length;
		for(int i = 0; i < numLights; ++i){ lights[i].m_Intensity = lightIntensity;}
		
		lightUVs = new Vector2[numLights];
		
		SetLightUVCoords();
	}
	
	public void SetLightColours(Texture2D tex){
		for(int i = 0; i < numLights; ++i){
			lights[i].m_Color = tex.GetPixelBilinear(lightUVs[i].x,lightUVs[i].y);
		}
	}
	
	private void SetLightUVCoords(){
		float lXMin = lowerLeftCorner.position.x;
		float lZMin = lowerLeftCorner.position.z;
		float xSize = Mathf.Abs(upperRightCorner.position.x - lXMin);
		float zSize = Mathf.Abs(upperRightCorner.position.z - lZMin);
		Vector3 lTmpLightPos;
		
		
		for(int i = 0; i < numLights; ++i){
			lTmpLightPos = lights[i].transform.position;
			// Example: corners at x 0 and 10 give a light at x 2.5 the u value 0.25; lights
			// outside the corners fall outside 0..1.
			lightUVs[i] = new Vector2((lTmpLightPos.x - lXMin)/xSize,(lTmpLightPos.z - lZMin) /zSize);
		}
		
	}
}

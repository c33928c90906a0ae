/*
 * Camera image effect that draws the source image through a material built from fadeScreenShader,
 * passing a grey _ScreenColour derived from a fade value. The static FadeValue is eased toward
 * CrossFadeTarget in every LateUpdate, and the per-camera fadeValue replaces it whenever it is
 * zero or more. The material is created in Start and checked again before each render; a missing
 * or unsupported shader disables the component.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class FadeScreen : MonoBehaviour {
	/// <summary>
	/// Negative means the shared static FadeValue is used.
	/// </summary>
	public float fadeValue = -1f;
	public Shader fadeScreenShader;
	private bool isSupported = true;
	public static float FadeValue = 0;
	private Material fadeScreenMaterial = null;
	public static float CrossFadeSpeed = 1;
	public static float CrossFadeTarget = 0;
	
	void CreateMaterials(){
		fadeScreenMaterial = CheckShaderAndCreateMaterial(fadeScreenShader, fadeScreenMaterial);
	}
	
	Material CheckShaderAndCreateMaterial (Shader s, Material m2Create){
		if (!s){
			Debug.Log("Missing shader in " + ToString ());
			enabled = false;
			return null;
		}
		
		// Returns the existing material when it already uses this shader, so the per-frame call in
		// OnRenderImage does not allocate.
		if (s.isSupported && m2Create && m2Create.shader == s) return m2Create;
		
		if (!s.isSupported){
			NotSupported ();
			Debug.Log("The shader " + s.ToString() + " on effect "+ToString()+" is not supported on this platform!");
			return null;
		}else{
			m2Create = new Material (s);
			// DontSave keeps the generated material out of saved scenes.
			m2Create.hideFlags = HideFlags.DontSave;
			if (m2Create)
				return m2Create;
			else 
				return null;
		}
	}
	
	void NotSupported () {
		enabled = false;
		isSupported = false;
		return;
	}

	/// <summary>
	/// Sets the shared fade at once and resets the target to 0, so LateUpdate then eases FadeValue
	/// back toward 0.
	/// </summary>
	public static void SnapToValue(float value){
		FadeScreen.FadeValue = value;
		CrossFadeTarget = 0;
	}

	public void Start () {
		CreateMaterials ();
	}

	void LateUpdate () {
		// Moves at CrossFadeSpeed units per second and clamps at the target; at speed 1, going
		// from 0 to 1 takes about a second.
		if(CrossFadeTarget > FadeValue){
			FadeValue += Time.deltaTime * CrossFadeSpeed;
			if(FadeValue > CrossFadeTarget) FadeValue = CrossFadeTarget;
		}else{
			FadeValue -= Time.deltaTime * CrossFadeSpeed;
			if(FadeValue < CrossFadeTarget) FadeValue = CrossFadeTarget;
		}
	}
	
	void OnRenderImage (RenderTexture source, RenderTexture destination){
		CreateMaterials ();
		float val; 
		// Squaring makes the colour fall off quickly: fade 0.5 gives 0.25 and fade 1 gives 0.
		if(fadeValue < 0) val = Mathf.Pow(1 - FadeValue,2);
		else val = Mathf.Pow(1 - fadeValue,2);
		fadeScreenMaterial.SetColor ("_ScreenColour", new Color(val,val,val,1f));
		CustomGraphicsBlit(source, destination, fadeScreenMaterial);
	}

	/// <summary>
	/// Draws a full-screen quad into dest with fxMaterial's first pass, sampling source as
	/// _MainTex.
	/// </summary>
	static void CustomGraphicsBlit (RenderTexture source, RenderTexture dest, Material fxMaterial) {
		RenderTexture.active = dest;
		fxMaterial.SetTexture ("_MainTex", source);
		GL.PushMatrix ();
		GL.LoadOrtho (); // Note: z value of vertices don't make a difference because we are using ortho projection
		fxMaterial.SetPass (0);
		GL.Begin (GL.QUADS);
	      
		GL.MultiTexCoord2 (0, 0.0f, 0.0f);
		GL.Vertex3 (0.0f, 0.0f, 3.0f); // BL
	      	
		GL.MultiTexCoord2 (0, 1.0f, 0.0f);
		GL.Vertex3 (1.0f, 0.0f, 2.0f); // BR
	      	
		GL.MultiTexCoord2 (0, 1.0f, 1.0f);
		GL.Vertex3 (1.0f, 1.0f, 1.0f); // TR
	      	
		GL.MultiTexCoord2 (0, 0.0f, 1.0f);
		GL.Vertex3 (0.0f, 1.0f, 0.0f); // TL
	      
		GL.End ();
		GL.PopMatrix ();
	}
}

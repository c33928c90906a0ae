/*
 * Connects a camera's post-processing effects to GraphicsManager quality options. OnEnable
 * registers change handlers and applies the initial bloom and grain state. It prefers a
 * PostProcessingController on the same object and otherwise falls back to a ScionPostProcess or
 * the Behaviour arrays. OnDisable removes the same handlers under the same allow flags, so
 * registrations stay paired. Start waits one frame, then applies antialiasing and reflections from
 * the current quality. A quality of 0 means off for every option handled here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.PostProcessing;
using UnityEngine.PostProcessing.Utilities;
using ScionEngine;
using UnityStandardAssets.CinematicEffects;

public class GraphicsComponentAssignment : MonoBehaviour {

	public Behaviour[] motionBlurComponents;
	public Behaviour[] dynamicReflectionComponents;
	public bool allowBloom = true;
	public Behaviour[] bloomComponents;
	public bool allowNoise = true;
	public Behaviour[] noiseComponents;
	/// <summary>
	/// The FXAA and SMAA arrays are used only at index 0, and only when no PostProcessingController
	/// is present.
	/// </summary>
	public Behaviour[] antialiasingFXAAComponents;
	public Behaviour[] antialiasingSMAAComponents;
	public bool allowVignette = true;
	public Behaviour[] vignetteComponents;
	public Behaviour[] ssaoComponents;

	private ScionPostProcess scionPostProcess;

	private PostProcessingController postController;

	/// <summary>
	/// Cast from the first SMAA entry. That entry must be an AntiAliasing or the cast throws; it is
	/// read when quality is 2 or 3.
	/// </summary>
	private AntiAliasing smaaAntialiasing;

	void OnEnable() {
		// Antialiasing and reflection handlers are registered unconditionally. Bloom and noise
		// handlers are registered only when allowed, mirroring OnDisable.
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.AntiAliasing, AntialiasingSettingChanged);
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.DynamicReflections, ScreenSpaceReflectionsSettingChanged);
		postController = GetComponent<PostProcessingController>();
		if (postController) {
			postController.controlAntialiasing = true;
			postController.controlVignette = true;
			postController.controlChromaticAberration = true;
			postController.controlBloom = true;
			postController.controlGrain = true;
		}
		else {
			smaaAntialiasing = (AntiAliasing)antialiasingSMAAComponents[0];
		}
		scionPostProcess = GetComponent<ScionPostProcess>();
		// When vignette is disallowed, both vignette and chromatic aberration are forced off on
		// whichever backends exist. When it is allowed, their current values are left alone.
		if (allowVignette) {
			//Nothing to do here
		}
		else {
			if (scionPostProcess) {
				scionPostProcess.vignette = false;
				scionPostProcess.chromaticAberration = false;
			}
			if (postController) {
				postController.enableVignette = false;
				postController.enableChromaticAberration = false;
			}
		}
		// The controller takes priority; Scion is used only if there is no controller. Quality 0
		// disables the effect and any other value enables it.
		if (allowBloom) {
			GraphicsManager.AddQualityChangeHandler(GraphicsManager.Bloom, BloomSettingChanged);
			if (postController) {
				postController.enableBloom = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Bloom) != 0;
			}
			else if (scionPostProcess) {
				scionPostProcess.bloom = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Bloom) != 0;
			}
		}
		else if (postController) {
			postController.enableBloom = false;
		}
		else if (scionPostProcess) {
			scionPostProcess.bloom = false;
		}
		if (allowNoise) {
			GraphicsManager.AddQualityChangeHandler(GraphicsManager.Noise, NoiseSettingChanged);
			if (postController) {
				postController.enableGrain = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Noise) != 0;
			}
			else if (scionPostProcess) {
				scionPostProcess.grain = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Noise) != 0;
			}
		}
		else if (postController) {
			postController.enableGrain = false;
		}
		else if (scionPostProcess) {
			scionPostProcess.grain = false;
		}
	}

	/// <summary>
	/// Yielding null delays the body by one frame after OnEnable. The handlers ignore their option
	/// argument, so null is passed.
	/// </summary>
	IEnumerator Start() {
		yield return null;

		AntialiasingSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.AntiAliasing));//For whatever reason, this needs to be called on start to fix a problem we were seeing with SMAA
		ScreenSpaceReflectionsSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.DynamicReflections));
	}

	void OnDisable() {
		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.AntiAliasing, AntialiasingSettingChanged);
		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.DynamicReflections, ScreenSpaceReflectionsSettingChanged);
		if (allowBloom) {
			GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.Bloom, BloomSettingChanged);
		}
		if (allowNoise) {
			GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.Noise, NoiseSettingChanged);
		}
	}

	/// <summary>
	/// Uses the same controller-first priority as OnEnable.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void BloomSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality) {
		if (postController) {
			postController.enableBloom = newQuality != 0;
		}
		else if (scionPostProcess) {
			scionPostProcess.bloom = newQuality != 0;
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void NoiseSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality) {
		if (postController) {
			postController.enableGrain = newQuality != 0;
		}
		else if (scionPostProcess) {
			scionPostProcess.grain = newQuality != 0;
		}
	}

	/// <summary>
	/// With a controller: 0 turns antialiasing off, 1 selects FXAA, and 2 or more select TAA.
	/// Without one, e.g. quality 3 gives FXAA off, SMAA on and temporal on, while quality 2 gives
	/// SMAA without temporal. Values above 3 enable SMAA but leave the temporal setting as it was.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void AntialiasingSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality) {
		if (postController) {
			postController.enableAntialiasing = newQuality > 0;
			// The settings are copied out, edited and assigned back, so the change reaches the
			// controller.
			AntialiasingModel.Settings settings = postController.antialiasing;
			settings.method = newQuality == 1 ? AntialiasingModel.Method.Fxaa : AntialiasingModel.Method.Taa;
			postController.antialiasing = settings;
		}
		else {
			antialiasingFXAAComponents[0].enabled = newQuality == 1;
			antialiasingSMAAComponents[0].enabled = newQuality >= 2;
			if (newQuality == 2) {//SMAA_High
				((SMAA)smaaAntialiasing.current).temporal.enabled = false;
			}
			else if (newQuality == 3) {//SMAA_Ultra
				((SMAA)smaaAntialiasing.current).temporal.enabled = true;
			}
		}
	}

	/// <summary>
	/// Reflections respond only through a controller; without one this handler does nothing.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void ScreenSpaceReflectionsSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality) {
		if (postController) {
			postController.enableScreenSpaceReflection = newQuality != 0;
		}
	}
}

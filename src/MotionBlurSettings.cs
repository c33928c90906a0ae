/*
 * Applies the motion blur quality option from GraphicsManager either to a post-processing
 * controller or, when there is none, to a MotionBlur effect on the same object. OnEnable registers
 * a change handler and OnDestroy removes it; Start waits a frame, hands motion blur control to the
 * controller and applies the current quality once.
 */
using UnityEngine;
using UnityStandardAssets.CinematicEffects;
using UnityEngine.PostProcessing.Utilities;

public class MotionBlurSettings : MonoBehaviour {
	/// <summary>
	/// Shutter angles are in degrees; the Normal pair is used for quality 2 and the Low pair for
	/// quality 1.
	/// </summary>
	private const float NormalMotionShutterAngle = 180;
	private const float LowMotionShutterAngle = 90;
	private const int NormalMotionSamples = 16;
	private const int LowMotionSamples = 10;
	private MotionBlur motionBlurEffect;
	private PostProcessingController postController;

	void OnEnable(){
		this.postController = GetComponent<PostProcessingController>();
		this.motionBlurEffect = GetComponent<MotionBlur>();
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.MotionBlur, MotionBlurSettingChanged);
	}

	void OnDestroy(){
		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.MotionBlur, MotionBlurSettingChanged);
	}

	 System.Collections.IEnumerator Start () {
		yield return null;
		if(postController){
			postController.controlMotionBlur = true;
		}
		MotionBlurSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.MotionBlur));
	}
	
	[Beebyte.Obfuscator.SkipRenameAttribute]
	void MotionBlurSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality){
		if(newQuality == 0){ //lo
			if(this.postController){
				this.postController.enableMotionBlur = false;
			}
		}else if(newQuality == 2){ //hi
			if(this.postController){
				this.postController.enableMotionBlur = true;
				// The settings are read into a local, edited and written back through the
				// property.
				var tmpSettings = postController.motionBlur;
				tmpSettings.shutterAngle = NormalMotionShutterAngle;
				tmpSettings.sampleCount = NormalMotionSamples;
				postController.motionBlur = tmpSettings;
			}else if(this.motionBlurEffect){
				motionBlurEffect.settings.shutterAngle = NormalMotionShutterAngle;
				motionBlurEffect.settings.sampleCount = NormalMotionSamples;
			}
		}else if(newQuality == 1){
			if(this.postController){
				postController.enableMotionBlur = true;
				var tmpSettings = postController.motionBlur;
				tmpSettings.shutterAngle = LowMotionShutterAngle;
				tmpSettings.sampleCount = LowMotionSamples;
				postController.motionBlur = tmpSettings;
			}else if(this.motionBlurEffect){
				motionBlurEffect.settings.shutterAngle = LowMotionShutterAngle;
				motionBlurEffect.settings.sampleCount = LowMotionSamples;
			}
		}
	}
}

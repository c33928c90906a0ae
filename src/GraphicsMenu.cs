/*
 * Mirrors graphics options held by GraphicsManager onto menu controls and writes changes back.
 * Start reads each option once to label the four buttons and set the two toggles. Each toggle
 * method flips an option and relabels its button from the returned value, and the two Set methods
 * copy a toggle's state into its option.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsMenu : MonoBehaviour {
	
	const string ButtonText_MotionBlurOn = "DISABLE MOTION BLUR";
	const string ButtonText_MotionBlurOff = "ENABLE MOTION BLUR";
	const string ButtonText_SSRROn = "DISABLE DYNAMIC REFLECTIONS";
	const string ButtonText_SSRROff = "ENABLE DYNAMIC REFLECTIONS";
	const string ButtonText_BloomOn = "DISABLE BLOOM";
	const string ButtonText_BloomOff = "ENABLE BLOOM";
	const string ButtonText_NoiseOn = "DISABLE NOISE";
	const string ButtonText_NoiseOff = "ENABLE NOISE";
	
	public Text motionBlurButtonText;
	public Text reflectionsButtonText;
	public Text bloomButtonText;
	public Text noiseButtonText;
	public Toggle vsyncToggle;
	public Toggle antiAliasingToggle;
	
	void Start () {
		// A label names the action a click will take: an option value of 0 shows the ENABLE text,
		// and any other value shows the DISABLE text.
		motionBlurButtonText.text = GraphicsManager.GetGraphicsOptionQuality(50) == 0 ? ButtonText_MotionBlurOff : ButtonText_MotionBlurOn;
		reflectionsButtonText.text = GraphicsManager.GetGraphicsOptionQuality(51) == 0 ? ButtonText_SSRROff : ButtonText_SSRROn;
		bloomButtonText.text = GraphicsManager.GetGraphicsOptionQuality(52) == 0 ? ButtonText_BloomOff : ButtonText_BloomOn;
		noiseButtonText.text = GraphicsManager.GetGraphicsOptionQuality(53) == 0 ? ButtonText_NoiseOff : ButtonText_NoiseOn;
		// A toggle counts as on only for the value 1.
		vsyncToggle.isOn = GraphicsManager.GetGraphicsOptionQuality(54) == 1;
		antiAliasingToggle.isOn = GraphicsManager.GetGraphicsOptionQuality(56) == 1;
	}
	
	public void ToggleMotionBlur() {
		// The value returned by GraphicsManager picks the new label, so the text follows whatever
		// value the option ended up with.
		int blurOption = GraphicsManager.ToggleGraphicsOptionQuality(50, 1);
		motionBlurButtonText.text = blurOption == 0 ? ButtonText_MotionBlurOff : ButtonText_MotionBlurOn;
	}
	
	public void ToggleDynamicReflections() {
		int reflectionsOption = GraphicsManager.ToggleGraphicsOptionQuality(51, 1);
		reflectionsButtonText.text = reflectionsOption == 0 ? ButtonText_SSRROff : ButtonText_SSRROn;
	}
	
	public void ToggleBloom() {
		int bloomOption = GraphicsManager.ToggleGraphicsOptionQuality(52, 1);
		bloomButtonText.text = bloomOption == 0 ? ButtonText_BloomOff : ButtonText_BloomOn;
	}
	
	public void ToggleNoise() {
		int noiseOption = GraphicsManager.ToggleGraphicsOptionQuality(53, 1);
		noiseButtonText.text = noiseOption == 0 ? ButtonText_NoiseOff : ButtonText_NoiseOn;
	}
	
	public void SetVSync() {
		// The option is written only when it differs from the toggle, so calling this while they
		// already match leaves the stored option untouched.
		int oldVsyncOption = GraphicsManager.GetGraphicsOptionQuality(54);
		if (oldVsyncOption == 1 != vsyncToggle.isOn) {
			GraphicsManager.SetGraphicsOptionQuality(54, (vsyncToggle.isOn ? 1 : 0));
		}
	}
	
	public void SetAntiAliasing() {
		int oldVsyncOption = GraphicsManager.GetGraphicsOptionQuality(56);
		if (oldVsyncOption == 1 != antiAliasingToggle.isOn) {
			GraphicsManager.SetGraphicsOptionQuality(56, (antiAliasingToggle.isOn ? 1 : 0));
		}
	}
	
}

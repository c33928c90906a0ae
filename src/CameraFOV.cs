/*
 * Keeps the field of view of every camera on this object and its children equal to the VerticalFOV
 * setting. The value is applied on enable and again whenever the setting changes.
 */
using UnityEngine;

public class CameraFOV : MonoBehaviour
{
	private Camera[] cameras;
	private int numCameras;
	
	private void OnEnable()
	{
		cameras = GetComponentsInChildren<Camera>();
		numCameras = cameras.Length;
		SettingsManager.RegisterHandler("VerticalFOV", VerticalFOVChanged);
		// Applies the current setting at once, because registering the handler does not deliver a
		// value; newValue must be a boxed float or the cast in the handler fails.
		VerticalFOVChanged("VerticalFOV", 0.0f, SettingsManager.GetFloat("VerticalFOV"));
	}
	
	private void OnDestroy()
	{
		SettingsManager.DeregisterHandler("VerticalFOV", VerticalFOVChanged);
	}
	
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void VerticalFOVChanged(string settingName, object oldValue, object newValue)
	{
		for(int c = 0; c < numCameras; ++c)
		{
			cameras[c].fieldOfView = (float)newValue;
		}
	}
}

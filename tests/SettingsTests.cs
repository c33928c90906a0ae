/*
 * Saving a changed setting calls its registered handler with the old value, here the default, and
 * the new value, while saving the same value again calls no handler. After Host.Reset the saved
 * value is read back from the settings file, and setting a default afterwards leaves it unchanged.
 */
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	[Fact]
	public void SettingsSurviveARestartAndNotifyTheirHandlers()
	{
		object before = null, seen = null;
		SettingsManager.RegisterHandler("MasterVolume", (key, oldValue, newValue) => { before = oldValue; seen = newValue; });
		SettingsManager.SetDefaultSetting("MasterVolume", 0.8f);
		SettingsManager.SaveSetting("MasterVolume", 0.25f);
		SettingsManager.WriteChanges();
		Assert.Equal(0.8f, before);
		Assert.Equal(0.25f, seen);
		seen = null;
		SettingsManager.SaveSetting("MasterVolume", 0.25f); // unchanged: no one is told
		Assert.Null(seen);

		Host.Reset(); // a new run reads the settings file again
		Assert.True(SettingsManager.HasSetting("MasterVolume"));
		Assert.Equal(0.25f, SettingsManager.GetFloat("MasterVolume"));
		SettingsManager.SetDefaultSetting("MasterVolume", 0.8f);
		Assert.Equal(0.25f, SettingsManager.GetFloat("MasterVolume"));
	}
}

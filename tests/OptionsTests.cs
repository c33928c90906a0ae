// The options menus: graphics, audio and input settings, applied at once and kept in the settings file.
using System;
using System.Linq;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Base for the options tests. Each test starts and ends with the game's static settings back at
/// the values a fresh process has, so a setting changed in one test cannot reach the next.
/// </summary>
public abstract class OptionsTest : GameTest, IDisposable
{
	/// <summary>
	/// The statics are reset before the test builds anything, so any object that reads them when it
	/// wakes sees the fresh values.
	/// </summary>
	protected OptionsTest()
	{
		ForgetGameStatics();
	}

	/// <summary>
	/// xUnit calls this after each test. It runs the inherited Dispose first and then clears the
	/// statics again, so the next test starts from the same state whatever this one changed.
	/// </summary>
	void IDisposable.Dispose()
	{
		Dispose();
		ForgetGameStatics();
	}

	// A new start of the program: the player quits (the settings file is written), then nothing of the last run is left.
	protected static void QuitAndStartAgain()
	{
		// Order matters. The quit runs while the run's objects still exist, so what it saves is in
		// place before Host.Reset ends the run. The statics are cleared last, so objects made
		// afterwards can only get their values back from what was saved.
		Application.Quit();
		Host.Reset();
		ForgetGameStatics();
	}

	// The game's static tables that a new process starts without.
	static void ForgetGameStatics()
	{
		// Without this, handlers added by objects of the earlier run would still be in the list
		// when a setting changes.
		SettingsManager.settingChangeHandlers.Clear();
		GraphicsManager.GraphicsOptions.Clear();
		// These are the defaults the tests check on a fresh start: a 65° field of view, vibration
		// and cursor confinement on, the crosshair off, controls not inverted and sensitivity 1.
		GraphicsManager.VerticalFOV = 65f;
		InputSystem.AllowVibration = true;
		InputSystem.ConfineCursor = true;
		InputSystem.PermanentCrosshair = false;
		InputSystem.ControlsInverted = false;
		InputSystem.MouseSensitivity = 1f;
	}

	// An object as a scene holds it: its fields are set before it wakes.
	protected static T Make<T>(Action<T> wire = null) where T : Component
	{
		// The object starts inactive, so adding the component does not wake it. The wire callback
		// fills its fields, and activating the object afterwards wakes it with them already set.
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T component = go.AddComponent<T>();
		if (wire != null)
		{
			wire(component);
		}
		go.SetActive(true);
		return component;
	}

	/// <summary>
	/// Unlike Make, the control is active at once and gets no wiring. It serves plain UI pieces
	/// such as sliders, toggles, images and texts that other components point at.
	/// </summary>
	protected static T Control<T>() where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	// A scroller of the graphics options panel (button, arrows, texts), left inactive for the caller to place.
	protected static T GraphicsScroller<T>(params string[] labels) where T : FinalMenuScrollerGraphicsOption
	{
		// The object stays inactive so the scroller does not wake until the caller places it.
		// MakeGraphicsPanel activates the resolution and display scrollers itself but never
		// activates the template.
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.AddComponent<RectTransform>();
		go.AddComponent<JALVIRIOButton>();
		T scroller = go.AddComponent<T>();
		CoopScenes.Fill(scroller, false);
		// Assigned after CoopScenes.Fill, so these labels are the ones the scroller keeps.
		scroller.labels = labels;
		return scroller;
	}

	protected static AudioMixer MakeSoundManager()
	{
		// Every mixer group made here belongs to this one mixer, so any volume the manager sets
		// can be read back from the returned mixer with Db.
		AudioMixer mixer = new AudioMixer();
		Make<JALVIRIOSoundManager>(s =>
		{
			s.defaultAudioMixerGroup = new AudioMixerGroup(mixer);
			// One group per SoundType value, sized from the enum so the array always matches it.
			s.soundTypeMixers = new AudioMixerGroup[Enum.GetValues(typeof(JALVIRIOSoundManager.SoundType)).Length];
			for (int i = 0; i < s.soundTypeMixers.Length; i++)
			{
				s.soundTypeMixers[i] = new AudioMixerGroup(mixer);
			}
		});
		return mixer;
	}

	/// <summary>
	/// The assert turns a false return from GetFloat into a failure that names the parameter,
	/// instead of letting the test go on with an unset value.
	/// </summary>
	protected static float Db(AudioMixer mixer, string name)
	{
		float value;
		Assert.True(mixer.GetFloat(name, out value), name + " was never set on the mixer");
		return value;
	}

	/// <summary>
	/// maxValue defaults to 1, the range the volume sliders use; the field-of-view and sensitivity
	/// tests pass 100 and 10.
	/// </summary>
	protected static SettingSlider MakeSlider(string settingName, float maxValue = 1f)
	{
		return Make<SettingSlider>(s =>
		{
			s.settingName = settingName;
			s.slider = Control<Slider>();
			s.slider.maxValue = maxValue;
		});
	}
}

public class GraphicsOptionsTests : OptionsTest
{
	// The graphics panel: resolution, display mode, shadows and texture size, with a high and a low preset.
	static GraphicsOptionsMenu MakeGraphicsPanel()
	{
		// InputSystem and GraphicsManager are made first, so both are awake before the scrollers
		// and the menu wake.
		Make<InputSystem>();
		Make<GraphicsManager>();
		// The single "-" label does not stay: once the panel wakes, this scroller lists the
		// display's modes, as the first test checks.
		GraphicsMenuButtonResolution resolution = GraphicsScroller<GraphicsMenuButtonResolution>("-");
		GraphicsMenuButtonFullscreen fullscreen = GraphicsScroller<GraphicsMenuButtonFullscreen>("WINDOW", "FULLSCREEN");
		FinalMenuScrollerGraphicsOption template = GraphicsScroller<FinalMenuScrollerGraphicsOption>("-");
		resolution.gameObject.SetActive(true);
		fullscreen.gameObject.SetActive(true);
		return Make<GraphicsOptionsMenu>(m =>
		{
			CoopScenes.Fill(m, false);
			m.resolutionScroller = resolution.gameObject;
			m.fullscreenScroller = fullscreen.gameObject;
			m.templateButton = template.gameObject;
			// Only HIGH and LOW are given here. A third entry, CUSTOM at index 2, is what the
			// scroller shows after applied qualities match no preset.
			m.presetScroller = LevelScenes.CreateScroller("Preset", "HIGH", "LOW");
			// Presets match options by position: each preset's optionQualities has one entry per
			// option, in this order. Resolution and Display have no graphicsOption, and every
			// preset gives them -1.
			m.graphicsOptions = new[]
			{
				new GraphicsOptionsMenu.GraphicsMenuOption { name = "Resolution" },
				new GraphicsOptionsMenu.GraphicsMenuOption { name = "Display" },
				new GraphicsOptionsMenu.GraphicsMenuOption { name = "Shadows", graphicsOption = GraphicsManager.Shadows, qualityLevels = new[] { 0, 1, 2 }, qualityLevelName = new[] { "SOFT", "HARD", "OFF" } },
				new GraphicsOptionsMenu.GraphicsMenuOption { name = "Textures", graphicsOption = GraphicsManager.TextureResolution, qualityLevels = new[] { 0, 1, 2 }, qualityLevelName = new[] { "FULL", "HALF", "QUARTER" } },
			};
			// HIGH sets Shadows and Textures to quality 0, LOW sets both to 2. With fresh saved
			// values of 0 the panel opens on HIGH, and HALF textures (1) match neither preset.
			m.presets = new[]
			{
				new GraphicsOptionsMenu.GraphicsMenuPreset { name = "HIGH", optionQualities = new[] { -1, -1, 0, 0 } },
				new GraphicsOptionsMenu.GraphicsMenuPreset { name = "LOW", optionQualities = new[] { -1, -1, 2, 2 } },
			};
		});
	}

	// A display that lists its largest mode twice at the same rate: the menus offer each size once.
	static readonly Resolution[] TwiceListedLargestMode =
	{
		new Resolution { width = 1280, height = 720, refreshRate = 60 },
		new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		new Resolution { width = 1920, height = 1080, refreshRate = 60 }
	};

	[Fact]
	public void APresetIsAppliedAndSavedFromTheGraphicsPanel()
	{
		Screen.resolutions = TwiceListedLargestMode;
		GraphicsOptionsMenu menu = MakeGraphicsPanel();
		Assert.Equal(new[] { "1280x720 16:9", "1920x1080 16:9" }, menu.resolutionScroller.GetComponent<GraphicsMenuButtonResolution>().Labels);
		Assert.Equal(0, menu.presetScroller.Index); // the saved qualities are the high preset
		Assert.False(menu.applyButton.activeSelf);

		menu.presetScroller.ButtonClicked(); // LOW
		// The Apply button is only checked after a frame has run.
		Host.Step();
		Assert.True(menu.applyButton.activeSelf);
		Assert.Equal(0, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Shadows)); // not before Apply

		menu.ApplyChanges();
		Assert.False(menu.applyButton.activeSelf);
		// LOW's quality 2 is saved for both options and applied at once. For Textures that is
		// QUARTER, read back as a masterTextureLimit of 2; for Shadows it is OFF, read back as
		// NoShadows.
		Assert.Equal(2, PlayerPrefs.GetInt("GFX-55"));
		Assert.Equal(2, PlayerPrefs.GetInt("GFX-58"));
		Assert.Equal(2, QualitySettings.masterTextureLimit);
		Assert.True(AdvancedLightRenderer.NoShadows);
		Assert.False(GraphicsManager.UseDynamicOptimiser); // a choice of the player's own
	}

	[Fact]
	public void CancelKeepsTheSavedQualitiesAndAMixShowsCustom()
	{
		GraphicsOptionsMenu menu = MakeGraphicsPanel();
		menu.presetScroller.ButtonClicked(); // LOW, then cancelled
		Host.Step();
		menu.CancelChanges();
		Host.Step();
		Assert.Equal(0, menu.presetScroller.Index);
		Assert.Equal(0, PlayerPrefs.GetInt("GFX-55"));
		Assert.False(menu.applyButton.activeSelf);

		// Picks out the one scroller bound to the Textures option; the other scrollers have no
		// option or a different one.
		FinalMenuScrollerGraphicsOption textures = UnityEngine.Object.FindObjectsOfType<FinalMenuScrollerGraphicsOption>()
			.Single(o => o.graphicsMenuOption != null && o.graphicsMenuOption.graphicsOption == GraphicsManager.TextureResolution);
		textures.ButtonClicked(); // HALF: no preset has it
		menu.ApplyChanges();
		// With Textures at 1 and Shadows at 0 no preset matches, so the preset scroller moves to
		// CUSTOM. Only the clicked option's saved value changes.
		Assert.Equal(2, menu.presetScroller.Index);
		Assert.Equal("CUSTOM", menu.presetScroller.labels[2]);
		Assert.Equal(1, PlayerPrefs.GetInt("GFX-58"));
		Assert.Equal(0, PlayerPrefs.GetInt("GFX-55"));
	}

	[Fact]
	public void StartRulesForSavedQualities()
	{
		// A camera asks for an option before the manager wakes: the saved quality still wins over the default.
		int seen = -1;
		// Registered before any GraphicsManager exists. When the manager wakes, the handler
		// receives the saved 2, not the default.
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.Shadows, (option, quality) => seen = quality);
		PlayerPrefs.SetInt("GFX-55", 2);
		PlayerPrefs.SetInt("GFX-58", 1); // half texture resolution
		PlayerPrefs.SetInt("GFX-56", 3); // HBAO is not offered at start: clamped to FXAA and saved
		PlayerPrefs.SetInt("GFX-54", 5); // out of range vsync
		AdvancedLightRenderer.NoShadows = false;
		// Both are set opposite to what the saved qualities call for, so the checks after waking
		// show the manager applied them.
		QualitySettings.masterTextureLimit = 0;

		Make<GraphicsManager>();
		Assert.Equal(2, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Shadows));
		Assert.Equal(2, seen);
		Assert.True(AdvancedLightRenderer.NoShadows);
		Assert.Equal(1, QualitySettings.masterTextureLimit);
		Assert.Equal(2, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.AntiAliasing));
		Assert.Equal(2, PlayerPrefs.GetInt("GFX-56"));
		// The saved vsync of 5 lies outside the range and ends as a vSyncCount of 2.
		Assert.Equal(2, QualitySettings.vSyncCount);
		Assert.Equal(1, PlayerPrefs.GetInt("GFX-52")); // bloom gets its default

		// Soft shadows at half size
		GraphicsManager.SetGraphicsOptionQuality(GraphicsManager.Shadows, 1);
		// Quality 1 turns shadows back on and sets the shadow downscale to 2.
		Assert.False(AdvancedLightRenderer.NoShadows);
		Assert.Equal(2, AdvancedLightRenderer.DownscaleShadows);
	}

	[Fact]
	public void OlderMenusSaveEachChoiceAtOnce()
	{
		Make<GraphicsManager>();
		AdvancedLightRenderer.NoShadows = false;
		ShadowDropdown shadows = Make<ShadowDropdown>(d => d.shadowDropdown = Control<Dropdown>());
		// The dropdown holds three shadow choices once it wakes; index 2 is the no-shadows one.
		Assert.Equal(3, shadows.shadowDropdown.options.Count);
		shadows.shadowDropdown.value = 2; // "NO SHADOWS"
		shadows.SetShadowQuality();
		Assert.True(AdvancedLightRenderer.NoShadows);

		Screen.resolutions = TwiceListedLargestMode;
		ResolutionDropdown resolutions = Make<ResolutionDropdown>(d =>
		{
			d.resolutionDropdown = Control<Dropdown>();
			d.fullscreenToggle = Control<Toggle>();
		});
		Assert.Equal(new[] { "1280x720 16:9", "1920x1080 16:9" }, resolutions.resolutionDropdown.options.Select(o => o.text));

		GraphicsMenu menu = Make<GraphicsMenu>(m =>
		{
			m.motionBlurButtonText = Control<Text>();
			m.reflectionsButtonText = Control<Text>();
			m.bloomButtonText = Control<Text>();
			m.noiseButtonText = Control<Text>();
			m.vsyncToggle = Control<Toggle>();
			m.antiAliasingToggle = Control<Toggle>();
		});
		// A frame runs before the texts are read. At this point bloom is on and vsync is off,
		// which the button text and the toggle show.
		Host.Step();
		Assert.Equal("DISABLE BLOOM", menu.bloomButtonText.text);
		Assert.False(menu.vsyncToggle.isOn);

		menu.ToggleBloom();
		Assert.Equal("ENABLE BLOOM", menu.bloomButtonText.text);

		menu.vsyncToggle.isOn = true;
		menu.SetVSync();
		Assert.Equal(1, QualitySettings.vSyncCount);

		Host.Reset(); // written at once: even a run that ends without quitting keeps them
		// The dropdown's index 2 was saved as 2, toggling bloom off saved 0, and the vsync toggle
		// saved 1.
		Assert.Equal(2, PlayerPrefs.GetInt("GFX-55"));
		Assert.Equal(0, PlayerPrefs.GetInt("GFX-52"));
		Assert.Equal(1, PlayerPrefs.GetInt("GFX-54"));
	}

	[Fact]
	public void FieldOfViewSliderIsKeptWithinItsRange()
	{
		Make<GraphicsManager>();
		Assert.Equal(65f, GraphicsManager.VerticalFOV);
		SettingSlider fov = MakeSlider(GraphicsManager.FOVSetting, 100f);
		Assert.Equal(65f, fov.slider.value);

		// 90 lies above the field of view's range and ends at 80, its top. The following 70 lies
		// inside the range and is kept as set.
		fov.slider.value = 90f;
		fov.SliderChanged();
		Assert.Equal(80f, GraphicsManager.VerticalFOV);
		fov.slider.value = 70f;
		fov.SliderChanged();
		Assert.Equal(70f, GraphicsManager.VerticalFOV);
	}
}

public class AudioOptionsTests : OptionsTest
{
	[Fact]
	public void SavedVolumesReachTheMixerOfTheNextRunAndSilenceIsMinus80()
	{
		AudioMixer mixer = MakeSoundManager();
		// Worked example: 0.75 gives −20·log10(1/0.75) ≈ −2.499 dB, the same as 20·log10(0.75).
		Assert.Equal(-20f * (float)Math.Log10(1 / 0.75), Db(mixer, "VolumeMusic"), 3); // music is mixed at three quarters
		SettingSlider master = MakeSlider("VolumeMaster");
		master.slider.value = 0.5f;
		master.SliderChanged();
		// 0.5 maps to 20·log10(0.5) ≈ −6.021 dB.
		Assert.Equal(-6.021f, Db(mixer, "VolumeMaster"), 3);
		SettingSlider effects = MakeSlider("VolumeEffects");
		effects.slider.value = 0.005f;
		effects.SliderChanged();
		// By the same formula 0.005 would be about −46 dB, yet the mixer gets −80, the silence the
		// test name describes.
		Assert.Equal(-80f, Db(mixer, "VolumeEffects"));

		QuitAndStartAgain();
		mixer = MakeSoundManager();
		Assert.Equal(-6.021f, Db(mixer, "VolumeMaster"), 3);
		Assert.Equal(-80f, Db(mixer, "VolumeEffects"));
		// Notifications was never moved and reads 0 dB, a linear volume of 1.
		Assert.Equal(0f, Db(mixer, "VolumeNotifications"));
	}
}

public class InputOptionsTests : OptionsTest
{
	static FinalMenuOptionToggle MakeToggle(FinalMenuOptionToggle.Setting setting)
	{
		return Make<FinalMenuOptionToggle>(t =>
		{
			t.gameObject.AddComponent<JALVIRIOToggle>();
			t.setting = setting;
		});
	}

	[Fact]
	public void EachOptionChangesOnlyItsOwnSettingFromTheDefaults()
	{
		Make<InputSystem>();
		Assert.True(InputSystem.AllowVibration);
		Assert.True(InputSystem.ConfineCursor);
		Assert.False(InputSystem.PermanentCrosshair);
		Assert.Equal(1f, InputSystem.MouseSensitivity);

		// One press turns vibration off from its default of on.
		Make<InputMenuButtonGamepadVibration>(b => b.tickImage = Control<Image>()).ButtonPressed();
		InputMenuButtonLockCursor lockCursor = Make<InputMenuButtonLockCursor>(b => b.tickImage = Control<Image>());
		// The tick starts on, matching ConfineCursor's default, and one press clears it.
		Assert.True(lockCursor.tickImage.enabled);
		lockCursor.ButtonPressed();
		Assert.False(lockCursor.tickImage.enabled);
		// The crosshair setting is switched on only through the toggle's isOn.
		MakeToggle(FinalMenuOptionToggle.Setting.ShowCrosshair).GetComponent<Toggle>().isOn = true;
		Host.Step();
		SettingSlider sensitivity = MakeSlider(InputSystem.SettingMouseSensitivity, 10f);
		sensitivity.slider.value = 2.5f;
		sensitivity.SliderChanged();
		Assert.Equal(2.5f, InputSystem.MouseSensitivity);

		QuitAndStartAgain();
		Make<InputSystem>();
		// After the restart every changed input setting comes back from the saved file, while
		// ControlsInverted, which was never touched, stays at its default of false.
		Assert.False(InputSystem.AllowVibration);
		Assert.False(InputSystem.ConfineCursor);
		Assert.True(InputSystem.PermanentCrosshair);
		Assert.False(InputSystem.ControlsInverted);
		Assert.Equal(2.5f, InputSystem.MouseSensitivity);
	}

	[Fact]
	public void ControlsHelpIsHiddenFromTheMenuAndStaysHiddenNextRun()
	{
		GameScenes.StartGame();
		Assert.True(ControlsHelp.ShowControlsHelp);
		InputMenuButtonControlsHelp button = Make<InputMenuButtonControlsHelp>(b => b.tickImage = Control<Image>());
		// One press clears both the tick image and the ControlsHelp flag.
		button.ButtonPressed();
		Assert.False(button.tickImage.enabled);
		Assert.False(ControlsHelp.ShowControlsHelp);

		QuitAndStartAgain();
		ControlsHelp.ShowControlsHelp = true; // left on: only reading the setting turns it off
		GameScenes.StartGame();
		Assert.False(ControlsHelp.ShowControlsHelp);
		// A toggle made for the same setting in the new run starts off.
		Assert.False(MakeToggle(FinalMenuOptionToggle.Setting.ControlsHelp).GetComponent<Toggle>().isOn);
	}

	[Fact]
	public void RemapperOpensFromTheMenuAndClosesOnAResolutionChange()
	{
		GameObject prefab = new GameObject("ControlMapper");
		prefab.AddComponent<ControlMapper>();
		// The helper is given a prefab holding a ControlMapper, and the remapper the menu opens is
		// checked through the helper.
		Make<ControlMapperHelper>(h => h.controlMapperPrefab = prefab);
		InputOptionsMenu menu = Make<InputOptionsMenu>();

		menu.OpenControlsRemapper();
		Assert.True(ControlMapperHelper.IsControlMapperOpen());
		// A resolution change made through GraphicsManager closes the open remapper.
		GraphicsManager.SetResolution(1280, 720, false);
		Assert.False(ControlMapperHelper.IsControlMapperOpen());
	}
}

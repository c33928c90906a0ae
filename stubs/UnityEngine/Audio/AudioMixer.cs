// Stand-in for UnityEngine.Audio's mixer assets (Unity is not here): a mixer stores its exposed parameters by name
// (SetFloat/GetFloat); nothing is mixed. The constructors let the start build the assets a scene would reference.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixerGroup(AudioMixer audioMixer) { this.audioMixer = audioMixer; }

		public AudioMixer audioMixer { get; private set; }
	}
}

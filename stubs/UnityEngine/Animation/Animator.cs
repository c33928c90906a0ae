// Stand-in for UnityEngine's Animator (Unity is not here): keeps its parameters, triggers, layer weights and settings,
// and remembers the state last played or cross-faded to on each layer; no controller runs, no pose is evaluated,
// no state machine behaviour is called and there are no humanoid bones.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

	public enum HumanBodyBones { Hips = 0, LeftFoot = 5, RightFoot = 6, Head = 10 }

	public struct AnimatorStateInfo
	{
		internal int m_FullPath, m_ShortName;
		internal float m_NormalizedTime;

		public int shortNameHash { get { return m_ShortName; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_FullPath || hash == m_ShortName;
		}
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		public bool applyRootMotion;
		public AnimatorCullingMode cullingMode;
		// Runtime state, made on first use.
		Dictionary<int, bool> m_Bools;
		Dictionary<int, float> m_Floats;
		Dictionary<int, float> m_LayerWeights;
		Dictionary<int, AnimatorStateInfo> m_States;
		Dictionary<int, bool> bools { get { return m_Bools ?? (m_Bools = new Dictionary<int, bool>()); } }
		Dictionary<int, float> floats { get { return m_Floats ?? (m_Floats = new Dictionary<int, float>()); } }
		Dictionary<int, float> layerWeights { get { return m_LayerWeights ?? (m_LayerWeights = new Dictionary<int, float>()); } }
		Dictionary<int, AnimatorStateInfo> states { get { return m_States ?? (m_States = new Dictionary<int, AnimatorStateInfo>()); } }

		// CRC-32 of the UTF-8 name: stable across runs.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return unchecked((int)~crc);
		}

		public bool isInitialized { get { return isActiveAndEnabled; } }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }

		// A trigger is a bool that stays set until a state would consume it (never here).
		public void SetTrigger(string name) { SetBool(name, true); }
		public void SetTrigger(int id) { SetBool(id, true); }

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

		public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			int shortHash = StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1));
			int fullHash = StringToHash(stateName.IndexOf('.') >= 0 ? stateName : "Base Layer." + stateName);
			Record(shortHash, fullHash, layer, normalizedTime);
		}

		// A state given by hash may be its short name or its full path: both answer to it.
		public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Record(stateNameHash, stateNameHash, layer, normalizedTime);
		}

		void Record(int shortHash, int fullHash, int layer, float normalizedTime)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_ShortName = shortHash;
			info.m_FullPath = fullHash;
			info.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			states[Mathf.Max(layer, 0)] = info;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			states.TryGetValue(layerIndex, out info);
			return info;
		}

		public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

		public void Update(float deltaTime) { }
	}
}

// Stand-in for Unity Standard Assets' first-person camera helpers (UnityStandardAssets.Utility): the field-of-view kick
// when sprinting, the walking head bob and the landing bob. They really compute: curves evaluated over game time.
using System;
using System.Collections;
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	// Widens the camera's field of view along a curve when the player starts running, and narrows it back.
	[Serializable]
	public class FOVKick
	{
		public Camera Camera;
		public float originalFov;
		public float FOVIncrease = 3f;
		public float TimeToIncrease = 1f;
		public float TimeToDecrease = 1f;
		public AnimationCurve IncreaseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public void Setup(Camera camera)
		{
			if (camera == null)
			{
				throw new ArgumentNullException("camera");
			}
			Camera = camera;
			originalFov = camera.fieldOfView;
		}

		// Time already spent in the kick, read back from the current field of view (so up and down can interrupt each other).
		private float Progress(float duration)
		{
			if (FOVIncrease == 0f)
			{
				return 0f;
			}
			return Mathf.Abs((Camera.fieldOfView - originalFov) / FOVIncrease) * duration;
		}

		public IEnumerator FOVKickUp()
		{
			float t = Progress(TimeToIncrease);
			while (t < TimeToIncrease)
			{
				Camera.fieldOfView = originalFov + IncreaseCurve.Evaluate(t / TimeToIncrease) * FOVIncrease;
				t += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			Camera.fieldOfView = originalFov + IncreaseCurve.Evaluate(1f) * FOVIncrease;
		}

		public IEnumerator FOVKickDown()
		{
			float t = Progress(TimeToDecrease);
			while (t > 0f)
			{
				Camera.fieldOfView = originalFov + IncreaseCurve.Evaluate(t / TimeToDecrease) * FOVIncrease;
				t -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			Camera.fieldOfView = originalFov;
		}
	}

	// Head bob while walking: the camera's local position follows a looping curve, sideways and up/down,
	// advancing with the speed walked per step interval.
	[Serializable]
	public class CurveControlledBob
	{
		public float HorizontalBobRange = 0.1f;
		public float VerticalBobRange = 0.1f;
		public AnimationCurve Bobcurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f), new Keyframe(1.5f, -1f), new Keyframe(2f, 0f));
		public float VerticaltoHorizontalRatio = 2f;

		private Vector3 restPosition;
		private float baseInterval;
		private float cycleLength;
		private float cycleX;
		private float cycleY;

		public void Setup(Camera camera, float bobBaseInterval)
		{
			baseInterval = bobBaseInterval;
			restPosition = camera.transform.localPosition;
			Keyframe[] keys = Bobcurve.keys;
			cycleLength = keys.Length > 0 ? keys[keys.Length - 1].time : 0f;
		}

		public Vector3 DoHeadBob(float speed)
		{
			float x = restPosition.x + Bobcurve.Evaluate(cycleX) * HorizontalBobRange;
			float y = restPosition.y + Bobcurve.Evaluate(cycleY) * VerticalBobRange;
			float step = baseInterval > 0f ? speed * Time.deltaTime / baseInterval : 0f;
			cycleX = Wrap(cycleX + step);
			cycleY = Wrap(cycleY + step * VerticaltoHorizontalRatio);
			return new Vector3(x, y, 0f);
		}

		private float Wrap(float t)
		{
			return cycleLength > 0f && t > cycleLength ? t % cycleLength : t;
		}
	}

	// Landing bob: an offset that goes down to BobAmount and back to zero, each half over BobDuration seconds.
	[Serializable]
	public class LerpControlledBob
	{
		public float BobDuration = 0.2f;
		public float BobAmount = 0.1f;

		private float offset;

		public float Offset()
		{
			return offset;
		}

		public IEnumerator DoBobCycle()
		{
			for (float t = 0f; t < BobDuration; t += Time.deltaTime)
			{
				offset = Mathf.Lerp(0f, BobAmount, t / BobDuration);
				yield return new WaitForFixedUpdate();
			}
			for (float t = 0f; t < BobDuration; t += Time.deltaTime)
			{
				offset = Mathf.Lerp(BobAmount, 0f, t / BobDuration);
				yield return new WaitForFixedUpdate();
			}
			offset = 0f;
		}
	}
}

/*
 * Animates a three-frame strip of RawImages that scrolls to a target texture, with speed ramps, a
 * slow-and-reverse stop, zoom wobbles, and blur, animation and audio tied to speed. ScrollToImage
 * starts a run with a timer. LateUpdate accelerates to FullScrollSpeed, shifts the images at every
 * SingleFrameHeight and fills the incoming frame with a random in-between image. After the timer,
 * the target is placed in the incoming slot; the strip slows, reverses and stops when its offset
 * crosses 0.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

public class MicroficheScroller : MonoBehaviour
{
	const string AnimationName = "Take 001";
	/// <summary>
	/// Offset at which one frame has passed and the images shift by one slot.
	/// </summary>
	const float SingleFrameHeight = 2.01f;
	const float AnimationSpeed = 3f;
	
	const float FullScrollSpeed = 10f;
	const float SlowScrollSpeedMin = 0.8f;
	const float SlowScrollSpeedMax = 1f;
	const float StopScrollSpeed = 0.3f;
	
	const float ScrollSpeedChangeSpeedMin = 22.5f;
	const float ScrollSpeedChangeSpeedMax = 17.5f;
	/// <summary>
	/// Normalises speed to 0..1; full speed gives 1.
	/// </summary>
	const float FullScrollSpeedRecip = 1f / FullScrollSpeed;
	const float MaxScrollTime = 4f;
	
	const float MotionBlurMultiplyMin = 3f;
	const float MotionBlurMultiplyMax = 50f;
	const float ZoomMin = 1f;
	const float ZoomMax = 1.07f;

	const float ScrollAudioVolume = 0.3f;

	public Transform scroller;
	public Transform motionBlurQuad;
	public Transform focusKnob;

	public AmplifyMotionFake fakeMotion;

	public Animation thisAnimation;
	public Texture desiredImage;
	public Texture[] inBetweenImages;
	public RawImage[] images;

	/// <summary>
	/// Timer flag, true while scrollTime remains; while it is set, wraps never trigger a stop.
	/// </summary>
	public bool scroll;
	public bool scrollUp = true;
	public bool isScrolling;
	public bool stopScroll;

	/// <summary>
	/// Stop stages: fixDirection follows placing the target; changingDirectionA covers slowing
	/// before the reversal; changingDirectionB covers speeding back up in the reversed direction.
	/// </summary>
	public bool fixDirection;
	public bool changingDirectionA;
	public bool changingDirectionB;

	public AudioSource audioScrollLoop;
	
	Vector3 scrollPos = new Vector3 ();
	
	float scrollSpeedChangeSpeed = 20f;
	float slowScrollSpeed = SlowScrollSpeedMin;
	
	float scrollTime;

	AmplifyMotionEffect motionBlurEffect;

	float scrollSpeed;

	public CanvasGroup modifiersGroup;

	/// <summary>
	/// Net count of up (+1) and down (−1) requests since the current run began.
	/// </summary>
	int dirCount;

	void OnEnable ()
	{
		// The scene needs an AmplifyMotionEffect, because LateUpdate writes its MotionScale every
		// frame.
		motionBlurEffect = FindObjectOfType<AmplifyMotionEffect>();
	}

	void LateUpdate ()
	{
		if (scroll)
		{
			scrollTime -= Time.deltaTime;
			if (scrollTime <= 0f)
			{
				scrollTime = 0f;
				scroll = false;
			}
		}
		
		// The branches are exclusive, so in the reversed stage only the ramp up to slowScrollSpeed
		// runs, even though stopScroll is set.
		if (changingDirectionB)
		{
			if (scrollSpeed < slowScrollSpeed)
			{
				scrollSpeed += scrollSpeedChangeSpeed * Time.deltaTime;
				
				if (scrollSpeed > slowScrollSpeed)
				{
					scrollSpeed = slowScrollSpeed;
				}
			}
		}
		else if (isScrolling && !stopScroll && scrollSpeed < FullScrollSpeed)
		{
			// At a change rate of about 20 units/s, going from 0 to full speed 10 takes about 0.5
			// s.
			scrollSpeed += scrollSpeedChangeSpeed * Time.deltaTime;
			if (scrollSpeed > FullScrollSpeed)
			{
				scrollSpeed = FullScrollSpeed;
			}
		}
		else if (stopScroll)
		{
			scrollSpeed -= scrollSpeedChangeSpeed * Time.deltaTime;
			if (changingDirectionA)
			{
				// Below StopScrollSpeed the direction flips and stage B ramps back up.
				if (scrollSpeed < StopScrollSpeed)
				{
					changingDirectionA = false;
					changingDirectionB = true;
					scrollUp = !scrollUp;
				}
			}
			else if (!changingDirectionB)
			{
				// Outside the reversal stages the slowdown floors at slowScrollSpeed, so the strip
				// keeps creeping until it stops.
				if (scrollSpeed < slowScrollSpeed)
				{
					scrollSpeed = slowScrollSpeed;
				}
			}
			
			// Once slow enough, the target is forced into the centre slot and the reversal stage
			// begins.
			if (fixDirection && scrollSpeed <= slowScrollSpeed)
			{
				if (images[1].texture != desiredImage)
				{
					images[1].texture = desiredImage;
				}
				
				changingDirectionA = true;
				fixDirection = false;
			}
		}
		
		if (isScrolling)
		{
			scrollPos.y += scrollSpeed * (scrollUp ? 1f : -1f) * Time.deltaTime;
			
			bool doStop = false;
			
			// Final stage: stop once the offset crosses 0 in the current direction, so the centre
			// frame lines up.
			if (stopScroll && !changingDirectionA && !fixDirection)
			{
				if (!scrollUp && scrollPos.y < 0f)
				{
					doStop = true;
				}
				else if (scrollUp && scrollPos.y > 0f)
				{
					doStop = true;
				}
			}
			else
			{
				// Loops in case one frame moves more than a frame height. Example: speed 10 for
				// 0.25 s moves 2.5 units, which gives one shift with 0.49 left over.
				while (scrollPos.y < -SingleFrameHeight)
				{
					scrollPos.y += SingleFrameHeight;
					ShiftImagesDown ();
					
					// A stop request comes only after the timer has expired and speed is at full.
					if (!scroll && scrollSpeed >= FullScrollSpeed)
					{
						doStop = true;
					}
				}
				
				while (scrollPos.y > SingleFrameHeight)
				{
					scrollPos.y -= SingleFrameHeight;
					ShiftImagesUp ();
					
					if (!scroll && scrollSpeed >= FullScrollSpeed)
					{
						doStop = true;
					}
				}
			}
			
			if (doStop)
			{
				// Second stop, in the final stage: zero the motion, start the settle zoom and fill
				// both neighbours with random in-between images.
				if (!fixDirection && stopScroll)
				{
					scrollSpeed = 0f;
					isScrolling = false;
					scrollPos.y = 0f;
					
					StartCoroutine (ZoomRoutine ());
					
					if (images[1].texture != desiredImage)
					{
						images[1].texture = desiredImage;
						
						Debug.LogError ("WRONG IMAGE");
					}
					
					images[0].texture = inBetweenImages[Random.Range (0, inBetweenImages.Length)];
					images[2].texture = inBetweenImages[Random.Range (0, inBetweenImages.Length)];
				}
				else
				{
					// First stop: the target goes into the slot that scrolls into the centre next
					// (0 going up, 2 going down), then the slow-down stage begins.
					if (scrollUp)
					{
						images[0].texture = desiredImage;
					}
					else
					{
						images[2].texture = desiredImage;
					}
					
					fixDirection = true;
				}
				
				stopScroll = true;
			}
			
			// Animation speed reaches ±3 at full speed and reverses sign with direction.
			thisAnimation[AnimationName].speed = (scrollUp ? 1f : -1f) * scrollSpeed * FullScrollSpeedRecip * AnimationSpeed;
			
			// Volume reaches 0.3 at full speed.
			audioScrollLoop.volume = scrollSpeed * FullScrollSpeedRecip * ScrollAudioVolume;
			
			// Blur scale runs from 3 at rest to 50 at full speed.
			motionBlurEffect.MotionScale = Mathf.Lerp (MotionBlurMultiplyMin, MotionBlurMultiplyMax, scrollSpeed * FullScrollSpeedRecip);

			modifiersGroup.alpha = 0f;
		}
		else
		{
			// At rest the strip resets to 0 and the modifiers group shows again; it is hidden
			// while scrolling.
			thisAnimation[AnimationName].speed = 0f;
			audioScrollLoop.volume = 0f;
			scrollPos.y = 0f;
			
			motionBlurEffect.MotionScale = MotionBlurMultiplyMin;
			
			modifiersGroup.alpha = 1f;
		}
		
		scroller.transform.localPosition = scrollPos;

		fakeMotion.CaptureMovement ();
	}

	/// <summary>
	/// Each image moves one slot toward index 0, and slot 2 gets a random in-between image.
	/// </summary>
	void ShiftImagesDown ()
	{
		images[0].texture = images[1].mainTexture;
		images[1].texture = images[2].mainTexture;
		images[2].texture = inBetweenImages[Random.Range (0, inBetweenImages.Length)];
	}

	void ShiftImagesUp ()
	{
		images[2].texture = images[1].mainTexture;
		images[1].texture = images[0].mainTexture;
		images[0].texture = inBetweenImages[Random.Range (0, inBetweenImages.Length)];
	}

	/// <summary>
	/// Starts a run without changing the target or adding time, so with scrollTime at 0 the timer
	/// flag clears on the next LateUpdate.
	/// </summary>
	[ContextMenu ("Scroll")]
	public void Scroll ()
	{
		scroll = true;
		stopScroll = false;
		isScrolling = true;
		fixDirection = false;
		changingDirectionA = false;
		changingDirectionB = false;
	}

	/// <summary>
	/// The parameter shadows the desiredImage field, so only the centre frame changes and the field
	/// stays as it was.
	/// </summary>
	public void SetToImage (Texture desiredImage)
	{
		images[1].texture = desiredImage;
	}

	public void ScrollToImage (Texture image, float scrollTime, bool scrollUp)
	{
		if (!isScrolling)
		{
			dirCount = 0;
		}

		// Time is added unless the request reverses a run that is going the other way. After up,
		// up, a down adds nothing (count 2→1), and later downs add time only once the count is
		// back to 0 or below. The total is capped at 4 s.
		if (scrollUp && dirCount > -1)
		{
			this.scrollTime = Mathf.Min (this.scrollTime + scrollTime, MaxScrollTime);
		}
		else if (!scrollUp && dirCount < 1)
		{
			this.scrollTime = Mathf.Min (this.scrollTime + scrollTime, MaxScrollTime);
		}

		dirCount += scrollUp ? 1 : -1;

		scroll = true;
		stopScroll = false;
		isScrolling = true;
		fixDirection = false;
		changingDirectionA = false;
		changingDirectionB = false;
		
		this.desiredImage = image;
		this.scrollUp = scrollUp;
		
		// Randomises the ramp rate (17.5–22.5 units/s) and the slow speed (0.8–1) for each
		// request.
		scrollSpeedChangeSpeed = Random.Range (ScrollSpeedChangeSpeedMin, ScrollSpeedChangeSpeedMax);
		slowScrollSpeed = Random.Range (SlowScrollSpeedMin, SlowScrollSpeedMax);
		
		// Each request starts a single zoom, which cancels any zoom still running.
		StartCoroutine (ZoomRoutineOne ());
	}

	IEnumerator ZoomRoutineOne ()
	{
		// Generation token shared with ZoomRoutine; a routine exits once a newer one has bumped
		// the count.
		zoomRoutineCount++;
		int c = zoomRoutineCount;
		
		yield return new WaitForSeconds (0.2f);
		
		// t runs down from 0.1–0.4 s, so t × tR goes from 1 to 0 and the scale eases from its
		// current value toward a random 1–1.07.
		float t = Random.Range (FullScrollSpeedRecip, 0.4f);
		float tR = 1f / t;
		Vector3 from = scroller.localScale;
		Vector3 to = Vector3.one * (Mathf.Lerp (ZoomMin, ZoomMax, Random.value));
		
		while (t > 0f)
		{
			if (c != zoomRoutineCount)
			{
				yield break;
			}
			
			// Detaching the blur quad while scaling leaves its world transform unchanged; it is
			// then re-parented.
			motionBlurQuad.parent = null;
			scroller.localScale = Vector3.Lerp (to, from, t * tR);
			motionBlurQuad.parent = scroller;
			
			t -= Time.deltaTime;
			if (t < 0f)
			{
				t = 0f;
			}
			
			yield return null;
		}
	}

	int zoomRoutineCount;

	IEnumerator ZoomRoutine ()
	{
		zoomRoutineCount++;
		int c = zoomRoutineCount;

		// Integer Random.Range excludes 5, so this gives 2, 3 or 4; 3 is raised to 4, leaving 2 or
		// 4 zooms.
		int numZooms = Random.Range (2, 5);
		if (numZooms == 3 || numZooms > 4)
		{
			numZooms = 4;
		}

		for (int i = 0; i < numZooms; i++)
		{
			if (c != zoomRoutineCount)
			{
				yield break;
			}

			float t = Random.Range (FullScrollSpeedRecip, 0.4f);
			float tR = 1f / t;
			Vector3 from = scroller.localScale;
			Vector3 to = Vector3.one * (Mathf.Lerp (ZoomMin, ZoomMax, Random.value));
			// The knob turns at 5–30°/s, with its sign following whether this zoom grows or
			// shrinks the scale.
			float rotateAmount = Mathf.Sign (to.x - from.x) * Random.Range (5f, 30f);

			// The last zoom always heads back to scale 1.
			if (i == numZooms - 1)
			{
				to = Vector3.one;
			}

			while (t > 0f)
			{
				if (c != zoomRoutineCount)
				{
					yield break;
				}

				motionBlurQuad.parent = null;
				scroller.localScale = Vector3.Lerp (to, from, t * tR);
				motionBlurQuad.parent = scroller;
				focusKnob.Rotate (0f, 0f, rotateAmount * Time.deltaTime);

				t -= Time.deltaTime;
				if (t < 0f)
				{
					t = 0f;
				}

				yield return null;
			}
		}

		// The loop exits before it applies t = 0, so the scale is set to exactly 1 here.
		scroller.localScale = Vector3.one;
	}
}

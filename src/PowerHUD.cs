/*
 * Shows the player's power as three 20-bit bars (60 bits in total). Each bar's fill is a mask
 * whose width SetBits derives from numBits, which is the floor of the player's power. LateUpdate
 * watches the player's power value. When power changes, it starts a squash animation on the active
 * bar and a notification when a 20/40/60 threshold is crossed. It also moves a trailing
 * powerCatchup value toward the real power, and white bits mark the gap between the two. Highlight
 * bits are switched on by other code through the static Instance, and SetBits clears any that lie
 * beyond the current fill.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PowerHUD : MonoBehaviour
{
	/// <summary>
	/// These constants mirror the literals used in SetBits and LateUpdate; those methods don't read
	/// them.
	/// </summary>
	private const float MaskStart = -5f;

	private const float MaskIncrement = 63f;

	private const float CatchupWaitTime = 0.4f;

	public GameObject highlightBitLevel1;

	public GameObject highlightBitLevel2;

	public GameObject highlightBitLevel3;

	public GameObject whiteBitLevel1;

	public GameObject whiteBitLevel2;

	public GameObject whiteBitLevel3;

	public float xOffsetForBits = 63f;

	public Image level1Background;

	public Image level2Background;

	public Image level3Background;

	private Transform level1Transform;

	private Transform level2Transform;

	private Transform level3Transform;

	public Image level1Bits;

	public Image level2Bits;

	public Image level3Bits;

	private Image[] whiteBits;

	private Image[] highlightBits;

	public Image level1BackgroundHighlight;

	public Image level2BackgroundHighlight;

	public Image level3BackgroundHighlight;

	public RectTransform level1Mask;

	public RectTransform level2Mask;

	public RectTransform level3Mask;

	/// <summary>
	/// This is the count of whole power units, 0 to 60 in normal use. Bits 0-19 belong to bar 1,
	/// 20-39 to bar 2 and 40-59 to bar 3.
	/// </summary>
	public int numBits;

	public Color level1BackgroundEmptyColour;

	public Color level1BackgroundActiveColour;

	public Color level2BackgroundEmptyColour;

	public Color level2BackgroundActiveColour;

	public Color level3BackgroundEmptyColour;

	public Color level3BackgroundActiveColour;

	[Header("Bar Hit Scale Animation")]
	public AnimationCurve hitAnimationCurve;

	public float hitAnimationSpeed = 4f;

	public float scaleModifier = 1f;

	/// <summary>
	/// Time left before powerCatchup starts moving, counted down in LateUpdate in unscaled,
	/// unpaused seconds.
	/// </summary>
	private float catchupWait;

	private Vector3 powerBarScale = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// A trailing copy of the power value. The white bits fill the span between this and the real
	/// power.
	/// </summary>
	private float powerCatchup;

	private float previousPower;

	public Text notificationPower1;

	public Text notificationPower2;

	public Text notificationPower3;

	private Transform notificationPower1Transform;

	private Transform notificationPower2Transform;

	private Transform notificationPower3Transform;

	private Color notificationTextColour;

	public static PowerHUD Instance;

	private int fixIndex;

	/// <summary>
	/// Runs in the editor whenever an inspector value changes, so editing numBits previews the
	/// fill. The play-mode-only part of SetBits is skipped there.
	/// </summary>
	private void OnValidate()
	{
		this.SetBits();
	}

	private void OnEnable()
	{
		PowerHUD.Instance = this;
		// In the "Arena" scene the whole HUD is moved down by 40 units.
		if (SceneManager.GetActiveScene().name == "Arena")
		{
			Vector2 anchoredPosition = base.GetComponent<RectTransform>().anchoredPosition;
			anchoredPosition.y -= 40f;
			base.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
		}
		this.notificationPower1Transform = this.notificationPower1.transform;
		this.notificationPower2Transform = this.notificationPower2.transform;
		this.notificationPower3Transform = this.notificationPower3.transform;
		this.notificationTextColour = this.notificationPower1.color;
		this.notificationPower1.enabled = false;
		this.notificationPower2.enabled = false;
		this.notificationPower3.enabled = false;
		this.level1Transform = this.level1Background.transform;
		this.level2Transform = this.level2Background.transform;
		this.level3Transform = this.level3Background.transform;
		// The bit arrays are built only once. If the component is disabled and enabled again, the
		// caches above are refreshed and construction is skipped.
		if (this.whiteBits != null)
		{
			return;
		}
		// Index 0, 20 and 40 are the scene templates for bar 1, bar 2 and bar 3. Each template
		// gets 19 clones, each one xOffsetForBits further right than the last. With the default
		// 63, bit 5 sits at template x + 315. Every bit starts disabled.
		this.whiteBits = new Image[60];
		this.highlightBits = new Image[60];
		Vector3 localScale = this.whiteBitLevel1.transform.localScale;
		Transform parent = this.whiteBitLevel1.transform.parent;
		Vector3 localPosition = this.whiteBitLevel1.transform.localPosition;
		Quaternion rotation = this.whiteBitLevel1.transform.rotation;
		this.whiteBits[0] = this.whiteBitLevel1.GetComponent<Image>();
		this.whiteBits[0].enabled = false;
		this.highlightBits[0] = this.highlightBitLevel1.GetComponent<Image>();
		this.highlightBits[0].enabled = false;
		for (int i = 1; i < 20; i++)
		{
			localPosition.x += this.xOffsetForBits;
			this.whiteBits[i] = (UnityEngine.Object.Instantiate<GameObject>(this.whiteBitLevel1, localPosition, rotation) as GameObject).GetComponent<Image>();
			this.whiteBits[i].transform.SetParent(parent);
			this.whiteBits[i].transform.localPosition = localPosition;
			this.whiteBits[i].transform.localScale = localScale;
			this.whiteBits[i].enabled = false;
			this.highlightBits[i] = (UnityEngine.Object.Instantiate<GameObject>(this.highlightBitLevel1, localPosition, rotation) as GameObject).GetComponent<Image>();
			this.highlightBits[i].transform.SetParent(parent);
			this.highlightBits[i].transform.localPosition = localPosition;
			this.highlightBits[i].transform.localScale = localScale;
			this.highlightBits[i].enabled = false;
		}
		localScale = this.whiteBitLevel2.transform.localScale;
		parent = this.whiteBitLevel2.transform.parent;
		localPosition = this.whiteBitLevel2.transform.localPosition;
		this.whiteBits[20] = this.whiteBitLevel2.GetComponent<Image>();
		this.whiteBits[20].enabled = false;
		this.highlightBits[20] = this.highlightBitLevel2.GetComponent<Image>();
		this.highlightBits[20].enabled = false;
		for (int j = 21; j < 40; j++)
		{
			localPosition.x += this.xOffsetForBits;
			this.whiteBits[j] = (UnityEngine.Object.Instantiate<GameObject>(this.whiteBitLevel2, localPosition, rotation) as GameObject).GetComponent<Image>();
			this.whiteBits[j].transform.SetParent(parent);
			this.whiteBits[j].transform.localPosition = localPosition;
			this.whiteBits[j].transform.localScale = localScale;
			this.whiteBits[j].enabled = false;
			this.highlightBits[j] = (UnityEngine.Object.Instantiate<GameObject>(this.highlightBitLevel2, localPosition, rotation) as GameObject).GetComponent<Image>();
			this.highlightBits[j].transform.SetParent(parent);
			this.highlightBits[j].transform.localPosition = localPosition;
			this.highlightBits[j].transform.localScale = localScale;
			this.highlightBits[j].enabled = false;
		}
		localScale = this.whiteBitLevel3.transform.localScale;
		parent = this.whiteBitLevel3.transform.parent;
		localPosition = this.whiteBitLevel3.transform.localPosition;
		this.whiteBits[40] = this.whiteBitLevel3.GetComponent<Image>();
		this.whiteBits[40].enabled = false;
		this.highlightBits[40] = this.highlightBitLevel3.GetComponent<Image>();
		this.highlightBits[40].enabled = false;
		for (int k = 41; k < 60; k++)
		{
			localPosition.x += this.xOffsetForBits;
			this.whiteBits[k] = (UnityEngine.Object.Instantiate<GameObject>(this.whiteBitLevel3, localPosition, rotation) as GameObject).GetComponent<Image>();
			this.whiteBits[k].transform.SetParent(parent);
			this.whiteBits[k].transform.localPosition = localPosition;
			this.whiteBits[k].transform.localScale = localScale;
			this.whiteBits[k].enabled = false;
			this.highlightBits[k] = (UnityEngine.Object.Instantiate<GameObject>(this.highlightBitLevel3, localPosition, rotation) as GameObject).GetComponent<Image>();
			this.highlightBits[k].transform.SetParent(parent);
			this.highlightBits[k].transform.localPosition = localPosition;
			this.highlightBits[k].transform.localScale = localScale;
			this.highlightBits[k].enabled = false;
		}
	}

	private void Start()
	{
		this.numBits = 0;
		this.SetBits();
	}

	[ContextMenu("SetBits")]
	private void SetBits()
	{
		// The mask width is -5 + 63 × (bits in this bar), floored at 0. For numBits = 25: bar 1
		// gets 1570, bar 2 gets -5 + 63 × 5 = 310, and bar 3 gets -5 + 63 × (-15), which is
		// clamped to 0 and disables it. Bar 1 is not capped at 20 bits, so its mask keeps growing
		// past the bar once it is full.
		PowerHUD.MaskScale.x = Mathf.Max(0f, -5f + 63f * (float)this.numBits);
		this.level1Mask.sizeDelta = PowerHUD.MaskScale;
		this.level1Bits.enabled = (PowerHUD.MaskScale.x > 0f);
		PowerHUD.MaskScale.x = Mathf.Max(0f, -5f + 63f * (float)(this.numBits - 20));
		this.level2Mask.sizeDelta = PowerHUD.MaskScale;
		this.level2Bits.enabled = (PowerHUD.MaskScale.x > 0f);
		PowerHUD.MaskScale.x = Mathf.Max(0f, -5f + 63f * (float)(this.numBits - 40));
		this.level3Mask.sizeDelta = PowerHUD.MaskScale;
		this.level3Bits.enabled = (PowerHUD.MaskScale.x > 0f);
		// A bar takes its active colour once power passes its lower edge: above 0, 20 or 40 bits.
		this.level1Background.color = ((this.numBits <= 0) ? this.level1BackgroundEmptyColour : this.level1BackgroundActiveColour);
		this.level2Background.color = ((this.numBits <= 20) ? this.level2BackgroundEmptyColour : this.level2BackgroundActiveColour);
		this.level3Background.color = ((this.numBits <= 40) ? this.level3BackgroundEmptyColour : this.level3BackgroundActiveColour);
		if (Application.isPlaying)
		{
			// fixIndex alternates 0, 1, 0, … while signSwapFix flips between +1 and -1. As a
			// result, the three fill images move between y = 0.01 and y = 0 on each call.
			this.level1Bits.transform.localPosition = this.localPositionFix[this.fixIndex];
			this.level2Bits.transform.localPosition = this.localPositionFix[this.fixIndex];
			this.level3Bits.transform.localPosition = this.localPositionFix[this.fixIndex];
			this.fixIndex += this.signSwapFix;
			this.signSwapFix *= -1;
			if (this.highlightBits != null)
			{
				// Highlights at or past the current fill are cleared, so a drop in power can't
				// leave highlighted bits on empty slots.
				for (int i = this.numBits; i < 60; i++)
				{
					this.highlightBits[i].enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Enables highlights for indices firstBit up to, but not including, lastBit. There is no
	/// bounds check, so callers must stay within 0-60.
	/// </summary>
	public void HighlightBits(int firstBit, int lastBit)
	{
		for (int i = firstBit; i < lastBit; i++)
		{
			this.highlightBits[i].enabled = true;
		}
	}

	public void UnHighlightAllBits()
	{
		for (int i = 0; i < 60; i++)
		{
			this.highlightBits[i].enabled = false;
		}
	}

	private void LateUpdate()
	{
		this.catchupWait -= TimeScaleManager.UnscaledUnPausedDeltaTime;
		// While the hit animation runs, it advances at hitAnimationSpeed per second and is clamped
		// at 1. The scale is also reset here. All three bars go back to normal scale first, so the
		// bar that stops being active (for example at 20 → 21 bits) isn't left squashed.
		if (this.timeSinceHit < 1f)
		{
			this.timeSinceHit += TimeScaleManager.UnscaledUnPausedDeltaTime * this.hitAnimationSpeed;
			if (this.timeSinceHit > 1f)
			{
				this.timeSinceHit = 1f;
			}
			this.powerBarScale.y = 1f;
			Transform transform;
			// The active bar is the one holding the top bit: 1-20 bits is bar 1, 21-40 is bar 2,
			// and more than 40 is bar 3.
			if (this.numBits <= 20)
			{
				transform = this.level1Transform;
			}
			else if (this.numBits <= 40)
			{
				transform = this.level2Transform;
			}
			else
			{
				transform = this.level3Transform;
			}
			this.level1Transform.localScale = PowerHUD.NormalScale;
			this.level2Transform.localScale = PowerHUD.NormalScale;
			this.level3Transform.localScale = PowerHUD.NormalScale;
			transform.localScale = this.powerBarScale;
		}
		float power = CharacterManager.player.power;
		if (this.previousPower != power)
		{
			// This is an else-if chain, so at most one notification plays per change. A jump from
			// 10 to 45 shows only the first-level notice.
			if (this.previousPower < 20f && power >= 20f)
			{
				base.StartCoroutine(this.PowerNotification(this.notificationPower1, this.notificationPower1Transform));
				JALVIRIOSoundManager.PlayOneShot2D("Power1Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
			}
			else if (this.previousPower < 40f && power >= 40f)
			{
				base.StartCoroutine(this.PowerNotification(this.notificationPower2, this.notificationPower2Transform));
				JALVIRIOSoundManager.PlayOneShot2D("Power2Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
			}
			else if (this.previousPower < 60f && power >= 60f)
			{
				base.StartCoroutine(this.PowerNotification(this.notificationPower3, this.notificationPower3Transform));
				JALVIRIOSoundManager.PlayOneShot2D("Power3Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
			}
			// The 0.4 s hold starts only when the trail had settled at the old power and no hold
			// is already running. During a burst of changes, the white segment therefore freezes
			// once, and the trail only moves after the burst.
			if (this.catchupWait <= 0f && this.powerCatchup == this.previousPower)
			{
				this.catchupWait = 0.4f;
			}
			this.numBits = Mathf.FloorToInt(power);
			this.SetBits();
			this.previousPower = power;
			// Restarts the squash animation from the start of the curve.
			this.timeSinceHit = 0f;
		}
		if (this.powerCatchup != power)
		{
			float num = this.powerCatchup;
			if (this.catchupWait <= 0f)
			{
				// The trail moves toward power at catchupSpeed (20 units per second). The upper
				// clamp is max(power, trail), so a rising trail stops exactly at power; a falling
				// one is only held above 0.
				this.powerCatchup = Mathf.Clamp(this.powerCatchup + Mathf.Sign(power - this.powerCatchup) * TimeScaleManager.UnscaledUnPausedDeltaTime * this.catchupSpeed, 0f, Mathf.Max(power, this.powerCatchup));
			}
			// The bit index for a value v is floor(v - 0.5). For example, 12.0 maps to 11, the
			// twelfth bit.
			int num2 = Mathf.FloorToInt(num - 0.5f);
			int num3 = Mathf.FloorToInt(this.powerCatchup - 0.5f);
			int num4 = Mathf.FloorToInt(power - 0.5f);
			if (power == this.powerCatchup)
			{
				for (int i = 0; i < 60; i++)
				{
					this.whiteBits[i].enabled = false;
				}
			}
			else if (power > this.powerCatchup)
			{
				// Power is above the trail, which means a gain. Bits the trail has passed are
				// turned off, and bits from just above the trail up to power are turned on. For
				// trail 5 and power 10, num3 = 4 and num4 = 9, so bits 5-9 show white.
				if (num2 >= 0 && num2 != num3)
				{
					for (int j = num2; j < num3; j++)
					{
						this.whiteBits[j].enabled = false;
					}
				}
				for (int k = num3 + 1; k <= num4; k++)
				{
					this.whiteBits[k].enabled = true;
				}
			}
			else if (power < this.powerCatchup)
			{
				// Power is below the trail, which means a loss. Bits the trail has moved down past
				// are turned off, and the lost span stays white. For trail 10 and power 6, num3 =
				// 9 and num4 = 5, so bits 9 down to 6 show white until the trail falls.
				if (num2 != num3)
				{
					for (int l = num2; l > num3; l--)
					{
						this.whiteBits[l].enabled = false;
					}
				}
				for (int m = num3; m > num4; m--)
				{
					this.whiteBits[m].enabled = true;
				}
			}
		}
		if (this.timeSinceHit < 1f)
		{
			// The curve's departure from 1 is scaled by scaleModifier. A curve value of 1.3 with a
			// modifier of 0.5 gives y = 1.15, and a curve value of 1 always gives normal scale.
			this.powerBarScale.y = (this.hitAnimationCurve.Evaluate(this.timeSinceHit) - 1f) * this.scaleModifier + 1f;
			Transform transform2;
			if (this.numBits <= 20)
			{
				transform2 = this.level1Transform;
			}
			else if (this.numBits <= 40)
			{
				transform2 = this.level2Transform;
			}
			else
			{
				transform2 = this.level3Transform;
			}
			this.level1Transform.localScale = PowerHUD.NormalScale;
			this.level2Transform.localScale = PowerHUD.NormalScale;
			this.level3Transform.localScale = PowerHUD.NormalScale;
			transform2.localScale = this.powerBarScale;
		}
	}

	private IEnumerator PowerNotification(Text powerText, Transform powerTransform)
	{
		// Only one notification is shown at a time. A newer notice hides the text of an older one,
		// although the older coroutine keeps running.
		this.notificationPower1.enabled = false;
		this.notificationPower2.enabled = false;
		this.notificationPower3.enabled = false;
		powerText.enabled = true;
		float t = 0f;
		while (t < 2f)
		{
			t += TimeScaleManager.UnscaledUnPausedDeltaTime;
			if (t > 2f)
			{
				t = 2f;
			}
			// Over 2 s the text grows from 0.9 to 1.2 scale. Its alpha is PingPong(t, 1)², which
			// goes 0 → 1 at t = 1 and back to 0 at t = 2. At t = 0.5 it is 0.25.
			float num = Mathf.PingPong(t, 1f);
			powerTransform.localScale = Vector3.Lerp(PowerHUD.startNotificationScale, PowerHUD.endNotificationScale, t * 0.5f);
			this.notificationTextColour.a = Mathf.Pow(num, 2f);
			powerText.color = this.notificationTextColour;
			yield return null;
		}
		powerText.enabled = false;
		yield break;
	}

	private static Vector3 startNotificationScale = new Vector3(0.9f, 0.9f, 0.9f);

	private static Vector3 endNotificationScale = new Vector3(1.2f, 1.2f, 1.2f);

	/// <summary>
	/// SetBits reuses this shared vector and writes only x, so every mask keeps a height of 200.
	/// </summary>
	private static Vector2 MaskScale = new Vector2(0f, 200f);

	private static Vector3 NormalScale = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// Starting at 1 means no hit animation plays until the first change in power.
	/// </summary>
	private float timeSinceHit = 1f;
	private float catchupSpeed = 20f;

	private int signSwapFix = 1;

	private Vector3[] localPositionFix = new Vector3[]
	{
		new Vector3(0f, 0.01f, 0f),
		new Vector3(0f, 0f, 0f)
	};
}

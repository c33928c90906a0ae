/*
 * Drives a networked trap through repeating inactive and active phases; its animator, lights,
 * particles, objects, sound and spin follow the phase. On the host or in single player, Update
 * advances nextStateProgress from 0 to 1 over the current phase length. At 1 it toggles activated
 * and calls ActivateTrap or ResetTrap, which run the effects locally and send numbered RFCs so
 * other peers do the same. Clients wait in Start until SyncOnClient delivers the settings, and
 * count their transition time in LateUpdate, which spins spinTransform on every peer.
 */
using UnityEngine;
using System.Collections;
using TNet;
using Pathfinding;

// Defines a trap within the Arena's trap field.
// A trap occurs periodically and moves between activated and deactivated states

public class Trap : MonoBehaviour
{
	public int width = 1;	// How many spaces does this trap occupy horizontally
	public int height = 1;	// How many spaces does this trap occupy vertically
	
	public bool timedActivation = true;
	public TrapLights trapLights;
	public TrapLights trapLightsPressurePlate;
	/// <summary>
	/// Created in Start from trapLights or trapLightsPressurePlate; every light call goes through
	/// it.
	/// </summary>
	protected TrapLights trapLightsInstance;

	public TrapPressurePlate pressurePlate;

	public bool dontOccupyDiagonals = true;

	public float timeToActivate = 10f;
	public float activationTime = 1f;
	public float timeToBeActive = 10f;
	public float deactivationTime = 1f;

	public bool playSounds = true;

	public bool touchActivation = false;
	public bool activated = false;
	public bool transitioning = false;
	public bool navmeshCut = false;
	/// <summary>
	/// Fraction from 0 to 1 of the current phase, reset to 0 at each toggle.
	/// </summary>
	public float nextStateProgress = 0f;
	/// <summary>
	/// Reciprocal of the current phase length, so progress reaches 1 after that many seconds.
	/// Example: timeToActivate 10 gives 0.1 per second.
	/// </summary>
	protected float stateTransitionTimeMod = 1f;
	/// <summary>
	/// Seconds left in the activation or deactivation transition; progress is held while this is
	/// above zero.
	/// </summary>
	protected float transitionTime;
	public float particleActivateDelay;
	public float particleDeactivateDelay;
	public ParticleSystem[] particles;
	public float objectActivateDelay;
	public float objectDeactivateDelay;
	public GameObject[] activeObjects;
	public Collider[] activeColliders;
	public GameObject obstacle;
	
	public Transform spinTransform;
	public Vector3 spinAxis = new Vector3(0f, 0f, 1f);
	/// <summary>
	/// Angle fed to spinTransform each frame, wrapped below 360 after each rotate.
	/// </summary>
	protected float spinAmount = 0f;
	/// <summary>
	/// Speed multiplier from 0 to 1 applied to spinSpeed.
	/// </summary>
	protected float spinSpeedMod = 0f;
	public bool overrideSpinAnimation = true;
	public float spinSpeed = 700f;
	public float spinSpeedSlowPercent = 0.1f;
	public float spinStopMinSpeedPercent = 0.2f;
	public float spinSpeedAcceleration = 1f;
	public float spinSpeedDeceleration = 2f;
	public float slowSpinProgressTime = 0.85f;
	/// <summary>
	/// Set late in the active phase to wind the spin down; SyncState sends it to clients.
	/// </summary>
	protected bool slowSpin = false;

	public float delayRunningSound = 0f;
	public JALVIRIOSoundSource soundSource;
	public JALVIRIOSoundSource soundSourceRunning;

	public string activationSound = string.Empty;
	public string deactivationSound = string.Empty;
	public string runningSoundInitial = string.Empty;
	public string runningSound = string.Empty;

	public float fadeInRunningSoundSpeed = 0.3f;
	public float fadeOutRunningSoundSpeed = 0.3f;
	public float slowSpinRunningVolume = 1f;
	public float slowSpinRunningPitch = 1f;
	public bool stopRunningSoundOnStopSpin = true;

	protected bool hasActivationSound = false;
	protected bool hasDeactivationSound = false;
	protected bool hasRunningSoundInitial = false;
	protected bool hasRunningSound = false;

	protected static int AnimationHashActivate = Animator.StringToHash("Activate");
	protected static int AnimationHashReset = Animator.StringToHash("Reset");
	
	protected Animator thisAnimator;
	protected TNObject tnObject;
	/// <summary>
	/// Set by SyncOnClient; Start on a multiplayer client waits for it.
	/// </summary>
	protected bool clientReceivedSync = false;
	
	protected void OnEnable()
	{
		tnObject = GetComponent<TNObject>();
	}

	protected System.Collections.IEnumerator Start ()
	{
		// Phase lengths and flags arrive in SyncOnClient, so they must be in place before
		// stateTransitionTimeMod is computed below.
		while (!clientReceivedSync && NetworkManager.IsMultiplayerAndNotHost)
		{
			yield return null;
		}
		thisAnimator = GetComponentInChildren<Animator>();
		stateTransitionTimeMod = 1f / (activated ? timeToBeActive : timeToActivate);
		// Every trap starts with its objects, particles and any subclass parts switched off.
		SetDeactiveState();
		hasActivationSound = !string.IsNullOrEmpty(activationSound);
		hasDeactivationSound = !string.IsNullOrEmpty(deactivationSound);
		hasRunningSoundInitial = !string.IsNullOrEmpty(runningSoundInitial);
		hasRunningSound = !string.IsNullOrEmpty(runningSound);

		if (trapLights)
		{
			// With touchActivation the pressure-plate lights prefab is used, but only when
			// trapLights is also assigned.
			trapLightsInstance = ((GameObject)Instantiate(touchActivation ? trapLightsPressurePlate.gameObject : trapLights.gameObject)).GetComponent<TrapLights>();
			trapLightsInstance.transform.parent = transform;
			trapLightsInstance.transform.localPosition = Vector3.zero;
			trapLightsInstance.transform.localRotation = Quaternion.identity;
			
			// Timed traps show progress; touch-only traps loop stages 3 and 4 until triggered.
			if (timedActivation)
			{
				SetLights(nextStateProgress);
			}
			else if (touchActivation)
			{
				StartCoroutine(PressurePlateLighting());
			}
		
		}

		if (touchActivation)
		{
			// The plate is parented under the trap at the prefab's own local position and told
			// which trap to fire.
			TrapPressurePlate pressurePlateInstance = ((GameObject)Instantiate(pressurePlate.gameObject)).GetComponent<TrapPressurePlate>();
			pressurePlateInstance.transform.parent = transform;
			pressurePlateInstance.transform.localPosition = pressurePlate.transform.localPosition;
			pressurePlateInstance.transform.localRotation = Quaternion.identity;
			pressurePlateInstance.trap = this;
			pressurePlateInstance.GetComponent<NavmeshCut>().enabled = navmeshCut;
		}
	}

	private void SetLights(float amount)
	{
		// TrapLights.SetLights returns true only when the lit stage count changes, so a message
		// goes out only on those frames.
		if(NetworkManager.IsSinglePlayerOrHost && trapLightsInstance.SetLights(amount))
		{
			if (NetworkManager.IsMultiplayer)
			{
				// RFC 93 carries the amount with a stage of 0. DoSetLights takes the amount branch
				// because the amount is at least 0.
				NetworkManager.Instance.TNObjectSendMessage(false, NetworkManager.SendTarget.Others, false, null, tnObject, 93, new object[] { amount, 0 });
			}
		}
	}
	
	private void SetStage(int stage)
	{
		if(NetworkManager.IsSinglePlayerOrHost)
		{
			trapLightsInstance.SetStage(stage);
			if (NetworkManager.IsMultiplayer)
			{
				// An amount of -1 tells DoSetLights to apply the stage instead.
				NetworkManager.Instance.TNObjectSendMessage(false, NetworkManager.SendTarget.Others, false, null, tnObject, 93, new object[] { -1f, stage });
			}
		}
	}
	
	[TNet.RFC(93)]
	protected void DoSetLights(float amount, int stage)
	{
		if (trapLightsInstance)
		{
			if (amount >= 0f)
			{
				trapLightsInstance.SetLights(amount);
			}
			else
			{
				trapLightsInstance.SetStage(stage);
			}
		}
	}

	private void SyncState()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 94, new object[] { slowSpin });
		}
	}

	[TNet.RFC(94)]
	protected void DoSyncState(bool slowSpin)
	{
		this.slowSpin = slowSpin;
	}

	protected void Update ()
	{
		// Only the host or single player runs the state machine. In the arena it waits for combat
		// unless the trap is already active.
		if (NetworkManager.IsSinglePlayerOrHost && (!GameManager.IsArena || Arena.CombatStarted || activated))
		{
			// Progress is frozen during a transition and resumes once the countdown passes zero.
			if (transitionTime > 0f)
			{
				transitionTime -=  Time.deltaTime;
			}
			else
			{
				// Touch-only traps stay put while inactive and only time out of the active phase.
				// Example: timeToBeActive 10 ends that phase after 10 seconds.
				if (timedActivation || activated)
				{
					nextStateProgress += Time.deltaTime * stateTransitionTimeMod;
				}

				if (nextStateProgress >= 1f)
				{
					// activated is flipped before ActivateTrap runs. The true force flag is what
					// lets DoActivateTrap get past its !activated check.
					activated = !activated;
					transitionTime = activated ? activationTime : deactivationTime;
					nextStateProgress = 0f;

					if (activated)
					{
						ActivateTrap(true);
						slowSpin = false;
						stateTransitionTimeMod = 1f / timeToBeActive;
					}
					else
					{
						ResetTrap();
						stateTransitionTimeMod = 1f / timeToActivate;
					}
				}
				else if (activated && nextStateProgress >= slowSpinProgressTime)
				{
					slowSpin = true;
					SyncState();
				}
				else if (timedActivation && !activated)
				{
					// Lights show how close an inactive timed trap is to firing.
					if (trapLightsInstance)
					{
						SetLights(nextStateProgress);
					}
				}
			}
		}
	}

	protected void LateUpdate()
	{
		// Runs on every peer, using the same gate as Update.
		if (!GameManager.IsArena || Arena.CombatStarted || activated)
		{
			// Clients do not run Update's countdown, so their transition time is counted here from
			// the value set by SyncActivateTrap or SyncResetTrap.
			if (NetworkManager.IsMultiplayerAndNotHost && transitionTime > 0f)
			{
				transitionTime -= Time.deltaTime;
			}

			if (spinTransform)
			{
				// Spinning starts once activation has finished and continues while spinAmount is
				// non-zero, so the blades wind down after a reset rather than stopping at once.
				if ((transitionTime <= 0f && activated) || spinAmount != 0f)
				{
					// With spinSpeedAcceleration 1 the multiplier goes from 0 to 1 in one second,
					// and the running-sound pitch moves from slowSpinRunningPitch to 1 with it.
					// soundSourceRunning must be set when playSounds is on.
					if (!slowSpin && spinSpeedMod < 1f)
					{
						spinSpeedMod += spinSpeedAcceleration * Time.deltaTime;
						if (spinSpeedMod > 1d)
						{
							spinSpeedMod = 1f;
						}
						
						if (playSounds)
						{
							soundSourceRunning.thisAudioSource.pitch = Mathf.Lerp(slowSpinRunningPitch, 1f, spinSpeedMod);
						}
					}
					else if (spinSpeedMod > spinSpeedSlowPercent)
					{
						spinSpeedMod -= spinSpeedDeceleration * Time.deltaTime;
						if (spinSpeedMod < spinSpeedSlowPercent)
						{
							spinSpeedMod = spinSpeedSlowPercent;
						}

						if (playSounds)
						{
							soundSourceRunning.thisAudioSource.pitch = Mathf.Lerp(slowSpinRunningPitch, 1f, spinSpeedMod);
						}
					}
					
					spinAmount += spinSpeed * spinSpeedMod * Time.deltaTime;

					if (!activated || slowSpin)
					{
						// The spin stops only when the multiplier is at or below
						// spinStopMinSpeedPercent and the angle reaches 360. The defaults of 0.1
						// for the slow floor and 0.2 for the minimum let a slowed spin meet this
						// test.
						if (spinSpeedMod <= spinStopMinSpeedPercent && spinAmount >= 360f)
						{
							spinAmount = 0f;
							spinSpeedMod = 0f;
							if (playSounds && stopRunningSoundOnStopSpin)
							{
								soundSourceRunning.FadeOut(fadeOutRunningSoundSpeed);
							}
						}
					}

					// When false, the local rotation is reset first, so spinAmount acts as the
					// absolute angle about spinAxis.
					if (!overrideSpinAnimation)
					{
						spinTransform.localRotation = JALVIRIOMath.QuaternionIdentity;
					}

					spinTransform.Rotate(spinAxis, spinAmount);
					// Wrapping keeps the value between 0 and 360, so the stop test above sees 360
					// or more only on the frame the angle passes a full turn.
					spinAmount = spinAmount % 360f;
				}
			}
		}
	}
	[ContextMenu("Activate Trap")]
	public void ActivateTrap(bool force)
	{
		if(NetworkManager.IsSinglePlayerOrHost)
		{
			DoActivateTrap(force);
			
			if(NetworkManager.IsMultiplayerAndHost)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 91, new object[]{force});
			}
		}
	}
	
	[TNet.RFC(91)]
	public void SyncActivateTrap(bool force)
	{
		DoActivateTrap(force);
		activated = true;
		slowSpin = false;
		transitionTime = activationTime;
	}
	
	public virtual void DoActivateTrap(bool force)
	{
		if(!activated || force)
		{
			if (thisAnimator)
			{
				thisAnimator.SetTrigger(AnimationHashActivate);
			}
			if (trapLightsInstance)
			{
				if (timedActivation)
				{
					SetLights(1f);
				}
				else
				{
					// Touch traps show stage 5 while firing and stage 3 after a reset.
					SetStage(5);
				}
			}

			StartCoroutine(ActivateObjects(objectActivateDelay, true));
			StartCoroutine(ActivateParticles(particleActivateDelay, true));

			if (hasActivationSound && playSounds)
			{
				soundSource.thisAudioSource.pitch = 1f;
				soundSource.Play(SoundLibrary.GetSound(activationSound), 1f, false);
			}

			// Running sounds start only after the activation transition.
			StartCoroutine(ActivationEnded(activationTime));
			stateTransitionTimeMod = 1f / timeToBeActive;
		}
	}
	
	public void ResetTrap()
	{
		if(NetworkManager.IsSinglePlayerOrHost)
		{
			DoResetTrap();
			
			if(NetworkManager.IsMultiplayerAndHost)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 92, new object[]{(byte)1});
			}
		}
	}
	
	[TNet.RFC(92)]
	public void SyncResetTrap(byte temp)
	{
		DoResetTrap();
		activated = false;
		transitionTime = deactivationTime;
	}
	
	public virtual void DoResetTrap()
	{
		if (thisAnimator)
		{
			thisAnimator.SetTrigger(AnimationHashReset);
		}
		if (trapLightsInstance)
		{
			if (timedActivation)
			{
				SetLights(0f);
			}
			else
			{
				SetStage(3);
			}
		}
		SetDeactiveState();
		
		if (hasRunningSound)
		{
			soundSourceRunning.FadeOut(fadeOutRunningSoundSpeed);
		}
		
		if (hasDeactivationSound && playSounds)
		{
			soundSource.thisAudioSource.pitch = 1f;
			soundSource.Play(SoundLibrary.GetSound(deactivationSound), 1f, false);
		}

		stateTransitionTimeMod = 1f / timeToActivate;
	}

	protected IEnumerator ActivationEnded(float waitTime)
	{
		while (waitTime > 0f)
		{
			waitTime -= Time.deltaTime;
			yield return null;
		}

		if (playSounds && (hasRunningSound || hasRunningSoundInitial))
		{
			soundSource.thisAudioSource.pitch = 1f;
			if (hasRunningSoundInitial)
			{
				soundSource.Play(SoundLibrary.GetSound(runningSoundInitial), 1f, false);
			}
			
			if (hasRunningSound)
			{
				if (hasRunningSoundInitial)
				{
					soundSourceRunning.FadeIn(SoundLibrary.GetSound(runningSound), delayRunningSound, 0f, 1f, true, fadeInRunningSoundSpeed);
				}
				else
				{
					soundSourceRunning.Play(SoundLibrary.GetSound(runningSound), 1f, true);
				}
			}
		}
	}

	protected virtual void SetDeactiveState()
	{
		StartCoroutine(ActivateObjects(objectDeactivateDelay, false));
		StartCoroutine(ActivateParticles(particleDeactivateDelay, false));
	}

	protected IEnumerator ActivateParticles(float delay, bool activate)
	{
		while (delay > 0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		if (particles != null)
		{
			int numParticles = particles.Length;
			for (int p = 0; p < numParticles; p++)
			{
				// Emission is toggled rather than the systems being stopped, so particles already
				// emitted live out their lifetime.
				ParticleSystem.EmissionModule em = particles[p].emission;
				em.enabled = activate;
			}
		}
	}

	protected IEnumerator ActivateObjects(float delay, bool activate)
	{
		while (delay > 0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		if (activeObjects != null)
		{
			int numActiveObjects = activeObjects.Length;
			for (int o = 0; o < numActiveObjects; o++)
			{
				activeObjects[o].SetActive(activate);
			}
		}

		// The obstacle is toggled only on traps without touch activation.
		if (obstacle != null && !touchActivation)
		{
			obstacle.SetActive(activate);
		}
	}

	IEnumerator PressurePlateLighting()
	{
		// Alternates stages 3 and 4 once per second while inactive. The wait breaks as soon as the
		// trap activates, and the loop ends when the component is disabled.
		int stageI = 3;
		while (enabled)
		{
			if (!activated)
			{
				float t = 1f;
				while(t > 0f)
				{
					t -= Time.deltaTime;
					if(activated)
					{
						break;
					}

					yield return null;
				}

				if (!activated)
				{
					SetStage(stageI);
					stageI++;
					if (stageI > 4)
					{
						stageI = 3;
					}
				}
			}
			yield return null;
		}
	}

	public void Sync()
	{
		// Packs the flags into one byte: bit 1 timedActivation, 2 touchActivation, 4 playSounds, 8
		// navmeshCut. Example: a timed trap with sounds sends 5.
		byte boolMask = (byte)((timedActivation ? 1 : 0) |
							   (touchActivation ? 2 : 0) |
							   (playSounds ? 4 : 0) |
							   (navmeshCut ? 8 : 0));

		// Only these fields reach clients through RFC 90.
		NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 90, new object[]{boolMask, timeToBeActive, timeToActivate, nextStateProgress, spinSpeed });
	}

	[TNet.RFC(90)]
	protected void SyncOnClient(byte boolMask, float timeToBeActive, float timeToActivate, float nextStateProgress, float spinSpeed)
	{
		// Each flag is read back with the same bit used in Sync.
		timedActivation = (boolMask & 1) == 1;
		touchActivation = (boolMask & 2) == 2;
		playSounds 		= (boolMask & 4) == 4;
		navmeshCut 		= (boolMask & 8) == 8;

		this.timeToBeActive = timeToBeActive;
		this.timeToActivate = timeToActivate;
		this.nextStateProgress = nextStateProgress;
		this.spinSpeed = spinSpeed;
		// Releases the wait in Start on this client.
		clientReceivedSync = true;
	}
}

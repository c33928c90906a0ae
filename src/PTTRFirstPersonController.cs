using System;
using UnityEngine;
using UnityStandardAssets.Utility;
using Random = UnityEngine.Random;
using Pathfinding.RVO;
using Ray = UnityEngine.Ray;

[RequireComponent(typeof (AudioSource))]
[RequireComponent(typeof (CharacterController))]
public class PTTRFirstPersonController : MonoBehaviour
{
    private const float StopSpeed = 1f;

    private const string SoundFootstepDefault = "FootstepDefault";
    private const string SoundFootstepCarpet = "FootstepCarpet";
    private const string SoundFootstepWood = "FootstepWood";
    private const string SoundFootstepSand = "FootstepSand";
    private const string SoundFootstepMetal = "FootstepMetal";
    private const string SoundFootstepGrate = "FootstepGrate";
    private const string SoundFootstepDefaultBlood = "FootstepDefaultBlood";
    private const string SoundFootstepCarpetBlood = "FootstepCarpetBlood";
    private const string SoundFootstepWoodBlood = "FootstepWoodBlood";
    private const string SoundFootstepSandBlood = "FootstepSandBlood";
    private const string SoundFootstepMetalBlood = "FootstepMetalBlood";
    private const string SoundFootstepGrateBlood = "FootstepGrateBlood";

    private const string SoundJumpDefault = "JumpDefault";
    private const string SoundJumpCarpet = "JumpCarpet";
    private const string SoundJumpWood = "JumpWood";
    private const string SoundJumpSand = "JumpSand";
    private const string SoundJumpMetal = "JumpMetal";
    private const string SoundJumpGrate = "JumpGrate";
    private const string SoundJumpDefaultBlood = "JumpDefaultBlood";
    private const string SoundJumpCarpetBlood = "JumpCarpetBlood";
    private const string SoundJumpSandBlood = "JumpSandBlood";
    private const string SoundJumpWoodBlood = "JumpWoodBlood";
    private const string SoundJumpMetalBlood = "JumpMetalBlood";
    private const string SoundJumpGrateBlood = "JumpGrateBlood";

    private const string SoundLandDefault = "LandDefault";
    private const string SoundLandCarpet = "LandCarpet";
    private const string SoundLandSand = "LandSand";
    private const string SoundLandWood = "LandWood";
    private const string SoundLandMetal = "LandMetal";
    private const string SoundLandGrate = "LandGrate";
    private const string SoundLandDefaultBlood = "LandDefaultBlood";
    private const string SoundLandCarpetBlood = "LandCarpetBlood";
    private const string SoundLandSandBlood = "LandSandBlood";
    private const string SoundLandWoodBlood = "LandWoodBlood";
    private const string SoundLandMetalBlood = "LandMetalBlood";
    private const string SoundLandGrateBlood = "LandGrateBlood";

    private const float StartCrouchingAfterTime = 0.2f;
    private const float RecentCrouchBufferTime = 0.3f;
    private const float CrouchHeightDelta = 0.3f;
    private const float NormalHeight = 1.7f;
    private const float CrouchHeight = 1.4000001f;
    private const float HeadJointNormalHeight = 0.6f;
    private const float HeadJointCrouchHeight = 0.3f;
    private const float CrouchSpeed = 3f;
    private const float CrouchSpeedRecip = 1f / CrouchSpeed;
    private float jumpButtonPressedTime = -10;

    [SerializeField]
    private bool m_IsWalking;

    

    [SerializeField]
    private float m_WalkSpeed;

    [SerializeField]
    private float m_RunSpeed;
    [SerializeField]
    [Range(0f, 1f)]
    private float m_RunstepLenghten;

    [SerializeField]
    private float m_JumpSpeed;

    [SerializeField]
    private float m_StickToGroundForce;

    [SerializeField]
    private float m_GravityMultiplier;

    [SerializeField]
    private FOVKick m_FovKick = new FOVKick();

    [SerializeField]
    private bool m_UseFovKick;

    [SerializeField]
    private CurveControlledBob m_HeadBob = new CurveControlledBob();

    [SerializeField]
    private LerpControlledBob m_JumpBob = new LerpControlledBob();

    [SerializeField]
    public bool m_UseHeadBob;

    [SerializeField]
    private float m_StepInterval;

    [SerializeField]
    private AudioClip[] m_FootstepSounds;

    [SerializeField]
    private AudioClip m_JumpSound;

    [SerializeField]
    private AudioClip m_LandSound;

    private Camera m_Camera;
    

    private float m_YRotation;

    private Vector2 m_Input;
    private Vector3 m_MoveDir = Vector3.zero;
    private CharacterController m_CharacterController;
    private CollisionFlags m_CollisionFlags;
    private bool m_PreviouslyGrounded;
    private int numNonGroundedFrames = 0;
    private float nonGroundedTime = 0;

    private Vector3 m_OriginalCameraPosition;

    private float m_StepCycle;
    private float m_NextStep;

    private bool m_Jumping;

    private bool m_Crouching;

    public float groundAngle;

    private bool leftFootNext = false;
    public Transform leftFoot;
    public Transform rightFoot;
    public Transform headJoint;
    public LayerMask soundSurfaceLayerMask;
    public LayerMask groundingLayerMask;

    private IAgent rvoAgent;
    private Simulator simulator;

    
    private static readonly Vector3 Vector3Down = new Vector3(0, -1, 0);
    private static readonly Vector3 Vector3Up = Vector3.up;
    private Vector3 impulseForce = Vector3.zero;
    public Vector3 groundNormalVector = new Vector3();
    public Vector3 groundedGravityVec = new Vector3();

    public Vector3 PreviousMovement
    {
        get { return m_MoveDir; }
    }

    // Use this for initialization
    private void Start()
    {
        m_CharacterController = GetComponent<CharacterController>();
        m_Camera = Camera.main;
        m_OriginalCameraPosition = m_Camera.transform.localPosition;
        m_FovKick.Setup(m_Camera);
        m_HeadBob.Setup(m_Camera, m_StepInterval);
        m_StepCycle = 0f;
        m_NextStep = m_StepCycle/2f;
        m_Jumping = false;
    }

    void OnEnable()
    {
        RVOSimulator RVO = FindObjectOfType<RVOSimulator>();
        if (RVO != null) {
            simulator = RVO.GetSimulator();

            if(simulator != null)
			{
                rvoAgent = simulator.AddAgent(transform.position);
                UpdateAgentProperties();
                rvoAgent.Teleport(transform.position - PlayerYOffset);
            }
		}
    }

    protected void UpdateAgentProperties()
    {
        rvoAgent.Radius = 0.3f;
        rvoAgent.MaxSpeed = 4.5f;
        rvoAgent.Height = 1.8f;

        rvoAgent.AgentTimeHorizon = 0;
        rvoAgent.ObstacleTimeHorizon = 0f;
        rvoAgent.Locked = false;

        rvoAgent.MaxNeighbours = 0;
        rvoAgent.DebugDraw = false;

        rvoAgent.NeighbourDist = 0;
    }

    void OnDisable()
    {
        if (simulator == null)
        {
            return;
        }
        simulator.RemoveAgent(rvoAgent);
    }

    float speed;
    // Update is called once per frame
    private void Update()
    {
        if (GameManager.Paused)
            return;

        RotateView();

        if(PTTRPlayer.CanControl && InputSystem.GetButtonDown(InputSystem.ActionJump) && groundAngle <= m_CharacterController.slopeLimit)
            jumpButtonPressedTime = Time.time + (m_CharacterController.isGrounded ? 2f : 0.1f);
        m_Crouching = PTTRPlayer.CanControl && InputSystem.GetButton(InputSystem.ActionCrouch);
        if(m_Crouching) {
            if (timeSinceCrouch > 0) {
                startedCrouchTime = Time.time;
            }
            timeSinceCrouch = 0;
        } else {
            timeSinceCrouch += TimeScaleManager.UnscaledUnPausedDeltaTime;
        }

        if(m_Crouching && Time.time - startedCrouchTime > StartCrouchingAfterTime && standAmount > 0) {
            standAmount -= Time.deltaTime * CrouchSpeed;
            if(standAmount < 0) {
                standAmount = 0;
            }
            m_CharacterController.height = Mathf.Lerp(CrouchHeight, NormalHeight, 1f - Mathf.Pow(1f-standAmount, 2));
            var headTransX = headJoint.localPosition;
            headTransX.y = Mathf.Lerp(HeadJointCrouchHeight, HeadJointNormalHeight, standAmount);
            headJoint.localPosition = headTransX;
        } else if(!m_Crouching && standAmount < 1) {
            standAmount += Time.deltaTime * CrouchSpeed;
            if(standAmount >= 1) {
                standAmount = 1;
            }
            m_CharacterController.height = Mathf.Lerp(CrouchHeight, NormalHeight, standAmount);
            var headTransX = headJoint.localPosition;
            headTransX.y = Mathf.Lerp(HeadJointCrouchHeight, HeadJointNormalHeight, standAmount);
            headJoint.localPosition = headTransX;
        }

        if (m_Jumping && (m_CollisionFlags & CollisionFlags.Above) == CollisionFlags.Above && m_MoveDir.y > 0) {
            m_MoveDir.y = 0;
        }

        // the jump state needs to read here to make sure it is not missed
        if(!DebugManager.FreeCam) {
            if (!m_PreviouslyGrounded && m_CharacterController.isGrounded && numNonGroundedFrames > 1) {
                StartCoroutine(m_JumpBob.DoBobCycle());
                if(nonGroundedTime > 0.5f) {
                    PlayLandingSound();
                }
                m_MoveDir.y = 0f;
                m_Jumping = false;
            }
            if (!m_CharacterController.isGrounded && !m_Jumping && m_PreviouslyGrounded) {
                m_MoveDir.y = 0f;
            }
        }

        m_PreviouslyGrounded = m_CharacterController.isGrounded;
        
        if(m_PreviouslyGrounded) {
            numNonGroundedFrames = 0;
            nonGroundedTime = 0;
        }
        else {
            ++numNonGroundedFrames;
            nonGroundedTime += Time.deltaTime;
        }

        DoFixedUpdate();
    }

    private void LateUpdate()
    {
        if (NetworkManager.IsSinglePlayerOrHost && rvoAgent != null)
        {
            rvoAgent.Teleport(transform.position - PlayerYOffset);
        }
    }



    public void ApplyImpulseForce(Vector3 force) {
        impulseForce += force;
    }

    public bool IsCrouching() {
        return m_Crouching;
    }

    public bool RecentCrouch() {
        return m_Crouching || timeSinceCrouch < RecentCrouchBufferTime;
    }

    public bool IsJumping() {
        return m_Jumping;
    }

    private void PlayLandingSound()
    {
        var surfaceType = SurfaceTypeUnderFoot();

        if(surfaceType == SoundSurface.SurfaceType.Default) {
            
            
            
            {
                JALVIRIOSoundManager.PlayOneShot(SoundLandDefault, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
            }
        } else if(surfaceType == SoundSurface.SurfaceType.Wood) {
            JALVIRIOSoundManager.PlayOneShot(SoundLandWood, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Carpet) {
            JALVIRIOSoundManager.PlayOneShot(SoundLandCarpet, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Sand) {
            JALVIRIOSoundManager.PlayOneShot(SoundLandSand, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Metal) {
            JALVIRIOSoundManager.PlayOneShot(SoundLandMetal, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Grate) {
            JALVIRIOSoundManager.PlayOneShot(SoundLandGrate, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else {
            JALVIRIOSoundManager.PlayOneShot(SoundLandWood, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }

        m_NextStep = m_StepCycle + .5f;
    }



    int collisionsThisFrame = 0;
    
    public struct ControllerCollisionInfo
    {
        public Vector3 normal;
        public float slope;
        public Vector3 moveDirection;
        public float moveLength;
        public Collider collider;
    }
    private const int MaxCollisionsPerFrame = 16;
    private ControllerCollisionInfo[] frameCollisions = new ControllerCollisionInfo[MaxCollisionsPerFrame];

    public float friction = 1;
    public float standAmount = 1;
    private float timeSinceCrouch = 100;
    private float startedCrouchTime = -5;
    
    private const float PIRecip = 1/Mathf.PI;
    private void DoFixedUpdate() {
        float deltaTime = Time.deltaTime;
        
        GetInput(out speed);

        Vector3 desiredMove;
        if(!DebugManager.FreeCam) {
            desiredMove = transform.forward*m_Input.y + transform.right*m_Input.x;
        } else {
            desiredMove = Camera.main.transform.forward*m_Input.y + Camera.main.transform.right*m_Input.x;
        }


        RaycastHit groundRaycast;
        if(!DebugManager.FreeCam) {
            Physics.SphereCast(transform.position, m_CharacterController.radius, Vector3.down, out groundRaycast, m_CharacterController.height * 0.5f, groundingLayerMask);
            desiredMove = Vector3.ProjectOnPlane(desiredMove, groundRaycast.normal);
        }

        if (desiredMove.sqrMagnitude > 1f) {
            desiredMove.Normalize();
        }
        m_MoveDir.x = desiredMove.x*speed;
        if(DebugManager.FreeCam) {
            m_MoveDir.y = desiredMove.y*speed;
        }
        m_MoveDir.z = desiredMove.z*speed;

        if(m_CharacterController.isGrounded && !DebugManager.FreeCam) {
            m_MoveDir.y = -m_StickToGroundForce;

            if (Time.time < jumpButtonPressedTime)
            {
                if (groundAngle > m_CharacterController.slopeLimit) {
                    
                }
                else {
                    m_MoveDir.y = m_JumpSpeed;

                    PlayJumpSound();
                    jumpButtonPressedTime = -10;
                    m_Jumping = true;
                    groundAngle = 90f;
                    // networked action updates
                    if (NetworkManager.IsMultiplayer)
                    {
                        NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Jump, false);
                    }
                }
            }
            else {
                if(groundAngle > m_CharacterController.slopeLimit)
                {
                    m_MoveDir += groundedGravityVec;
                    m_MoveDir += (Physics.gravity*m_GravityMultiplier);
                }
            }

        } else if(!DebugManager.FreeCam) {
            m_MoveDir += (Physics.gravity*m_GravityMultiplier)*deltaTime;
        }


        if(impulseForce.y > 0.01f) {
            jumpButtonPressedTime = -10;
            m_Jumping = true;
            groundAngle = 90f;

            m_MoveDir.y += impulseForce.y;
        }

        m_MoveDir.x += impulseForce.x;
        m_MoveDir.z += impulseForce.z;
        impulseForce.Set(0f, 0f, 0f);

        if(DebugManager.FreeCam) {
            transform.Translate(m_MoveDir * deltaTime, Space.World);
        } else {
            m_CollisionFlags = m_CharacterController.Move(m_MoveDir * deltaTime);

            if (NetworkManager.IsSinglePlayerOrHost && rvoAgent != null)
            {
                rvoAgent.DesiredVelocity = m_MoveDir;
            }

            // perform collisions
            if ((m_CollisionFlags & CollisionFlags.CollidedBelow) == CollisionFlags.CollidedBelow)
            {
                PerformGroundCollision();
            }

            collisionsThisFrame = 0;
        }


        ProgressStepCycle(speed);
        UpdateCameraPosition(speed);
    }

    void PlayJumpSound() {
        var surfaceType = SurfaceTypeUnderFoot();

        if(surfaceType == SoundSurface.SurfaceType.Default) {
            JALVIRIOSoundManager.PlayOneShot(SoundJumpDefault, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Wood) {
            JALVIRIOSoundManager.PlayOneShot(SoundJumpWood, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Carpet) {
            JALVIRIOSoundManager.PlayOneShot(SoundJumpCarpet, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Sand) {
            JALVIRIOSoundManager.PlayOneShot(SoundJumpSand, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Metal) {
            JALVIRIOSoundManager.PlayOneShot(SoundJumpMetal, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Grate) {
            JALVIRIOSoundManager.PlayOneShot(SoundJumpGrate, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        } else {
            JALVIRIOSoundManager.PlayOneShot(SoundJumpWood, Vector3.Lerp(leftFoot.position, rightFoot.position, 0.5f), JALVIRIOSoundManager.SoundType.Effect);
        }
        
    }


    private void ProgressStepCycle(float speed)
    {
        if (m_CharacterController.velocity.sqrMagnitude > 0.0f)
        {
            if(m_Input.x != 0 || m_Input.y != 0) {
                m_StepCycle += (m_CharacterController.velocity.magnitude + (speed*(m_IsWalking ? 1f : m_RunstepLenghten)))*Time.deltaTime;
            }
        }

        if (!(m_StepCycle > m_NextStep))
        {
            return;
        }

        m_NextStep = m_StepCycle + m_StepInterval;

        PlayFootStepAudio();
    }


    private void PlayFootStepAudio()
    {
        if (!m_CharacterController.isGrounded)
        {
            return;
        }
        Vector3 footPos;
        if(leftFootNext) {
            footPos = leftFoot.position;
        } else {
            footPos = rightFoot.position;
        }
        var surfaceType = SurfaceTypeUnderFoot(leftFootNext);
        leftFootNext = !leftFootNext;

        if(surfaceType == SoundSurface.SurfaceType.Default) {
            JALVIRIOSoundManager.PlayOneShot(SoundFootstepDefault, footPos, JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Wood) {
            JALVIRIOSoundManager.PlayOneShot(SoundFootstepWood, footPos, JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Carpet) {
            JALVIRIOSoundManager.PlayOneShot(SoundFootstepCarpet, footPos, JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Sand) {
            JALVIRIOSoundManager.PlayOneShot(SoundFootstepSand, footPos, JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Metal) {
            JALVIRIOSoundManager.PlayOneShot(SoundFootstepMetal, footPos, JALVIRIOSoundManager.SoundType.Effect);
        } else if(surfaceType == SoundSurface.SurfaceType.Grate) {
            JALVIRIOSoundManager.PlayOneShot(SoundFootstepGrate, footPos, JALVIRIOSoundManager.SoundType.Effect);
        } else {
            JALVIRIOSoundManager.PlayOneShot(SoundFootstepDefault, footPos, JALVIRIOSoundManager.SoundType.Effect);
        }
    }

    private SoundSurface.SurfaceType SurfaceTypeUnderFoot(bool underLeftFoot = true) {
        Vector3 rayOrigin;
        if(underLeftFoot) {
            rayOrigin = leftFoot.position;
        }
        else {
            rayOrigin = rightFoot.position;
        }
        var surfaceType = LevelSetup.DefaultSurfaceType;
        RaycastHit soundRaycast;
        if(Physics.Raycast(rayOrigin, Vector3Down, out soundRaycast, 0.5f, soundSurfaceLayerMask)) {
            var ss = soundRaycast.collider.GetComponent<SoundSurface>();
            if(ss) {
                surfaceType = ss.surfaceType;
            }
        }
        return surfaceType;
    }

    Vector3 PlayerYOffset = new Vector3(0f, 1f, 0f);

    private void UpdateCameraPosition(float speed)
    {
        if (!m_UseHeadBob)
        {
            return;
        }
        Vector3 newCameraPosition;
        if (m_CharacterController.velocity.magnitude > 0 && m_CharacterController.isGrounded)
        {
            m_Camera.transform.localPosition =
                m_HeadBob.DoHeadBob(m_CharacterController.velocity.magnitude +
                                  (speed*(m_IsWalking ? 1f : m_RunstepLenghten)));
            newCameraPosition = m_Camera.transform.localPosition;
            newCameraPosition.y = m_Camera.transform.localPosition.y - m_JumpBob.Offset();
        }
        else
        {
            newCameraPosition = m_Camera.transform.localPosition;
            newCameraPosition.y = m_OriginalCameraPosition.y - m_JumpBob.Offset();
        }
        m_Camera.transform.localPosition = newCameraPosition;
    }


    private void GetInput(out float speed)
    {
        // Read input
        float horizontal = InputSystem.GetAxis(InputSystem.ActionStrafe);
        float vertical = InputSystem.GetAxis(InputSystem.ActionMoveForward);

        // no input controls if the player can't control
        if (!PTTRPlayer.CanControl)
        {
            horizontal = 0;
            vertical = 0;
        }

        bool waswalking = m_IsWalking;

#if !MOBILE_INPUT
        // On standalone builds, walk/run speed is modified by a key press.
        // keep track of whether or not the character is walking or running
        m_IsWalking = !InputSystem.GetButton(InputSystem.ActionRun);
#endif
        // set the desired speed to be walking or running

        if(m_Crouching) {
            m_IsWalking = true;
        }

        if(InputSystem.LeftJoystickInUse()) {
            var horSign = Mathf.Sign(horizontal);
            var vertSign = Mathf.Sign(vertical);
            horizontal = Mathf.Abs(horizontal);
            vertical = Mathf.Abs(vertical);
            horizontal = horizontal*Mathf.Pow(horizontal, 0.75f)*horSign;
            vertical = vertical*Mathf.Pow(vertical, 0.75f)*vertSign;
        }

        speed = (m_IsWalking ? m_WalkSpeed : m_RunSpeed);
        m_Input = new Vector2(horizontal, vertical);

        // normalize input if it exceeds 1 in combined length:
        if (m_Input.sqrMagnitude > 1)
        {
            m_Input.Normalize();
        }

        float forwardAngle = Mathf.Atan2(m_Input.x, m_Input.y);
        m_Input *= SpeedModificationForAngle(forwardAngle);



        // handle speed change to give an fov kick
        // only if the player is going to a run, is running and the fovkick is to be used
        if (m_IsWalking != waswalking && m_UseFovKick)
        {
            Vector3 vel = m_CharacterController.velocity;
            if (vel.sqrMagnitude > 0)
            {
                StopAllCoroutines();
                StartCoroutine(!m_IsWalking ? m_FovKick.FOVKickUp() : m_FovKick.FOVKickDown());
            }
        }
    }

    private float SpeedModificationForAngle(float angle)
    {
        return Mathf.LerpUnclamped(1, 0.5f, Mathf.Pow(Mathf.Abs(angle)*PIRecip, 1.4f));
    }


    private void RotateView()
    {
    }

    // Collision Phases
    // First, OnControllerColliderHit gets called. Here add all the collision data.
    // Perform the Ground Collision based on the best collision of that frame - the one with the smallest slope
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (DebugManager.FreeCam)
        {
            return;
        }

        Collider col = hit.collider;
        Rigidbody hitRigidbody = col.attachedRigidbody;
        if (hitRigidbody != null && !hitRigidbody.isKinematic) {
            hitRigidbody.AddForceAtPosition(m_CharacterController.velocity*0.1f, hit.point, ForceMode.Impulse);
        }

        Vector3 hitNormal = hit.normal;
        float slope = Vector3.Angle(hitNormal, Vector3Up);

        if (collisionsThisFrame < MaxCollisionsPerFrame)
        {
            frameCollisions[collisionsThisFrame].slope = slope;
            frameCollisions[collisionsThisFrame].normal = hitNormal;
            frameCollisions[collisionsThisFrame].moveDirection = hit.moveDirection;
            frameCollisions[collisionsThisFrame].moveLength = hit.moveLength;
            frameCollisions[collisionsThisFrame].collider = col;
            ++collisionsThisFrame;
        }
    }

    private void PerformGroundCollision()
    {
        int prevFrameCollisions = collisionsThisFrame;
        
        if(prevFrameCollisions > 0) {
            int bestCollision = 0;
            float bestSlope = 90;

            for(int i = 0; i < prevFrameCollisions; ++i) {
                if(frameCollisions[i].slope < bestSlope) {
                    bestSlope = frameCollisions[i].slope;
                    bestCollision = i;
                }
            }

            collisionsThisFrame = 0;

            Collider groundCol = frameCollisions[bestCollision].collider;
            if (groundCol != null && groundCol.material != null)
            {
                friction = groundCol.material.dynamicFriction;
            }
            else
            {
                friction = 1f;
            }

            groundNormalVector = frameCollisions[bestCollision].normal;
            groundAngle = frameCollisions[bestCollision].slope;
            if (groundAngle > m_CharacterController.slopeLimit)
            {
                groundedGravityVec.Set(groundNormalVector.x, groundNormalVector.y * -1, groundNormalVector.z);
            }
            else
			{
                groundedGravityVec.Set(0, 0, 0);
            }
        }
    }

}

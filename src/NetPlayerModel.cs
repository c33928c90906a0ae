/*
 * Drives the on-screen body of a remote networked player from the state it is sent. SetTransform
 * stores a target pose, look and crouch amounts and converts world movement into animator
 * velocities; LateUpdate eases the transform toward that target each frame and updates layer
 * weights, the kick leg, the name tag and the berserk glow. HandleAction and its variants turn
 * incoming byte action codes into animator triggers, weapon pick-up, drop and throw, power-up
 * state and death. On the host it also keeps a pathfinding RVO agent at the player's position,
 * adding it in OnEnable and removing it in OnDisable. The glow materials it builds itself are
 * destroyed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.RVO;
using TNet;

public class NetPlayerModel : MonoBehaviour, IEnemyTarget
{
    /// <summary>
    /// Set only by Kill and Resurrect, which health values from the Damage action drive.
    /// </summary>
    public bool dead = false;
    public Animator thisAnimator;
    public Transform weaponHandTransform;
    public Transform weaponGunHandTransform;

    public Transform nameTagTransform;
    Text[] nameTexts;
    float previousNameTagCameraDistance;

    public Renderer rightHandRenderer;
    public Renderer rightHandGunRenderer;

    /// <summary>
    /// The weapon this body holds. It is replaced only through PickUpWeapon and cleared by
    /// DoDropWeapon or DoThrowWeapon.
    /// </summary>
    Weapon heldWeapon;

    /// <summary>
    /// The latest networked pose from SetTransform; LateUpdate moves the real transform 30% of the
    /// way toward it each frame rather than jumping there.
    /// </summary>
    Vector3 targetPosition;
    Quaternion targetRotation;

    /// <summary>
    /// Animator blend values derived in SetTransform. LateUpdate also reads them to decide whether
    /// the body counts as moving.
    /// </summary>
    float velocityRight;
    float velocityForward;

    public Transform kickLeg;
    /// <summary>
    /// Records whether the last frame saw a gun in hand, so LateUpdate fires the Smite or SmiteEnd
    /// trigger only on a change.
    /// </summary>
    bool holdingGun = false;

    public bool inBerserk = false;
    /// <summary>
    /// True between StartSmite and EndSmite. While set, losing the gun does not fire SmiteEnd a
    /// second time.
    /// </summary>
    bool inSmite = false;

    public Material[] bodyMaterials;
    public Material replaceBodyMaterial;

    public Material glowInner;
    public Material glowOuter;
    /// <summary>
    /// Per-player copies of the outer glow material, one per highlight material except the last.
    /// They are created with new Material, so OnDestroy has to destroy them.
    /// </summary>
    Material[] glowOuterInstances;

    /// <summary>
    /// Shader property ID for "_Intensity", looked up in OnEnable before InitGlowRenderers uses it.
    /// </summary>
    private int GlowIntensityProperty;
    
    const string _GrowVectorXS = "_GrowVectorX";
    const string _GrowVectorYS = "_GrowVectorY";
    const string _GrowVectorZS = "_GrowVectorZ";
    const string _GrowDistanceS = "_GrowDistance";

    public Renderer[] glowRenderers;
    /// <summary>
    /// Disabled child renderers that draw the glow over each body renderer, with the same index as
    /// glowRenderers. An entry stays null where the source renderer was missing.
    /// </summary>
    Renderer[] glowRenderersInstances;

    /// <summary>
    /// Animator layer indices. LateUpdate passes the literals 1, 5 and 6 for LayerMovement,
    /// LayerCrouch and LayerCrouchKicking, so a change to the layer order must update both places.
    /// </summary>
    const int LayerNothing = 0;
    const int LayerMovement = 1;
    const int LayerActionsUpperBody = 2;
    const int LayerActionsFullBody = 3;
    const int LayerLookUoDown = 4;
    const int LayerCrouch = 5;
    const int LayerCrouchKicking = 6;

    public NetworkManager.NetPlayer netPlayer;
    TNObject tnObject;



    Pathfinding.RVO.IAgent rvoAgent;
    Pathfinding.RVO.Simulator simulator;

    public float health = 1f;

    /// <summary>
    /// Parameter and state names are hashed once per instance, so animator calls avoid string
    /// lookups.
    /// </summary>
    int animJump = Animator.StringToHash("Jump");

    int animUnarmed = Animator.StringToHash("Unarmed");
    int anim1Handed = Animator.StringToHash("1Handed");
    int anim2HandedThin = Animator.StringToHash("2HandedThin");
    int anim2HandedThick = Animator.StringToHash("2HandedThick");

    int animBlock = Animator.StringToHash("Block");
    int animSwing = Animator.StringToHash("Swing");
    int animStab = Animator.StringToHash("Stab");
    int animOverhead = Animator.StringToHash("Overhead");
    int animUppercut = Animator.StringToHash("Uppercut");
    int animKick = Animator.StringToHash("Kick");
    int animThrow = Animator.StringToHash("Throw");
    int animShockwave = Animator.StringToHash("Shockwave");
    int animBerserk = Animator.StringToHash("Berserk");
    int animSmite = Animator.StringToHash("Smite");
    int animSmiteShoot = Animator.StringToHash("SmiteShoot");
    int animSmiteEnd = Animator.StringToHash("SmiteEnd");


    int animCrouch = Animator.StringToHash("Crouch");
    int animLookUpDown = Animator.StringToHash("LookUp");

    int animVelocityRight = Animator.StringToHash("VelocityRight");
    int animVelocityForward = Animator.StringToHash("VelocityForward");

    /// <summary>
    /// 0.5 is the neutral look angle: the kick leg bends up above it and down below it.
    /// </summary>
    public float lookUpAmount = 0.5f;
    /// <summary>
    /// 1 means standing and 0 fully crouched. It eases toward standAmountTarget in LateUpdate and
    /// scales the crouch offset and the crouch layer weights.
    /// </summary>
    public float standAmount = 1f;
    public float standAmountTarget = 1f;

    // NAME TAG SCALING
    public float startScalingNameAtDistance = 10f;
    /// <summary>
    /// Extra scale added once the camera is 90 units past startScalingNameAtDistance, which is 100
    /// m with the default start of 10.
    /// </summary>
    public float scaleAmountAt100m = 5f;
    Vector3 nameTagScale = new Vector3(1,1,1);
    /// <summary>
    /// The name tag's authored scale, captured in OnEnable. Distance scaling adds to it, and a
    /// reset returns to it.
    /// </summary>
    float standardNameScaleX = 1;
    float standardNameScaleY = 1;
    float standardNameScaleZ = 1;

    Vector3 localMovement = new Vector3();

    /// <summary>
    /// Which layer weighting was last applied, so LateUpdate writes the upper or full body weights
    /// only when the moving state flips.
    /// </summary>
    bool usingFullBodyAnimations = true;

    /// <summary>
    /// Added to the position each frame, scaled by (1 - standAmount). Because the Lerp runs on top
    /// of it, a fully crouched body settles about 0.02 / 0.3 ≈ 0.067 above the target height.
    /// </summary>
    Vector3 crouchOffset = new Vector3(0f, 0.02f, 0f);

    /// <summary>
    /// Degrees applied to the kick leg at the extremes of lookUpAmount: +40 when looking fully down
    /// (0) and -30 when looking fully up (1).
    /// </summary>
    float legLowKickAngle = 40f;
    float legHighKickAngle = -30;


    /// <summary>
    /// Used in SetTransform as a multiplier for backward speed rather than as a reciprocal, so a
    /// backward speed of about 0.435 or more already clamps to -1.
    /// </summary>
    float walkBackwardsSpeed = 2.3f;
    float walkSpeedRecip = 1f / 4.5f;
    float strafeSpeedRecip = 1f / 3.6f;
    float runSpeedRecip = 1f / 9f;

    /// <summary>
    /// Caches components and the name tag scale before anything else in this class reads them. The
    /// glow setup is guarded so that re-enabling does not build a second set of child glow objects.
    /// </summary>
    void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
        rightHandGunRenderer.enabled = false;

        nameTexts = GetComponentsInChildren<Text>();
        standardNameScaleX = nameTagTransform.localScale.x;
        standardNameScaleY = nameTagTransform.localScale.y;
        standardNameScaleZ = nameTagTransform.localScale.z;

        // Only the host registers an RVO agent. It is placed and then teleported to the spawn
        // position so that it starts there.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            RVOSimulator netsim = GameObject.FindObjectOfType<RVOSimulator>();
            if (netsim != null)
            {
                simulator = netsim.GetSimulator();

                if (simulator != null)
                {
                    rvoAgent = simulator.AddAgent(base.transform.position);
                    UpdateAgentProperties();
                    rvoAgent.Teleport(base.transform.position);
                }
            }
        }

        // The glow intensity ID must be set before InitGlowRenderers, which writes it into each
        // new material.
        GlowIntensityProperty = Shader.PropertyToID("_Intensity");
        if (glowRenderersInstances == null)
            InitGlowRenderers();
        
    }

    /// <summary>
    /// Removes the agent added in OnEnable, so a disable and enable cycle does not leave stale
    /// agents in the simulator.
    /// </summary>
    void OnDisable()
    {
        if (simulator != null && rvoAgent != null)
        {
            simulator.RemoveAgent(rvoAgent);
            rvoAgent = null;
        }
    }

    /// <summary>
    /// Destroys the material copies made in InitGlowRenderers. The child glow GameObjects are
    /// parented to this object's hierarchy and are not handled here.
    /// </summary>
    void OnDestroy()
    {
        if (glowOuterInstances != null && glowOuterInstances.Length > 0)
        {
            for (int i = 0; i < glowOuterInstances.Length; i++)
            {
                DestroyImmediate(glowOuterInstances[i]);
            }
        }
    }

    /// <summary>
    /// Body material selection runs as a coroutine because in user-made levels it may wait a frame
    /// for the level data.
    /// </summary>
    void Start()
    {
        StartCoroutine(SetBodyMaterialForLevel());
    }

    /// <summary>
    /// Builds one material array shared by every glow child. Every slot except the last is a fresh
    /// copy of glowOuter that takes the grow vector from the matching EntityManager highlight
    /// material, with intensity 0 and grow distance 0.05. The last slot is the highlight material
    /// itself. For example, with 3 highlight materials, slots 0 and 1 are copies and slot 2 is
    /// shared.
    /// </summary>
    void InitGlowRenderers()
    {
        int growXProp = Shader.PropertyToID(_GrowVectorXS);
        int growYProp = Shader.PropertyToID(_GrowVectorYS);
        int growZProp = Shader.PropertyToID(_GrowVectorZS);


        // The array is sized from the highlight material list; the local copies only fill its
        // first length - 1 slots.
        Material[] glowMats = new Material[EntityManager.Instance.HightlightMaterials.Length];

        int length = glowMats.Length;
        int lengthMinus1 = length - 1;

        glowOuterInstances = new Material[lengthMinus1];

        for (int i = 0; i < lengthMinus1; i++)
        {
            Material origMat = EntityManager.Instance.HightlightMaterials[i];

            glowOuterInstances[i] = new Material(glowOuter);
            glowOuterInstances[i].SetFloat(growXProp, origMat.GetFloat(growXProp));
            glowOuterInstances[i].SetFloat(growYProp, origMat.GetFloat(growYProp));
            glowOuterInstances[i].SetFloat(growZProp, origMat.GetFloat(growZProp));
            glowOuterInstances[i].SetFloat(GlowIntensityProperty, 0f);
            glowOuterInstances[i].SetFloat(_GrowDistanceS, 0.05f);
            glowMats[i] = glowOuterInstances[i];
        }

        // Set inner (last) glow material
        glowMats[lengthMinus1] = EntityManager.Instance.HightlightMaterials[lengthMinus1];



        // For each body renderer, it adds a child object with the same mesh and the glow
        // materials. The child has no shadows or light probes, sits on the weapon highlight layer
        // and starts disabled until SetGlowRenderers turns it on.
        int numGlowRenderers = glowRenderers.Length;
        glowRenderersInstances = new Renderer[numGlowRenderers];

        for (int i = 0; i < numGlowRenderers; i++)
        {
            if (glowRenderers[i])
            {
                GameObject go = new GameObject();
                go.layer = LayerManager.WeaponHighlightLayer;
                go.transform.parent = glowRenderers[i].transform;
                go.transform.localPosition = new Vector3();
                go.transform.localRotation = Quaternion.identity;

                MeshFilter newMF = go.AddComponent<MeshFilter>();
                newMF.sharedMesh = glowRenderers[i].GetComponent<MeshFilter>().sharedMesh;

                MeshRenderer newMR = go.AddComponent<MeshRenderer>();
                newMR.sharedMaterials = glowMats;
                newMR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                newMR.receiveShadows = false;
                newMR.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                // Stays hidden until an intensity above 0.0001 is applied.
                newMR.enabled = false;

                glowRenderersInstances[i] = newMR;
            }
            else
            {
                Debug.LogWarning("null glow renderer on net player. index: " + i);
            }
        }
    }

    /// <summary>
    /// Sets intensity to zero on every outer glow copy and disables every glow child. EndBerserk
    /// calls it so that the last pulse value does not linger.
    /// </summary>
    public void HideGlowRenderers()
    {
        int count2 = glowOuterInstances.Length;

        for (int i = 0; i < count2; i++)
        {
            glowOuterInstances[i].SetFloat(GlowIntensityProperty, 0f);
        }

        count2 = glowRenderersInstances.Length;
        for (int i = 0; i < count2; i++)
        {
            if (glowRenderersInstances[i])
            {
                glowRenderersInstances[i].enabled = false;
            }
        }

    }

    /// <summary>
    /// Writes one intensity to all outer glow copies and shows the glow children only while it
    /// exceeds 0.0001. A value of 0 therefore hides them, as HideGlowRenderers does.
    /// </summary>
    public void SetGlowRenderers(float intensity)
    {
        int count2 = glowOuterInstances.Length;

        for (int i = 0; i < count2; i++)
        {
            glowOuterInstances[i].SetFloat(GlowIntensityProperty, intensity);
        }

        count2 = glowRenderersInstances.Length;
        for (int i = 0; i < count2; i++)
        {
            if (glowRenderersInstances[i])
            {
                // Null entries left by missing source renderers are skipped.
                glowRenderersInstances[i].enabled = intensity > 0.0001f;
            }
        }
    }

    /// <summary>
    /// Fixed agent settings: radius 0.3, height 1.8, maximum speed 4.5, unlocked, with zero time
    /// horizons, neighbour distance and neighbour count.
    /// </summary>
    protected void UpdateAgentProperties()
    {
        rvoAgent.Radius = 0.3f;
        rvoAgent.MaxSpeed = 4.5f;
        rvoAgent.Height = 1.8f;
        rvoAgent.AgentTimeHorizon = 0;
        rvoAgent.ObstacleTimeHorizon = 0;
        rvoAgent.Locked = false;
        rvoAgent.MaxNeighbours = 0;
        rvoAgent.DebugDraw = false;
        rvoAgent.NeighbourDist = 0;
    }

    /// <summary>
    /// Stores the networked pose for LateUpdate to ease toward, then converts the world movement
    /// (moveX, moveZ) into this body's local frame to get animator velocities. Forward speed maps
    /// to 0..2 on a 9-unit scale, strafe to -1..1 on a 3.6-unit scale, and backward speed uses the
    /// multiplier instead.
    /// </summary>
    public void SetTransform(Vector3 position, Quaternion rotation, float lookUpAmount, float standAmount, float moveX, float moveZ)
    {
        targetPosition = position;
        targetRotation = rotation;
        this.lookUpAmount = lookUpAmount;
        if (this.standAmountTarget != standAmount)
        {
            this.standAmountTarget = standAmount;
        }

        // Set animator velocity
        localMovement = base.transform.InverseTransformDirection(moveX, 0f, moveZ);

        // Example: a local sideways speed of 1.8 gives 1.8 / 3.6 = 0.5, and any speed of 3.6 or
        // more clamps to ±1.
        velocityRight = localMovement.x * strafeSpeedRecip;
        velocityRight = Mathf.Clamp(velocityRight, -1f, 1f);
        velocityForward = 0;

        // Example: a local forward speed of 4.5 gives 4.5 / 9 * 2 = 1, 9 gives 2, and a backward
        // speed of -0.2 gives -0.2 * 2.3 = -0.46.
        if (localMovement.z > 0)
            velocityForward = Mathf.Clamp(localMovement.z * runSpeedRecip * 2, 0, 2);
        else if (localMovement.z < 0)
            velocityForward = Mathf.Clamp(localMovement.z * walkBackwardsSpeed, -1, 0);

        // Skips the animator writes until the Animator is initialised.
        if (thisAnimator.isInitialized)
        {
            thisAnimator.SetFloat(animVelocityRight, velocityRight);
            thisAnimator.SetFloat(animVelocityForward, velocityForward);
        }
    }

    /// <summary>
    /// Runs after the animator has posed the body, so the kick leg rotation applied here shows on
    /// top of the animation this frame. It also eases the transform toward the networked target,
    /// billboards and scales the name tag, and keeps the host's RVO agent at the new position.
    /// </summary>
    void LateUpdate()
    {
        // Always Update
        // Kicking?
        bool kicking = thisAnimator.GetCurrentAnimatorStateInfo(LayerMovement).shortNameHash == animKick;
        // Kick and jump states are read from the movement layer, and either one forces that layer
        // to full weight.
        bool jumping = thisAnimator.GetCurrentAnimatorStateInfo(LayerMovement).shortNameHash == animJump;

        // Look Up Down and Layer Weights
        thisAnimator.SetFloat(animLookUpDown, lookUpAmount);

        // Otherwise the movement layer fades with crouch: 1 when standing (standAmount 1) down to
        // 0.25 when fully crouched (0).
        thisAnimator.SetLayerWeight(1, (kicking || jumping) ? 1 : Mathf.Lerp(0.25f, 1f, standAmount));

        // Position update
        base.transform.position =
            Vector3.Lerp(base.transform.position, this.targetPosition, 0.3f) + (1f - standAmount) * crouchOffset;

        // Rotation eases 30% of the remaining angle per frame, so it depends on frame rate rather
        // than on time.
        base.transform.rotation =
            Quaternion.Slerp(base.transform.rotation, this.targetRotation, 0.3f);

        // Height is flattened so the tag turns only about the vertical axis.
        Vector3 directionToCamera = (nameTagTransform.position - CameraManager.MainCameraTransform().position);
        directionToCamera.y = 0f;
        // The tag is turned only when both horizontal components are nonzero, so a zero-length
        // direction is never normalised.
        if (directionToCamera.x != 0f && directionToCamera.z != 0f)
        {
            directionToCamera.Normalize();
            nameTagTransform.LookAt(nameTagTransform.position + directionToCamera);
        }

        // Scale Name with camera / Distance
        float distance = Vector3.Distance(CameraManager.MainCameraTransform().position, nameTagTransform.position);
        // The scale grows linearly past the start distance. With the defaults, a distance of 55
        // adds (55 - 10) / 90 * 5 = 2.5, and a distance of 100 adds 5.
        if (distance > this.startScalingNameAtDistance)
        {
            // The 1/90 spreads scaleAmountAt100m over the 90 units between the default start
            // distance and 100.
            float scaleAmount = (distance - this.startScalingNameAtDistance) * (1f / 90f) * scaleAmountAt100m;

            nameTagScale.Set(standardNameScaleX + scaleAmount, standardNameScaleY + scaleAmount, standardNameScaleZ + scaleAmount);
            nameTagTransform.localScale = nameTagScale;
        }
        else if (previousNameTagCameraDistance > startScalingNameAtDistance)
        {
            // if we were previously scaled
            // reset scale

            nameTagScale.Set(standardNameScaleX, standardNameScaleY, standardNameScaleZ);
            nameTagTransform.localScale = nameTagScale;
        }

        // Remembers this frame's distance, so the authored scale is restored once, on the first
        // frame back inside the start distance, and not every frame.
        previousNameTagCameraDistance = distance;

        // Layer weights
        bool isMoving = this.standAmount < 0.5f || Mathf.Abs(velocityRight) > 0.05f || Mathf.Abs(velocityForward) > 0.05f;
        // Moving bodies show actions on the upper body layer only, and idle bodies use the full
        // body layer. Partial crouch (standAmount below 0.5) also counts as moving.
        if (isMoving && usingFullBodyAnimations)
        {
            thisAnimator.SetLayerWeight(LayerActionsUpperBody, 1f);
            thisAnimator.SetLayerWeight(LayerActionsFullBody, 0f);
        }
        else if (!isMoving && !usingFullBodyAnimations)
        {
            thisAnimator.SetLayerWeight(LayerActionsUpperBody, 0f);
            thisAnimator.SetLayerWeight(LayerActionsFullBody, 1f);
        }
        // When the body stops moving, this flips to true, so the next moving frame writes the
        // upper body weights again.
        usingFullBodyAnimations = !isMoving;

        // Crouch weights are updated only while standAmount is still changing. The snap to the
        // target ends this work once the values are close.
        if (this.standAmount != this.standAmountTarget)
        {
            this.standAmount = Mathf.Lerp(this.standAmount, this.standAmountTarget, 0.2f);
            // Without the snap, Lerp by 0.2 would approach the target forever and this block would
            // run every frame.
            if (Mathf.Approximately(this.standAmount, this.standAmountTarget))
            {
                this.standAmount = this.standAmountTarget;
            }

            // During a kick, the crouch weight moves to the crouch-kicking layer so the two crouch
            // poses are never both blended in.
            if (kicking)
            {
                thisAnimator.SetLayerWeight(5, 0f);
                thisAnimator.SetLayerWeight(6, 1 - this.standAmount);
            }
            else
            {
                thisAnimator.SetLayerWeight(5, 1 - this.standAmount);
                thisAnimator.SetLayerWeight(6, 0f);
            }
        }

        // Kicking leg, look angle.
        if (kicking)
        {
            // Example: lookUpAmount 0.75 maps to (0.75 - 0.5) * 2 = 0.5, which is -15 degrees,
            // half of the high kick angle.
            if (lookUpAmount > 0.5f)
            {
                kickLeg.Rotate(Mathf.Lerp(0f, legHighKickAngle, (lookUpAmount - 0.5f) * 2f), 0, 0, Space.Self);
            }
            else if (lookUpAmount < 0.5f)
            {
                // Example: lookUpAmount 0.25 maps to 0.5, which is Lerp(40, 0, 0.5) = 20 degrees
                // downward. Exactly 0.5 applies no rotation.
                kickLeg.Rotate(Mathf.Lerp(legLowKickAngle, 0f, (lookUpAmount) * 2), 0, 0, Space.Self);
            }
        }

        // Holding a gun?
        if (!holdingGun && heldWeapon && heldWeapon.IsGun())
        {
            // Gaining a gun plays the Smite animation even without a Smite action.
            holdingGun = true;
            thisAnimator.SetTrigger(animSmite);
        }
        else if (holdingGun)
        {
            // When the gun is lost, SmiteEnd fires only if a Smite action is not already in
            // progress, because EndSmite fires that trigger itself.
            if (!heldWeapon || !heldWeapon.IsGun())
            {
                holdingGun = false;

                if (!inSmite)
                {
                    thisAnimator.SetTrigger(animSmiteEnd);
                }
            }
        }

        // Glow for berserk powerup
        if (inBerserk)
        {
            // PingPong at 0.4 per second takes 2.5 s to rise from 0 to 1 and 2.5 s to fall. Cubing
            // keeps the glow low most of the time: at t = 1.25 s, 0.5³ × 200 = 25, with a peak of
            // 200.
            float glow = Mathf.PingPong(Time.time * 0.2f * 2f, 1f);
            glow = Mathf.Pow(glow, 3f);

            SetGlowRenderers(glow * 200f);
        }

        // The agent follows the interpolated transform instead of steering it.
        if (NetworkManager.IsMultiplayerAndHost && rvoAgent != null)
        {
            rvoAgent.Teleport(this.transform.position);
        }
    }

    /// <summary>
    /// Byte action codes that HandleAction and HandleActionWithData compare against; the sender
    /// must use the same values. PickUp and Damage carry data, Throw has its own handler, and
    /// HandleAction does not act on 3, 4, 18, 19 or 20.
    /// </summary>
    public const byte Action_Jump = 1;
    public const byte Action_Drop = 2;
    public const byte Action_PickUp = 3;
    public const byte Action_Throw = 4;
    public const byte Action_BlockStart = 5;
    public const byte Action_BlockEnd = 6;
    public const byte Action_Swing = 7;
    public const byte Action_Stab = 8;
    public const byte Action_Overhead = 9;
    public const byte Action_Uppercut = 10;
    public const byte Action_Kick = 11;
    public const byte Action_Shockwave = 12;
    public const byte Action_Berserk = 13;
    public const byte Action_BerserkEnd = 14;
    public const byte Action_Smite = 15;
    public const byte Action_SmiteShoot = 16;
    public const byte Action_SmiteEnd = 17;
    public const byte Action_Damage = 18;
    public const byte Action_Crouch = 19;
    public const byte Action_CrouchEnd = 20;

    /// <summary>
    /// Maps each data-less action code to an animator trigger or a state change. Block uses a bool
    /// so it lasts until BlockEnd. Codes not listed here are ignored without a message.
    /// </summary>
    public void HandleAction(byte action)
    {
        if (action == Action_Jump)
        {
            thisAnimator.SetTrigger(animJump);
        }
        else if (action == Action_Drop)
        {
            DoDropWeapon();
        }
        else if (action == Action_BlockStart)
        {
            thisAnimator.SetBool(animBlock, true);
        }
        else if (action == Action_BlockEnd)
        {
            thisAnimator.SetBool(animBlock, false);
        }
        else if (action == Action_Swing)
        {
            thisAnimator.SetTrigger(animSwing);
        }
        else if (action == Action_Stab)
        {
            thisAnimator.SetTrigger(animStab);
        }
        else if (action == Action_Overhead)
        {
            thisAnimator.SetTrigger(animOverhead);
        }
        else if (action == Action_Uppercut)
        {
            thisAnimator.SetTrigger(animUppercut);
        }
        else if (action == Action_Kick)
        {
            thisAnimator.SetTrigger(animKick);
        }
        else if (action == Action_Shockwave)
        {
            thisAnimator.SetTrigger(animShockwave);
        }
        else if (action == Action_Berserk)
        {
            StartBerserk();
        }
        else if (action == Action_BerserkEnd)
        {
            EndBerserk();
        }
        else if (action == Action_Smite)
        {
            StartSmite();
        }
        else if (action == Action_SmiteShoot)
        {
            thisAnimator.SetTrigger(animSmiteShoot);
        }
        else if (action == Action_SmiteEnd)
        {
            EndSmite();
        }
    }

    /// <summary>
    /// Handles the two actions that carry a number. PickUp finds the weapon by its network ID and
    /// passes it to PickUpWeapon. Damage carries health as a fixed-point integer that decides death
    /// or revival. Any other code is logged as an error.
    /// </summary>
    public void HandleActionWithData(byte action, uint data)
    {
        if (action == Action_PickUp)
        {
            GameObject weaponHeldGO = EntityManager.GetGameObjectFromTNetID(data);

            if (weaponHeldGO != null)
            {
                Weapon weapon = weaponHeldGO.GetComponent<Weapon>();
                if (weapon)
                {
                    PickUpWeapon(weapon);
                }
                else
                {
                    Debug.LogError("No Weapon component on found object on HandleActionWithData Action_PickUp");
                }
            }
            else
            {
                Debug.LogError("HandleActionWithData. Failed to find weapon with ID: " + data);
            }
        }
        else if(action == Action_Damage)
        {
            // Health arrives scaled by 100000: for example, 50000 gives 0.5, and 0 gives 0, which
            // kills.
            float currentHealth = ((float)data) / 100000;

            this.health = currentHealth;

            if (health <= 0f)
            {
                Kill();
            }
            else if (dead)
            {
                Resurrect();
            }

        }
        else
        {
            Debug.LogError("HandleActionWithData called with invalid action ID: " + action);
        }
    }

    /// <summary>
    /// No action codes take a Vector3 here, so every call only logs an error.
    /// </summary>
    public void HandleActionWithData(byte action, Vector3 data)
    {
        Debug.LogError("HandleActionWithData called with invalid action ID: " + action);
    }

    public void HandleThrowWeaponAction(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
    {
        DoThrowWeapon(position, rotation, velocity, angularVelocity);
    }

    /// <summary>
    /// On the host, a weapon that already has a holder is refused, and every client is told the
    /// existing holder. Otherwise the current weapon is dropped, and the new one is attached to the
    /// gun hand or the melee hand and sets the matching hold-type bool.
    /// </summary>
    public void PickUpWeapon(Weapon weapon)
    {
        bool okToHoldWeapon = true;

        // is it already held?
        if (NetworkManager.IsMultiplayerAndHost && (weapon.characterHolding != null))
        {
            // tell everyone they aren't allowed to hold it
            NetPlayerManager.Instance.HostForceWeaponToPlayer(weapon.tnObject.uid, weapon.characterHolding.GetPlayerID());

            Debug.Log("Authoritah! PickUpWeapon. Already got a holder for weapon so lettin' everyone know who's da man");

            // Refusing here means heldWeapon and the animator keep their current state.
            okToHoldWeapon = false;

        }

        // Pick up weapon?
        if (okToHoldWeapon)
        {
            // if already holding one, drop it
            if (heldWeapon != null)
            {
                // Dropping first also resets the hold-type bools and, on the host, announces the
                // old weapon as unheld.
                DoDropWeapon();
            }

            // pick up new one
            if (weapon != null)
            {
                if (weapon.IsGun())
                {
                    weapon.PickUp(this, weaponGunHandTransform, null, true);
                    weapon.SetHandHoldPosition(weaponGunHandTransform.position, weaponGunHandTransform.forward, weaponGunHandTransform.up);
                }
                else
                {
                    weapon.PickUp(this, weaponHandTransform, null, true);
                    weapon.SetHandHoldPosition(weaponHandTransform.position, weaponHandTransform.forward, weaponHandTransform.up);
                }

                heldWeapon = weapon;

                // Each bool is set explicitly, so exactly the bool matching the hold type ends up
                // true and the others are cleared.
                thisAnimator.SetBool(anim1Handed, weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded);
                thisAnimator.SetBool(anim2HandedThin, weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin);
                thisAnimator.SetBool(anim2HandedThick, weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick);

                // After PickUp, the host broadcasts the weapon's holder to all clients from
                // weapon.characterHolding.
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    NetPlayerManager.Instance.HostForceWeaponToPlayer(weapon.tnObject.uid, weapon.characterHolding.GetPlayerID());
                }
                
            }
            else
            {
                Debug.LogError("Weapon is null");
            }
        }
    }

    /// <summary>
    /// Does nothing when empty-handed. On the host, it announces holder ID 0 for the weapon before
    /// releasing it.
    /// </summary>
    public void DoDropWeapon()
    {
        if (heldWeapon)
        {
            if (NetworkManager.IsMultiplayerAndHost)
            {
                // A holder ID of 0 is what this class sends to mean that nobody holds the weapon.
                NetPlayerManager.Instance.HostForceWeaponToPlayer(heldWeapon.tnObject.uid, 0);
            }

            heldWeapon.Drop(true);
            heldWeapon = null;

            thisAnimator.SetBool(anim1Handed, false);
            thisAnimator.SetBool(anim2HandedThin, false);
            thisAnimator.SetBool(anim2HandedThick, false);
        }
    }

    /// <summary>
    /// Launches the held weapon with the sender's exact position and velocities, so the throw
    /// matches on every machine.
    /// </summary>
    void DoThrowWeapon(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
    {
        if (heldWeapon)
        {
            heldWeapon.ThrowFromOther(position, rotation, velocity, angularVelocity);
            heldWeapon = null;
        }

        // The hold bools are cleared even when no weapon was held.
        thisAnimator.SetBool(anim1Handed, false);
        thisAnimator.SetBool(anim2HandedThin, false);
        thisAnimator.SetBool(anim2HandedThick, false);
    }

    /// <summary>
    /// The glow pulse itself is driven by LateUpdate while inBerserk is set.
    /// </summary>
    void StartBerserk()
    {
        thisAnimator.SetTrigger(animBerserk);
        inBerserk = true;
    }

    void EndBerserk()
    {
        inBerserk = false;
        HideGlowRenderers();
    }

    /// <summary>
    /// Swaps the visible right hand for the gun hand for the duration of the Smite.
    /// </summary>
    void StartSmite()
    {
        thisAnimator.SetTrigger(animSmite);
        rightHandRenderer.enabled = false;
        rightHandGunRenderer.enabled = true;
        inSmite = true;
    }

    /// <summary>
    /// Restores the normal hand. Clearing inSmite lets LateUpdate fire SmiteEnd when a later gun is
    /// lost.
    /// </summary>
    void EndSmite()
    {
        thisAnimator.SetTrigger(animSmiteEnd);
        rightHandRenderer.enabled = true;
        rightHandGunRenderer.enabled = false;
        inSmite = false;
    }

    /// <summary>
    /// Clears the dead flag and the " (Dead)" suffix; nothing happens if the player is already
    /// alive.
    /// </summary>
    void Resurrect()
    {
        if (dead)
        {
            Debug.Log(netPlayer.playerName + " is no longer dead!");
            // show alive name
            SetName(netPlayer.playerName);
            dead = false;
        }
    }

    /// <summary>
    /// Runs only once per death: it posts a chat notice, tags the name and ends berserk so the glow
    /// is hidden.
    /// </summary>
    void Kill()
    {
        if (!dead)
        {
            NetChat.AddChatNotification(netPlayer.playerName + " has died!", Color.red);
            Debug.Log(netPlayer.playerName + " is dead!");
            SetName(netPlayer.playerName + " (Dead)");

            // if powerup-ed
            if (inBerserk)
            {
                EndBerserk();
            }

            dead = true;
        }

    }

    public bool IsDead()
    {
        return dead;
    }

    public bool IsActive()
    {
        return !dead;
    }

    public bool IsDown()
    {
        return dead;
    }

    public bool InCombat()
    {
        return true;
    }

    public bool IsFightingPlayer()
    {
        return false;
    }

    public bool IsFightingAPlayer()
    {
        return false;
    }

    /// <summary>
    /// Looks the TNObject up again if it is missing and returns 0 when there is none.
    /// </summary>
    public uint GetNetworkID()
    {
        if (tnObject == null)
        {
            tnObject = GetComponent<TNObject>();

            if (tnObject == null)
            {
                return 0;
            }
        }

        return tnObject.uid;
    }

    public ulong GetPlayerID()
    {
        return netPlayer.playerID;
    }

    public bool IsAPlayer()
    {
        return true;
    }

    public int GetFaction()
    {
        return 0;
    }

    public Transform GetTransform()
    {
        return base.transform;
    }

    public IEnemyTarget GetTarget()
    {
        return null;
    }

    /// <summary>
    /// Aim point one unit below the transform's origin.
    /// </summary>
    public Vector3 GetTargetPosition()
    {
        Vector3 position = base.transform.position;
        position.y = position.y - 1f;

        return position;
    }

    public Vector3 GetTargetLookAtPosition()
    {
        return new Vector3();
    }

    /// <summary>
    /// 2 * 2 / 3 ≈ 1.333. The squared version returns that value squared, 1.7777779, so the two
    /// must be changed together.
    /// </summary>
    public float GetTargetAttackDistance()
    {
        return 2f * 2f / 3f;
    }

    public float GetTargetAttackDistanceSqr()
    {
        return 1.7777779f;
    }

    public float DistanceToPointSqr(Vector3 point)
    {
        return Vector3.SqrMagnitude(point - base.transform.position);
    }

    public Enemy GetEnemy()
    {
        return null;
    }

    /// <summary>
    /// Writes the same text to every Text under this object, found in OnEnable.
    /// </summary>
    public void SetName(string name)
    {
        int nameTextsLength = nameTexts.Length;

        for (int i = 0; i < nameTextsLength; i++)
        {
            nameTexts[i].text = name;
        }
    }


    /// <summary>
    /// Picks the body material whose name matches the current level and falls back to the first
    /// entry. It swaps it onto only those body renderers that still use replaceBodyMaterial.
    /// </summary>
    IEnumerator SetBodyMaterialForLevel()
    {
        Material bodyMat = null;
        string levelName = null;

        if (!GameManager.IsUGC)
        {
            levelName = Application.loadedLevelName;

            // For example, "Forest-Challenge" becomes "Forest". Replace removes every occurrence
            // of the suffix text, not only the one at the end.
            if (levelName.EndsWith("-Challenge"))
            {
                levelName = levelName.Replace("-Challenge", string.Empty);
            }
            if (levelName.EndsWith("-Standard"))
            {
                levelName = levelName.Replace("-Standard", string.Empty);
            }
        }
        else
        {
            // In user-made levels, the coroutine waits one frame when the level data is not yet
            // present.
            if(LevelEditorPlay.Instance.ugcLevel == null)
            {
                yield return null;
            }
            
            levelName = LevelEditorPlay.Instance.GetPlayerTextureLevelName();
        }


        // Matching is by exact material name against the stripped level name.
        int numMats = bodyMaterials.Length;
        for (int i = 0; i < numMats; i++)
        {
            if (levelName == bodyMaterials[i].name)
            {
                bodyMat = bodyMaterials[i];
                break;
            }
        }

        // With an empty list, bodyMat stays null and no renderer is changed.
        if (bodyMat == null && numMats > 0)
        {
            bodyMat = bodyMaterials[0];
        }

        if (bodyMat != null)
        {
            int numBodyRs = glowRenderers.Length;
            for (int i = 0; i < numBodyRs; i++)
            {
                // Only renderers still using the placeholder material are changed; others keep
                // their own materials.
                if (glowRenderers[i] && glowRenderers[i].sharedMaterial == this.replaceBodyMaterial)
                {
                    glowRenderers[i].sharedMaterial = bodyMat;
                }
            }
        }

        // Ends the coroutine.
        yield break;
    }
}

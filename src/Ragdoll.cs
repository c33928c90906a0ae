/*
 * Switches a humanoid enemy between Animator-driven animation and a physics ragdoll, blends it
 * back into a get-up animation, and can cut limbs off as separate physics pieces. Awake records
 * joint and rigidbody settings into PhysicsStorage and then strips the per-limb joints and
 * rigidbodies. EnableRagdoll rebuilds them from storage by index, and DisableRagdoll destroys them
 * again. Setting Ragdolled to false snapshots the ragdoll pose and starts BlendToAnim; LateUpdate
 * then fades that pose into the animation before TransitioningToAnimation returns the enemy to
 * animated. ragdollRigidbodies and ragdollRigidbodiesGOs are parallel arrays shared by every step,
 * and SeverRagdollFromPoint nulls entries so later passes skip severed limbs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TNet;

public class Ragdoll : MonoBehaviour
{
    public const float PostRagdollLayerChangeTime = 2.0f;
    /// <summary>
    /// Number of consecutive frames in which ApplyForceOverFrames adds the force, so each body
    /// receives the force this many times.
    /// </summary>
    private const int NumForceFrames = 2;
    
    public Rigidbody[] ragdollRigidbodies;
    public int[] ragdollRigidbodiesToSync;
    /// <summary>
    /// Parallel to ragdollRigidbodies and filled in Awake. These entries stay valid while the limb
    /// Rigidbody components are destroyed, which is how EnableRagdoll knows where to rebuild them.
    /// An entry is set to null once its limb is severed.
    /// </summary>
    private GameObject[] ragdollRigidbodiesGOs;
    /// <summary>
    /// Applied once in Awake to the mass of every listed body, the root one included.
    /// </summary>
    public float massMultiplier = 1.0f;
    public float timeUntilStatic = 10.0f;
    public bool enabledAtStart = false;
    public Collider[] ignoreCollisionWithColliders;
    public Collider[] enableCollidersOnRagdoll;
    /// <summary>
    /// Applied in Awake to every listed body except this object's own Rigidbody; EnableRagdoll
    /// later overrides it with Interpolate.
    /// </summary>
    public RigidbodyInterpolation interpolateation;
    public bool noCollisionWhenStatic = true;
    public bool becomeStatic = false;
    /// <summary>
    /// Gates the layer switches in SetColliderLayersToRagdoll, SetColliderLayersToNormal and
    /// SeverRagdollFromPoint; RecreateBodyParts and SetStatic set their layers regardless of it.
    /// </summary>
    public bool changeLayers = false;
    public string colliderLayersWhenNormal = "Enemy";
    public string colliderLayersWhenRagdoll = "Default";
    public string colliderLayersWhenRagdollAfterTime = "VoxelObjectIgnoreOthers";
    public string colliderLayersWhenStatic = "DeadBody";
    public string colliderLayersWhenNoEnvironment = "EnemyNoEnvironment";
    [System.NonSerialized]
    public bool allowLayerChange = true;
    private PhysicsJerkFix[] physicsJerkFixes;
    private Enemy thisEnemy;
    private Animator thisAnimator;
    private Transform leftFoot;
    private Transform rightFoot;
    private Transform head;
    private Transform hips;
    /// <summary>
    /// Cycle is animated, then ragdolled, then blendToAnim, then animatingGetUp, then animated
    /// again.
    /// </summary>
    public RagdollState state = RagdollState.animated; 
    /// <summary>
    /// World-space positions captured when leaving the ragdoll; LateUpdate lines the animated
    /// skeleton up with them.
    /// </summary>
    private Vector3 ragdolledHipPosition, ragdolledHeadPosition, ragdolledFeetPosition;
    /// <summary>
    /// For mecanimToGetUpTransitionTime seconds after ragdollingEndTime, the stored pose is held
    /// fully while the root is aligned; it then fades out over ragdollToMecanimBlendTime seconds.
    /// </summary>
    private float ragdollToMecanimBlendTime = 0.75f;
    private float mecanimToGetUpTransitionTime = 0.5f;
    /// <summary>
    /// Starts far in the past so no get-up window counts as active before the first real one.
    /// </summary>
    private float ragdollingEndTime = -100.0f;
    /// <summary>
    /// Kept so that EnableRagdoll can stop a pending BlendToAnim.
    /// </summary>
    private Coroutine blendToAnimRoutine;
    /// <summary>
    /// Holds every ragdoll transform already cut off, including those below the cut point, so
    /// severing any of them again returns null.
    /// </summary>
    private List<Transform> partsSevered = new List<Transform>(12);

    /// <summary>
    /// One ragdoll bone together with the world pose it had when the ragdoll was switched off;
    /// LateUpdate uses it as the blend source.
    /// </summary>
    public class BodyPart
    {
        public Transform transform;
        public Vector3 storedPosition;
        public Quaternion storedRotation;
    }

    /// <summary>
    /// Built in Awake in the same order as ragdollRigidbodies. Entries are never removed, so a
    /// destroyed limb leaves a null transform, which is then skipped.
    /// </summary>
    private List<BodyPart> bodyParts = new List<BodyPart>();

    /// <summary>
    /// True in every state except animated, including while blending back. Setting true always
    /// enables physics, while setting false only acts from the ragdolled state.
    /// </summary>
    public bool Ragdolled 
    {
        get 
        {
            return state != RagdollState.animated;
        }
        set 
        {
            if (value == true) 
            {
                EnableRagdoll();
                state = RagdollState.ragdolled;
            } 
            else 
            {
	            if (state == RagdollState.ragdolled)
	            {
	                // Without all four bones the pose cannot be matched, so the enemy is killed
	                // instead of getting up.
	                if (head && hips && leftFoot && rightFoot && transform)
	                {
	                    foreach (BodyPart bodyPart in bodyParts)
	                    {
	                        if (bodyPart.transform)
	                        {
	                            // Snapshot is taken before DisableRagdoll destroys the limb
	                            // rigidbodies and the Animator resumes posing the bones.
	                            bodyPart.storedRotation = bodyPart.transform.rotation;
	                            bodyPart.storedPosition = bodyPart.transform.position;
	                        }
	                    }
	
	                    if (leftFoot && rightFoot) ragdolledFeetPosition = 0.5f * (leftFoot.position + rightFoot.position);
	                    ragdolledHeadPosition = head.position;
	                    ragdolledHipPosition = hips.position;
	                    // The root moves to the hips' height while keeping its x and z; LateUpdate
	                    // then corrects x, z and the ground height.
	                    Vector3 position = transform.position;
	                    position.y = ragdolledHipPosition.y;
	                    transform.position = position;
	                    DisableRagdoll();
	                    // Time reference for both the hold window and the fade window in
	                    // LateUpdate.
	                    ragdollingEndTime = Time.time;
	                    blendToAnimRoutine = StartCoroutine(BlendToAnim());
	                }
	                else if (thisEnemy)
	                {
	                    thisEnemy.Kill();
	                }
	            }
            }
        }
    }

    IEnumerator BlendToAnim() 
    {
        state = RagdollState.blendToAnim;
        // Flattening forward removes any tilt picked up while ragdolled, keeping only the heading
        // so the root stands upright.
        Vector3 newForward = transform.forward;
        newForward.y = 0.0f;
        newForward.Normalize();
        transform.rotation = Quaternion.LookRotation(newForward, JALVIRIOMath.Vector3Up);

        if (thisAnimator) 
        {
            // The sign of the hips bone's up vector on the y axis chooses the get-up clip. Play
            // starts that state at once, alongside the trigger.
            if (thisAnimator.GetBoneTransform(HumanBodyBones.Hips).up.y < 0.0f)
            {
                thisAnimator.SetTrigger("GetUpFromBack");
                thisAnimator.Play("GetUpFromBack");
            } else {
                thisAnimator.SetTrigger("GetUpFromBelly");
                thisAnimator.Play("GetUpFromBelly");
            }
            // Resumes at the end of the frame. AlwaysAnimate keeps the clip running even off
            // screen, and Update(0) evaluates the pose without advancing time.
            yield return new WaitForEndOfFrame();

            if (thisAnimator) 
            {
                thisAnimator.enabled = true;
                thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                thisAnimator.Update(0.0f);
            }
        } 
        else 
        {
            // With no Animator the state stays blendToAnim, so LateUpdate still runs its blend.
            yield break;
        }
    }

    /// <summary>
    /// Same effect as setting Ragdolled to true.
    /// </summary>
    public void ForceRagdoll() {
        EnableRagdoll();
        state = RagdollState.ragdolled;
    }

    /// <summary>
    /// Static, so it is shared by every Ragdoll. Only the first instance to run Awake records
    /// settings into PhysicsStorage, and every later instance rebuilds its limbs from those same
    /// entries by index.
    /// </summary>
    private static bool HasStoredPhysics = false;

    private Rigidbody thisRigidbody;

    private bool isEnabled = false;
    public bool IsEnabled { get { return isEnabled; } }
    /// <summary>
    /// Bone lookups call thisAnimator without a null check, so an Animator must be present on this
    /// object.
    /// </summary>
    void Awake() {
        thisRigidbody = GetComponent<Rigidbody>();
        thisAnimator = GetComponent<Animator>();
        thisEnemy = GetComponent<Enemy>();

        leftFoot = thisAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);
        rightFoot = thisAnimator.GetBoneTransform(HumanBodyBones.RightFoot);
        head = thisAnimator.GetBoneTransform(HumanBodyBones.Head);
        hips = thisAnimator.GetBoneTransform(HumanBodyBones.Hips);

        physicsJerkFixes = GetComponentsInChildren<PhysicsJerkFix>();

        int ragdollRigidBodyCount = ragdollRigidbodies.Length;

        for (int i = 0; i < ragdollRigidBodyCount; ++i)
        {
            ragdollRigidbodies[i].mass *= massMultiplier;

            if (ragdollRigidbodies[i] != thisRigidbody) {
                ragdollRigidbodies[i].interpolation = interpolateation;
            }
        }

        ragdollRigidbodiesGOs = new GameObject[ragdollRigidBodyCount];

        for (int i = 0; i < ragdollRigidBodyCount; ++i) 
        {
            var thisRigidBody = ragdollRigidbodies[i];
            var bodyPart = new BodyPart();
            bodyPart.transform = thisRigidBody.transform;
            bodyParts.Add(bodyPart);

            ragdollRigidbodiesGOs[i] = thisRigidBody.gameObject;
            // Settings are recorded in array order, skipping this object's own Rigidbody. A body
            // without a CharacterJoint still gets an empty joint entry, which keeps joint and
            // rigidbody entries paired.
            if (!HasStoredPhysics && thisRigidBody != this.thisRigidbody) {
                var joint = thisRigidBody.GetComponent<CharacterJoint>();
                if (joint) {
                    PhysicsStorage.CopyCharacterJointSettings(joint);
                } else {
                    PhysicsStorage.AddEmptyCharacterJointSettings();
                }
                PhysicsStorage.CopyRigidbodySettings(thisRigidBody);
            }

            //disable RigidBody On Start and recreate it when needed
            if (!isEnabled && !enabledAtStart && thisRigidBody != thisRigidbody) {
                // The root Rigidbody is never removed here, so it remains the body that
                // DisableRagdoll later makes kinematic.
                Destroy(thisRigidBody.GetComponent<CharacterJoint>());
                Destroy(thisRigidBody);
            }
        }

        HasStoredPhysics = true;

        int physicsJerkFixLength = physicsJerkFixes.Length;
        for (int i = 0; i < physicsJerkFixLength; ++i) {
            physicsJerkFixes[i].enabled = false;
        }

        // isEnabled is still false at this point, so DisableRagdoll returns immediately and the
        // scene setup is left as is.
        if (enabledAtStart) EnableRagdoll();
        else DisableRagdoll();
    }

    /// <summary>
    /// Runs after the Animator has posed the bones each frame, so during blendToAnim it can
    /// overwrite that pose with the stored ragdoll pose.
    /// </summary>
    void LateUpdate() 
    {
        if (state == RagdollState.blendToAnim) 
        {
            if (Time.time <= ragdollingEndTime + mecanimToGetUpTransitionTime) 
            {
                // Offset from the animated hips to where the ragdoll hips lay; adding it to the
                // root puts the animated hips over the ragdoll hips. For example, ragdoll hips at
                // (3, 0.2, 5) and animated hips at (2, 0.9, 5) shift the root by (1, -0.7, 0).
                Vector3 animatedToRagdolled = ragdolledHipPosition - hips.position;
                Vector3 newRootPosition = transform.position + animatedToRagdolled;

                Ray ray = new Ray(newRootPosition, Vector3.down);
                // Among hits outside this hierarchy, the surface whose y is closest to the
                // candidate root height wins, but only within 1 unit. If no hit qualifies, the
                // height stays as computed.
                RaycastHit[] hits = Physics.RaycastAll(ray);
                float distance = newRootPosition.y;
                float minDistance = 1.0f;

                foreach (RaycastHit hit in hits) {
                    if (!hit.transform.IsChildOf(transform)) {
                        float newDistance = Mathf.Abs(hit.point.y - distance);
                        if (minDistance > newDistance) {
                            newRootPosition.y = hit.point.y;
                            minDistance = newDistance;
                        }
                    }
                }

                transform.position = newRootPosition;
                thisEnemy.Teleport(newRootPosition);
                
                // Horizontal feet-to-head directions in the ragdoll and in the animation; rotating
                // the root by their difference turns the lying animated body to face the way the
                // ragdoll lay.
                Vector3 ragdolledDirection = ragdolledHeadPosition - ragdolledFeetPosition;
                ragdolledDirection.y = 0.0f;
                
                Vector3 meanFeetPosition = 0.5f * (leftFoot.position + rightFoot.position);
                Vector3 animatedDirection = head.position - meanFeetPosition;
                animatedDirection.y = 0.0f;

                transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
            }

            // At 0.2 s after ragdollingEndTime this gives 1 - (-0.3 / 0.75) = 1.4, clamped to 1,
            // so the stored pose is shown fully. At 0.875 s it gives 0.5, and at 1.25 s it reaches
            // 0.
            float ragdollBlendAmount = 1.0f - (Time.time - ragdollingEndTime - mecanimToGetUpTransitionTime) / ragdollToMecanimBlendTime;
            ragdollBlendAmount = Mathf.Clamp01(ragdollBlendAmount);

            // Only the hips are moved; every other bone takes rotation only and follows the
            // hierarchy. The root is skipped because it was placed above.
            foreach (BodyPart b in bodyParts) {
                if (b.transform != transform && b.transform != null) {
                    if (b.transform == hips) {
                        b.transform.position = Vector3.Lerp(b.transform.position, 
                            b.storedPosition, 
                            ragdollBlendAmount);
                    }
                    b.transform.rotation = Quaternion.Slerp(b.transform.rotation, 
                        b.storedRotation, 
                        ragdollBlendAmount);
                }
            }

            // At zero the animation has full control. TransitioningToAnimation then waits
            // mecanimToGetUpTransitionTime more before declaring the enemy animated.
            if (ragdollBlendAmount <= 0.0f) {
                ragdollBlendAmount = 0.0f;
                state = RagdollState.animatingGetUp;
                StartCoroutine(TransitioningToAnimation(mecanimToGetUpTransitionTime));
            }
        }
    }
    /// <summary>
    /// The state is checked after the wait, so a re-ragdoll during the delay keeps its ragdoll
    /// state and layers.
    /// </summary>
    private IEnumerator TransitioningToAnimation(float time) {
        yield return new WaitForSeconds(time);
        if (state == RagdollState.animatingGetUp) {
            state = RagdollState.animated;

            if (thisAnimator) 
            {
                thisAnimator.cullingMode = Enemy.EnemyFullCullMode;
                thisAnimator.Update(0.0f);
            }

            SetColliderLayersToNormal();
        }
    }

    [ContextMenu("Enable Ragdoll")]
    private void EnableRagdoll() 
    {
        // Guarded so repeated calls don't add duplicate impacters or start extra layer coroutines.
        if (isEnabled) return;
        isEnabled = true;

        // Stops a pending get-up coroutine; callers then set the state to ragdolled, which ends
        // the LateUpdate blend.
        if (blendToAnimRoutine != null) StopCoroutine(blendToAnimRoutine);

        if (thisAnimator) 
        {
            thisAnimator.enabled = false;
            thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate; 
        }

        int enableCollidersOnRagdollLength = enableCollidersOnRagdoll.Length;
        for (int i = 0; i < enableCollidersOnRagdollLength; ++i) {
            if (enableCollidersOnRagdoll[i]) {
                enableCollidersOnRagdoll[i].enabled = true;
            }
        }

        int ragdollRigidbodiesGOsLength = ragdollRigidbodiesGOs.Length;
        // Stops one short of the last entry, so that entry is never recreated or given an impacter
        // here. Null entries are limbs that have been severed.
        for (int i = 0; i < ragdollRigidbodiesGOsLength - 1; ++i) {
            if (ragdollRigidbodiesGOs[i] != null) {
                //recreate rigidbody
                Rigidbody rb = ragdollRigidbodiesGOs[i].GetComponent<Rigidbody>();
                if (rb == null) {
                    // Rebuilt from the settings Awake stored for index i, with continuous
                    // collision added.
                    rb = PhysicsStorage.AddStoredRigidbody(i, ragdollRigidbodiesGOs[i]);

                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                }
                ragdollRigidbodies[i] = rb;

                // An impacter is added on every enable, and DisableRagdoll destroys it again.
                EnemyKnockedDownImpacter kdi = ragdollRigidbodiesGOs[i].AddComponent<EnemyKnockedDownImpacter>();
                kdi.enemy = thisEnemy;
            }
        }

        int ragdollRigidBodyCount = ragdollRigidbodies.Length;
        for (int i = 0; i < ragdollRigidBodyCount; ++i) {
            Rigidbody thisRigidBody = ragdollRigidbodies[i];

            if (thisRigidBody == null) continue;

            // A joint whose connectedBody is still null is removed rather than left connected to
            // the world.
            if (thisRigidBody != thisRigidbody && !thisRigidBody.gameObject.GetComponent<CharacterJoint>()) {
                CharacterJoint joint = PhysicsStorage.AddStoredCharacterJoint(i, thisRigidBody.gameObject);
                if (joint) {
                    joint.enablePreprocessing = false;

                    if (joint.connectedBody == null) {
                        Destroy(joint);
                    }
                }
            }
            thisRigidBody.isKinematic = false;

            if (thisRigidBody != thisRigidbody) {
                // This starts one layer coroutine per non-root body, and each of them walks the
                // whole array.
                StartCoroutine(SetColliderLayersToRagdoll());
                ragdollRigidbodies[i].interpolation = RigidbodyInterpolation.Interpolate;
            }
            thisRigidBody.constraints = RigidbodyConstraints.None;

            // Voxel pieces get their own physics and are unparented so they move freely;
            // DisableRagdoll puts them back under ragdollParent.
            VoxelObject vo = thisRigidBody.GetComponent<VoxelObject>();
            if (vo) {
                vo.AddPhysics();
                vo.transform.parent = null;
            }

            ragdollRigidbodies[i].WakeUp();
        }
    }

    [ContextMenu("Disable Ragdoll")]
    private void DisableRagdoll() 
    {
        if (!isEnabled) return;
        isEnabled = false;

        int enableCollidersOnRagdollLength = enableCollidersOnRagdoll.Length;
        for (int i = 0; i < enableCollidersOnRagdollLength; ++i) {
            if (enableCollidersOnRagdoll[i]) {
                enableCollidersOnRagdoll[i].enabled = false;
            }
        }

        int ragdollRigidbodiesLength = ragdollRigidbodies.Length;
        for (int i = 0; i < ragdollRigidbodiesLength; ++i) {
            Rigidbody thisRigidBody = ragdollRigidbodies[i];

            if (thisRigidBody == null) continue;

            // Limb rigidbodies, joints and impacters are destroyed rather than made kinematic, and
            // EnableRagdoll rebuilds them from storage. The root Rigidbody only turns kinematic.
            if (thisRigidBody != thisRigidbody) {
                VoxelObject vo = thisRigidBody.GetComponent<VoxelObject>();
                if (vo) {
                    vo.transform.parent = vo.ragdollParent;
                    vo.transform.localPosition = vo.ragdollParentLocalPos;
                }

                Destroy(thisRigidBody.GetComponent<EnemyKnockedDownImpacter>());
                Destroy(thisRigidBody.GetComponent<CharacterJoint>());
                Destroy(thisRigidBody);
            } else {
                thisRigidBody.isKinematic = true;
            }
        }

        if (thisAnimator) 
        {
            // Restores the enemy's normal culling mode, undoing the AlwaysAnimate setting.
            thisAnimator.cullingMode = Enemy.EnemyFullCullMode;
            thisAnimator.enabled = true;
        }
    }

    public void DisconnectAllChildren() 
    {
    }

    /// <summary>
    /// Layers change only when changeLayers is set, but the wait always runs. After it, the
    /// after-time layer is applied only if the state is still ragdolled.
    /// </summary>
    private IEnumerator SetColliderLayersToRagdoll()
    {
        int colliderLayersWhenRagdollI = LayerMask.NameToLayer(colliderLayersWhenRagdoll);
        int colliderLayersWhenRagdollAfterTimeI = LayerMask.NameToLayer(colliderLayersWhenRagdollAfterTime);

        if (changeLayers) {
            int ragdollRigidBodyCount = ragdollRigidbodies.Length;
            for (int i = 0; i < ragdollRigidBodyCount; ++i) 
            {
                Rigidbody thisRigidBody = ragdollRigidbodies[i];
                if (thisRigidBody == null) continue;
                if (thisRigidBody != thisRigidbody) 
                {
                    VoxelObject vo = thisRigidBody.GetComponent<VoxelObject>();

                    thisRigidBody.gameObject.layer = colliderLayersWhenRagdollI;

                    if (vo && vo.extraObjectInstances != null) {
                        int extraObjectsCount = vo.extraObjectInstances.Count;
                        for (int j = 0; j < extraObjectsCount; ++j) {
                            if (vo.extraObjectInstances[j]) {
                                    VoxelObject eoVO = vo.extraObjectInstances[j].GetComponent<VoxelObject>();
                                    if (eoVO) {
                                        eoVO.gameObject.layer = colliderLayersWhenRagdollI;
                                    }
                            }
                        }
                    }
                }
            }
        }

        // Counts down using frame time, so the wait lasts about two seconds of scaled game time.
        float tempTime = 2.0f;
        while(tempTime > 0.0f) {
            yield return null;
            tempTime -= Time.deltaTime;
        }

        if (state == RagdollState.ragdolled) 
        {
            int ragdollRigidbodiesLength = ragdollRigidbodies.Length;
            for (int i1 = 0; i1 < ragdollRigidbodiesLength; ++i1) 
            {
                Rigidbody thisRigidBody = ragdollRigidbodies[i1];
                if (thisRigidBody == null) continue;
                if (thisRigidBody != thisRigidbody && changeLayers) {
                    thisRigidBody.gameObject.layer = colliderLayersWhenRagdollAfterTimeI;

                    VoxelObject vo = thisRigidBody.GetComponent<VoxelObject>();
                    if (vo && vo.extraObjectInstances != null) {
                        int extraObjectsCount = vo.extraObjectInstances.Count;
                        for (int j = 0; j < extraObjectsCount; ++j) {
                            if (vo.extraObjectInstances[j]) {
                                    VoxelObject eoVO = vo.extraObjectInstances[j].GetComponent<VoxelObject>();
                                    if (eoVO) {
                                        eoVO.gameObject.layer = colliderLayersWhenRagdollAfterTimeI;
                                    }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks ragdollRigidbodiesGOs instead of the rigidbody array, because limb rigidbodies are
    /// destroyed while animated. Severed entries are null, and the last entry is left out.
    /// </summary>
    private void SetColliderLayersToNormal()
    {
        if (changeLayers) {
            int colliderLayersWhenNormalI = LayerMask.NameToLayer(colliderLayersWhenNormal);
            
            int ragdollRigidbodiesGOsLength = ragdollRigidbodiesGOs.Length;
            for (int i = 0; i < ragdollRigidbodiesGOsLength - 1; ++i) {
                if (ragdollRigidbodiesGOs[i] != null) {
                    ragdollRigidbodiesGOs[i].layer = colliderLayersWhenNormalI;

                    VoxelObject vo = ragdollRigidbodiesGOs[i].GetComponent<VoxelObject>();
                    if (vo && vo.extraObjectInstances != null) {
                        int extraObjectsCount = vo.extraObjectInstances.Count;
                        for (int j = 0; j < extraObjectsCount; ++j) {
                            if (vo.extraObjectInstances[j]) {
                                VoxelObject eoVO = vo.extraObjectInstances[j].GetComponent<VoxelObject>();
                                if (eoVO) {
                                    eoVO.gameObject.layer = colliderLayersWhenNormalI;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs every enabled collider in ignoreCollisionWithColliders with every enabled collider on
    /// a live ragdoll body, so n of one and m of the other give up to n×m ignored pairs.
    /// </summary>
    private void IgnoreCollision() {
        int ignoreCollisionWithCollidersLength = ignoreCollisionWithColliders.Length;
        for (int i = 0; i < ignoreCollisionWithCollidersLength; ++i) {
            int ragdollRigidbodyCount = ragdollRigidbodies.Length;
            for (int j = 0; j < ragdollRigidbodyCount; ++j) {
                if (ragdollRigidbodies[j] == null) continue;

                Collider x = ragdollRigidbodies[j].GetComponent<Collider>();
                if (!x.enabled) continue;

                if (!ignoreCollisionWithColliders[i].enabled) continue;
                Physics.IgnoreCollision(ignoreCollisionWithColliders[i], x, true);
            }
        }
    }

    /// <summary>
    /// The call is dropped when the ragdoll is not enabled.
    /// </summary>
    public void ApplyForceToRagdoll(Vector3 force, Vector3 forceAtPosition, float atPositionWeight) {
        if (!IsEnabled) return;
        StartCoroutine(ApplyForceOverFrames(force, forceAtPosition, atPositionWeight));
    }

    /// <summary>
    /// The push starts two frames after the call and lasts NumForceFrames frames. atPositionWeight
    /// splits it: with force 100 and weight 0.25, each body gets 75 at its centre of mass and 25 at
    /// forceAtPosition in each of those frames.
    /// </summary>
    IEnumerator ApplyForceOverFrames(Vector3 force, Vector3 forceAtPosition, float atPositionWeight) {
        yield return null;
        yield return null;
        for (int i = 0; i < NumForceFrames; ++i) {
            for (int j = 0; j < ragdollRigidbodies.Length; ++j) {
                if (ragdollRigidbodies[j] == null) continue;
                if (atPositionWeight < 1.0f) ragdollRigidbodies[j].AddForce(force * (1.0f - atPositionWeight));
                if (atPositionWeight > 0.0f) ragdollRigidbodies[j].AddForceAtPosition(force * atPositionWeight, forceAtPosition);
            }
            yield return null;
        }

        yield break;
    }

    /// <summary>
    /// Detaches point and every ragdoll limb below it, then returns the Rigidbody of a free clone
    /// of point, or null if point was already severed.
    /// </summary>
    public Rigidbody SeverRagdollFromPoint(Transform point) {
        if (partsSevered.Contains(point)) {
            return null;
        }

        // The result includes point itself, so the cut limb and every limb below it are handled
        // together.
        var allChildren = point.GetComponentsInChildren<Transform>();
        int allChildrenLength = allChildren.Length;
        int ragdollRigidbodiesGOsLength = ragdollRigidbodiesGOs.Length;
        var combineChild = new bool[ragdollRigidbodiesGOsLength];

        for (int i = 0; i < allChildrenLength; ++i) {
            // On a non-host client, weapons under the limb are detached in place rather than
            // cloned with it.
            if (NetworkManager.IsMultiplayerAndNotHost && allChildren[i].GetComponent<WeaponBase>()) {
                allChildren[i].SetParent(null, true);
                continue;
            }
            for (int j = 0; j < ragdollRigidbodiesGOsLength; ++j) {
                if (ragdollRigidbodiesGOs[j] && ragdollRigidbodiesGOs[j].transform == allChildren[i]) {
                    combineChild[j] = true;

                    partsSevered.Add(allChildren[i].transform);

                    Rigidbody rigidbody = ragdollRigidbodiesGOs[j].GetComponent<Rigidbody>();
                    if (rigidbody == null) {
                        rigidbody = PhysicsStorage.AddStoredRigidbody(j, ragdollRigidbodiesGOs[j]);
                    }
                    ragdollRigidbodies[j] = rigidbody;

                    rigidbody.isKinematic = false;
                    rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    rigidbody.constraints = RigidbodyConstraints.None;
                    
                    if (changeLayers) {
                        rigidbody.gameObject.layer = LayerMask.NameToLayer(colliderLayersWhenRagdoll);
                        VoxelObject vo = rigidbody.GetComponent<VoxelObject>();
                        if (vo) {
                            vo.commonVoxelType = -1;
                            if (vo && (vo.extraObjectInstances != null)) {
                                int extraObjectsCount = vo.extraObjectInstances.Count;
                                for (int k = 0; k < extraObjectsCount; ++k) {
                                    if (vo.extraObjectInstances[k]) {
                                        VoxelObject eoVO = vo.extraObjectInstances[k].GetComponent<VoxelObject>();
                                        if (eoVO) {
                                            eoVO.commonVoxelType = -1;
                                            eoVO.gameObject.layer = LayerMask.NameToLayer(colliderLayersWhenRagdoll);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (rigidbody != thisRigidbody) {
                        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                    }

                    // Nulling the GameObject entry keeps EnableRagdoll, SetColliderLayersToNormal
                    // and later severs away from this limb.
                    ragdollRigidbodiesGOs[j] = null;
                    break;
                }
            }
        }

        // Second pass, once every limb below the cut has a rigidbody. Joints are restored except
        // on point itself, so point hangs free while the limbs below it stay jointed.
        for (int i = 0; i < ragdollRigidbodiesGOsLength; ++i) {
            if (combineChild[i]) {
                Rigidbody rigidbody = ragdollRigidbodies[i];
                if (rigidbody != thisRigidbody && point != ragdollRigidbodies[i].transform &&
                    !rigidbody.gameObject.GetComponent<CharacterJoint>()) {
                    CharacterJoint joint = PhysicsStorage.AddStoredCharacterJoint(i, rigidbody.gameObject);
                    joint.enablePreprocessing = false;
                }

                VoxelObject vo = rigidbody.GetComponent<VoxelObject>();
                if (vo) {
                    vo.commonVoxelType = -1;

                    if (vo.bodyPart) {
                        vo.bodyPart.Severing();
                        vo.bodyPart.enemyAnimator = null;
                    }

                    vo.AddPhysics();
                }

                rigidbody.WakeUp();

                // Clearing the entry stops this ragdoll from toggling or pushing the severed
                // rigidbody.
                ragdollRigidbodies[i] = null;
            }
        }

        // Pose is saved before unparenting and is reapplied to the clone.
        Vector3 pointPos = point.position;
        Quaternion pointRot = point.rotation;
        point.parent = null;

        VoxelObject voParent = point.GetComponent<VoxelObject>();
        if (voParent) {
            voParent.commonVoxelType = -1;
            if (voParent.bodyPart) {
                voParent.bodyPart.Severing();
            }
        }

        // The static flags are set only around the clone, so VoxelObject code running during
        // Instantiate sees them; they are cleared right after.
        VoxelObject.InEnemyCreator = true;
        VoxelObject.CreatingFromRagdoll = true;
        GameObject ragdollPoint = RecreateBodyParts(point.gameObject);
        VoxelObject.CreatingFromRagdoll = false;
        VoxelObject.InEnemyCreator = false;

        ragdollPoint.transform.position = pointPos;
        ragdollPoint.transform.rotation = pointRot;

        // The original is destroyed one frame later, and the returned clone carries on as the
        // severed limb.
        StartCoroutine(RecreateSeveredElements(point.gameObject, pointPos, pointRot));

        // Null if the clone's top object has no Rigidbody.
        Rigidbody retval = ragdollPoint.GetComponent<Rigidbody>();
        return retval;
    }

    IEnumerator RecreateSeveredElements(GameObject point, Vector3 pos, Quaternion rot) {
        yield return null;

        if (point) {
            Destroy(point);
        }
    }

    /// <summary>
    /// Clones topLevelOb and turns its parts into free, dynamic physics bodies on the ragdoll
    /// layer, registering or stripping network objects depending on the session type.
    /// </summary>
    public GameObject RecreateBodyParts(GameObject topLevelOb)
    {
        GameObject copyPoint = topLevelOb;
        VoxelObject.DontAddToNetObjectManager = true;
		VoxelObject.CopyFromExistingMesh = true;
        GameObject retval = Instantiate(copyPoint);
		VoxelObject.CopyFromExistingMesh = false;
        VoxelObject.DontAddToNetObjectManager = false;

        // Single player needs nothing extra. The host registers each cloned TNObject with
        // NetObjectManager, and a non-host client removes them so the copy stays local.
        if (NetworkManager.IsSinglePlayer) {
        } else if (NetworkManager.IsMultiplayerAndHost) {
            TNObject[] tnObs = retval.GetComponentsInChildren<TNObject>();

            int tnObsLength = tnObs.Length;
            for (int i = 0; i < tnObsLength; ++i) {
                NetObjectManager.NewObject(ref tnObs[i], true);
            }
        } else if (NetworkManager.IsMultiplayerAndNotHost) {
            TNObject[] tnObs = retval.GetComponentsInChildren<TNObject>();
            int tnObsLength = tnObs.Length;
            for (int i = 0; i < tnObsLength; ++i) {
                Destroy(tnObs[i]);
            }
        }

        // Both lists are gathered before unparenting, because a jointed child no longer belongs to
        // retval afterwards.
        Joint[] childJoints = retval.GetComponentsInChildren<Joint>();
        Rigidbody[] childRigidbodies = retval.GetComponentsInChildren<Rigidbody>();

        int childJointsLength = childJoints.Length;
        // Every jointed piece becomes a root object, while its joint keeps its connected body.
        for (int i = 0; i < childJointsLength; ++i) {
            childJoints[i].transform.parent = null;
        }

        Rigidbody parentRigidbody = retval.GetComponent<Rigidbody>();
        if (parentRigidbody) {
            parentRigidbody.isKinematic = false;
            parentRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            parentRigidbody.constraints = RigidbodyConstraints.None;
        }

        int ragdolledLayer = LayerMask.NameToLayer(colliderLayersWhenRagdoll);

        retval.layer = ragdolledLayer;

        int childRigidbodiesLength = childRigidbodies.Length;
        for (int i = 0; i < childRigidbodiesLength; ++i) {
            Rigidbody childRigidbody = childRigidbodies[i];
            // Only child bodies with a CharacterJoint are made dynamic, and the layer goes only to
            // those with a VoxelObject; retval itself always gets the layer.
            if (childRigidbody != parentRigidbody && childRigidbody.GetComponent<CharacterJoint>()) {
                childRigidbody.isKinematic = false;
                childRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                childRigidbody.constraints = RigidbodyConstraints.None;

                if (childRigidbody.GetComponent<VoxelObject>() != null) {
                    childRigidbody.gameObject.layer = ragdolledLayer;
                }
            }
        }

        return retval;
    }

    /// <summary>
    /// Freezes the given bodies after timeUntilStatic seconds, but only if the ragdoll is still
    /// enabled then. Colliders are disabled only with noCollisionWhenStatic, while the static layer
    /// is always applied.
    /// </summary>
    IEnumerator SetStatic(Rigidbody[] rigidbodies) {
        yield return new WaitForSeconds(timeUntilStatic);

        if (IsEnabled) {
            int numRBodies = rigidbodies.Length;
            int staticLayer = LayerMask.NameToLayer(colliderLayersWhenStatic);
            for (int i = 0; i < numRBodies; ++i) {
                if (rigidbodies[i] == null) continue;
                rigidbodies[i].isKinematic = true;
                Collider collider = rigidbodies[i].GetComponent<Collider>();
                if (collider) {
                    if (noCollisionWhenStatic) collider.enabled = false;
                    collider.gameObject.layer = staticLayer;
                }
            }
        }
    }

    public enum RagdollState 
    {
        animated,
        ragdolled,
        blendToAnim,
        animatingGetUp
    }
}

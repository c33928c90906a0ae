/*
 * Fakes liquid in a container with a generated eight-vertex box mesh whose four top corners rise
 * or fall each frame with the object's tilt. When a top corner passes spillHeight, or the object
 * tips until its up vector is nearly horizontal, the liquid particles emit and height drains;
 * below minHeight the mesh is destroyed, the particles are set to stop and the component removes
 * itself. The Start coroutine restarts a one-second timer that snapshots the tilt used for
 * sloshing and a distance cull flag, and LateUpdate applies the result.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class LiquidCube : MonoBehaviour {   
	private Vector3[] vertices;
	public float minStartHeight = 0.1f;
	public float maxStartHeight = 0.19f;
	public float halfWidth = 0.05f;
	public float height = 0.2f;
	public float halfDepth = 0.05f;
	public float spillHeight = 0.2f;
	public float spillSpeed = 0.2f;
	public float minHeight = 0.02f;
	public ParticleSystem liquidParticles;
	public float tiltAmount = 0.15f;
	public ParticleSystem stopParticlesWhenEmpty;
	private float lerpT = 0;
	private float rightY;
	private float forwardY;
	private float pRightY;
	private float pForwardY;
	private bool resetLerp = false;
	const float CullEffectAtDistance = 15;
	/// <summary>
	/// 225 is 15 squared, so squared distances can be compared without a square root.
	/// </summary>
	const float CullEffectAtDistanceSqr = 225;
	private bool cull;
	const float BigChangeThreshold = 0.05f;
	const float PingPongLength = 0.2f;
	/// <summary>
	/// Reciprocal of PingPongLength, scaling PingPong's 0..0.2 output to 0..1.
	/// </summary>
	const float PingPongLengthRecip = 5f;
	private Transform mainCameraTransform;
	private bool emitting = false;
	private Mesh thisMesh;
	private MeshFilter thisMeshFilter;

	void OnEnable()
	{
		thisMeshFilter = GetComponent<MeshFilter>();
		// Each enable starts at a random fill between the two start heights.
		height = Mathf.Lerp(minStartHeight,maxStartHeight,Random.value);
		Init ();
		CreateMesh();
	}

	void OnDisable()
	{
		if(thisMesh)
			DestroyImmediate(thisMesh);
	}

	void Init()
	{
		// Indices 0 to 3 are bottom corners at y 0 and 4 to 7 top corners at height; x is plus or
		// minus halfWidth and z plus or minus halfDepth.
		vertices = new Vector3[8];
		vertices[0] = new Vector3 (-this.halfWidth, 0, -this.halfDepth);
		vertices[1] = new Vector3 (this.halfWidth, 0, -this.halfDepth);
		vertices[2] = new Vector3 (-this.halfWidth, 0, this.halfDepth);
		vertices[3] = new Vector3 (this.halfWidth, 0, this.halfDepth);
		vertices[4] = new Vector3 (-this.halfWidth, this.height, -this.halfDepth);
		vertices[5] = new Vector3 (this.halfWidth, this.height, -this.halfDepth);
		vertices[6] = new Vector3 (-this.halfWidth, this.height, this.halfDepth);
		vertices[7] = new Vector3 (this.halfWidth, this.height, this.halfDepth);
	}
	
	 System.Collections.IEnumerator Start () {
		emitting = false;
		var em = liquidParticles.emission;
		em.enabled = false;
		yield return null;
		mainCameraTransform = EntityManager.MainPlayerTransform;
		while(true){
			lerpT += Time.deltaTime;
			if(lerpT >= 1 || resetLerp){
				resetLerp = false;
				lerpT = 0;
				pRightY = transform.right.y * 0.5f * -tiltAmount;
				pForwardY = transform.forward.y * 0.5f * -tiltAmount;
				// Culled containers skip sloshing and mesh uploads but still spill and drain.
				cull = (Vector3.SqrMagnitude(mainCameraTransform.position - transform.position) > CullEffectAtDistanceSqr);
			}
			yield return null;
		}
	}
	
	void CreateMesh () {
		thisMesh = new Mesh();
		// 36 indices make 12 triangles, two for each of the six faces.
		var tris = new int[36];
		tris [0] = 0;
		tris [1] = 1;
		tris [2] = 2;
		tris [3] = 2;
		tris [4] = 1;
		tris [5] = 3;
		tris [6] = 4;
		tris [7] = 6;
		tris [8] = 5;
		tris [9] = 6;
		tris [10] = 7;
		tris [11] = 5;
		tris [12] = 0;
		tris [13] = 2;
		tris [14] = 6;
		tris [15] = 0;
		tris [16] = 6;
		tris [17] = 4;
		tris [18] = 1;
		tris [19] = 7;
		tris [20] = 3;
		tris [21] = 1;
		tris [22] = 5;
		tris [23] = 7;
		tris [24] = 0;
		tris [25] = 4;
		tris [26] = 5;
		tris [27] = 0;
		tris [28] = 5;
		tris [29] = 1;
		tris [30] = 3;
		tris [31] = 7;
		tris [32] = 6;
		tris [33] = 3;
		tris [34] = 6;
		tris [35] = 2;
		thisMesh.vertices = vertices;
		thisMesh.triangles = tris;
		thisMeshFilter.sharedMesh = thisMesh;
	}
	
	void LateUpdate(){
		SetVertices ();
		if(height < this.minHeight)
		{
			if(thisMesh)
				DestroyImmediate(thisMesh);
			// Added to the particle object rather than here, since this component is removed
			// below.
			StopParticleEmission spe = liquidParticles.gameObject.AddComponent<StopParticleEmission>();
			spe.minLifetime = 0.3f;
			spe.maxLifetime = 0.7f;
			if(stopParticlesWhenEmpty){
				var em = stopParticlesWhenEmpty.emission;
				em.enabled = false;
			}
			Destroy(this);
		}
		else if(cull == false)
		{
			ApplyVertices ();
		}

	}
	
	void SetVertices()
	{
		// Example without smoothing: tiltAmount 0.15 and right.y 0.5 give rightY -0.0375, so at
		// height 0.15 the +x top corners sit at 0.1125 and the -x ones at 0.1875, still under
		// spillHeight 0.2.
		rightY = transform.right.y * 0.5f * -tiltAmount;
		forwardY = transform.forward.y * 0.5f * -tiltAmount;
		
		if(cull == false){	
			if(Mathf.Abs(rightY - pRightY) > BigChangeThreshold || Mathf.Abs(forwardY - pForwardY) > BigChangeThreshold){
				resetLerp = false;
			}
			
			// lTT swings from 0 to 1 and back every 0.4 seconds, and the 1 - lerpT weight fades
			// that slosh out; at lerpT 0.5, lTT is 0.5 and the result is 0.25 of the old tilt plus
			// 0.75 of the current one.
			float lTT = Mathf.PingPong(lerpT, PingPongLength) * PingPongLengthRecip;
			rightY = Mathf.Lerp(pRightY, rightY, lTT) * (1 - lerpT) + rightY * lerpT;
			forwardY = Mathf.Lerp(pForwardY, forwardY, lTT) * (1 - lerpT) + forwardY * lerpT;
		}
		
		var lBottomLeft = height + (-rightY) + (-forwardY);
		var lTopLeft = height + rightY + (-forwardY);
		var lBottomRight = height + (-rightY) + forwardY;
		var lTopRight = height + rightY + forwardY;
		
		
		if((lBottomLeft > this.spillHeight
		    || lTopLeft > this.spillHeight
		    || lBottomRight > this.spillHeight
		    || lTopRight > this.spillHeight)){
			if(emitting == false)
			{
				emitting = true;
				var em = liquidParticles.emission;
				em.enabled = true;
			}
			
			// Drains at spillSpeed units per second while any corner is over the lip.
			height -= this.spillSpeed * Time.deltaTime;
		}else if(emitting == true){
			emitting = false;
			var em = liquidParticles.emission;
			em.enabled = false;
		}
		
		// Top corners are kept at or above the bottom face.
		vertices[4].y = lBottomLeft < 0 ? 0 : lBottomLeft;
		vertices[5].y = lTopLeft < 0 ? 0 : lTopLeft;
		vertices[6].y = lBottomRight < 0 ? 0 : lBottomRight;
		vertices[7].y = lTopRight < 0 ? 0 : lTopRight;
		
		if(transform.up.y < BigChangeThreshold){
			// Tipping further drains faster: upside down, up.y is -1 and the rate is spillHeight
			// times 2.05.
			height -= Time.deltaTime * spillHeight * (1 + -(transform.up.y - BigChangeThreshold));
			if(emitting == false){
				emitting = true;
				var em = liquidParticles.emission;
				em.enabled = true;
			}
		}
	}

	void ApplyVertices()
	{
		thisMesh.vertices = vertices;
		thisMeshFilter.sharedMesh = thisMesh;
	}
}

/*
 * A rectangular local avoidance obstacle built from a centre, a size and two axes that can be set
 * freely, not fixed ones. It is non-static and runs in the editor. The obstacle is only added on
 * the single player game or the host. Two context menu commands fill the fields from a
 * NavMeshObstacle on the same object, for either a Z-up or a Y-up layout.
 */
using UnityEngine;
using Pathfinding.RVO.Sampled;

namespace Pathfinding.RVO
{
	/** Obstacle in the local avoidance system.
	 * \ingroup relevant
	 */
	[AddComponentMenu ("Pathfinding/Local Avoidance/Square Obstacle Directional")]
	public class RVOSquareObstacleDirectional : RVOObstacle
	{

		public float height=1f;
		/// <summary>
		/// A Vector2 set from Vector3.one, so it starts as (1, 1). x is the extent along rightAxis
		/// and y along forwardAxis.
		/// </summary>
		public Vector2 size=Vector3.one;
		public Vector3 center=Vector3.one;
		public Vector3 rightAxis=Vector3.right;
		public Vector3 forwardAxis=Vector3.forward;

		protected override bool StaticObstacle{
			get{return false;}}
		
		protected override bool ExecuteInEditor{
			get{return true;}}

		protected override bool LocalCoordinates{
			get {return true;}
		}

		protected override float Height {
			get {return height;}
		}

		protected override bool AreGizmosDirty () {
			return false;
		}
		
		/** Calculates obstacle vertices.
		  * 4 vertices are generated from #size, #center, #rightAxis and #forwardAxis
		  \see CreateObstacles
		  */
		protected override void CreateObstacles ()
		{
			// Negative sizes are flipped to positive so the corner order stays the same.
			size.x=Mathf.Abs(size.x);
			size.y=Mathf.Abs(size.y);
			height=Mathf.Abs(height);

			Vector3 right = rightAxis*size.x*0.5f;
			Vector3 forward = forwardAxis*size.y*0.5f;;

			// The corners are half extents along each axis. With size (2, 4), right (1, 0, 0) and
			// forward (0, 0, 1), they are (1,0,2), (1,0,-2), (-1,0,-2), (-1,0,2) before the centre
			// offset is added.
			var obstacleVertices=new Vector3[]{right+forward, right-forward, -right-forward, -right+forward};
			for (int i=0;i<obstacleVertices.Length;i++){
				obstacleVertices[i]+=new Vector3 (center.x, center.y, center.z);
			}

			if (NetworkManager.IsSinglePlayerOrHost){
				AddObstacle (obstacleVertices, height);
			}
		}

		/** Copies settings from a NavMeshObstacle component Z Up oriented */
		[ContextMenu ("Copy From NavMeshObstacle Z Up")]
		void CopyFromNavObstacleZUp(){
			UnityEngine.NavMeshObstacle nmo=GetComponent<UnityEngine.NavMeshObstacle> ();
			
			if (nmo){
				center = nmo.center;
				height = nmo.size.z;			
				// Moves the centre down to the obstacle's base. For example, centre z 1 with size
				// z 2 gives height 2 and centre z 0.
				center.z -= height * 0.5f;
				
				size.x = nmo.size.x;
				size.y = nmo.size.y;		
				
				rightAxis.x=1;
				rightAxis.y=0;
				rightAxis.z=0;
				
				forwardAxis.x=0;
				forwardAxis.y=1;
				forwardAxis.z=0;
			}			
		}

		/** Copies settings from a NavMeshObstacle component Y Up oriented */
		[ContextMenu ("Copy From NavMeshObstacle Y Up")]
		void CopyFromNavObstacleYUp(){
			UnityEngine.NavMeshObstacle nmo=GetComponent<UnityEngine.NavMeshObstacle> ();
			
			if (nmo){
				center = nmo.center;
				height = nmo.size.y;			
				// The same as the Z-up copy, but height comes from y and the footprint from x and
				// z.
				center.y -= height * 0.5f;
				
				size.x = nmo.size.x;
				size.y = nmo.size.z;		
				
				rightAxis.x=1;
				rightAxis.y=0;
				rightAxis.z=0;
				
				forwardAxis.x=0;
				forwardAxis.y=0;
				forwardAxis.z=1;
			}			
		}
	}
}

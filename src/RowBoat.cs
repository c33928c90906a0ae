/*
 * Floats the boat on the ocean. Each late update samples the wave height under four corner
 * markers, sets the boat to their average height plus yOffset, and tilts it to follow the slope.
 * When selected, the gizmo draws the same samples, the resulting centre and its up line.
 */
using UnityEngine;

public class RowBoat : MonoBehaviour
{
	public Transform frontLeft;
	public Transform frontRight;
	public Transform backLeft;
	public Transform backRight;
	public Transform boat;
	public float yOffset;
	
	void LateUpdate()
	{
		float time = Time.time;
		Vector3 fl,fr,bl,br;
		fl = frontLeft.position;
		fr = frontRight.position;
		bl = backLeft.position;
		br = backRight.position;
		
		fl.y = OceanWaterManager.YOffset(fl.x,fl.z,time);
		fr.y = OceanWaterManager.YOffset(fr.x,fr.z,time);
		bl.y = OceanWaterManager.YOffset(bl.x,bl.z,time);
		br.y = OceanWaterManager.YOffset(br.x,br.z,time);
		
		// Forward runs from the midpoint of the back pair to the midpoint of the front pair, so
		// pitch follows the height difference between bow and stern.
		Vector3 forward = ((fl + (fr-fl)*0.5f) - (bl + (br-bl)*0.5f)).normalized;
		Vector3 up0 = fr-fl;
		Vector3 up1 = br-bl;
		// This averages the two left-to-right vectors. Passing it as LookRotation's up and then
		// rolling 90 degrees about Z puts the boat's local X axis along it, so roll follows the
		// side-to-side height difference.
		Vector3 up = (up0*0.5f + up1*0.5f).normalized;
		float y = (fl.y + fr.y + bl.y + br.y)*0.25f;
		// Only the height changes; the boat keeps this object's X and Z.
		Vector3 position = transform.position;
		position.y= y + yOffset;
		this.boat.transform.position = position;
		this.boat.transform.rotation = Quaternion.LookRotation(forward,up) * Quaternion.Euler(0f,0f,90f);
	}

	void OnDrawGizmosSelected()
	{
		Vector3 fl,fr,bl,br;
		fl = frontLeft.position;
		fr = frontRight.position;
		bl = backLeft.position;
		br = backRight.position;

		// Outside play mode the markers' own heights are used for the centre and up line.
		if (Application.isPlaying)
		{
			float time = Time.time;
			fl.y = OceanWaterManager.YOffset(fl.x,fl.z,time);
			fr.y = OceanWaterManager.YOffset(fr.x,fr.z,time);
			bl.y = OceanWaterManager.YOffset(bl.x,bl.z,time);
			br.y = OceanWaterManager.YOffset(br.x,br.z,time);
			
			Gizmos.color = Color.yellow;
			Gizmos.DrawCube(fl,Vector3.one*0.12f);
			Gizmos.DrawCube(fr,Vector3.one*0.12f);
			Gizmos.DrawCube(bl,Vector3.one*0.12f);
			Gizmos.DrawCube(br,Vector3.one*0.12f);
		}
		
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(frontLeft.position,frontRight.position);
		Gizmos.DrawLine(backLeft.position,backRight.position);
		
		Vector3 up0 = fr-fl;
		Vector3 up1 = br-bl;
		Vector3 up = (up0*0.5f + up1*0.5f).normalized;
		float y = (fl.y + fr.y + bl.y + br.y)*0.25f;
		Vector3 position = transform.position;
		position.y = y + yOffset;
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(position,0.1f);
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(position,position + up);
	}
}

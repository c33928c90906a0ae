/*
 * Queues colored line segments and draws them all with GL in this camera's OnPostRender, then
 * empties the queue, so each segment appears for one rendered frame.
 */
using UnityEngine;

using System.Collections.Generic;

public class DrawLines : MonoBehaviour
{
	public Material lineMaterial;
	private readonly List<LineSegment> lineSegments = new List<LineSegment>();
	
	public Camera DrawCamera { get { return GetComponent<Camera>(); } }
	
	public void DrawLine(Vector3 startPoint, Vector3 endPoint)
	{
		lineSegments.Add(new LineSegment(startPoint, endPoint));
	}
	
	public void DrawLine(Vector3 startPoint, Vector3 endPoint, Color useColour)
	{
		lineSegments.Add(new LineSegment(startPoint, endPoint, useColour));
	}
	
	void OnPostRender()
	{
		int lineSegmentCount = lineSegments.Count;
		if (lineMaterial && lineSegmentCount > 0)
		{
	        GL.PushMatrix();
	        lineMaterial.SetPass(0);
	
	        GL.Begin(GL.LINES);
			for(int c = 0; c < lineSegmentCount; ++c)
			{
				GL.Color(lineSegments[c].useColour);
		        GL.Vertex(lineSegments[c].startPoint);
		        GL.Vertex(lineSegments[c].endPoint);
			}
	        GL.End();
			
			GL.PopMatrix();
			
			// The queue is cleared only after drawing, so segments queued while no material is set
			// wait for a later frame.
			lineSegments.Clear();
        }
	}
}

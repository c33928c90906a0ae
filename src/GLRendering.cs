/*
 * LineSegment holds two endpoints and a color that is white unless one is given. GLRendering is a
 * static entry point that forwards draw calls to the first DrawLines component found in the scene.
 */
using UnityEngine;

public class LineSegment
{
	public Vector3 startPoint = Vector3.zero;
	public Vector3 endPoint = Vector3.forward;
	public Color useColour = Color.white;
	
	public LineSegment()
	{
	}
	
	public LineSegment(Vector3 startPoint, Vector3 endPoint)
	{
		this.startPoint = startPoint;
		this.endPoint = endPoint;
	}
	
	public LineSegment(Vector3 startPoint, Vector3 endPoint, Color useColour)
	{
		this.startPoint = startPoint;
		this.endPoint = endPoint;
		this.useColour = useColour;
	}
}

public static class GLRendering
{
	private static DrawLines ThisDrawLinesComponent = null;
	
	public static DrawLines DrawLinesComponent
	{
		get
		{
			
            // Unity's overloaded truth test treats a destroyed component as missing, so the scene
            // is searched again once the cached one is destroyed.
            if(!ThisDrawLinesComponent)
			{
				ThisDrawLinesComponent = (DrawLines)UnityEngine.Object.FindObjectOfType(typeof(DrawLines));
			}
			
			return ThisDrawLinesComponent;
		}
	}
	
	public static void DrawLine(Vector3 startPoint, Vector3 endPoint)
	{
		DrawLinesComponent.DrawLine(startPoint, endPoint);
	}
	
	public static void DrawLine(Vector3 startPoint, Vector3 endPoint, Color useColour)
	{
		DrawLinesComponent.DrawLine(startPoint, endPoint, useColour);
	}
	
	public static Camera DrawCamera { get { return DrawLinesComponent.DrawCamera; } }
}

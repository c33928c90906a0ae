/*
 * Holds grid, angle, output path and texture size settings and adds a Create Normal Map entry to
 * the component's context menu, whose method body is empty.
 */
using UnityEngine;

public class MirrorBallGenerate : MonoBehaviour {
	public bool staggerLines;
	public int gridSize = 10;
	public float randomAngle = 3;
	public string normalTexOutput = "Assets/_PaintTheTownRed/Content/Art/TempTest/MirrorBallNormal.png";
	public int textureSize = 2048;
	
	[ContextMenu("Create Normal Map")]
	void GenerateNormalMap(){
	}
}

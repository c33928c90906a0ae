// Stand-in for the SimpleTextMesh component (3D label text on world buttons and signs): keeps its text; no glyph mesh is
// built, so FullUpdate has nothing to rebuild.
using UnityEngine;

public class SimpleTextMesh : MonoBehaviour
{
	public string text { get; set; } = string.Empty;

	public void FullUpdate()
	{
	}
}

// Stand-in for the Scion post-processing camera effect (ScionEngine): a plain component that keeps the switches and the
// colour-grading texture the game sets; nothing is drawn.
using UnityEngine;

namespace ScionEngine
{
	public class ScionPostProcess : MonoBehaviour
	{
		public bool bloom = true;
		public bool grain = true;
		public bool vignette = true;
		public bool chromaticAberration = true;
		public Texture2D colorGradingTex1;
	}
}

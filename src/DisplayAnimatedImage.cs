/*
 * Plays downloaded GIF atlases on a screen, with a white-noise overlay between them. OnEnable
 * copies both renderers' materials, or removes the component if noise textures or single-material
 * renderers are missing; OnDestroy frees the copies. Start runs the noise routine, waits until the
 * atlas source has downloaded, then cycles through the level's atlases, stepping the texture
 * offset across each one's 8 by 8 frame grid. The shared whiteNoise flag tells the noise routine
 * whether to show full noise or fade its alpha between low random targets. Every 45 to 90 seconds
 * it switches to a randomly chosen level's atlases.
 */
using UnityEngine;
using System.Collections;

public class DisplayAnimatedImage : MonoBehaviour 
{
	private const int NumImagesX = 8;
	private const int NumImagesY = 8;
	private const int NumImages = NumImagesX * NumImagesY;

	/// <summary>
	/// Size of one frame cell in UV units: 0.125 for an 8 by 8 grid.
	/// </summary>
	private const float TextureScaleXRecip = 1/(float)NumImagesX;
	private const float TextureScaleYRecip = 1/(float)NumImagesY;

	private const string EmissiveMapName = "_EmissionMap";

	private const float WhiteNoiseFadeMin = 0.01f;
	private const float WhiteNoiseFadeMax = 0.15f;

	private Color whiteNoiseColour = new Color(1f,1f,1f,1f);
	private float whiteNoiseTargetAlpha = 1f;

	private const float TimeBetweenGIFsMin = 1f;
	private const float TimeBetweenGIFsMax = 4f;

	/// <summary>
	/// Level names to choose from when findAtlasesForLevel is empty.
	/// </summary>
	private static string[] AvailableLevels = new string[]{
		"BikerBar",
		"Disco",
		"Prison",
		"PirateCove",
		"Sandbox",
	};
	public Texture2D[] atlases;
	private int numAtlases;
	private int atlasIndex;

	public Texture2D[] whiteNoiseTextures;
	public Renderer whiteNoiseRenderer;
	private int numWhiteNoise;

	private static Vector2 AtlasTextureScale = new Vector2(1/(float)NumImagesX,1/(float)NumImagesY);
	
	public float whiteNoiseAlphaSpeed = 1f;
	public float whiteNoiseTime = 0.1f;
	
	private void OnEnable()
	{
		Renderer renderer = GetComponent<Renderer>();
		if (whiteNoiseTextures != null && whiteNoiseTextures.Length > 0
		    && whiteNoiseRenderer && whiteNoiseRenderer.sharedMaterial && whiteNoiseRenderer.sharedMaterials.Length == 1
		    && renderer && renderer.sharedMaterial && renderer.sharedMaterials.Length == 1)
		{
			materialInstance = new Material(renderer.sharedMaterial);
			materialInstance.hideFlags = HideFlags.DontSave;
			materialInstance.mainTextureScale = AtlasTextureScale;
			renderer.sharedMaterial = materialInstance;

			numWhiteNoise = whiteNoiseTextures.Length;
			
			whiteNoiseMaterialInstance = new Material(whiteNoiseRenderer.sharedMaterial);
			whiteNoiseMaterialInstance.hideFlags = HideFlags.DontSave;
			whiteNoiseRenderer.sharedMaterial = whiteNoiseMaterialInstance;
		}
		else
		{
			// OnDestroy then finds no material copies to free.
			Destroy(this);
		}
	}

	private void OnDestroy()
	{
		if (materialInstance)
		{
			DestroyImmediate(materialInstance);
			materialInstance = null;
		}
		if (whiteNoiseMaterialInstance)
		{
			DestroyImmediate(whiteNoiseMaterialInstance);
			whiteNoiseMaterialInstance = null;
		}
	}

	/// <summary>
	/// When this is empty, NewLevelImages picks a random level. The play loop clears it before each
	/// timed switch, so a level set here only holds until the first switch.
	/// </summary>
	public string findAtlasesForLevel = string.Empty;

	private IEnumerator Start()
	{
		// The noise routine starts before the download wait, and whiteNoise starts true, so the
		// screen shows full noise until GIFs are ready.
		StartCoroutine(WhiteNoiseRoutine());

		while(AnimatedGIFAtlases.Instance == null || !AnimatedGIFAtlases.Instance.HasDownloaded)
		{
			yield return null;
		}

		NewLevelImages();

		if (whiteNoiseMaterialInstance != null && materialInstance != null)
		{
			Vector2 textureOffset = new Vector2();
			numAtlases = atlases.Length;
			atlasIndex = Random.Range(0,numAtlases);
			float timeUntilNextGIF = 0f;
			while (enabled)
			{
				if (nextLevelTime <= Time.time)
				{
					findAtlasesForLevel = string.Empty;
					NewLevelImages();
				}
				if (!findingAtlases && numAtlases > 0)
				{
					Texture2D currentAtlas = atlases[atlasIndex];
					if (currentAtlas != null)
					{
						// This is the gap drawn during the previous GIF, and full noise shows
						// while it runs.
						while(timeUntilNextGIF > 0f)
						{
							timeUntilNextGIF -= Time.deltaTime;
							whiteNoise = true;
							yield return null;
						}

						materialInstance.SetTexture(EmissiveMapName,currentAtlas);

						// The duration is the text after the last hyphen in the atlas name. If
						// there is no hyphen, or the text doesn't parse, the atlas is set but not
						// animated, and the loop moves on to the next one.
						string currentAtlasName = currentAtlas.name;
						int lastIndexOfSeperator = currentAtlasName.LastIndexOf('-');
						if (lastIndexOfSeperator > 0)
						{
							string durationString = currentAtlasName.Substring(lastIndexOfSeperator + 1,currentAtlasName.Length - lastIndexOfSeperator - 1);
							float duration = 1f;
							if (float.TryParse(durationString,out duration))
							{
								whiteNoise = false;

								// Seconds per frame is duration/6400. For example, a duration of
								// 3200 gives 0.5 s per frame, so all 64 frames take 32 s.
								float updateRate = TextureScaleXRecip*TextureScaleYRecip*(duration*WhiteNoiseFadeMin);
								float t = updateRate;
								for (int i=0;i<NumImages;i++)
								{
									while(t > 0f)
									{
										t -= Time.deltaTime;
										yield return null;
									}
									
									int x,y;
									x = i % NumImagesX;
									// Frames run left to right, then row by row; for example, i=10
									// is column 2, row 1.
									y = Mathf.FloorToInt(i / (float)NumImagesX);
									
									textureOffset.x = (x*TextureScaleXRecip);
									// Row 0 gets an offset of 1-0-0.125 = 0.875 and row 7 gets 0,
									// so rows are read from the top of the texture.
									textureOffset.y = 1 - (y*TextureScaleYRecip) - TextureScaleYRecip;//Flip the offset around for Y
									materialInstance.mainTextureOffset = textureOffset;
									
									// Adding the leftover, which is zero or negative, keeps the
									// frame rate steady when a wait overshoots.
									t = updateRate + t;
									// This is redrawn on every frame, so only the last draw
									// counts: a gap of 1 to 4 seconds before the next atlas.
									timeUntilNextGIF = Random.Range(TimeBetweenGIFsMin,TimeBetweenGIFsMax);
								}
							}
						}
					}
					else
					{
						whiteNoise = true;
					}

					atlasIndex++;
					if (atlasIndex >= numAtlases)
					{
						atlasIndex = 0;
					}
				}
				else
				{
					whiteNoise = true;
				}
				yield return null;
			}
		}
		else
		{
			Destroy(this);
			yield break;
		}
	}

	private IEnumerator WhiteNoiseRoutine()
	{
		Vector2 offset = new Vector2();

		float whiteNoiseT = 0f;
		whiteNoiseTargetAlpha = Random.Range(WhiteNoiseFadeMin,WhiteNoiseFadeMax);
		while(enabled)
		{
			//Fade in and out white noise periodically
			if (whiteNoise)
			{
				whiteNoiseColour.a = 1f;
				whiteNoiseMaterialInstance.color = whiteNoiseColour;
			}
			else
			{
				//First fade in
				if (whiteNoiseColour.a < whiteNoiseTargetAlpha)
				{
					// While a GIF plays, alpha ramps toward a random target between 0.01 and 0.15.
					// On reaching it a new target is drawn, so alpha keeps wandering among low
					// values.
					whiteNoiseColour.a += Time.deltaTime*whiteNoiseAlphaSpeed;
					if (whiteNoiseColour.a >= whiteNoiseTargetAlpha)
					{
						whiteNoiseColour.a = whiteNoiseTargetAlpha;
						whiteNoiseTargetAlpha = Random.Range(WhiteNoiseFadeMin,WhiteNoiseFadeMax);
					}
				}
				//Then fade out
				else if (whiteNoiseColour.a >= whiteNoiseTargetAlpha)
				{
					whiteNoiseColour.a -= Time.deltaTime*whiteNoiseAlphaSpeed;
					if (whiteNoiseColour.a <= whiteNoiseTargetAlpha)
					{
						whiteNoiseColour.a = whiteNoiseTargetAlpha;
						whiteNoiseTargetAlpha = Random.Range(WhiteNoiseFadeMin,WhiteNoiseFadeMax);
					}
				}
				whiteNoiseMaterialInstance.color = whiteNoiseColour;
			}

			if (whiteNoiseT <= 0f)
			{
				// Every whiteNoiseTime seconds a random noise texture is shown at a random offset,
				// so the static moves even while faint.
				whiteNoiseT = whiteNoiseTime;
				whiteNoiseMaterialInstance.SetTexture(EmissiveMapName,whiteNoiseTextures[Random.Range(0,numWhiteNoise)]);
				offset.x = Random.value; 
				offset.y = Random.value; 
				whiteNoiseMaterialInstance.mainTextureOffset = offset;
			}

			whiteNoiseT -= Time.deltaTime;
			yield return null;
		}
	}

	private bool whiteNoise = true;
	[ContextMenu("New Level Images")]
	public void NewLevelImages()
	{
		// Schedules the next automatic level switch 45 to 90 seconds ahead.
		nextLevelTime = Time.time + Random.Range(45f,90f);
		findingAtlases = true;
		if (findAtlasesForLevel == string.Empty)
		{
			//Find a random level
			findAtlasesForLevel = AvailableLevels[Random.Range(0,AvailableLevels.Length)];
		}
		// An empty list leaves the play loop showing noise.
		atlases = AnimatedGIFAtlases.Instance.GetAtlasesForLevel(5,findAtlasesForLevel);
		numAtlases = atlases.Length;
		atlasIndex = Random.Range(0,numAtlases);
		findingAtlases = false;
	}

	private Material materialInstance;
	private Material whiteNoiseMaterialInstance;

	private bool findingAtlases;

	private float nextLevelTime;
}

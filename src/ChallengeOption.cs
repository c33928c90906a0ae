/*
 * Lays out one wave icon per fight of a challenge and fills in the header and best-time labels.
 * Setup destroys the clones made by its previous call. It then spaces the template and new clones
 * evenly around zero using GetIconXPosition. Icons below the progress stat get filled sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ChallengeOption : MonoBehaviour
{
	private const string HeaderText = "CHALLENGE";
	private const string BestTimePrefix = "Best Time";
	private const string BestTimeDelimiter = ": ";

	public Arena.Challenge challenge;
	public Text headerText;
	public Text bestTimeText;

	/// <summary>
	/// Holds only the clones, never the template, so repeated Setup calls destroy just the copies.
	/// </summary>
	private List<GameObject> newObjects = new List<GameObject>();

	public GameObject waveImage;
	public GameObject linkImage;

	public Sprite[] blankSprites;
	public Sprite[] filledSprites;

	public bool dontShowArenaProgress;

	public float iconWidth = 80f;
	public float iconSpacing = 10f;

	void OnEnable()
	{
		linkImage = waveImage.transform.FindChild("Link").gameObject;
	}

	[ContextMenu("Setup")]
	public void Setup()
	{
		if (challenge != null)
		{
			for(int i = 0; i < newObjects.Count; i++)
			{
				Destroy(newObjects[i]);
			}
			newObjects.Clear();

			int challengeIndex = GameManager.GetChallengeIndex(challenge);

			if(headerText)
			{
				headerText.text = LocalisationManager.Translate(HeaderText) + " " + Formatting.ToRomanNumeral(challengeIndex + 1);
			}

			float bestTime = GameManager.GetPersonalBestTimeForChallenge(challenge);

			if(bestTime > 0f && !NetworkManager.IsMultiplayer)
			{
				bestTimeText.text = LocalisationManager.Translate(BestTimePrefix) + BestTimeDelimiter + Formatting.FormatSecondsToDuration(bestTime, Formatting.DurationFormat.Compact, false, true, true);
				bestTimeText.enabled = true;
			}
			else
			{
				bestTimeText.enabled = false;
			}

			GameObject wave = waveImage;
			Vector3 iconPosition = new Vector3();
			Vector3 newIconScale = new Vector3(1f, 1f, 1f);
			int fightCount = challenge.fights.Count;
			// The progress stat is looked up by the 1-based challenge number, and progress is
			// treated as zero in multiplayer.
			int arenaProgress = dontShowArenaProgress || NetworkManager.IsMultiplayer ? 0 : Stats.GetProgressStatForChallenge(challengeIndex + 1);

			for(int b = 0; b < fightCount; b++)
			{
				iconPosition.x = GetIconXPosition(b, fightCount);
				wave.transform.localPosition = iconPosition;
				// Both sprite arrays are indexed by fight, so each needs at least as many entries
				// as the challenge has fights.
				wave.GetComponent<Image>().sprite = b < arenaProgress ? filledSprites[b] : blankSprites[b];

				if(b < fightCount - 1)
				{
					Transform parent = wave.transform.parent;
					wave = Instantiate(waveImage);

					newObjects.Add(wave);

					wave.transform.SetParent(parent);
					wave.transform.localScale = newIconScale;
				}
			}

			// wave now refers to the last icon placed, so only that icon loses its Link connector.
			Destroy(wave.transform.FindChild("Link").gameObject);
		}
		else
		{
			Debug.LogError("Null Challenge");
		}
	}

	private float GetIconXPosition(int index, int max)
	{
		float x = 0f;

		if(max == 0)
		{
			x = 0f;
		}
		else if(max % 2 == 0)
		{
			int count = max / 2;
			// With the default step of 90 and four fights, indices 0 to 3 give -135, -45, 45 and
			// 135.
			x = -((iconSpacing + iconWidth) * 0.5f) + ((iconSpacing + iconWidth) * -(count - (index + 1)));
		}
		else
		{
			int count = Mathf.CeilToInt((float)max / 2f);
			// With three fights, count is 2 and the icons land at -90, 0 and 90.
			x = (iconSpacing + iconWidth) * -(count - (index + 1));
		}

		return x;
	}
}

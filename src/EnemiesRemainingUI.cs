/*
 * When the remaining enemy count changes to below 10, shows the counter for 6 unscaled seconds and
 * then fades it over 5. At zero, the counter and subtext fade out while the level-complete text
 * fades in and stays shown. Nothing runs in the Arena scene or before a user-made level starts,
 * and the group hides once the game is lost or won.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class EnemiesRemainingUI : MonoBehaviour
{
	private const float ShowTime = 6f;
	private const float FadeTime = 5f;
	private const float ShowTimeRecip = 1f / ShowTime;
	private const float FadeTimeRecip = 1f / FadeTime;
	private const int MinEnemiesRemaining = 10;

	public CanvasGroup canvasGroup;
	public Text counterText;
	public Text subText;
	public Text levelCompleteText;
	private bool levelComplete;
	private Color colour = new Color( 1f, 1f, 1f, 1f );
	private float t;
	/// <summary>
	/// Starts at -2 so the first check always differs from the live count.
	/// </summary>
	private int enemiesRemainingPrevious = -2;

	private bool isArena;

	private void OnEnable()
	{
		canvasGroup.alpha = 0f;
		colour.a = 0f;
		levelCompleteText.color = colour;
	}

	private void Start()
	{
		isArena = SceneManager.GetActiveScene().name == "Arena";
	}

	private void Update()
	{
		if( isArena )
		{
			return;
		}

		if( GameManager.IsUGC && !LevelEditorPlay.StartedPlaying )
			return;

		if( GameManager.DeadOrWon )
		{
			canvasGroup.alpha = 0f;
			return;
		}

		if( enemiesRemainingPrevious != CharacterManager.EnemiesRemaining )
		{
			enemiesRemainingPrevious = CharacterManager.EnemiesRemaining;

			if( enemiesRemainingPrevious < MinEnemiesRemaining )
			{
				levelComplete = enemiesRemainingPrevious == 0;

				counterText.text = enemiesRemainingPrevious.ToString();
				t = ShowTime + FadeTime;
			}
			else
				t = 0f;
		}

		if( t > 0f )
		{
			t -= Time.unscaledDeltaTime;

			if( t > FadeTime )
				canvasGroup.alpha = 1f;
			else if( t > 0f )
			{
				// lerp falls from 1 to 0 across the fade; with 2.5 s left it is 0.5, giving alpha
				// 0.25.
				float lerp = t * FadeTimeRecip;

				if( levelComplete )
				{
					colour.a = lerp * lerp;
					subText.color = colour;
					counterText.color = colour;

					lerp = 1f - lerp;
					colour.a = lerp * lerp;
					levelCompleteText.color = colour;
				}
				else
					canvasGroup.alpha = lerp * lerp;
			}
			else
			{
				if( levelComplete )
				{
					colour.a = 0f;
					subText.color = colour;
					counterText.color = colour;

					colour.a = 1f;
					levelCompleteText.color = colour;
				}
				else
					canvasGroup.alpha = 0f;
			}
		}
	}
}

/*
 * On ShowStats, fills four texts with end-of-level figures. The left and right label texts hold
 * the names, and the matching value texts hold one value per line in the same order. Time is
 * combat time as minutes:seconds.hundredths, so 125.5 s shows as 02:05.50.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndOfLevelStats : MonoBehaviour
{
	private const float SecondsToMinutes = 1f / 60f;

	public Text leftSideText;
	public Text rightSideText;
	public Text leftSideValuesText;
	public Text rightSideValuesText;

	public void ShowStats()
	{
		int minutes = Mathf.FloorToInt( GameManager.LevelTimeInCombat * SecondsToMinutes );
		int seconds = Mathf.FloorToInt( GameManager.LevelTimeInCombat - minutes * 60 );
		int millseconds = Mathf.FloorToInt( ( GameManager.LevelTimeInCombat - Mathf.Floor( GameManager.LevelTimeInCombat ) ) * 100f );

		var minutesText = minutes.ToString();
		if( minutesText.Length < 3 )
			minutesText = "0" + minutesText;
		var secondsText = seconds.ToString();
		if( secondsText.Length < 2 )
			secondsText = "0" + secondsText;
		var millisecondsText = millseconds.ToString();
		if( millisecondsText.Length < 2 )
			millisecondsText = "0" + millisecondsText;
		var timeText = string.Format( "{0}:{1}.{2}", minutesText, secondsText, millisecondsText );

		// Kills are shown against LevelProgression.TotalEnemies, such as 12 / 30, only when a
		// LevelProgression exists in the scene; otherwise only the kill count appears.
		var levelProgression = FindObjectOfType<LevelProgression>();
		string killsText;
		if( levelProgression != null )
		{
			killsText = string.Format( "{0} / {1}", CharacterManager.EnemiesKilled, LevelProgression.TotalEnemies );
		}
		else
		{
			killsText = string.Format( "{0}", CharacterManager.EnemiesKilled );
		}

		leftSideText.text = string.Format( "TIME:\nKILLS:" );
		leftSideValuesText.text = string.Format( "{0}\n{1}", timeText, killsText );

		rightSideText.text = string.Format( "WEAPONS USED:\nWEAPONS BROKEN:\nSHOCKWAVES:\nBERSERKS:\nSMITES:" );
		rightSideValuesText.text = string.Format( "{0}\n{1}\n{2}\n{3}\n{4}", StatsManager.CurrentLevelWeaponsUsed, StatsManager.CurrentLevelWeaponsBroken, StatsManager.CurrentLevelShockwaves, StatsManager.CurrentLevelBerserks, StatsManager.CurrentLevelSmites );
	}
}

/*
 * On ShowStats, writes the arena's wave time and total time into leftSideText, one per line, as
 * minutes:seconds.hundredths. The same steps format both values.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndOfArenaWaveStats : MonoBehaviour
{
	private const float SecondsToMinutes = 1f / 60f;

	public Text leftSideText;

	public void ShowStats()
	{
		// For 75.456 s, minutes is 1, seconds is 75.456 minus 60 floored to 15, and the fraction
		// 0.456 times 100 floors to 45. A single zero is prefixed to minutes shorter than three
		// digits and to the other parts shorter than two, giving 01:15.45.
		int minutes = Mathf.FloorToInt( Arena.WaveTime * SecondsToMinutes );
		int seconds = Mathf.FloorToInt( Arena.WaveTime - minutes * 60 );
		int millseconds = Mathf.FloorToInt( ( Arena.WaveTime - Mathf.Floor( Arena.WaveTime ) ) * 100f );

		var minutesText = minutes.ToString();
		if( minutesText.Length < 3 )
			minutesText = "0" + minutesText;
		var secondsText = seconds.ToString();
		if( secondsText.Length < 2 )
			secondsText = "0" + secondsText;
		var millisecondsText = millseconds.ToString();
		if( millisecondsText.Length < 2 )
			millisecondsText = "0" + millisecondsText;
		var waveTimeText = string.Format( "{0}:{1}.{2}", minutesText, secondsText, millisecondsText );

		minutes = Mathf.FloorToInt( Arena.TotalTime * SecondsToMinutes );
		seconds = Mathf.FloorToInt( Arena.TotalTime - minutes * 60 );
		millseconds = Mathf.FloorToInt( ( Arena.TotalTime - Mathf.Floor( Arena.TotalTime ) ) * 100f );

		minutesText = minutes.ToString();
		if( minutesText.Length < 3 )
			minutesText = "0" + minutesText;
		secondsText = seconds.ToString();
		if( secondsText.Length < 2 )
			secondsText = "0" + secondsText;
		millisecondsText = millseconds.ToString();
		if( millisecondsText.Length < 2 )
			millisecondsText = "0" + millisecondsText;
		var totalTimeText = string.Format( "{0}:{1}.{2}", minutesText, secondsText, millisecondsText );

		leftSideText.text = string.Format( "{0}\n{1}", waveTimeText, totalTimeText );
	}
}

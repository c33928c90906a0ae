/*
 * Fills one leaderboard row, with the score read as milliseconds; 83500 becomes 83.5 seconds
 * before formatting.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntryUI : MonoBehaviour
{
	public Text textNumber;
	public Text textName;
	public Text textTime;

	public void Set(int rank, string name, int time)
	{
		textNumber.text = rank.ToString();
		textName.text = name;
		textTime.text = Formatting.FormatSecondsToDuration((float)time * 0.001f, Formatting.DurationFormat.Compact, false, true, true);
	}
}

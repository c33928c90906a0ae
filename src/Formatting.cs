using System.Text;

// Text formatting for the menus: roman numerals for challenge numbers and durations for best times and leaderboards.
public static class Formatting
{
	public enum DurationFormat
	{
		Compact		// h:mm:ss.ff, m:ss.ff or s.ff
	}

	static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	static readonly string[] RomanSymbols = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	// 1..3999 as roman numerals; other numbers as digits.
	public static string ToRomanNumeral(int number)
	{
		if (number <= 0 || number >= 4000)
		{
			return number.ToString();
		}
		StringBuilder text = new StringBuilder();
		for (int i = 0; i < RomanValues.Length; i++)
		{
			while (number >= RomanValues[i])
			{
				text.Append(RomanSymbols[i]);
				number -= RomanValues[i];
			}
		}
		return text.ToString();
	}

	// Hours are shown when there are any or when alwaysShowHours; minutes when there are any, when hours are shown or when
	// alwaysShowMinutes; hundredths of a second when showFraction. Time is cut down, never rounded up, as a timer reads.
	public static string FormatSecondsToDuration(float seconds, DurationFormat format, bool alwaysShowHours, bool alwaysShowMinutes, bool showFraction)
	{
		bool negative = seconds < 0f;
		long hundredths = (long)System.Math.Floor(System.Math.Abs((double)seconds) * 100.0 + 1e-6);
		long totalSeconds = hundredths / 100;
		long fraction = hundredths % 100;
		long hours = totalSeconds / 3600;
		long minutes = (totalSeconds / 60) % 60;
		long secs = totalSeconds % 60;

		bool showHours = alwaysShowHours || hours > 0;
		bool showMinutes = showHours || alwaysShowMinutes || minutes > 0;

		StringBuilder text = new StringBuilder();
		if (negative && hundredths > 0)
		{
			text.Append('-');
		}
		if (showHours)
		{
			text.Append(hours).Append(':');
			text.Append(minutes.ToString("00")).Append(':');
			text.Append(secs.ToString("00"));
		}
		else if (showMinutes)
		{
			text.Append(minutes).Append(':');
			text.Append(secs.ToString("00"));
		}
		else
		{
			text.Append(secs);
		}
		if (showFraction)
		{
			text.Append('.').Append(fraction.ToString("00"));
		}
		return text.ToString();
	}
}

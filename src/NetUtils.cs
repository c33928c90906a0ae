using System;
using System.Security.Cryptography;
using System.Text;

// Helpers for web requests: query-string encoding, and MD5 checksums as lowercase hex (level hashes, leaderboard hashes).
public static class NetUtils
{
	static readonly char[] NoCharsToStrip = new char[0];

	public static string URLEncode(string text)
	{
		return URLEncode(text, NoCharsToStrip);
	}

	// Removes the given characters, then percent-encodes everything but letters, digits and - _ . ~ (UTF-8).
	public static string URLEncode(string text, char[] charsToStrip)
	{
		if (string.IsNullOrEmpty(text))
		{
			return string.Empty;
		}
		if (charsToStrip != null && charsToStrip.Length > 0 && text.IndexOfAny(charsToStrip) >= 0)
		{
			StringBuilder stripped = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				if (Array.IndexOf(charsToStrip, text[i]) < 0)
				{
					stripped.Append(text[i]);
				}
			}
			text = stripped.ToString();
		}
		return Uri.EscapeDataString(text);
	}

	public static string Md5Sum(byte[] data)
	{
		return Md5Sum(data, 0, data.Length);
	}

	public static string Md5Sum(byte[] data, int offset, int count)
	{
		using (MD5 md5 = MD5.Create())
		{
			return Convert.ToHexStringLower(md5.ComputeHash(data, offset, count));
		}
	}

	// The string's UTF-8 bytes.
	public static string Md5Sum(string text)
	{
		return Md5Sum(Encoding.UTF8.GetBytes(text ?? string.Empty));
	}
}

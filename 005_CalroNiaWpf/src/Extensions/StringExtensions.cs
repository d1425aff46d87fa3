/*
 * String helpers for capitalising, searching, cutting a string at a marker, truncating, replacing
 * characters or single occurrences, turning hex text into bytes and taking initials. Most return
 * the input unchanged when it is null or empty, but FirstUpper returns null for an empty string
 * and HeadFirst returns an empty string when the marker is missing.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace CalroNia.Wpf.Extensions
{
	public static class StringExtensions
	{
		public static string FirstUpper(this string str)
		{
			// An empty string also gives null, not an empty string.
			if (string.IsNullOrEmpty(str))
				return null;

			return str.First().ToString().ToUpper() + str.Substring(1);
		}

		/// <summary>
		/// Searches for a string
		/// http://stackoverflow.com/questions/9794319/better-way-to-get-if-an-string-contains-one-of-an-array-of-strings-then-remove
		/// </summary>
		/// <param name="source">string to search</param>
		/// <param name="search">search to find</param>
		/// <param name="comp">Default set to Ordinal</param>
		/// <returns></returns>
		public static bool Contains(this string source, string search, StringComparison comp = StringComparison.Ordinal)
		{
			// A null source makes the lifted comparison false, so the result is false rather than
			// an exception.
			return source?.IndexOf(search, comp) >= 0;
		}

		/// <summary>
		/// Truncates a string
		/// </summary>
		/// <param name="value">string you are truncating</param>
		/// <param name="maxLength">max length of the string</param>
		/// <returns></returns>
		public static string Truncate(this string value, int maxLength)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			// A maxLength at or beyond the string's length returns the whole string.
			return value.Substring(0, Math.Min(value.Length, maxLength));
		}

		/// <summary>
		/// Returns the tail of a string after a given search
		/// </summary>
		/// <param name="source">string to search</param>
		/// <param name="search">search to find</param>
		/// <returns></returns>
		public static string Tail(this string source, string search)
		{
			if (string.IsNullOrEmpty(source))
				return source;

			// Culture-sensitive LastIndexOf; when the marker is absent the whole string is
			// returned. E.g. "a.b.c" with "." gives "c".
			var index = source.LastIndexOf(search);
			var markerStart = index >= 0 ? index + search.Length : 0;
			return source.Substring(markerStart > 0 ? markerStart : 0);
		}

		/// <summary>
		/// Returns a string before a search string
		/// </summary>
		/// <param name="source">string to search</param>
		/// <param name="search">search to find</param>
		/// <returns></returns>
		public static string Head(this string source, string search)
		{
			if (!string.IsNullOrEmpty(source))
			{
				// Cuts at the last marker: "a.b.c" with "." gives "a.b". A missing marker, or one
				// found only at index 0, returns the whole string.
				var markerStart = source.LastIndexOf(search);

				if (markerStart > 0)
				{
					return source.Substring(0, markerStart);
				}
			}
			return source;
		}

		/// <summary>
		/// Returns the head of a string before the first occurrence of a given search
		/// </summary>
		/// <param name="source">string to search</param>
		/// <param name="search">search to find</param>
		/// <returns></returns>
		public static string HeadFirst(this string source, string search)
		{
			if (!string.IsNullOrEmpty(source))
			{
				var markerStart = source.IndexOf(search);

				// Cuts at the first marker: "a.b.c" with "." gives "a". A marker at index 0 or no
				// marker falls through to an empty string.
				if (markerStart > 0)
				{
					return source.Substring(0, markerStart);
				}
				return string.Empty;
			}
			return source;
		}

		/// <summary>
		/// replaces multiple characters in a string
		/// http://stackoverflow.com/a/5187373
		/// </summary>
		/// <param name="seed">string you are replacing on</param>
		/// <param name="chars">chars you are replacing</param>
		/// <param name="replacementCharacter">char to replace with</param>
		/// <returns></returns>
		public static string ReplaceAll(this string seed, char[] chars, char replacementCharacter)
		{
			// Each character is replaced in turn on the result of the previous replacement.
			return chars.Aggregate(seed, (str, cItem) => str.Replace(cItem, replacementCharacter));
		}

		/// <summary>
		/// Convert string representing hex values to bytes
		/// </summary>
		/// <param name="hex"></param>
		/// <returns></returns>
		public static byte[] ToByteArray(this string hex)
		{
			// Each pair of characters makes one byte, so the output is half the input length.
			var bytes = new byte[hex.Length / 2];
			var mValue = new[]
			{
				0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 0, 0, 0, 0, 0, 0, 10, 11, 12, 13, 14, 15
			};

			int iByte = 0;

			for (int i = 0; i < hex.Length; i += 2)
			{
				// Each character is upper-cased and offset from '0' to index the table; the first
				// of the pair becomes the high four bits and the second the low four.
				bytes[iByte] = (byte)((mValue[char.ToUpper(hex[i]) - '0'] << 4) | mValue[char.ToUpper(hex[i + 1]) - '0']);
				iByte += 1;
			}

			return bytes;
		}

		/// <summary>
		/// Returns the text with just the first letter of each word.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string GetFirstWordLetters(this string text)
		{
			if (text == null)
				return null;

			// Splits on spaces only and drops empty entries, so "Hello  big world" gives "Hbw" and
			// an all-space text gives an empty string.
			var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			return new string(words.Select(x => x[0]).ToArray());
		}

		/// <summary>
		/// Replaces only first occurrence of a search string 
		/// </summary>
		/// <param name="text">text to search</param>
		/// <param name="search">string to search for</param>
		/// <param name="replace">string to replace</param>
		/// <returns></returns>
		public static string ReplaceFirst(this string text, string search, string replace)
		{
			// Culture-sensitive IndexOf; the text before and after the first match is rejoined
			// around the replacement.
			var pos = text.IndexOf(search);
			if (pos < 0)
			{
				return text;
			}
			return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
		}

		/// <summary>
		/// Replaces only last occurrence of a search string 
		/// </summary>
		/// <param name="text">text to search</param>
		/// <param name="search">string to search for</param>
		/// <param name="replace">string to replace</param>
		/// <returns></returns>
		public static string ReplaceLast(this string text, string search, string replace)
		{
			// Works like ReplaceFirst but from the last match: "a-b-c" with "-" replaced by "+"
			// gives "a-b+c".
			var pos = text.LastIndexOf(search);
			if (pos == -1)
			{
				return text;
			}
			return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
		}
	}
}

// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Strings.StringListTools (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Joins and splits lists of values. A value that is empty, has outer white space or contains the mask
	/// or a separator is enclosed in the mask character, and mask characters in it are doubled.
	/// </summary>
	public static class StringListTools
	{
		public sealed class SplitResult
		{
			public SplitResult(string[] strings, Exception error)
			{
				Strings = strings;
				Error = error;
			}

			/// <summary>The values read (up to the error, if any).</summary>
			public string[] Strings { get; }

			/// <summary>Why the text is not a valid list, or null.</summary>
			public Exception Error { get; }
		}

		public static string Mask(this string value, char mask, params char[] separators)
		{
			if (value == null)
				return null;

			var needsMask = value.Length == 0 || value.Trim().Length != value.Length || value.IndexOf(mask) >= 0 || value.IndexOfAny(separators) >= 0;
			if (!needsMask)
				return value;

			var doubledMask = new string(mask, 2);
			return mask + value.Replace(mask.ToString(), doubledMask) + mask;
		}

		public static string Join(IEnumerable<string> values, char separator, char mask)
		{
			return string.Join(separator.ToString(), values.Select(v => (v ?? string.Empty).Mask(mask, separator)));
		}

		/// <summary>
		/// Splits <paramref name="text"/> at <paramref name="separator"/>. Unmasked values are trimmed and empty ones skipped;
		/// masked values are taken as written, with doubled mask characters read as one.
		/// </summary>
		public static SplitResult SplitExt(string text, char separator, char mask)
		{
			var result = new List<string>();
			var position = 0;
			while (position < text.Length)
			{
				while (position < text.Length && char.IsWhiteSpace(text[position]))
					position++;

				if (position >= text.Length)
					break;

				if (text[position] == mask)
				{
					var value = new StringBuilder();
					var closed = false;
					position++;
					while (position < text.Length)
					{
						if (text[position] == mask)
						{
							if (position + 1 < text.Length && text[position + 1] == mask)
							{
								value.Append(mask);
								position += 2;
								continue;
							}

							closed = true;
							position++;
							break;
						}

						value.Append(text[position++]);
					}

					if (!closed)
						return new SplitResult(result.ToArray(), new FormatException($"Missing closing {mask} at the end of '{text}'."));

					while (position < text.Length && char.IsWhiteSpace(text[position]))
						position++;

					if (position < text.Length && text[position] != separator)
						return new SplitResult(result.ToArray(), new FormatException($"Unexpected character '{text[position]}' at position {position} of '{text}'."));

					result.Add(value.ToString());
					position++;
				}
				else
				{
					var end = text.IndexOf(separator, position);
					if (end < 0)
						end = text.Length;

					var value = text.Substring(position, end - position).Trim();
					if (value.IndexOf(mask) >= 0)
						return new SplitResult(result.ToArray(), new FormatException($"Unexpected {mask} in '{value}'."));

					if (value.Length > 0)
						result.Add(value);

					position = end + 1;
				}
			}

			return new SplitResult(result.ToArray(), null);
		}
	}
}

/*
 * Splits a digit string into space-separated groups of a fixed length, counted from the right,
 * after optionally left-padding it with zeros to a given number of groups. Text no longer than one
 * group is returned unchanged.
 */
using System;
using System.Text;

namespace Jalvador.SharedLibrary
{
	internal static class TextNibblizer
	{
		public static string PrintInNibbles(string text, int nibblesCount, int nibbleLenght = 4)
		{
			var builder = new StringBuilder();

			// Pad to the full width when a nibble count is given
			if (nibblesCount > 0)
			{
				var fullLength = nibblesCount * nibbleLenght;
				if (text.Length < fullLength)
				{
					text = text.PadLeft(fullLength, '0');
				}
			}

			if (text.Length <= nibbleLenght)
			{
				return text;
			}

			var isFirst = true;
			var remainder = text.Length % nibbleLenght;
			// The first chunk takes the leftover digits, so the later chunks are full. For
			// example, "101100" with length 4 gives "10 1100", and "7777" with length 3 gives "7
			// 777".
			var chunkLength = remainder == 0 ? nibbleLenght : Math.Min(nibbleLenght, remainder);
			var position = 0;
			do
			{
				if (!isFirst)
				{
					builder.Append(" ");
				}
				else
				{
					isFirst = false;
				}
				builder.Append(text.Substring(position, chunkLength));
				position += chunkLength;
				chunkLength = nibbleLenght;
			} while (position + chunkLength <= text.Length);

			return builder.ToString();
		}
	}
}

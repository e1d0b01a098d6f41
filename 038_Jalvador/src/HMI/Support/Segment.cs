using System;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// Implements a segment in a string. Used for segment list sorting, parsing.
	/// </summary>
	public struct Segment
	{
		/// <summary>
		/// Get an empty segment
		/// </summary>
		public static readonly Segment Empty = new Segment(-1, 0);

		/// <summary>
		/// Start of this segment
		/// </summary>
		public int start;

		/// <summary>
		/// Length of this segment
		/// </summary>
		public int length;

		/// <summary>
		/// Returns the End of the Segment
		/// </summary>
		public int End {
			get { return start + length; }
		}

		/// <summary>
		/// Checks if this segment is empty.
		/// </summary>
		public bool IsEmpty {
			// Emptiness depends only on length; Empty has start -1, so Contains(int) is always
			// false for it.
			get { return length == 0; }
		}

		/// <summary>
		/// Reset this struct to be empty.
		/// </summary>
		public void Reset()
		{
			this = Empty;
		}

		/// <summary>
		/// Check if i is contained in this segment
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public bool Contains(int i)
		{
			return (i >= start && i < End);
		}

		/// <summary>
		/// Check if s is contained in this segment
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public bool Contains(Segment s)
		{
			// The bounds are inclusive at End, so a zero-length segment at either edge counts as
			// contained.
			return (s.start >= start && s.start <= End && s.End >= start && s.End <= End);
		}

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="start">Segment start</param>
		/// <param name="length">Segment length</param>
		public Segment(int start, int length)
		{
			this.start = start;
			this.length = length;
		}

		/// <summary>
		/// Returns a substring defined by this segment
		/// </summary>
		/// <param name="from">String from which to take the substring. </param>
		/// <returns></returns>
		public string Substring(string from)
		{
			if (IsEmpty)
				return String.Empty;

			// An empty segment returns "" without looking at start, so the -1 start of Empty never
			// reaches Substring.
			return from.Substring(start, length);
		}

		/// <summary>
		/// Counts the number of specified chars inside this segment
		/// </summary>
		/// <param name="str">The 'base' string from which chars are counted</param>
		/// <param name="chr">The char to be counted</param>
		/// <returns>The number of chr found</returns>
		public int Count(string str, char chr)
		{
			int end = this.End;
			// The end is clamped to the string length, so a segment running past the string only
			// counts up to its end; start is not checked.
			if (end > str.Length)
				end = str.Length;

			int count = 0;
			for (int i = start; i < end; i++) {
				if (str[i] == chr)
					++count;
			}

			return count;
		}

		/// <summary>
		/// Returns the index of a given char inside this segment. 
		/// Indexes are relative to the start of the string
		/// </summary>
		/// <param name="str">The string inside wich to search</param>
		/// <param name="chr">The char to search for</param>
		/// <returns>The index of the end of the research</returns>
		public int IndexOf(string str, char chr)
		{
			int end = this.End;
			if (end > str.Length)
				end = str.Length;

			for (int i = start; i < end; i++)
				if (chr == str[i])
					return i;

			// Returns an index into the whole string, or -1 when chr is not in the clamped range.
			return -1;
		}
	}
}

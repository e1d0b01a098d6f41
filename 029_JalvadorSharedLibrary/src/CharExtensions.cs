namespace Jalvador.SharedLibrary
{
	/// <summary> Contains characters related functions. </summary>
	public static	class	CharExtensions
	{
		/// <summary> Query if 'character' is a valid ASCII character. </summary>
		/// <param name="character"> Extension method controller. </param>
		/// <returns> True if ASCII character, false if not. </returns>
		public	static	bool	IsASCII(this char character)					{return character <  (char)127;}

		/// <summary> Query if 'character' is an ASCII character between [32, 127). </summary>
		/// <param name="character"> Extension method controller. </param>
		/// <returns> True if ASCII printable character, false if not. </returns>
		public	static	bool	IsASCIIPrintable(this char character)			{return character >= (char)32 && IsASCII(character);}

		/// <summary> Query if 'charecter' is a printable character; control characters are rejected. </summary>
		/// <param name="charecter"> Extension method controller. </param>
		/// <returns> True if printable character, false if not. </returns>
		public	static	bool	IsPrintable(this char charecter)				{return !char.IsControl(charecter);}

		/// <summary> Query if 'character' is an control part of the ASCII character table (32 is the first non control character). </summary>
		/// <param name="character"> Extension method controller. </param>
		/// <returns> True if this is an ASCII non control character, false if it is a control character. </returns>
		public	static	bool	IsASCIINoControl(this char character)			{return IsASCII(character) && !char.IsControl(character);}
	}
}

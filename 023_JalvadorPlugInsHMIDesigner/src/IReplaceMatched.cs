namespace Jalvador.PlugIns.HMIDesigner
{
	using Jalvador.TGDLib;

	/// <summary>
	/// Implemented by matched occurrences that can be replaced in place.
	/// </summary>
	internal interface IReplaceMatched
	{
		/// <summary>
		/// Finds matching occurrences of the first parameter and performs a substitution with the second one.
		/// </summary>
		/// <param name="replacement">A replacement string.</param>
		/// <param name="handler">A method to call when making a replacement to determine whether to proceed and make the change leave it in limbo.</param>
		/// <returns><c>true</c> if a change occurred, <c>false</c> if not.</returns>
		bool Replace(string replacement, ReplaceHandler handler);
	}
}

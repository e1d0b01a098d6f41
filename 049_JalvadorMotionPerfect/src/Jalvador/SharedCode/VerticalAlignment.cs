using System.Windows;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// Defines available vertical alignments of a <see cref="TextInfo"/> object.
	/// </summary>
	enum VerticalAlignment : byte
	{
		/// <summary>
		/// The text is aligned towards the top of its backing box.
		/// </summary>
		Top = 0,

		/// <summary>
		/// The text is centered within its backing box rectangle.
		/// </summary>
		Center = 1,

		/// <summary>
		/// The text is aligned towards the bottom of its backing box.
		/// </summary>
		Bottom = 2
	}

}

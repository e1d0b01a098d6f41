using System.Windows;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// Defines available horizontal alignments of a <see cref="TextInfo"/> object.
	/// </summary>
	enum HorizontalAlignment : byte
	{
		/// <summary>
		/// The text is aligned towards the left and is left aligned
		/// against that side of the box.
		/// </summary>
		Left = 0,

		/// <summary>
		/// The text is centered within its backing box rectangle.
		/// </summary>
		Center = 1,

		/// <summary>
		/// The text is aligned towards the right and is right aligned
		/// against that side of the box
		/// </summary>
		Right = 2
	}

}

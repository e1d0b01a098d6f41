/*
 * Supplies five named icon keys (Information, Question, Shield, Stop and Warning) as static ResKey
 * fields of a subclass of the Jalvador.Themes icon set, each passing this type as its owner.
 */
namespace Pelrorix.Windows.Controls.Themes
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using Jalvador.Themes;


	[SuppressMessage("Design", "CA1724:Type names should not match namespaces", Justification = "Uses rooted namespace.")]
	public class IconSet : Jalvador.Themes.IconSet
	{
		/// <summary>
		/// Each key gives a 32 by 32 size and two pairs of a number with a file name, one naming a
		/// PNG and one an SVG image of the same icon.
		/// </summary>
		public static readonly ResKey Information = new ResKey("Information", typeof(IconSet), 32, 32, new Tuple<int, string>(96, "Information.png"), new Tuple<int, string>(134, "Information.svg"));

		public static readonly ResKey Question = new ResKey("Question", typeof(IconSet), 32, 32, new Tuple<int, string>(96, "Question.png"), new Tuple<int, string>(134, "Question.svg"));

		public static readonly ResKey Shield = new ResKey("Shield", typeof(IconSet), 32, 32, new Tuple<int, string>(96, "Shield.png"), new Tuple<int, string>(134, "Shield.svg"));

		public static readonly ResKey Stop = new ResKey("Stop", typeof(IconSet), 32, 32, new Tuple<int, string>(96, "Stop.png"), new Tuple<int, string>(134, "Stop.svg"));

		public static readonly ResKey Warning = new ResKey("Warning", typeof(IconSet), 32, 32, new Tuple<int, string>(96, "Warning.png"), new Tuple<int, string>(134, "Warning.svg"));
	}
}

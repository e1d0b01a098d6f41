/*
 * Holds the XAML-defined theme resources in a ResourceDictionary, shared through one static
 * instance, and attaches a ThemeSwitch over the IconSet keys to it.
 */
namespace Pelrorix.Windows.Controls.Themes
{
	using System.Diagnostics.CodeAnalysis;
	using System.Windows;
	using Jalvador.Themes;


	[SuppressMessage("Design", "CA1724:Type names should not match namespaces", Justification = "Uses rooted namespace.")]
	public partial class Theme : ResourceDictionary
	{
		#region Constructors

		public Theme()
		{
			InitializeComponent();

			// Created after InitializeComponent, so the switch receives the dictionary with its
			// XAML resources already loaded.
			_themeAware = new ThemeSwitch<IconSet>(this);
		}

		#endregion


		#region Public Fields

		public static readonly Theme Instance = new Theme();

		#endregion


		#region Private Fields

		private ThemeSwitch<IconSet> _themeAware;

		#endregion
	}
}

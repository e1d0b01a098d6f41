/*
 * Dialog window for picking an executable and building its argument string. The window is its own
 * DataContext, and the Exe and Arguments setters raise PropertyChanged only when the value
 * differs. Aliases chosen from the list, by button or double-click, are appended to Arguments
 * through one shared routine. OK closes with a true dialog result.
 */
namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Jalvador.MotionPerfect.LocalResources;
	using Jalvador.SharedLibrary;
	using Jalvador.Themes;

	/// <summary>
	/// Interaction logic for ProgramCompareTool.xaml
	/// </summary>
	public partial class ProgramCompareTool : TWindow, System.ComponentModel.INotifyPropertyChanged, IHelp
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProgramCompareTool"/> class.
		/// </summary>
		public ProgramCompareTool()
		{
			this.DataContext = this;
			this.InitializeComponent();
		}

		public string HelpKeyword
		{
			get
			{
				return "MotionPerfect";
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies the property changed.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		private void Button_OkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void Button_InsertClick(object sender, RoutedEventArgs e)
		{
			InsertCurrentItem();
		}

		private void lstAliases_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			InsertCurrentItem();
		}

		private void InsertCurrentItem()
		{
			CommandLineParamAlias cla = this.__Aliases.SelectedItem as CommandLineParamAlias;
			if (cla != null)
			{
				// Null or empty Arguments takes the alias as is, with no leading space.
				if (string.IsNullOrEmpty(Arguments))
				{
					Arguments = cla.Alias;
				}
				else
				{
					// Determine whether we are in or out of double quotes by counting number of double quotes
					int c = 2;
					//Num quotes
					if (Arguments.EndsWith("\""))
					{
						// Quotes are counted only when the text ends with one; otherwise c stays
						// 2, which is even, so a space is always added.
						int idx = 0;
						while (-1 != (idx = Arguments.IndexOf('"', idx)))
						{
							c++;
							// Stepping past the quote just found stops IndexOf from returning the
							// same position forever.
							idx++;
						}
					}

					// c is 2 plus the quote count, so an odd value means an unclosed quote. For -f
					// " one quote gives 3, so the alias is appended without a space. For "a" two
					// quotes give 4, so a space goes first.
					if (0 == (c & 1))		//Not in string
						Arguments += " ";
					Arguments += cla.Alias;
				}
			}
		}

		private void lstAliases_SizeChanged(object sender, SizeChangedEventArgs e)
		{

		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			HideMinimizeAndMaximizeButtons();
		}

		private void btnBrowseExe_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new FileOpenDialog("exe")
					{
					Filter = StringTable.FilterExecutableFiles,
					Title = StringTable.StrSelectExecutableFile
					};

			// A null dialog result counts as cancel and leaves Exe unchanged.
			if (dialog.ShowDialog(this).GetValueOrDefault())
			{
				Exe = dialog.FileName;
			}

		}

		public string Exe
		{
			get
			{
				return this._exe;
			}
			set
			{
				if (value != this._exe)
				{
					this._exe = value;
					NotifyPropertyChanged("Exe");
				}
			}
		}

		public string Arguments
		{
			get
			{
				return this._arguments;
			}
			set
			{
				if (value != this._arguments)
				{
					this._arguments = value;
					NotifyPropertyChanged("Arguments");
				}
			}
		}

		private string _exe;

		private string _arguments;



	}
}

namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using Pelrorix.Windows.Controls;
	using Jalvador.SharedLibrary;

	/// <summary>
	/// Interaction logic for CheckEncryptedProjectAction.xaml
	/// </summary>
	public partial class CheckEncryptedProjectAction : UserControl
	{
		private readonly TaskDialogWindow _parentWindow;
		private readonly IEnumerable<ProgramCheckItem> _encryptedZeroSizeItems;

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckEncryptedProjectAction"/> class.
		/// </summary>
		/// <param name="parentWindow">The parent window.</param>
		/// <param name="encryptedZeroSizeItems">The encrypted items that are missing or empty locally.</param>
		public CheckEncryptedProjectAction(TaskDialogWindow parentWindow, IEnumerable<ProgramCheckItem> encryptedZeroSizeItems)
		{
			_parentWindow = parentWindow;
			_encryptedZeroSizeItems = encryptedZeroSizeItems;
			this.InitializeComponent();

			// Manual resolve keeps the existing programs (SyncExisting) and closes the task dialog
			// with a positive result.
			this.__buttonManualReolve.Click += (a, b) =>
				{
					this.Method = ProjectCreateMethod.SyncExisting;
					_parentWindow.DialogResult = true;
					_parentWindow.Close();
				};

			this.__buttonLoad.Click += (a, b) =>
				{
					// Deletion is confirmed only when there are encrypted items to lose. With no
					// items, or if the list template resource is missing, loading goes ahead
					// without asking.
					if ((_encryptedZeroSizeItems != null) && (_encryptedZeroSizeItems.Count() > 0))
					{
						var template = App.Current.Resources["ZeroLengthEncryptedItemsList"] as FrameworkElement;
						if (template != null)
						{
							template.DataContext = new { Items = this._encryptedZeroSizeItems.ToList() };
							// Any answer other than Remove (Button1), including closing the box, returns
							// here. The task dialog then stays open and Method keeps its earlier
							// value.
							if (MPMessageBox.Show(
									MPMessageBox.Outlook.Warning,
									_parentWindow,
									Jalvador.SharedLibrary.Properties.Localizable.StrFollowingProgramsWillBeDeleted,
									template,
									new string[] { Jalvador.SharedLibrary.Properties.Localizable.StrRemove, Jalvador.SharedLibrary.Properties.Localizable.StrCancel },
									TaskDialogResult.Remove,
									true) != TaskDialogResult.Remove)
							{
								return;
							}
						}
					}

					// Method is set only once loading is confirmed or needs no confirmation.
					this.Method = ProjectCreateMethod.LoadOntoController;
					_parentWindow.DialogResult = true;
					_parentWindow.Close();
				};
		}

		/// <summary>
		/// Gets the method selected by the user.
		/// </summary>
		/// <value>The method.</value>
		public ProjectCreateMethod Method
		{
			get;
			private set;
		}
	}
}

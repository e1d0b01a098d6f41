/*
 * Shows a load error for one line and records which of three responses the user picks. The
 * constructor formats the message, binds the control to itself, and wires each button to set
 * Action and the parent window's DialogResult: false for Abort, true for Skip and SkipAll.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using System.Diagnostics.CodeAnalysis;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ImportErrorAction.xaml
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public partial class ImportErrorAction : UserControl
	{
		public ActionType Action { get; private set; }

		public String ErrorMessage { get; set; }

		public ImportErrorAction(TaskDialogWindow parentWindow, String line, String errorMessage)
		{
			// The shown text combines the offending line with the error message through a
			// localized format string.
			ErrorMessage = String.Format(StringTable.StrLoadErrorMessageFormat, line, errorMessage);
			this.DataContext = this;
			// Abort is the starting value, so Action still reads Abort if the dialog ends without
			// any button being clicked.
			Action = ActionType.Abort;
			InitializeComponent();

			__btnAbort.Click += (o, e) =>
			{
				Action = ActionType.Abort;
				parentWindow.DialogResult = false;
			};

			__btnSkip.Click += (o, e) =>
			{
				Action = ActionType.Skip;
				parentWindow.DialogResult = true;
			};

			__btnSkipAll.Click += (o, e) =>
			{
				Action = ActionType.SkipAll;
				parentWindow.DialogResult = true;
			};
		}

		public enum ActionType
		{
			Abort,
			Skip,
			SkipAll
		}
	}
}

/*
 * Dialog that shows the differences between one program's temporary project copy and its
 * controller copy, and lets the user resolve them. Both the list and the text view are bound to
 * one FileMismatch. Selecting a difference highlights it and scrolls to its first occurrence, and
 * double-clicking steps through its other occurrences. Either resolve button closes the dialog
 * with DialogResult true only on success, which the sync-back flow requires before it continues.
 */
using Jalvador.SharedLibrary;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect.ProjectCheck
{
	/// <summary>
	/// Interaction logic for UploadedDifferencesWindow.xaml
	/// </summary>
	public partial class UploadedDifferencesWindow
		: TWindow, IHelp
	{
		public String HelpKeyword
		{
			get
			{
				return "MotionPerfect";
			}
		}

		private FileMismatch _compare = null;
		private TokenTable _tokentable = null;
		private Difference _lastSelectedDiff = null;
		private Int32 _lastSelectedDiffOccurence = 0;
		private IMainWindow _mainWindow;

		/// <summary>
		/// The FileMismatch computes the differences from the two paths and the token table. The
		/// same instance backs the list, the view and the resolve calls.
		/// </summary>
		public UploadedDifferencesWindow(String programName, String fileProject, String fileController, TokenTable tokentable, IMainWindow mainWindow)
		{
			_mainWindow = mainWindow;
			_compare = new FileMismatch(fileProject, fileController, tokentable);
			_tokentable = tokentable;
			this.Title = String.Format(LocalResources.StringTable.StrModificationsForX, programName);
			InitializeComponent();
			this.m_listView.DataContext = _compare;
			this.m_view.DataContext = _compare;
			this.m_view.Analisys = _compare;
		}

		/// <summary>
		/// On success the dialog closes with true. On failure Resolve has already rolled back, so
		/// only a redraw is needed.
		/// </summary>
		private void ButtonResolve_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow.RunTryCatchBlock(() =>
			{
				// The progress callback selects each difference in the list as it is handled.
				if (ProgramUploadCheck.Resolve(_compare, _tokentable, this, (mi, d) => { this.m_listView.SelectedItem = d; }))
				{
					this.DialogResult = true;
					return;
				}

				m_view.Redraw();
			});
		}

		/// <summary>
		/// Mirrors list selection into each difference's IsSelected flag. It also scrolls to the
		/// first added difference and resets the occurrence counter, so double-clicks start from
		/// occurrence 0.
		/// </summary>
		private void DiffList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				foreach (var item in e.AddedItems)
				{
					((Difference)item).IsSelected = true;
				}

				Difference diff = e.AddedItems[0] as Difference;
				diff.BringIntoView(m_view, 0);

				_lastSelectedDiff = diff;
				_lastSelectedDiffOccurence = 0;

			}

			if (e.RemovedItems != null && e.RemovedItems.Count > 0)
			{
				foreach (var item in e.RemovedItems)
				{
					((Difference)item).IsSelected = false;
				}
			}

			m_view.Redraw();
		}

		private void DiffList_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement fe = e.Source as FrameworkElement;
			if (fe != null)
			{
				Difference diff = fe.DataContext as Difference;
				if (diff != null)
				{
					// Only a double-click on the last selected difference steps its occurrence.
					// Forward steps wrap, so with 3 occurrences the order is 0, 1, 2, 0. Shift
					// steps back and stops at 0.
					if (_lastSelectedDiff == diff)
					{
						if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
						{
							if (--_lastSelectedDiffOccurence < 0)
							{
								_lastSelectedDiffOccurence = 0;
							}
						}
						else
						{
							if (++_lastSelectedDiffOccurence >= diff.OccurenceCount)
								_lastSelectedDiffOccurence = 0;
						}

						diff.BringIntoView(m_view, _lastSelectedDiffOccurence);
					}
				}
			}
		}

		/// <summary>
		/// On failure the error has already been reported and the window stays open.
		/// </summary>
		private void ButtonResolveAsControllerVersion_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow.RunTryCatchBlock(() =>
			{
				if (ProgramUploadCheck.ResolveAsControllerVersion(_compare, this))
				{
					this.DialogResult = true;
				}
			});
		}
	}
}

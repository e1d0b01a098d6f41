/*
 * Dialog that lists code-generation contexts and lets the user pick one. The window's DataContext
 * is the context list, and SelectedContext holds the choice. The first context starts out
 * selected. The Select button ends the dialog with a true result.
 */
using System;

using Jalvador.SharedLibrary;
using Jalvador.Themes;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Jalvador.MotionPerfect
{
	public partial class SelectBasicProgram : TWindow, INotifyPropertyChanged, IHelp
	{
		private MinoLinCodeGeneratorFactory.GenerateCodeContext _selectedContext;

		#region IHelp Members

		public string HelpKeyword
		{
			get { return nameof(MotionPerfect); }
		}

		#endregion

		public MinoLinCodeGeneratorFactory.GenerateCodeContext SelectedContext
		{
			get { return _selectedContext; }
			set
			{
				// Raises PropertyChanged only on a real change, which keeps bindings from looping.
				if (_selectedContext != value)
				{
					_selectedContext = value;
					NotifyPropertyChanged("SelectedContext");
				}
			}
		}

		public SelectBasicProgram(IEnumerable<MinoLinCodeGeneratorFactory.GenerateCodeContext> contexts)
		{
			// An empty list leaves SelectedContext null. The selection is set before the XAML
			// loads.
			SelectedContext = contexts.FirstOrDefault();
			this.DataContext = contexts;
			InitializeComponent();
		}

		private void OnSelectClick(object sender, RoutedEventArgs e)
		{
			// In a window shown as a modal dialog, setting DialogResult also closes it.
			this.DialogResult = true;
		}

		#region PropertyChanged

		/// <summary>Occurs when a property value changes.</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}

/*
 * Code-behind for the capture settings pane, bound to a ScopeCaptureSettings object.
 * InitFromSettings must run first: it sets Settings and the DataContext, registers the block data
 * ranges on the global exclude list, and subscribes to each range's changes. After that, edits to
 * a range's StartAddress, Count or Step make the capture range selector re-check itself. The add
 * and remove buttons edit the range list, and the collection-changing handler keeps the per-range
 * subscriptions in step. Ticking the FIFO option shows an experimental-feature warning that the
 * user can turn off for good.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Interaktionslogik für OscilloscopeConfigurationPane.xaml
    /// </summary>
    public partial class OscilloscopeConfiguration : UserControl
    {
		/// <summary>
		/// Stays null until InitFromSettings is called, and every other member dereferences it.
		/// </summary>
		public ScopeCaptureSettings Settings { get; private set; }
		public OscilloscopeConfiguration()
        {
            InitializeComponent();
        }

		public void InitFromSettings(ScopeCaptureSettings settings)
		{
			DataContext = Settings = settings;

			AddBlockRangesToGlobalExcludeList();
		}

		public void AddBlockRangesToGlobalExcludeList()
		{
			Settings.AddBlockRangesToGlobalExcludeList();
			// Unsubscribing before subscribing keeps exactly one handler even when this is called
			// more than once.
			Settings.BlockDataRanges.CollectionChanging -= OnBlockDataRanges_CollectionChanging;
			Settings.BlockDataRanges.CollectionChanging += OnBlockDataRanges_CollectionChanging;
			foreach(var r in Settings.BlockDataRanges)
			{
				r.PropertyChanged -= OnRange_PropertyChanged;
				r.PropertyChanged += OnRange_PropertyChanged;
			}
        }
		public void RemoveBlockRangesFromGlobalExcludeList()
		{
			// Remove first, so that Cursors will be updated;
			foreach (var r in Settings.BlockDataRanges)
				r.PropertyChanged -= OnRange_PropertyChanged;
	
			// Reverses AddBlockRangesToGlobalExcludeList, detaching every handler before the
			// settings drop the ranges from the list.
			Settings.BlockDataRanges.CollectionChanging -= OnBlockDataRanges_CollectionChanging;
			Settings.RemoveBlockRangesFromGlobalExcludeList();
		}

		void OnBlockDataRanges_CollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			// Add hooks the items in StartIndex..StartIndex+Count-1; every other action unhooks
			// the items in that span.
			if (args.Action == NotifyCollectionChangingAction.Add)
			{
				for(int n = args.StartIndex, nEnd = args.StartIndex + args.Count; n < nEnd; n++)
				{
					var newRange = Settings.BlockDataRanges[n];
					newRange.PropertyChanged -= OnRange_PropertyChanged;
					newRange.PropertyChanged += OnRange_PropertyChanged;
				}
			}
			else
			{
				for (int n = args.StartIndex, nEnd = args.StartIndex + args.Count; n < nEnd; n++)
				{
					var oldRange = Settings.BlockDataRanges[n];
					oldRange.PropertyChanged -= OnRange_PropertyChanged;
				}
			}
		}

		void OnRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to these three properties trigger a range check; other properties are
			// ignored.
			if (e.PropertyName == nameof(ScopeTableDataRange.StartAddress)
				|| e.PropertyName == nameof(ScopeTableDataRange.Count)
				|| e.PropertyName == nameof(ScopeTableDataRange.Step))
				__SelectCaptureRange.CheckRange();
		}

		void AddRange_Click(object sender, RoutedEventArgs e)
		{
			var newRange = new ScopeTableDataRange();
			// Ranges added from the pane are flagged for the global exclusion list.
			newRange.AddToGlobalExclusionList = true;
			Settings.BlockDataRanges.Add(newRange);
		}

		void RemoveRange_Click(object sender, RoutedEventArgs e)
		{
			var range = (sender as FrameworkElement)?.DataContext as ScopeTableDataRange;
			Settings.BlockDataRanges.Remove(range);
			// The flag is cleared after the range leaves the collection.
			range.AddToGlobalExclusionList = false;
		}

        internal void Reset()
        {
			Settings.Reset();
        }

		void UseFIFO_Checked(object sender, RoutedEventArgs e)
		{
			Properties.Settings settings = Properties.Settings.Default;

			// Nothing is shown before the control has loaded or once the user has turned the
			// warning off.
			if (!this.IsLoaded || !settings.DisplayFIFOWarningMessage)
				return;

			var cb = new MessageWithCheckBox(Localizable.StrUsingFIFOForDataTransferIsStillExperimental__);
			MPMessageBox.Show(MPMessageBox.Outlook.Normal, Window.GetWindow(this), Localizable.StrUsingFIFOForDataTransfer, cb, true);
			// Ticking the box saves the choice and pushes the changed settings to the other
			// application domains.
			if (cb.IsChecked)
			{
				settings.DisplayFIFOWarningMessage = false;
				settings.Save();
				MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
			}
		}
	}
}

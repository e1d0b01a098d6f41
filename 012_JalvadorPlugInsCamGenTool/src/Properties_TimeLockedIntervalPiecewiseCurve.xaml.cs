/*
 * Edits the control points of a TimeLockedIntervalPiecewiseCurve in a WPF grid, showing every
 * point except the first as a PointProxy row. When the data context changes, the control picks a
 * PointViewModel for the curve, subscribes to the curve's ControlPoints and rebuilds the rows;
 * every later collection change rebuilds them again from scratch. The insert, delete, cut, copy,
 * paste and CSV import/export commands change the curve through its Interpolator inside
 * SuppressEvents and EditableObjectScopeHelper scopes. Each PointProxy passes its point's property
 * changes on to the grid and writes grid edits back to the point, setting IsModified on the
 * control.
 */
namespace Jalvador.PlugIns.CamGenTool
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Jalvador.BaseLib;
	using Jalvador.ProfilesLib.Factories;
	using Jalvador.ProfilesLib.Logic;
	using Jalvador.ProfilesLib.Models;
	using Jalvador.SharedLibrary;

	public partial class Properties_TimeLockedIntervalPiecewiseCurve : UserControlWithBindingProxy
	{
		/// <summary>
		/// The control-point collection this control is currently subscribed to, kept so the
		/// handler can be detached when the data context changes.
		/// </summary>
		private INotifyCollectionChanged _currentCollection = null;
		/// <summary>
		/// Chosen by the factory for the current curve and null when the data context is not a
		/// curve; every PointProxy.Value reads and writes through it.
		/// </summary>
		private PointViewModel _pointViewModel = null;
		/// <summary>
		/// The row proxies, one for each control point after the first. The grid is bound to this
		/// one instance, so clearing and refilling it updates the grid without rebinding.
		/// </summary>
		private ObservableCollection<PointProxy> _points = new ObservableCollection<PointProxy>();

		public Properties_TimeLockedIntervalPiecewiseCurve()
			: base()
		{
			// Each channel registered on Proxy exposes one curve property to the XAML bindings;
			// OutputType is registered read-only.
			_ = Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>(nameof(OutputType), typeof(TimeLockedIntervalPiecewiseCurve)));
			_ = Proxy.AddChannel(new BindingTargetProxyChannel<uint>(nameof(TimeLockedIntervalPiecewiseCurve.TableStart), typeof(TimeLockedIntervalPiecewiseCurve)));
			_ = Proxy.AddChannel(new BindingTargetProxyChannel<TimeLockedIntervalPiecewiseCurve.StartInfo>(nameof(TimeLockedIntervalPiecewiseCurve.StartAt), typeof(TimeLockedIntervalPiecewiseCurve)));
			_ = Proxy.AddChannel(new BindingTargetProxyChannel<double>(nameof(TimeLockedIntervalPiecewiseCurve.FixedStart), typeof(TimeLockedIntervalPiecewiseCurve)));
			_ = Proxy.AddChannel(new BindingTargetProxyChannel<Curve>(nameof(TimeLockedIntervalPiecewiseCurve.PreviousProfile), typeof(TimeLockedIntervalPiecewiseCurve)));
			_ = Proxy.AddChannel(new BindingTargetProxyChannel<IEnumerable<Curve>>(nameof(TimeLockedIntervalPiecewiseCurve.PreviousProfiles), typeof(TimeLockedIntervalPiecewiseCurve)));

			this.DataContextChanged += OnDataContextChanged;

			InitializeComponent();

			__grid.ItemsSource = _points;
		}

		public override String HelpKeyword
		{
			get { return "CamGen/Profile_Types_Speed"; }
		}

		public PointViewModel PointViewModel
		{
			get { return _pointViewModel; }
		}

		/// <summary>
		/// Detaches from the old collection before any state is replaced, so the old curve no
		/// longer triggers rebuilds.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_currentCollection != null)
			{
				_currentCollection.CollectionChanged -= OnCollectionChanged;
			}

			// The value column header and the fixed-start radio button both take the view model's
			// display name, so they name the property the Value column edits.
			if (e.NewValue is TimeLockedIntervalPiecewiseCurve curve)
			{
				_currentCollection = curve.ControlPoints;
				_pointViewModel = PointViewModelFactory.CreatePointViewModel(curve);
				__columnValue.Header = _pointViewModel.PropertyDisplayName;
				__radioStartFixed.Content = _pointViewModel.PropertyDisplayName;
			}
			else
			{
				_pointViewModel = null;
			}
			NotifyPropertyChanged(nameof(PointViewModel));

			if (_currentCollection != null)
			{
				_currentCollection.CollectionChanged += OnCollectionChanged;
			}

			// Calling the handler with null arguments forces an immediate rebuild for the new
			// context; OnCollectionChanged ignores its arguments and reads DataContext itself.
			OnCollectionChanged(_currentCollection, null);
		}

		/// <summary>
		/// Disposes every old proxy first, so each one detaches its PropertyChanged handler from
		/// its point, then rebuilds all rows. Skip(1) hides the first control point: a curve with 4
		/// control points gives 3 rows. IsModified is set on every rebuild, including the one
		/// caused by a context change.
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			TimeLockedIntervalPiecewiseCurve curve = this.DataContext as TimeLockedIntervalPiecewiseCurve;
			foreach (var point in _points) { point.Dispose(); }
			_points.Clear();
			if (curve != null)
			{
				foreach (var item in curve.ControlPoints.Skip(1))
				{
					_points.Add(new PointProxy(item as IntervalControlPoint, curve, this));
				}
			}

			this.IsModified = true;
		}

		/// <summary>
		/// Row position for a new point: just after the selected row, or at the end when nothing is
		/// selected; -1 when there is no curve. With 3 rows and row 1 selected it gives 2; with no
		/// selection it gives 3.
		/// </summary>
		private Int32 InsertIndexFromSelection
		{
			get
			{
				if (this.DataContext is TimeLockedIntervalPiecewiseCurve)
				{
					Int32 count = _points.Count; // = curve.ControlPoints.Count - 1
					if (__grid.SelectedIndex < 0) { return count; }
					return __grid.SelectedIndex + 1;
				}
				return -1;
			}
		}

		private void Cmd_Insert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (this.DataContext is TimeLockedIntervalPiecewiseCurve curve)
			{
				// Leaves CanExecute unchanged when the data context is not a curve.
				e.CanExecute = !(this.InsertIndexFromSelection == -1);
			}
		}

		private void Cmd_Insert_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try 
			{
				TimeLockedIntervalPiecewiseCurve curve = this.DataContext as TimeLockedIntervalPiecewiseCurve;
				if (curve != null)
				{
					Int32 index = InsertIndexFromSelection;
					// Index 0 is skipped because the row at index - 1 is used as the reference
					// point; an empty grid with no selection gives 0, so nothing is inserted.
					if (index > 0)
					{
						Double newdelta = 0;
						Double newx = 0;
						Double newvalue = 0;
						Int32 controlCount = _points.Count;
						// Reads rows from __grid.Items, which is taken to be in the same order as
						// _points.
						IntervalControlPoint before = (__grid.Items[index - 1] as Properties_TimeLockedIntervalPiecewiseCurve.PointProxy).Point;
						newx = before.X;
						if (index < controlCount)
						{
							// Inbetween
							IntervalControlPoint after = (__grid.Items[index] as Properties_TimeLockedIntervalPiecewiseCurve.PointProxy).Point;
							// Between two rows the new point averages its neighbours: before with
							// Delta 2 and value 10, after with Delta 4 and value 20, gives Delta 3
							// and value 15. In both cases the new point takes before.X.
							newdelta = (before.Delta + after.Delta) * 0.5;
							newvalue = (_pointViewModel.GetValue(before) + _pointViewModel.GetValue(after)) * 0.5;
						}
						else 
						{
							// Last
							newdelta = before.Delta;
							newvalue = _pointViewModel.GetValue(before);
						}

						// Insert
						using (curve.SuppressEvents(true))
						using (new EditableObjectScopeHelper(curve))
						{
							// Create point
							IntervalControlPoint newpoint = curve.Interpolator.InsertControlPoint(newx, newvalue, ProfilePointType.Point) as IntervalControlPoint;
							// Delta is set before the scopes are disposed, so it is part of the
							// same edit as the insertion.
							if (newpoint != null)
							{
								newpoint.Delta = newdelta;
							}
						}

						// Select point
						__grid.SelectedIndex = index;
					}
				}
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.PlugIns.CamGenTool.Properties.Localizable.TitleCanNotInsertPoint, ex);
			}
		}

		private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			BasePiecewiseProfileControlPoint point = __grid.SelectedItem is Properties_TimeLockedIntervalPiecewiseCurve.PointProxy ? (__grid.SelectedItem as Properties_TimeLockedIntervalPiecewiseCurve.PointProxy).Point : null;
			// Delete is allowed only for a point that is unlocked and not the first, and only
			// while more than one row exists, so the last row can never be removed.
			e.CanExecute = point != null && !point.IsXLocked && !point.IsYLocked && !point.IsFirst && _points.Count > 1;
		}

		/// <summary>
		/// Shared by Delete and Cut. It checks the same conditions as Cmd_Delete_CanExecute again
		/// before changing the curve.
		/// </summary>
		private void DeleteSelectedCore(Boolean putToClipboard)
		{
			try
			{
				TimeLockedIntervalPiecewiseCurve curve = this.DataContext as TimeLockedIntervalPiecewiseCurve;
				if (curve != null)
				{
					BasePiecewiseProfileControlPoint point = __grid.SelectedItem is Properties_TimeLockedIntervalPiecewiseCurve.PointProxy ? (__grid.SelectedItem as Properties_TimeLockedIntervalPiecewiseCurve.PointProxy).Point : null;
					if (point != null && !point.IsXLocked && !point.IsYLocked && !point.IsFirst && _points.Count > 1)
					{
						// This is the index in ControlPoints, which includes the hidden first
						// point. It is later used as the grid selection, moved back by one when it
						// lies past the last row.
						Int32 index = curve.ControlPoints.IndexOf(point);

						using (curve.SuppressEvents(true))
						using (new EditableObjectScopeHelper(curve))
						{
							// Put point to clipboard
							if (putToClipboard)
							{
								// If the clipboard write fails during a Cut, the method returns
								// without removing the point or changing the selection.
								if (ClipboardHelper.SafeSetText(point.ToString(",")) != OperationResult.OK) return;
							}

							// Remove from collection
							curve.Interpolator.RemoveControlPoint(point);
						}

						// Control index of the selected point
						if (index > (_points.Count - 1)) { index--; } 
						__grid.SelectedIndex = index;
					}
				}
			}
			catch (Exception ex) 
			{
				MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.PlugIns.CamGenTool.Properties.Localizable.TitleCanNotDeletePoint, ex);
			}
		}

		private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			DeleteSelectedCore(false);
		}

		private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			Cmd_Delete_CanExecute(sender, e);
		}

		private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			DeleteSelectedCore(true);
		}

		private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			BasePiecewiseProfileControlPoint point = __grid.SelectedItem is PointProxy ? (__grid.SelectedItem as PointProxy).Point : null;
			// Copy works on any selected row, including locked points.
			e.CanExecute = point != null;
		}

		private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			BasePiecewiseProfileControlPoint point = __grid.SelectedItem is PointProxy ? (__grid.SelectedItem as PointProxy).Point : null;
			if (point != null)
			{
				ClipboardHelper.SafeSetText(point.ToString(","));
			}
		}

		/// <summary>
		/// Parses text into points, then applies them. When nothing parses it throws
		/// ApplicationException, which the callers' RunTryCatchBlock wrappers receive.
		/// </summary>
		private void PasteFromText(String text, PointProxy insertAfter)
		{
			TimeLockedIntervalPiecewiseCurve curve = this.DataContext as TimeLockedIntervalPiecewiseCurve;

			using (curve.SuppressEvents(true))
			using (new EditableObjectScopeHelper(curve))
			{
				// Read lines
				var lines = CSVFile.ImportCSV(text, new Char[] { ',', ';', ' ', '\t', ':' }, null);

				// Create collection of the new points
				var points = new List<ImportPoint>();
				foreach (var line in lines)
				{
					// Each line is split on comma, semicolon, space, tab or colon. Only lines with
					// at least two fields are used; the first field is X and the second is the
					// displayed value.
					if (line.Length >= 2)
					{
						// First parse piecewiseprofile
						Double x = 0;
						Double y = 0;
						try
						{
							x = SectorReader.ReadDouble(line[0]);
							y = SectorReader.ReadDouble(line[1]);
						}
						catch (Exception ex)
						{
							Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
							// An unparsable line is logged and skipped, so the remaining lines are
							// still imported.
							continue;
						}

						// and then create point
						ImportPoint newpoint = new ImportPoint() { X = x };
						// The value goes through the view model, so it lands on the same property
						// that the Value column shows.
						_pointViewModel.SetValue(newpoint, y);
						points.Add(newpoint);
					}
				}

				if (points.Count == 0)
				{
					throw new ApplicationException(Jalvador.PlugIns.CamGenTool.Properties.Localizable.StrNoPointsImported);
				}

				// Insert, replace or create new
				if (points.Count == 1)
				{
					// A single pasted point is placed relative to an existing X. If the selected
					// row is at X 100 and "20,5" is pasted, the new point is at X 120 with value
					// 5; with no selection it goes to MaxLogicalX + 20.
					if (insertAfter != null)
					{
						// Insert after selected point (relative point to the last one)
						ProfileControlPoint point = curve.Interpolator.InsertControlPoint(insertAfter.X, _pointViewModel.GetValue(points[0]), ProfilePointType.Point);
						if (point != null)
						{
							point.X += points[0].X;
						}
					}
					else
					{
						// Add to end (relative to the last point)
						curve.Interpolator.InsertControlPoint(curve.MaxLogicalX + points[0].X, _pointViewModel.GetValue(points[0]), ProfilePointType.Point);
					}
				}
				else
				{
					// Two or more points replace all control points of the curve.
					curve.Interpolator.ReplaceControlPoints(points);
				}
			}
		}

		private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled whenever the clipboard holds text; whether that text parses is only checked
			// when pasting.
			e.CanExecute = Clipboard.ContainsText();
		}

		private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var sector = this.DataContext as TimeLockedIntervalPiecewiseCurve;
			MPSingletons.MainWindow.RunTryCatchBlock(() =>
				{
					if (sector != null)
					{
						// Parse value from clibboard and continue
						String value = Clipboard.GetText();
						if (!String.IsNullOrWhiteSpace(value))
						{
							// The selected row becomes the anchor for a single pasted point; with
							// no selection the point is appended instead.
							PasteFromText(value, __grid.SelectedItem as PointProxy);
						}
					}
				}, true);
		}

		private void Cmd_ImportFromCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// "1000,12" 
		/// "1000.5,12.0" (Dot is a decimal seperator)
		/// "1000:23"
		/// "1000 32"
		/// </summary>
		private void Cmd_ImportFromCSV_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			MPSingletons.MainWindow.RunTryCatchBlock(() =>
				{
					FileOpenDialog fileDialog = new FileOpenDialog("csv");
					fileDialog.DefaultExt = "csv";
					fileDialog.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles;
					if (fileDialog.ShowDialog(this) != true) { return; }

					// Assume the Dot is the decimal separator
					using (StreamReader reader = new StreamReader(fileDialog.FileName))
					{
						// The whole file is passed with no anchor, so a one-line file appends
						// relative to MaxLogicalX and a file with several lines replaces every
						// point.
						PasteFromText(reader.ReadToEnd(), null);
					}
				}, true);
		}

		private void Cmd_ExportToCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// "1000,12" 
		/// "1000.5,12.0" (Dot is a decimal seperator)
		/// "1000:23"
		/// "1000 32"
		/// </summary>
		private void Cmd_ExportToCSV_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			MPSingletons.MainWindow.RunTryCatchBlock(() =>
				{
					FileSaveDialog fileDialog = new FileSaveDialog("csv");
					fileDialog.DefaultExt = "csv";
					fileDialog.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles;
					if (fileDialog.ShowDialog(this) != true) { return; }

					TimeLockedIntervalPiecewiseCurve sector = this.DataContext as TimeLockedIntervalPiecewiseCurve;
					if (sector != null)
					{
						// Assume the Dot is the decimal separator
						using (StreamWriter writer = new StreamWriter(fileDialog.FileName))
						{
							// Writes every control point except the hidden first one, using the
							// same point.ToString(",") text as Copy.
							var lines = sector.ControlPoints.Skip(1).Select(point => point.ToString(","));
							CSVFile.ExportCSV(lines.ToArray(), writer);
						}
					}
				}, true);
		}

		/// <summary>
		/// Commits the pending grid edit as soon as the drop-down closes, so the chosen point type
		/// reaches the bound proxy without waiting for the row to lose focus.
		/// </summary>
		private void OnComboBoxPointTypeDropDownClosed(object sender, EventArgs e)
		{
			// refresh on selection
			__grid.CommitEdit();
		}

		/// <summary>
		/// Static routed commands owned by this control; their display text comes from the
		/// localized resources.
		/// </summary>
		public static RoutedUICommand Cmd_Insert = new RoutedUICommand(Jalvador.PlugIns.CamGenTool.Properties.Localizable.ttInsertNewPoint, nameof(Cmd_Insert), typeof(Properties_TimeLockedIntervalPiecewiseCurve));
		public static RoutedUICommand Cmd_Delete = new RoutedUICommand(Jalvador.PlugIns.CamGenTool.Properties.Localizable.ttDeleteSelectedPoint, nameof(Cmd_Delete), typeof(Properties_TimeLockedIntervalPiecewiseCurve));
		public static readonly RoutedCommand Cmd_ImportFromCSV = new RoutedUICommand(Jalvador.PlugIns.CamGenTool.Properties.Localizable.StrImportFromCSV___, nameof(Cmd_ImportFromCSV), typeof(Properties_TimeLockedIntervalPiecewiseCurve));
		public static readonly RoutedCommand Cmd_ExportToCSV = new RoutedUICommand(Jalvador.PlugIns.CamGenTool.Properties.Localizable.StrSaveToCSVFile___, nameof(Cmd_ExportToCSV), typeof(Properties_TimeLockedIntervalPiecewiseCurve));

		/// <summary>
		/// Wraps one control point as a grid row and passes its PropertyChanged events on to the
		/// grid. It must be disposed before it is discarded so the point no longer holds its
		/// handler; OnCollectionChanged does this on every rebuild.
		/// </summary>
		public class PointProxy : NotifyPropertyChangedBase, IDisposable
		{
			private TimeLockedIntervalPiecewiseCurve _sector = null;
			private IntervalControlPoint _point = null;
			private Properties_TimeLockedIntervalPiecewiseCurve _control = null;

			public PointProxy(IntervalControlPoint point, TimeLockedIntervalPiecewiseCurve sector, Properties_TimeLockedIntervalPiecewiseCurve control)
			{
				_point = point;
				_sector = sector;
				_control = control;

				_point.PropertyChanged += OnPointPropertyChanged;
			}

			public Boolean HasError
			{
				get { return _point.HasError; }
			}

			public String PointError
			{
				get { return _point.PointError; }
			}

			public IntervalControlPoint Point
			{
				get { return _point; }
			}

			private void OnPointPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// Rename
				if (e.PropertyName == _control._pointViewModel.PropertyName)
				{
					NotifyPropertyChanged(nameof(Value));
				}
				else 
				{
					NotifyPropertyChanged(e.PropertyName);
				}
			}
			
			public Boolean IsSelected
			{
				get => _point.IsSelected;
				set 
				{
					if (value != this.IsSelected)
					{
						// Selection is written straight to the point without the curve scopes, and
						// it does not set IsModified.
						_point.IsSelected = value;
					}
				}
			}

			public Double Delta
			{
				get => _point.Delta;
				set
				{
					// Skipping equal values avoids an edit scope and a spurious IsModified for
					// writes that change nothing.
					if (value != this.Delta)
					{
						using (_sector.SuppressEvents(true))
						using (new EditableObjectScopeHelper(_sector))
						{
							_point.Delta = value;
						}
						_control.IsModified = true;
					}
				}
			}

			public Double X
			{
				get { return _point.X; }
			}

			public Double Value
			{
				// Reads through the control's current view model, so it relies on _pointViewModel
				// being set while rows exist.
				get => _control._pointViewModel.GetValue(_point);
				set
				{
					if (value != this.Value)
					{
						using (_sector.SuppressEvents(true))
						using (new EditableObjectScopeHelper(_sector))
						{
							_control._pointViewModel.SetValue(_point, value);
						}
						_control.IsModified = true;
					}
				}
			}

			public void Dispose()
			{
				// The null check lets Dispose run more than once; afterwards Point returns null.
				if (_point != null)
				{
					_point.PropertyChanged -= OnPointPropertyChanged;
					_point = null;
				}
			}
		}
	}
}

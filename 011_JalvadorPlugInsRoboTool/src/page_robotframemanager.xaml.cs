/*
 * A grid page that lists the controller's robot frames and offers Delete, Modify (dialog) and
 * Construct (wizard) commands. Each edit first checks that the robot is not moving and that no
 * defined robot has the frame active. ApplyChanges or RemoveFrames then writes through the command
 * queue in a cancelable background operation. The local frame is updated only after a successful
 * write. Changes to the millimeter or degree digit settings trigger one coalesced refresh of the
 * grid view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Jalvador;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// Interaction logic for Page_RobotFrameManager.xaml
	/// </summary>
	public partial class Page_RobotFrameManager : UserControl
	{
		/// <summary>
		/// This flag is true while a RefreshView call is queued, so further settings changes do not
		/// queue more calls.
		/// </summary>
		bool _refreshDeferred;

		private static Type ThisType = typeof(Page_RobotFrameManager);

		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
			nameof(IsReadOnly),
			typeof(bool),
			ThisType,
			new PropertyMetadata(BoxedBool.False));

		public bool IsReadOnly
		{
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		public static RoutedUICommand Cmd_Delete = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrDelete, "Cmd_Delete", ThisType);
		public static RoutedUICommand Cmd_Modify = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrModify_, "Cmd_Modify", ThisType);
		public static RoutedUICommand Cmd_Calibrate = new RoutedUICommand(Localizable.StrConstruct_, "Cmd_Calibrate", ThisType);

		/// <summary>
		/// This gives a default name to an empty frame slot before the edit dialog opens.
		/// </summary>
		private NextNameHelper _nextNameHelper = new NextNameHelper("rf", 1);

		public Page_RobotFrameManager()
		{
			DataContextChanged += (s, e) =>
			{
				var ds = this.GetDataContext<RoboDataService>();
				var rd = ds?.ControllerData;
				if (rd != null)
				{
					__dataGrid.ItemsSource = rd.RobotFrames;
					// The entry at position 0 is never preselected. The first valid frame after it
					// is chosen, or else the entry at position 1 if none is valid. This assumes
					// RobotFrames holds at least two entries.
					__dataGrid.SelectedItem = rd.RobotFrames.Skip(1).FirstOrDefault(f => f.IsValid) ?? rd.RobotFrames[1];
				}
				else
				{
					__dataGrid.ItemsSource = null;
				}
			};
			// A weak handler keeps the settings singleton from holding this page alive. The
			// finalizer removes it again.
			WeakEventManager<ApplicationSettingsBase, PropertyChangedEventArgs>.AddHandler(SharedLib_SettingsProxy.SharedLibSettingsInstance, nameof(ApplicationSettingsBase.PropertyChanged), OnSettings_PropertyChanged);
			InitializeComponent();
		}

		~Page_RobotFrameManager()
		{
			WeakEventManager<ApplicationSettingsBase, PropertyChangedEventArgs>.RemoveHandler(SharedLib_SettingsProxy.SharedLibSettingsInstance, nameof(ApplicationSettingsBase.PropertyChanged), OnSettings_PropertyChanged);
		}

		void OnSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the two digit-count settings change how the grid shows values, so other setting
			// changes are ignored.
			if (e.PropertyName == nameof(SharedLib_SettingsProxy.NumDigitsMillimeters_d3) || e.PropertyName == nameof(SharedLib_SettingsProxy.NumDigitsDegrees_d2))
			{
				DeferedRefresh();
			}
		}

		void DeferedRefresh()
		{
			// Several changes in a row queue a single refresh, which runs later at Background
			// priority.
			if (!_refreshDeferred)
			{
				_refreshDeferred = true;
				Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action) RefreshView);
			}
		}

		void RefreshView()
		{
			// The flag is cleared first, so a change that arrives during the refresh queues a new
			// one.
			_refreshDeferred = false;
			CollectionViewSource.GetDefaultView(__dataGrid.ItemsSource)?.Refresh();
		}

		private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !IsReadOnly && __dataGrid.SelectedIndex > -1;
		}

		private void Cmd_Delete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (__dataGrid.SelectedIndex < 0)
			{
				return;
			}
			// OfType is deferred, so the selection is read again each time this query is
			// enumerated, including inside RemoveFrames.
			var selected = __dataGrid.SelectedItems.OfType<RoboData.RobotFrame>();
			var rds = this.GetDataContext<RoboDataService>();
			if (rds == null)
			{
				return;
			}
			// The order is: no robot movement, then no active frame (which may reset active
			// frames), then user confirmation.
			if (!rds.EnsureNoRobotMovement() || !EnsureNotActive(selected, rds))
			{
				return;
			}
			if (RoboToolMainControl.AskConfirmDelete(this))
			{
				RemoveFrames(selected);
			}
		}

		/// <summary>
		/// Modify and double-click editing need exactly one selected row.
		/// </summary>
		private bool CanModify() => !IsReadOnly && __dataGrid.SelectedItems.Count == 1;

		private void Cmd_Modify_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanModify();
		}

		private void Cmd_Modify_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (__dataGrid.SelectedValue is RoboData.RobotFrame active)
			{
				EditFrame(active, null);
			}
		}

		/// <summary>
		/// focusedMember names the grid column to focus in the dialog. It is null when the dialog
		/// is opened from the command.
		/// </summary>
		private void EditFrame(RoboData.RobotFrame frame, string focusedMember)
		{
			var ds = this.GetDataContext<RoboDataService>();
			if (!ds.EnsureNoRobotMovement() || !EnsureNotActive(frame, ds))
			{
				return;
			}
			var rd = ds.ControllerData;
			var dlg = new RoboFramePropertyWindow(ds, rd.RobotFrames, frame.Index, focusedMember)
			{
				Owner = Window.GetWindow(this),
				BtnOKContent = Localizable.StrApply,
				Title = Localizable.StrRobotFrame,
				TitleWithIndex = string.Format(Localizable.StrRobotFrame_0_, frame.Index)
			};
			// An empty slot with no name gets a generated default name based on its index and the
			// existing frames.
			if (!dlg.Result.IsValid && string.IsNullOrEmpty(dlg.Result.Name))
			{
				dlg.Result.Name = _nextNameHelper.GetNextName(frame.Index, rd.RobotFrames);
			}
			// A cancelled or closed dialog returns false or null, and both leave the frame
			// unchanged.
			if (MPSingletons.MainWindow.ShowChildDialog(this, dlg, true).GetValueOrDefault())
			{
				ApplyChanges(frame, dlg.Result);
			}
		}

		private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (__dataGrid.SelectedItem == null || !CanModify())
			{
				return;
			}
			var active = __dataGrid.SelectedItem as RoboData.RobotFrame;
			var src = (DependencyObject)e.OriginalSource;
			// This walks up the visual tree to the nearest cell or column header. A double-click
			// on a header ends here without opening the editor.
			while (src != null && !(src is DataGridCell) && !(src is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				src = VisualTreeHelper.GetParent(src);
			}

			if (src == null)
			{
				return;
			}
			if (src is DataGridCell cell)
			{
				string member = null;
				var column = cell.Column;
				if (column != null)
				{
					// The column's member name tells the dialog which field was double-clicked.
					member = column.GetMemberName();
				}
				EditFrame(active, member);
			}
		}

		private void Cmd_Calibrate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !IsReadOnly && __dataGrid.SelectedIndex > -1;
		}

		private void Cmd_Calibrate_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var active = __dataGrid.SelectedItem as RoboData.RobotFrame;
			if (active == null)
			{
				return;
			}
			var ds = this.GetDataContext<RoboDataService>();
			if (ds == null)
			{
				return;
			}
			if (!ds.EnsureNoRobotMovement() || !EnsureNotActive(active, ds))
			{
				return;
			}
			var rd = ds?.ControllerData;
			// The wizard edits the same frame list, starting at the selected frame's index.
			var dlg = new FrameWizardWindow(ds, rd.RobotFrames, active.Index, Localizable.StrRobotFrameConstructor)
			{
				Owner = Window.GetWindow(this),
			};
			if (MPSingletons.MainWindow.ShowChildDialog(this, dlg, true).GetValueOrDefault())
			{
				ApplyChanges(active, dlg.Result);
			}
		}

		private void ApplyChanges(RoboData.RobotFrame target, RoboData.ToolOrFrame newData)
		{
			MPSingletons.MainWindow.RunTryCatchBlock(() =>
			{
				var data = this.GetDataContext<RoboDataService>();
				bool written = false;
				// Movement and the active frame are checked again inside the background operation,
				// because robot state may have changed while the dialog was open.
				CancelableOperation.ExecuteInThread(oc =>
				{
					if (!data.EnsureNoRobotMovement(oc) || !EnsureNotActive(target, data))
					{
						return;
					}
					CancelableOperation.Progress.LogMessage(Localizable.StrWritingControllerData_);
					var queue = MPSingletons.CommandQueue;
					var nu = new named_orientation_t();
					// The edited data is copied into a new communication record before it is sent.
					newData.ToCommData(nu);
					if (!ROBOT_FRAME.ExecuteSet(queue, nu, oc))
					{
						Extensions.ThrowCommandError(oc);
						return;
					}
					// written is set only after ExecuteSet succeeds. It is then read after
					// ExecuteInThread returns, so a failed or cancelled write leaves the local
					// frame unchanged.
					written = true;
				}, new SimpleCommunicationsContext(), 500);
				if (written)
				{
					target.Set(newData);
				}
			});
		}

		void RemoveFrames(IEnumerable<RoboData.RobotFrame> selected)
		{
			MPSingletons.MainWindow.RunTryCatchBlock(() =>
			{
				var data = this.GetDataContext<RoboDataService>();
				if (data == null)
				{
					return;
				}
				CancelableOperation.ExecuteInThread(oc =>
				{
					if (!data.EnsureNoRobotMovement(oc))
					{
						return;
					}
					CancelableOperation.Progress.LogMessage(Localizable.StrWritingControllerData_);
					var queue = MPSingletons.CommandQueue;
					// When every frame slot is selected, one delete-all command replaces the
					// per-frame deletes.
					if (selected.Count() == RoboData.MaxRobotFrames)
					{
						if (!ROBOT_FRAME.ExecuteDeleteAll(queue, oc))
						{
							Extensions.ThrowCommandError(oc);
							return;
						}
					}
					else
					{
						foreach (var frame in selected.OfType<RoboData.RobotFrame>().ToArray())
						{
							// A frame that is not valid has nothing stored to delete, so it is
							// skipped.
							if (!frame.IsValid)
							{
								continue;
							}
							if (!ROBOT_FRAME.ExecuteDelete(queue, frame.Index, oc))
							{
								Extensions.ThrowCommandError(oc);
							}
						}
					}
				}, new SimpleCommunicationsContext(), 500);
			});
		}

		private bool EnsureNotActive(RoboData.RobotFrame frame, RoboDataService data)
		{
			return EnsureNotActive(new[] { frame }, data);
		}

		private bool EnsureNotActive(IEnumerable<RoboData.RobotFrame> frames, RoboDataService data)
		{
			// A frame counts as active when a defined robot's ActiveRobotFrameId equals its index.
			// The callback receives the conflicts found, and the robot indices in them are
			// collected in a set, so each affected robot is reset only once.
			return this.EnsureNotActive(
				frames.Select(f => f.Index),
				data,
				(r, f) => r.IsDefined && r.DynamicData.ActiveRobotFrameId == f,
				Localizable.StrActiveFrame,
				Localizable.StrActiveRobotFrameForRobotXMsg,
				lst =>
				{
					CancelableOperation.ExecuteInThread(oc =>
					{
						var affectedRobots = new HashSet<int>();
						foreach (var maskedRobots in lst.Values)
						{
							foreach (var robot in maskedRobots)
							{
								affectedRobots.Add(robot);
							}
						}
						foreach (var robotIdx in affectedRobots)
						{
							// This makes frame 0 active for the robot, addressed by its first
							// axis. Any failure throws, carrying the command's error string.
							if (!ROBOT_FRAME.ExecuteSetActive(MPSingletons.CommandQueue, 0, data.ControllerData.Robots[robotIdx].FirstAxis, oc))
							{
								throw new ApplicationException(oc.Error.ErrorString);
							}
						}
					}, new SimpleCommunicationsContext(), 500);
				});
		}
	}
}

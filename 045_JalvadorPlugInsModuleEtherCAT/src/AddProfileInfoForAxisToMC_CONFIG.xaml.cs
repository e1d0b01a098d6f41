/*
 * A dialog that writes DRIVE_MODE and DRIVE_PROFILE entries into the project's MC_CONFIG
 * configuration for the axes the user ticks, with both values taken from one ProfileInfo_t. When
 * the window loads, it initializes any EtherCAT module controls that are not yet initialized,
 * collects their axes, and builds one AxisInfo row per controller axis. MyContext is the binding
 * source: it holds those rows and keeps HasAnythingSelected current by listening to each row's
 * IsSelected changes. OnAdd_Click confirms with the user and looks up each selected axis's
 * existing entries. It warns if any existing value differs, then updates or adds entries through
 * SetParam and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for AddProfileInfoForAxisToMC_CONFIG.xaml
	/// </summary>
	public partial class AddProfileInfoForAxisToMC_CONFIG : Jalvador.Themes.TWindow, IHelp
	{
		public string HelpKeyword
		{
			get
			{
				return "MotionPerfect/EtherCAT_Device_Network_Configuration";
			}
		}

		public AddProfileInfoForAxisToMC_CONFIG(ProfileInfo_t profileInfo)
		{
			// The context is set before InitializeComponent so the XAML bindings find MyContext as
			// soon as they are built.
			this.DataContext = _myContext = new MyContext(profileInfo);

			InitializeComponent();

			// Module initialization waits until Loaded and runs through
			// CancelableOperation.ExecuteInThread inside RunTryCatchBlock, with 1000 passed as the
			// last argument.
			this.Loaded += (o, e) =>
				{
					MPSingletons.MainWindow.RunTryCatchBlock(() =>
						{
							CancelableOperation.ExecuteInThread(context =>
								{
									var contoller = MPSingletons.Controller;

									// Make sure modules are initialized
									var ecatAxes = new List<EtherCATAxis>();

									foreach (var ecatModCtrl in contoller.Modules.OfType<EtherCATModuleControl>())
									{
										// A module must be initialized before its Axes list is
										// read; modules whose Axes is null add nothing.
										if (ecatModCtrl.IsInitialized == false)
										{
											ecatModCtrl.Initialize(false, false, context);
										}
										var ecatAxes_ = ecatModCtrl.Axes;
										if (ecatAxes_ != null)
										{
											ecatAxes.AddRange(ecatAxes_);
										}
									}

									// Every controller axis gets a row. ea is the EtherCAT axis
									// whose Axis is that exact object, or null if none matches, so
									// axes that are not EtherCAT still appear. Assigning Axes
									// rewires selection tracking and recomputes
									// HasAnythingSelected.
									_myContext.Axes =
										(from a in contoller.Axes
										let ea = ecatAxes.FirstOrDefault(ea_ => object.ReferenceEquals(ea_.Axis, a))
										select new AxisInfo(a, ea)).ToArray();
								}, new SimpleCommunicationsContext(), 1000);
						});
				};
		}

		private MyContext _myContext;

		private void OnAdd_Click(object sender, RoutedEventArgs e)
		{
			var project = MPSingletons.MainWindow.Project;
			// A null project means the configuration can't be edited; the error shown says the
			// software must be in sync mode.
			if (project == null)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Properties.Localizable.StrAddProfileToMC_CONFIG,
					Properties.Localizable.StrSoftwareHasToBeInSyncModeInOrderToModifyMC_CONFIGFile_, true);
				return;
			}
			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this,
				Properties.Localizable.StrAddProfileToMC_CONFIG, Properties.Localizable.StrThisWillModifyMC_CONFIGFile__, TaskDialogButton.Cancel | TaskDialogButton.OK, TaskDialogResult.Cancel, true) != TaskDialogResult.OK)
			{
				return;
			}
			var mc_Context = project.CreateConfigurationContext();
			// For a selected axis with Index 3, the modifier is "AXIS(3)", and DRIVE_MODE and
			// DRIVE_PROFILE are looked up under it; either lookup may be null. The query is
			// deferred, so each later enumeration (both foreach loops and Count()) rebuilds these
			// objects and calls FindParameter again.
			var selectedAxisParams = _myContext.Axes.Where(a => a.IsSelected).Select(a => new { Axis = a, AxisIndex = a.Axis.Index }).Select(a => new { axisAndIndex = a, modifier = string.Format("AXIS({0})", a.AxisIndex) }).Select(a => new
				{
					axisIndex = a.axisAndIndex.AxisIndex,
					modifier = a.modifier,
					ParamDriveMode = mc_Context.FindParameter("DRIVE_MODE", a.modifier),
					ParamDriveProfile = mc_Context.FindParameter("DRIVE_PROFILE", a.modifier)
				});

			var profileInfo = _myContext.ProfileInfo;

			// DRIVE_MODE text is derived from the first AxisType entry, and DRIVE_PROFILE is
			// ProfileNo as decimal text; existing values are compared to these as strings.
			string newDrive_Mode = Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog.EtherCATDeviceProfileBase.AtypeToDRIVE_MODE((int)profileInfo.AxisType[0]).ToString();
			string newDrive_Profile = profileInfo.ProfileNo.ToString();
			bool hasMissingParam = false;
			bool hasOldValue = false;

			// After the loop, hasMissingParam is true when any entry is absent or differs, and
			// hasOldValue only when an existing entry differs. If every entry exists and matches,
			// nothing is written, but Save still runs.
			foreach (var av in selectedAxisParams)
			{
				if (av.ParamDriveMode == null)
				{
					hasMissingParam = true;
				}
				if (av.ParamDriveMode != null && av.ParamDriveMode.Value != newDrive_Mode)
				{
					hasOldValue = true;
					hasMissingParam = true;
				}
				if (av.ParamDriveProfile == null)
				{
					hasMissingParam = true;
				}
				if (av.ParamDriveProfile != null && av.ParamDriveProfile.Value != newDrive_Profile)
				{
					hasOldValue = true;
					hasMissingParam = true;
				}
			}
			if (hasOldValue)
			{
				// The singular message is used when exactly one axis is selected, and the plural
				// one otherwise.
				if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Properties.Localizable.StrModifyingMC_CONFIG,
					(selectedAxisParams.Count() == 1 ? Properties.Localizable.StrDRIVE_MODEOrDRIVE_PROFILE__ForAxis__Message : Properties.Localizable.StrDRIVE_MODEOrDRIVE_PROFILE__For_Axes__Message),
					TaskDialogButton.Cancel | TaskDialogButton.OK, TaskDialogResult.Cancel, true) != TaskDialogResult.OK)
				{
					return;
				}
			}
			if (hasMissingParam)
			{
				// Every selected axis is rewritten, including those whose entries already match,
				// and the comments come from MyContext.
				foreach (var av in selectedAxisParams)
				{
					var modifier = av.modifier;

					SetParam(mc_Context, av.ParamDriveMode, "DRIVE_MODE", modifier, newDrive_Mode, _myContext.CommentMode);
					SetParam(mc_Context, av.ParamDriveProfile, "DRIVE_PROFILE", modifier, newDrive_Profile, _myContext.CommentProfile);
				}
			}

			mc_Context.Save();
			DialogResult = true;
		}
		/// <summary>
		/// An existing parameter is overwritten in place. Otherwise a line is added: for
		/// "DRIVE_MODE", "AXIS(3)" and "5", it becomes "DRIVE_MODE AXIS(3) = 5", and the comment is
		/// set on each returned parameter. A null result from AddParameters skips the comment.
		/// </summary>
		private static void SetParam(IMCConfigParameterEditor mc_Context, IMCConfigParameter oldParam, string paramName, string modifier, string value, string comment)
		{
			if (oldParam != null)
			{
				oldParam.Value = value;
				oldParam.Comment = comment;
			}
			else
			{
				var addedParams = mc_Context.AddParameters(string.Format("{0} {1} = {2}", paramName, modifier, value));
				if (addedParams != null)
				{
					foreach (var addedParam in addedParams)
					{
						addedParam.Comment = comment;
					}
				}
			}
		}

		/// <summary>
		/// One row per controller axis. EtherCATAxis may be null, and both setters notify only on a
		/// real change (reference change for EtherCATAxis).
		/// </summary>
		private class AxisInfo : NotifyPropertyChangedBase
		{
			public AxisInfo(IAxis axis, EtherCATAxis ecatAxis)
			{
				this.Axis = axis;
				this.EtherCATAxis = ecatAxis;
			}

			public IAxis Axis
			{
				get;
				private set;
			}
			private EtherCATAxis _etherCATAxis;
			public EtherCATAxis EtherCATAxis
			{
				get
				{
					return _etherCATAxis;
				}
				set
				{
					if (!object.ReferenceEquals(_etherCATAxis, value))
					{
						_etherCATAxis = value;
						NotifyPropertyChanged("EtherCATAxis");
					}
				}
			}

			private bool _isSelected;
			public bool IsSelected
			{
				get
				{
					return _isSelected;
				}
				set
				{
					if (_isSelected != value)
					{
						_isSelected = value;
						NotifyPropertyChanged("IsSelected");
					}
				}
			}
		}

		private class MyContext : NotifyPropertyChangedBase
		{
			public MyContext(ProfileInfo_t profileInfo)
			{
				this.ProfileInfo = profileInfo;
				// CommentMode is prefilled from the first AxisType entry, while CommentProfile
				// starts null until edited.
				this.CommentMode = EtherCATCtrlModeConverter.ModeToString((int)profileInfo.AxisType[0]);
			}

			public ProfileInfo_t ProfileInfo
			{
				get;
				private set;
			}

			private AxisInfo[] _axes;
			public AxisInfo[] Axes
			{
				get
				{
					return _axes;
				}
				set
				{
					if (_axes != value)
					{
						// The old rows are detached before the swap so they stop updating
						// HasAnythingSelected; the new rows are attached afterwards.
						AttachOrDetachToPropertyChanged(_axes, false);
						_axes = value;
						NotifyPropertyChanged("Axes");
						AttachOrDetachToPropertyChanged(_axes, true);
						UpdateHasAnythingSelected();
					}
				}
			}
			private bool _hasAnythingSelected;
			public bool HasAnythingSelected
			{
				get
				{
					return _hasAnythingSelected;
				}
				set
				{
					if (_hasAnythingSelected != value)
					{
						_hasAnythingSelected = value;
						NotifyPropertyChanged("HasAnythingSelected");
					}
				}
			}
			private string _commentMode;
			public string CommentMode
			{
				get
				{
					return _commentMode;
				}
				set
				{
					if (_commentMode != value)
					{
						_commentMode = value;
						NotifyPropertyChanged("CommentMode");
					}
				}
			}
			private string _commentProfile;
			public string CommentProfile
			{
				get
				{
					return _commentProfile;
				}
				set
				{
					if (_commentProfile != value)
					{
						_commentProfile = value;
						NotifyPropertyChanged("CommentProfile");
					}
				}
			}

			/// <summary>
			/// Removing the handler before adding it keeps a repeated attach from giving a row two
			/// subscriptions; a null array is ignored.
			/// </summary>
			private void AttachOrDetachToPropertyChanged(AxisInfo[] axes, bool attach)
			{
				if (axes == null)
				{
					return;
				}
				foreach (var a in axes)
				{
					a.PropertyChanged -= this.OnAxisPropertyChanged;
					if (attach)
					{
						a.PropertyChanged += this.OnAxisPropertyChanged;
					}
				}
			}
			private void OnAxisPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "IsSelected")
				{
					UpdateHasAnythingSelected();
				}
			}
			private void UpdateHasAnythingSelected()
			{
				// This is false when Axes is null or empty.
				this.HasAnythingSelected = _axes != null && _axes.Any(a => a.IsSelected);
			}
		}
	}
}

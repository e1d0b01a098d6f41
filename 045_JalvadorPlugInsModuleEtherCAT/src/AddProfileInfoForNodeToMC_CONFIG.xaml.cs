/*
 * A dialog that writes a single NODE_PROFILE(slot,address) entry into the project's MC_CONFIG
 * configuration for one ProfileInfo_t. The constructor fills the slot choices from the EtherCAT
 * module controls and preselects the first. OnAdd_Click confirms with the user, then scans the
 * existing parameters for a NODE_PROFILE entry matching the chosen Slot and Address. It updates
 * that entry after a warning, or appends a new line, and saves only when something changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for AddProfileInfoForNodeToMC_CONFIG.xaml
	/// </summary>
	public partial class AddProfileInfoForNodeToMC_CONFIG : Jalvador.Themes.TWindow, IHelp
	{
		public string HelpKeyword
		{
			get
			{
				return "MotionPerfect/EtherCAT_Device_Network_Configuration";
			}
		}

		public AddProfileInfoForNodeToMC_CONFIG(ProfileInfo_t profileInfo)
		{
			this.DataContext = _myContext = new MyContext(profileInfo);

			var controller = MPSingletons.Controller;
			// Slots are filled before InitializeComponent so the bindings read them at once; the
			// slot list is one entry per EtherCAT module control, in module order.
			_myContext.Slots = controller.Modules.OfType<EtherCATModuleControl>().Select(m => m.Module.Slot).ToArray();
			// FirstOrDefault yields 0 when there are no EtherCAT modules.
			_myContext.Slot = _myContext.Slots.FirstOrDefault();

			InitializeComponent();
		}

		private MyContext _myContext;

		private void OnAdd_Click(object sender, RoutedEventArgs e)
		{
			var project = MPSingletons.MainWindow.Project;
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

			IMCConfigParameter oldParam = null;

			// Only NODE_PROFILE entries with exactly two indexers that both parse as integers are
			// compared. Indexers "0" and "1001" match Slot 0 and Address 1001, and the first match
			// ends the scan.
			foreach (var param in mc_Context.Parameters)
			{
				IEnumerable<string> arrayIndexers = null;
				string paramName = null;
				if (mc_Context.ParseParameterArrayIndexers(param, out paramName, out arrayIndexers))
				{
					if (paramName == "NODE_PROFILE")
					{
						var indexers = arrayIndexers.ToArray();
						if (indexers.Length == 2)
						{
							int slot, addr;
							if (int.TryParse(indexers[0], out slot) && int.TryParse(indexers[1], out addr))
							{
								if (slot == _myContext.Slot && addr == _myContext.Address)
								{
									oldParam = param;
									break;
								}
							}
						}
					}
				}
			}

			var newProfile_ = _myContext.ProfileInfo.ProfileNo.ToString();
			bool dirty = false;
			if (oldParam != null)
			{
				// The warning appears only when the stored value differs. An equal value, or a
				// declined warning, leaves dirty false, so nothing is saved, but the dialog still
				// closes with true.
				if (!string.Equals(oldParam.Value, newProfile_) &&
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Properties.Localizable.StrModifyingMC_CONFIG,
					Properties.Localizable.StrNODE_PROFILEHasAlreadyBeenDefined___Message, TaskDialogButton.Cancel | TaskDialogButton.OK, TaskDialogResult.Cancel, true) == TaskDialogResult.OK)
				{
					oldParam.Value = newProfile_;
					oldParam.Comment = _myContext.Comment;
					dirty = true;
				}
			}
			else
			{
				// With Slot 0, Address 1001 and ProfileNo 5, the added text is
				// "NODE_PROFILE(0,1001) = 5". dirty is set even when AddParameters returns null.
				var addedParams = mc_Context.AddParameters(string.Format("NODE_PROFILE({0},{1}) = {2}", _myContext.Slot, _myContext.Address, newProfile_));
				if (addedParams != null)
				{
					foreach (var addedParam in addedParams)
					{
						addedParam.Comment = _myContext.Comment;
					}
				}
				dirty = true;
			}
			if (dirty)
			{
				mc_Context.Save();
			}
			DialogResult = true;
		}

		private class MyContext : NotifyPropertyChangedBase
		{
			public MyContext(ProfileInfo_t profileInfo)
			{
				this.ProfileInfo = profileInfo;
			}

			public ProfileInfo_t ProfileInfo
			{
				get;
				private set;
			}
			private int[] _slots;
			public int[] Slots
			{
				get
				{
					return _slots;
				}
				set
				{
					if (_slots != value)
					{
						_slots = value;
						NotifyPropertyChanged("Slots");
					}
				}
			}
			/// <summary>
			/// This is computed on each read and is true only with two or more slots.
			/// </summary>
			public bool HasMultipleSlots
			{
				get
				{
					return _slots != null && _slots.Length > 1;
				}
			}
			private int _slot;
			public int Slot
			{
				get
				{
					return _slot;
				}
				set
				{
					if (_slot != value)
					{
						_slot = value;
						NotifyPropertyChanged("Slot");
					}
				}
			}
			private int _address;
			public int Address
			{
				get
				{
					return _address;
				}
				set
				{
					if (_address != value)
					{
						_address = value;
						NotifyPropertyChanged("Address");
					}
				}
			}
			private string _comment;
			public string Comment
			{
				get
				{
					return _comment;
				}
				set
				{
					if (_comment != value)
					{
						_comment = value;
						NotifyPropertyChanged("Comment");
					}
				}
			}
		}
	}
}

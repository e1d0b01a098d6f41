/*
 * Models the CoE object lists of the object selection dialog. Each entry holds an address plus an
 * optional data type, access and name. Reading those values asks the owning ViewModel to queue a
 * fetch on its ActionHelper, and the fetch fills in only the fields that are still missing.
 * Auto-detected entries come from the device's known objects; custom entries form the user's list
 * and report duplicate addresses. The ViewModel keeps an unchanged baseline CoE info and a working
 * copy. The list always mirrors SelectedCategory and is written back into a category before
 * another one is loaded. Rows added to the auto-detected list from fetches are posted through the
 * Dispatcher.
 */
namespace Jalvador.PlugIns.ModuleEtherCAT
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;

	using BaseLib;
	using Jalvador.CommunicationsLibrary;
	using static Jalvador.CommunicationsLibrary.CO;
	using static Jalvador.CommunicationsLibrary.ETHERCAT;
	using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
	using Jalvador.SharedLibrary;
	using Jalvador.Themes;

	using ObjectInfo = Jalvador.CommunicationsLibrary.ETHERCAT.CoE.ObjectInfo;
	using Localizable = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;

	public partial class EtherCAT_CoE_ObjectSelectWindow
	{
		#region EntryModel, custom or auto-detected

		/// <summary>
		/// Shared state for one CoE entry. The DataType, Access and Name getters call
		/// AsyncFetchObjectInfo before returning the backing field, so a value read for display may
		/// be filled in later by the queued fetch. Every setter raises change notifications and
		/// clears the cached tooltip.
		/// </summary>
		[DebuggerDisplay("I={Address.Index}, SI={Address.SubIndex}, DT={DataType},A={Access}, N={Name}")]
		internal abstract class EntryModelBase : NotifyPropertyChangedBase
		{
			private Object_t _address;
			/// <summary>
			/// Null means unknown; HasDataType and HasAccess test these fields directly, so unlike
			/// the getters they never queue a fetch.
			/// </summary>
			private DataType? _dataType;
			private int? _access;
			private string _name;

			/// <summary>
			/// Cache for FormatToolTip; null means stale, and the next read of ToolTip rebuilds it.
			/// </summary>
			protected string _toolTip;

			/// <summary>
			/// Called from property getters, so it only queues work through the view model and must
			/// not block.
			/// </summary>
			protected abstract void AsyncFetchObjectInfo();

			/// <summary>
			/// Does the actual lookup with the communication context handed in by an ActionHelper
			/// action.
			/// </summary>
			public abstract void FetchObjectInfo(ICommunicationsContext context);

			protected abstract string FormatToolTip();

			#region Fields

			/// <summary>
			/// When null, both fetch methods return without doing anything; custom entries get it
			/// set and cleared by the view model's CollectionChanging handler.
			/// </summary>
			public ViewModel ViewModel { get; set; }

			public virtual Object_t Address
			{
				get => _address;
				set
				{
					// Assigning an equal address raises no events and keeps the tooltip.
					if (_address != value)
					{
						_address = value;
						NotifyPropertyChanged(nameof(Address));
						ResetToolTip();
					}
				}
			}

			public virtual DataType? DataType
			{
				get
				{
					// Each read queues a fetch; auto-detected entries stop queuing once both infos
					// are loaded.
					AsyncFetchObjectInfo();
					return _dataType;
				}
				set
				{
					if (_dataType != value)
					{
						_dataType = value;
						NotifyPropertyChanged(nameof(DataType));
						// DataTypeInt is derived from the same field, so bindings to it need their
						// own notification.
						NotifyPropertyChanged(nameof(DataTypeInt));
						ResetToolTip();
					}
				}
			}

			public bool HasDataType => _dataType.HasValue;

			public int? DataTypeInt => _dataType.HasValue ? (int?)_dataType.Value : null;

			public virtual int? Access
			{
				get
				{
					AsyncFetchObjectInfo();
					return _access;
				}
				set
				{
					if (_access != value)
					{
						_access = value;
						NotifyPropertyChanged(nameof(Access));
						// All eight AccessBitN properties read _access, so every one of them is
						// notified on each change.
						NotifyPropertyChanged(nameof(AccessBit0));
						NotifyPropertyChanged(nameof(AccessBit1));
						NotifyPropertyChanged(nameof(AccessBit2));
						NotifyPropertyChanged(nameof(AccessBit3));
						NotifyPropertyChanged(nameof(AccessBit4));
						NotifyPropertyChanged(nameof(AccessBit5));
						NotifyPropertyChanged(nameof(AccessBit6));
						NotifyPropertyChanged(nameof(AccessBit7));
						ResetToolTip();
					}
				}
			}

			public bool HasAccess => _access.HasValue;

			/// <summary>
			/// Checkbox-style views of bits 0 to 7 of Access; setting one goes through the Access
			/// setter so all notifications fire.
			/// </summary>
			public bool AccessBit0
			{
				get => GetAccessBit(0);
				set => SetAccessBit(0, value);
			}

			public bool AccessBit1
			{
				get => GetAccessBit(1);
				set => SetAccessBit(1, value);
			}

			public bool AccessBit2
			{
				get => GetAccessBit(2);
				set => SetAccessBit(2, value);
			}

			public bool AccessBit3
			{
				get => GetAccessBit(3);
				set => SetAccessBit(3, value);
			}

			public bool AccessBit4
			{
				get => GetAccessBit(4);
				set => SetAccessBit(4, value);
			}

			public bool AccessBit5
			{
				get => GetAccessBit(5);
				set => SetAccessBit(5, value);
			}

			public bool AccessBit6
			{
				get => GetAccessBit(6);
				set => SetAccessBit(6, value);
			}

			public bool AccessBit7
			{
				get => GetAccessBit(7);
				set => SetAccessBit(7, value);
			}

			/// <summary>
			/// Unknown access reads as all bits clear. Example: access 0x05 and bit 2 give t = 4
			/// and 5 &amp; 4 = 4, so the result is true.
			/// </summary>
			protected bool GetAccessBit(int bit)
			{
				int? acc = _access;
				if (acc != null)
				{
					int t = 1 << bit;
					return ((acc.Value & t) != 0);
				}
				return false;
			}

			/// <summary>
			/// Ignored while access is unknown, so toggling a bit never creates an access value.
			/// Example: access 0x05 with bit 0 cleared gives 5 &amp; ~1 = 4.
			/// </summary>
			private void SetAccessBit(int bit, bool value)
			{
				int? acc = _access;
				if (acc == null)
				{
					return;
				}
				int t = 1 << bit;
				if (value)
					Access = acc.Value | t;
				else
					Access = acc.Value & ~t;
			}

			public virtual string Name
			{
				get
				{
					AsyncFetchObjectInfo();
					return _name;
				}
				set
				{
					if (_name != value)
					{
						_name = value;
						NotifyPropertyChanged(nameof(Name));
						ResetToolTip();
					}
				}
			}

			/// <summary>
			/// Whitespace-only names count as missing, so a fetch may replace them.
			/// </summary>
			public bool HasName => !string.IsNullOrWhiteSpace(_name);

			public string ToolTip
			{
				get
				{
					if (_toolTip == null)
					{
						_toolTip = FormatToolTip();
					}
					return _toolTip;
				}
			}

			/// <summary>
			/// Clearing the cache and notifying makes a bound tooltip read ToolTip again, which
			/// rebuilds it.
			/// </summary>
			protected void ResetToolTip()
			{
				_toolTip = null;
				NotifyPropertyChanged(nameof(ToolTip));
			}

			public bool IsEditable { get; set; }

			#endregion Fields
		}

		/// <summary>
		/// Entry listed from the device. Its object and entry info come from the view model's info
		/// service, and data type, access and name are assigned only where still unknown.
		/// </summary>
		internal class EntryModelAutoDetected : EntryModelBase
		{
			public ObjectInfo ObjectInfo { get; private set; }

			public EntryInfo EntryInfo { get; private set; }

			protected override string FormatToolTip()
			{
				// Until EntryInfo has arrived, the custom format is used with whatever fields are
				// already known.
				if (EntryInfo == null)
				{
					return string.Format(
						Localizable.ttCoEObjectInfoCustom,
						Address.Index, Address.SubIndex,
						Name, DataType, HasAccess ? "$" + Access.Value.ToString("X4") : Localizable.StrUndefined);
				}
				// Access and value info are shown as four-digit hex with a $ prefix only when
				// ValidFields flags them; otherwise the undefined text is shown.
				return string.Format(
					Localizable.ttCoEObjectInfoAutoDetected,
					Address.Index, Address.SubIndex,
					ObjectInfo?.Name, ObjectInfo == null ? unchecked((ObjType)(-1)) : ObjectInfo.ObjType,
					EntryInfo.DataType, EntryInfo.Data, EntryInfo.DataType,
					EntryInfo.ValidFields.HasFlag(InfoFields.Access) ? "$" + ((int)EntryInfo.Access).ToString("X4") : Localizable.StrUndefined,
					EntryInfo.ValidFields.HasFlag(InfoFields.OD) ? "$" + ((int)EntryInfo.ValueInfo).ToString("X4") : Localizable.StrUndefined);
			}

			protected override void AsyncFetchObjectInfo()
			{
				ViewModel viewModel = this.ViewModel;
				// Stops queuing once both object and entry info are loaded; until then every
				// property read queues another fetch.
				if (viewModel != null && (ObjectInfo == null || EntryInfo == null))
					viewModel.AsyncFetchObjectInfo(this);
			}

			public override void FetchObjectInfo(ICommunicationsContext context)
			{
				ViewModel viewModel = this.ViewModel;
				if (viewModel == null)
					return;

				var infoService = viewModel.CoE_Info.InfoService;

				ObjectInfo = infoService.GetObjectInfo(Address.Index, context, true);
				EntryInfo = infoService.GetEntryInfo(Address.Index, Address.SubIndex, context, true);
				if (EntryInfo != null)
				{
					// Known fields are kept; access is taken only when its ValidFields flag is
					// set.
					if (!HasDataType)
						DataType = EntryInfo.DataType;
					if (!HasAccess && EntryInfo.ValidFields.HasFlag(InfoFields.Access))
						Access = (int)EntryInfo.Access;
					if (!HasName)
					{
						// An object without subindices uses the object's name, and anything else
						// uses EntryInfo.Data. Example: MaxSubIndex 0 with a non-null object name
						// gives that name, while MaxSubIndex 3 gives Data.
						Name = (ObjectInfo != null && ObjectInfo.MaxSubIndex == 0 ? ObjectInfo.Name : null) ?? EntryInfo.Data;
					}
				}
				if (ObjectInfo != null)
				{
					// Makes sure rows for this index and its subindices exist in the auto-detected
					// list; the insertion itself is posted through the Dispatcher.
					viewModel.AddSubEntriesToAutoDetected(Address.Index, ObjectInfo.MaxSubIndex);
				}
			}

			/// <summary>
			/// Subindex 0 is the row for the object itself.
			/// </summary>
			public EntryModelAutoDetected(ViewModel viewModel, uint index, uint subIndex = 0)
				: this(viewModel, new Object_t(index, subIndex))
			{
			}

			public EntryModelAutoDetected(ViewModel viewModel, Object_t address)
			{
				ViewModel = viewModel;
				Address = address;
			}
		}

		/// <summary>
		/// User-editable entry of the display list. It queues a refresh whenever its address
		/// changes and flags an address that is already used by another list entry.
		/// </summary>
		internal class EntryModelCustom : EntryModelBase, IDataErrorInfo
		{
			public override Object_t Address
			{
				get => base.Address;
				set
				{
					if (base.Address != value)
					{
						base.Address = value;
						// A new address queues a fetch so the other fields are refreshed for it.
						AsyncFetchObjectInfo();
					}
				}
			}

			protected override string FormatToolTip()
			{
				return string.Format(
					Localizable.ttCoEObjectInfoCustom,
					Address.Index, Address.SubIndex,
					Name, DataType,
					HasAccess ? "$" + Access.Value.ToString("X4") : Localizable.StrUndefined);
			}

			protected override void AsyncFetchObjectInfo()
			{
				// Unlike auto-detected entries, this queues on every call while attached, with no
				// check for already loaded info.
				ViewModel viewModel = this.ViewModel;
				viewModel?.AsyncFetchObjectInfo(this);
			}

			public override void FetchObjectInfo(ICommunicationsContext context)
			{
				ViewModel viewModel = this.ViewModel;
				if (viewModel == null)
					return;

				var coe = viewModel.CoE_Info;

				var info = coe.GetCombinedInfo(Address, context);
				if (info != null)
				{
					// Fields that are still unknown are assigned either way, even from an empty
					// result (data type -1, null access, empty name). Known fields are overwritten
					// only when the combined info has a value for them.
					if (!HasDataType || info.DataType != (DataType)(-1))
						DataType = info.DataType;
					if (!HasAccess || info.Access != null)
						Access = (int?)info.Access;
					if (!HasName || !string.IsNullOrEmpty(info.Name))
						Name = info.Name;
					ObjectInfo objInfo = coe.InfoService.GetObjectInfo(Address.Index, context, true);
					if (objInfo != null)
					{
						// Also lists the index and its subindices among the auto-detected objects.
						viewModel.AddSubEntriesToAutoDetected(Address.Index, objInfo.MaxSubIndex);
					}
				}
			}

			#region Construction

			public EntryModelCustom()
				: this(0, 0)
			{
			}

			public EntryModelCustom(uint index, uint subIndex = 0,
				DataType? dataType = null, int? access = null, string name = null)
				: this(new Object_t(index, subIndex), dataType, access, name)
			{
			}

			/// <summary>
			/// Runs before ViewModel is set, so the setters' fetch calls find no view model and do
			/// nothing; fetching starts on a property read after the entry is attached.
			/// </summary>
			public EntryModelCustom(Object_t address,
				DataType? dataType = null, int? access = null, string name = null)
			{
				Address = address;
				DataType = dataType;
				Access = access;
				Name = name;
				IsEditable = true;
			}

			#endregion Construction

			#region IDataErrorInfo

			string IDataErrorInfo.Error
			{
				get
				{
					// Any non-empty text marks the row as invalid.
					if (DuplicatedAddress())
						return Localizable.StrObjectWithTheSameIndexAlreadyExists;
					return string.Empty;
				}
			}

			string IDataErrorInfo.this[string columnName]
			{
				get
				{
					// Only the Address column is validated.
					if (columnName == nameof(Address) && DuplicatedAddress())
						return Localizable.StrObjectWithTheSameIndexAlreadyExists;
					return string.Empty;
				}
			}

			/// <summary>
			/// True when another entry of the same list has an equal address; detached entries
			/// never report duplicates.
			/// </summary>
			private bool DuplicatedAddress()
			{
				var objectsToDisplay = this.ViewModel?.ObjectsToDisplay;
				return objectsToDisplay != null && objectsToDisplay.Any(o2d => o2d != this && o2d.Address == Address);
			}

			#endregion IDataErrorInfo
		}

		#endregion EntryModel, custom or auto-detected

		#region ViewModel

		/// <summary>Describe the view model.</summary>
		internal class ViewModel : NotifyPropertyChangedBase
		{
			#region Fields

			/// <summary>
			/// Working copy that the dialog edits and saves.
			/// </summary>
			private EtherCAT_CoE_Info _CoE_Info;
			/// <summary>
			/// Baseline loaded at construction; NoChanges compares the working copy against it.
			/// </summary>
			private EtherCAT_CoE_Info _CoE_Info_noChanges;
			private FrameworkElement _control;
			private Category_t _selectedCategory;

			public EtherCAT_CoE_Info CoE_Info
			{
				get => _CoE_Info;
				set
				{
					if (_CoE_Info != value)
					{
						_CoE_Info = value;
						NotifyPropertyChanged(nameof(CoE_Info));
					}
				}
			}

			public AsyncActionHelper ActionHelper { get; private set; }

			public Dispatcher Dispatcher { get; private set; }

			public ObservableCollectionEx<EntryModelAutoDetected> AutoDetectedObjects => _autoDetectedObjects;

			public ObservableCollectionEx<EntryModelCustom> ObjectsToDisplay => _objectsToDisplay;

			public Category_t SelectedCategory
			{
				get => _selectedCategory;
				set
				{
					// Order matters: the list is first stored into the previous category, then
					// cleared and reloaded from the new one, so edits survive switching
					// categories.
					Category_t prevCategory = _selectedCategory;
					if (prevCategory != value)
					{
						_selectedCategory = value;
						NotifyPropertyChanged(nameof(SelectedCategory));

						UpdateCategoryFromList(prevCategory);
						UpdateListFromCategory();
					}
				}
			}

			private ObservableCollectionEx<EntryModelAutoDetected> _autoDetectedObjects = new ObservableCollectionEx<EntryModelAutoDetected>();

			private ObservableCollectionEx<EntryModelCustom> _objectsToDisplay = new ObservableCollectionEx<EntryModelCustom>();

			/// <summary>
			/// Stores the list's addresses, in list order, as the category's objects. Data type,
			/// access and name are recorded in CoE_Info for each entry that has a data type or a
			/// name. A null category does nothing.
			/// </summary>
			public void UpdateCategoryFromList(Category_t category)
			{
				if (category != null)
				{
					// _objectsToDisplay-> category.Objects
					category.Objects = _objectsToDisplay.Select(obj => obj.Address).ToArray();
					foreach (var entry in _objectsToDisplay)
					{
						// Reading these properties also queues a fetch for each attached entry.
						var dt = entry.DataType;
						var acc = entry.Access;
						if (dt != null || entry.Name != null)
							CoE_Info.SetCustomInfo(entry.Address, dt ?? default, (Access?)acc, entry.Name);
					}
				}
			}

			/// <summary>
			/// New entries start with only their address; CollectionChanging attaches them to this
			/// view model.
			/// </summary>
			public void UpdateListFromCategory()
			{
				var category = _selectedCategory;
				_objectsToDisplay.Clear();
				if (category != null)
				{
					var objects = category.Objects;
					if (objects != null && objects.Any())
					{
						foreach (var objectInfo in objects)
						{
							_objectsToDisplay.Add(new EntryModelCustom(objectInfo));
						}
					}
				}
			}

			/// <summary>Get known objects list.</summary>
			public void GetKnownObjectsList()
			{
				// The list is cleared at once. The lookup of known indices is queued, and its
				// rows, all at subindex 0, are added through the Dispatcher. A null or empty
				// result leaves the list empty.
				_autoDetectedObjects.Clear();

				ActionHelper.AddAction((oc) =>
				{
					var indices = CoE_Info.InfoService.GetKnownObjects(oc);
					if (indices != null && indices.Length > 0)
					{
						Dispatcher.BeginInvoke((Action)(() =>
						{
							foreach (uint index in indices)
							{
								_autoDetectedObjects.Add(new EntryModelAutoDetected(this, index));
							}
						}));
					}
				});
			}

			/// <summary>
			/// Null entries are ignored; otherwise the entry's FetchObjectInfo is queued with the
			/// context the helper supplies.
			/// </summary>
			public void AsyncFetchObjectInfo(EntryModelBase entry)
			{
				if (entry == null)
				{
					return;
				}
				ActionHelper.AddAction((oc) =>
				{
					entry.FetchObjectInfo(oc);
				});
			}

			/// <summary>
			/// Finds or appends the subindex 0 row of the index, then inserts missing subindex rows
			/// right after it. Example: the base row at position 4 and maxSubIndex 2 put subindex 1
			/// at 5 and subindex 2 at 6.
			/// </summary>
			public void AddSubEntriesToAutoDetected(uint index, uint maxSubIndex)
			{
				Dispatcher.BeginInvoke((Action<uint,uint>)((index_, maxSubIndex_) =>
				{
					var item = _autoDetectedObjects.FirstOrDefault(em => em.Address.Index == index_ && em.Address.SubIndex == 0);
					if (item == null)
					{
						item = new EntryModelAutoDetected(this, index_);
						_autoDetectedObjects.Add(item);
					}
					if (maxSubIndex_ > 0)
					{
						int i = _autoDetectedObjects.IndexOf(item);
						for (uint subIndex = 1; subIndex <= maxSubIndex_; subIndex++)
						{
							// Rows that already exist are kept, so repeated fetches add no
							// duplicates.
							if (_autoDetectedObjects.FirstOrDefault(em => em.Address.Index == index_ && em.Address.SubIndex == subIndex) == null)
							{
								item = new EntryModelAutoDetected(this, index_, subIndex);
								_autoDetectedObjects.Insert(i + (int)subIndex, item);
							}
						}
					}
				}), index, maxSubIndex);
			}

			#endregion Fields

			#region Construction

			public ViewModel(FrameworkElement control, EtherCAT_CoE_InfoService infoService, string selectedCategoryName, Dispatcher dispatcher)
			{
				_control = control;
				// Hooked before any entry is added, so entries loaded by SelectedCategory below
				// get this view model.
				_objectsToDisplay.CollectionChanging += OnObjectsCollectionChanging;

				// CoE object action helper
				ActionHelper = new AsyncActionHelper();

				// Use to dispatch invoke when modifying auto detect objects.
				Dispatcher = dispatcher;

				ActionHelper.Start();

				_CoE_Info_noChanges = new EtherCAT_CoE_Info(infoService);
				// Falls back to device defaults when nothing could be loaded from content.
				if (!_CoE_Info_noChanges.LoadFromContent())
					_CoE_Info_noChanges.LoadDeviceDefault();

				// All edits go to this copy built from the baseline; the baseline itself is only
				// read by NoChanges.
				CoE_Info = new EtherCAT_CoE_Info(_CoE_Info_noChanges);

				SelectedCategory = CoE_Info.GetCategoryByName(selectedCategoryName);
				GetKnownObjectsList();
			}

			/// Attach this view model to added entries and detach it from removed ones.
			private void OnObjectsCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
			{
				if (!(sender is IList<EntryModelCustom> o2d))
				{
					return;
				}
				if (args.Action == NotifyCollectionChangingAction.Add)
				{
					for (int i = args.StartIndex, e = i + args.Count; i < e; i++)
					{
						o2d[i].ViewModel = this;
					}
				}
				else // for now - only add/remove collection changes are supported, so this should be fine
				{
					// Every action other than Add is handled as a removal: the range is detached,
					// which stops those entries from queuing fetches.
					for (int i = args.StartIndex, e = i + args.Count; i < e; i++)
					{
						o2d[i].ViewModel = null;
					}
				}
			}

			/// <summary>
			/// Stops the action helper; the window calls this when it closes.
			/// </summary>
			public void Dispose()
			{
				ActionHelper.Stop();
			}

			#endregion Construction

			#region Commands

			/// <summary>
			/// After confirmation, the category is removed and the one that took its place is
			/// selected, else the new last one, else none. Example: removing position 2 of 3 leaves
			/// 2 items, so i is clamped to 1.
			/// </summary>
			internal void RemoveSelectedCategory(Window wnd)
			{
				var category = SelectedCategory;
				if (category == null)
				{
					return; // should not happen
				}

				var result = MPMessageBox.Show(MPMessageBox.Outlook.Question, wnd,
					Localizable.StrRemovingCategory,
					string.Format(Localizable.StrAreYouSureThatYouWantToRemove_0_Category, category.Name),
					Pelrorix.Windows.Controls.TaskDialogButton.YesNo);
				if (result != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					return;
				}

				var cc = CoE_Info.Categories;
				int i = cc.IndexOf(category);
				cc.Remove(category);
				if (i >= cc.Count) i = cc.Count - 1;
				if (i >= 0)
				{
					// The setter stores the list into the removed category before loading the new
					// one.
					SelectedCategory = cc[i];
				}
				else
				{
					SelectedCategory = null;
				}
			}

			#endregion Commands

			#region Compound actions

			/// <summary>Whether there were no changes made to the dictionary.</summary>
			public bool NoChanges()
			{
				// The list is flushed into the selected category first so that its edits count.
				// With no category, any listed object counts as a change; otherwise CoE_Info is
				// compared to the baseline with Equals.
				Category_t category = SelectedCategory;
				UpdateCategoryFromList(category);
				return (category != null || (category == null && !_objectsToDisplay.Any()))
					&& Equals(CoE_Info, _CoE_Info_noChanges);
			}

			/// <summary>Applys changes made within the dictionary.</summary>
			public bool ApplyChanges(Window wnd)
			{
				// Nothing to save counts as success without asking.
				if (NoChanges())
				{
					return true;
				}

				var result = MPMessageBox.Show(MPMessageBox.Outlook.Question, wnd,
					Localizable.StrApplyingConfigurationChanges,
					Localizable.StrAreYouSureThatYouWantToApplyModifications,
					Pelrorix.Windows.Controls.TaskDialogButton.YesNo);
				if (result != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					return false;
				}

				// A declined category-name dialog cancels the save.
				if (!PrepareForSaving())
				{
					return false;
				}

				CoE_Info.SaveToContent();
				return true;
			}

			/// <summary>
			/// Shows the add-category dialog centered as a child of the window and returns its
			/// dialog result.
			/// </summary>
			internal bool? AddNewCategory()
			{
				var win = new EtherCAT_CoE_AddCategory(this);
				return MPSingletons.MainWindow.ShowChildDialog(_control, win, true, WindowLocation.Center);
			}

			/// <summary>
			/// With objects listed but no category, asks for a category name first; otherwise
			/// flushes the list into the selected category. Returns false only when that dialog is
			/// not confirmed.
			/// </summary>
			public bool PrepareForSaving()
			{
				if (SelectedCategory == null && _objectsToDisplay.Any())
				{
					// well, this is not possible with single click selection, however someday such functionality might be possible
					// and user might press button, while a certain category is selected - however being 'temporary'
					// and not yet assigned into the collection. We could invent some kind of magic data class to hold them
					// with 'isNew()' or similar - but this would be an overkill, so let us simply ask category name once
					// more, this is as good as it gets
					if (!AddNewCategory().GetValueOrDefault())
					{
						return false;
					}
				}
				else
				{
					UpdateCategoryFromList(SelectedCategory);
				}
				return true;
			}

			#endregion Compound actions
		}

		#endregion ViewModel
	}
}

/*
 * Window code for choosing which CoE objects to display. It builds the view model with the
 * window's dispatcher and disposes it when the window closes. Routed commands move, add and remove
 * rows of the display list, taking entries from the auto-detected grid or from the clipboard. Menu
 * handlers create, reset, import, merge and export .coe_cfg configurations, then set
 * SelectedCategory so the list is rebuilt. A quick-find string and, for drives, an index-range
 * combo box filter the auto-detected grid through a collection view, which is refreshed whenever
 * either changes.
 */
namespace Jalvador.PlugIns.ModuleEtherCAT
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	using Jalvador.BaseLib;
	using Jalvador.CommunicationsLibrary;
	using static Jalvador.CommunicationsLibrary.ETHERCAT;
	using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
	using static Jalvador.CommunicationsLibrary.CO;
	using Jalvador.SharedLibrary;
	using Jalvador.Themes;

	using ObjectInfo = Jalvador.CommunicationsLibrary.ETHERCAT.CoE.ObjectInfo;
	using Localizable = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;



	public partial class EtherCAT_CoE_ObjectSelectWindow : TWindow, IQuickFindTarget, IHelp
	{

		private ViewModel _viewModel;
		/// <summary>
		/// Extension used by the import and export dialogs and by the file filter.
		/// </summary>
		private const string _extCoEConfig = ".coe_cfg";
		/// <summary>
		/// Quick-find parameters whose SearchString drives the filter; their PropertyChanged event
		/// is subscribed while they are held.
		/// </summary>
		private IFindReplaceTextParams _filterParams;
		/// <summary>
		/// Refresh on this view re-runs AutoDetectedObjects_Filter over every auto-detected entry.
		/// </summary>
		private ICollectionView _autoDetectedObjectsCV;
		/// <summary>
		/// Null means no constraint on that field; with both null, every entry passes the text
		/// test.
		/// </summary>
		private string _searchIndex;
		private string _searchName;
		/// <summary>
		/// Inclusive index range; the defaults accept every index, so devices that are not drives
		/// are never range-limited.
		/// </summary>
		private uint _minIndex = 0;
		private uint _maxIndex = uint.MaxValue;

		/// <summary>
		/// All DataType values, exposed through DataTypes for choosing a data type.
		/// </summary>
		private static Array _dataTypes = Enum.GetValues(typeof(DataType));
		private static Type _myType = typeof(EtherCAT_CoE_ObjectSelectWindow);

		public static readonly RoutedUICommand Cmd_MoveUpObjects = new RoutedUICommand(Localizable.StrMoveObjectsUp, nameof(Cmd_MoveUpObjects), _myType);
		public static readonly RoutedUICommand Cmd_MoveDownObjects = new RoutedUICommand(Localizable.StrMoveObjectsDown, nameof(Cmd_MoveDownObjects), _myType);
		public static readonly RoutedUICommand Cmd_AddObjects = new RoutedUICommand(Localizable.StrAddObjects, nameof(Cmd_AddObjects), _myType);
		public static readonly RoutedUICommand Cmd_RemoveObjects = new RoutedUICommand(Localizable.StrRemoveObjects, nameof(Cmd_RemoveObjects), _myType);
		public static readonly RoutedUICommand Cmd_RemoveCategory = new RoutedUICommand(Localizable.StrRemoveCategory, nameof(Cmd_RemoveCategory), _myType);

		/// <summary>
		/// Two filter choices: CoE configurations by extension, then all files.
		/// </summary>
		private static string _filterCoEFiles = Localizable.StrCoEConfigFiles + "|*" + _extCoEConfig + "|" + Jalvador.SharedLibrary.Properties.Localizable.FilterAllFiles;

		#region Construction

		// Standard constructor.
		internal EtherCAT_CoE_ObjectSelectWindow(EtherCAT_CoE_InfoService infoService, string selectedCategoryName)
		{
			// DataContext is set before InitializeComponent, so bindings created there already see
			// the view model.
			this.DataContext = _viewModel = new ViewModel(this, infoService, selectedCategoryName, this.Dispatcher);
			// Closing stops the view model's action helper.
			this.Closed += (o, e) => _viewModel.Dispose();
			this.InitializeComponent();

			//Get the collection view object for the grid to add filter it.
			CollectionViewSource cvs = this.Resources["cvsAutoDetectedObjects"] as CollectionViewSource;
			// Kept so that search and range changes can refresh the filter.
			_autoDetectedObjectsCV = cvs.View;
			
			// If we're creating a drive COE object list, add the drive index filters
			if (infoService.Device is EtherCATDrive)
			{
				// Only drives get the range selector, preselecting the range marked IsSelected.
				__cbObjectIndexRanges.ItemsSource = _driveIndexFilters;
				__cbObjectIndexRanges.SelectedItem = _driveIndexFilters.FirstOrDefault(ifi => ifi.IsSelected);
				__cbObjectIndexRanges.Visibility = Visibility.Visible;
			}
		}

		#endregion Construction

		
		#region Properties

		// Get the CoE object dictionary.
		internal EtherCAT_CoE_Info CoEInfo => _viewModel.CoE_Info;

		public string SelectedCategoryName
		{
			get
			{
				// Null when no category is selected.
				var category = _viewModel.SelectedCategory;
				return category != null ? category.Name : null;
			}
		}

		/// <summary>
		/// Get help keyword to be used for F1 or Help note.
		/// </summary>
		public string HelpKeyword => "MotionPerfect/EtherCAT_Device_CoE_Objects";

		/// <summary>
		/// Get all known data types.
		/// </summary>
		public static Array DataTypes => _dataTypes;

		#endregion Properties


		#region Object move buttons

		/// <summary>
		/// Move up object to display.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_MoveUpObjects_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Rows move up in ascending order of position and the row at position 0 stays where it
			// is. Example: selected rows 2 and 3 end at 1 and 2, keeping their order.
			var selected = __dgObjectsToDisplay?.SelectedItems;
			if (selected?.Count > 0)
			{
				var objectsToDisplay = _viewModel.ObjectsToDisplay;
				// IndexOf gives -1 for a row not in the list, and the range check skips it.
				var indxs = selected.OfType<EntryModelCustom>().Select(em => objectsToDisplay.IndexOf(em)).OrderBy(em => em).ToArray();
				var maxIndex = objectsToDisplay.Count; // -1 + 1 (because we move UP)
				foreach (int oldIndex in indxs)
				{
					if (oldIndex > 0 && oldIndex < maxIndex)
					{
						objectsToDisplay.Move(oldIndex, oldIndex - 1);
					}
				}
			}
		}

		/// <summary>
		/// Can move the selected objects up?
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_MoveUpObjects_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled whenever a display row is selected, even when the move would change nothing.
			e.CanExecute = SafeHasItems(__dgObjectsToDisplay?.SelectedItems);
		}

		/// <summary>
		/// Move down the object to display.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_MoveDownObjects_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var selected = __dgObjectsToDisplay?.SelectedItems;
			if (selected?.Count > 0)
			{
				var objectsToDisplay = _viewModel.ObjectsToDisplay;
				// Descending order keeps the positions of rows not yet moved valid, and the last
				// row stays where it is. Example: with 6 rows, selected rows 3 and 4 end at 4 and
				// 5.
				var indxs = selected.OfType<EntryModelCustom>().Select(em => objectsToDisplay.IndexOf(em)).OrderByDescending(em => em).ToArray();
				var maxIndex = objectsToDisplay.Count - 1;
				foreach (int oldIndex in indxs)
				{
					// since we're processing in decreasing order
					if (oldIndex >= 0 && oldIndex < maxIndex)
					{
						objectsToDisplay.Move(oldIndex, oldIndex + 1);
					}
				}
			}
		}

		/// <summary>
		/// Can move the down the selected objects?
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_MoveDownObjects_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SafeHasItems(__dgObjectsToDisplay?.SelectedItems);
		}

		#region Add/Remove objects.

		/// <summary>
		/// Add selected objects.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_AddObjects_Executed(object sender, ExecutedRoutedEventArgs args)
		{
			// Only auto-detected entries are taken from that grid's selection.
			var selected = __dgAutoDetectedObjects?.SelectedItems;
			if (selected == null || selected.Count <= 0)
			{
				return;
			}

			var entriesToAdd = selected.OfType<EntryModelAutoDetected>().ToArray();
			if (entriesToAdd.Length == 0)
			{
				return;
			}

			AddEntries(entriesToAdd);
		}

		/// <summary>
		/// Add entries to list.
		/// </summary>
		/// <param name="entriesToAdd">The entries to add.</param>
		private void AddEntries(IEnumerable<EntryModelBase> entriesToAdd)
		{
			var collection = _viewModel.ObjectsToDisplay;
			// One prompt covers all conflicts: it appears only when some entry's address is
			// already listed with a different data type, access or name. Identical duplicates pass
			// without asking. Reading these values also queues fetches.
			if (entriesToAdd.Any(e2a => collection.Any(ec => ec.Address == e2a.Address && (ec.DataType != e2a.DataType || ec.Access != e2a.Access || ec.Name != e2a.Name))))
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Localizable.StrReplaceExistingObjects, Localizable.StrSomeOfTheSelectedObjectsAreAlreadyAdded___, Pelrorix.Windows.Controls.TaskDialogButton.YesNo) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					return;
				}
			}

			foreach (var entry in entriesToAdd)
			{
				Object_t address = entry.Address;
				// Entries without an address are skipped.
				if (address == null)
				{
					continue;
				}

				// find existing object to be modified/'replaced'
				EntryModelCustom existing = collection.FirstOrDefault(e => address.Equals(e.Address));
				// An existing row is updated in place and keeps its position. Otherwise a new
				// custom entry is appended with the values known now, which may still be null if
				// no fetch has completed.
				if (existing != null)
				{
					existing.DataType = entry.DataType;
					existing.Access = entry.Access;
					existing.Name = entry.Name;
				}
				else
				{
					collection.Add(new EntryModelCustom(address, entry.DataType, entry.Access, entry.Name));
				}
			}
		}

		/// <summary>
		/// Can add selected objects?
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_AddObjects_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SafeHasItems(__dgAutoDetectedObjects?.SelectedItems);
		}

		/// <summary>
		/// Remove selected objects.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_RemoveObjects_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var selected = __dgObjectsToDisplay?.SelectedItems;
			if (selected == null || selected.Count <= 0)
			{
				return;
			}

			// Removal goes through the grid's ItemsSource; nothing happens unless it is a
			// collection of custom entries.
			var collection = __dgObjectsToDisplay.ItemsSource as ICollection<EntryModelCustom>;
			if (collection == null)
			{
				return;
			}

			// Copied to an array so that the removals do not change the sequence being iterated.
			var entriesToRemove = selected.OfType<EntryModelCustom>().ToArray();
			if (entriesToRemove.Length == 0)
			{
				return;
			}
			foreach (var entry in entriesToRemove)
			{
				collection.Remove(entry);
			}
		}

		/// <summary>
		/// Can remove selected objects?
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_RemoveObjects_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SafeHasItemsInO2D();
		}

		/// <summary>
		/// Paste into CO dictionary.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_PasteObjects_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// CSV is preferred, then Unicode text, then plain text; CSV lines split on commas and
			// all others on tabs.
			bool csv = Clipboard.ContainsData(DataFormats.CommaSeparatedValue);
			string content = csv ? Clipboard.GetText(TextDataFormat.CommaSeparatedValue) :
				Clipboard.ContainsData(DataFormats.UnicodeText) ? Clipboard.GetText(TextDataFormat.UnicodeText) :
				Clipboard.ContainsData(DataFormats.Text) ? Clipboard.GetText(TextDataFormat.Text) :
				null;
			if (string.IsNullOrWhiteSpace(content))
			{
				return;
			}

			char splitChar = csv ? ',' : '\t';
			// Empty lines are dropped, so a \r\n pair counts as one break.
			var split = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			List<EntryModelCustom> result = new List<EntryModelCustom>();

			foreach (var line in split)
			{
				if (string.IsNullOrWhiteSpace(line))
				{
					continue;
				}

				var parts = line.Split(splitChar);
				if (parts == null || parts.Length == 0)
				{
					continue;
				}

				// The first column is the address, and lines whose address does not convert are
				// skipped. Columns two and three are converted to int by HexStringConverter as
				// data type and access, and column four is the name. Missing or unconvertible
				// columns leave that field unknown.
				Object_t address = EtherCAT_CoE_IndexConverter.ConvertStringToIndex(parts[0]);
				if (address == null)
				{
					continue;
				}

				// No view model is attached yet, so setting the fields here queues no fetch.
				var entry = new EntryModelCustom(address);

				if (parts.Length > 1 && HexStringConverter.ConvertStringToValue(parts[1], typeof(int), false) is int dataType)
				{
					entry.DataType = (DataType)dataType;
				}
				if (parts.Length > 2 && HexStringConverter.ConvertStringToValue(parts[2], typeof(int), false) is int access)
				{
					entry.Access = access;
				}
				if (parts.Length > 3)
				{
					entry.Name = parts[3];
				}

				result.Add(entry);
			}

			if (result.Any())
			{
				// Goes through AddEntries, so conflicting addresses get the same replace prompt as
				// the Add command.
				AddEntries(result);
			}
		}

		/// <summary>
		/// Can paste to CO dictionary?
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_PasteObjects_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Matches the three formats the paste handler reads.
			e.CanExecute =
				Clipboard.ContainsData(DataFormats.CommaSeparatedValue) ||
				Clipboard.ContainsData(DataFormats.UnicodeText) ||
				Clipboard.ContainsData(DataFormats.Text);
		}

		private bool SafeHasItemsInO2D() => SafeHasItems(__dgObjectsToDisplay?.SelectedItems);

		/// <summary>
		/// True only when the selection contains at least one entry model.
		/// </summary>
		private static bool SafeHasItems(IList selected) => selected != null && selected.Count > 0 && selected.OfType<EntryModelBase>().Any();


		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// The dialog closes with true only when changes were applied or there were none; a
			// declined prompt keeps it open.
			if (_viewModel.ApplyChanges(this))
			{
				this.DialogResult = true;
			}
		}

		/// <summary>
		/// Remove the selected category from the list of categories.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_RemoveCategory_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_viewModel.RemoveSelectedCategory(this);
		}

		/// <summary>
		/// Can remove the selected category from the list of categories?
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_RemoveCategory_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _viewModel.SelectedCategory != null;
		}

		/// <summary>
		/// Show Create New Category dialogue
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		/// </summary>
		private void AddNewCategory_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.AddNewCategory();
		}

		private void NewConfig_Click(object sender, RoutedEventArgs e)
		{
			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrCreateNewConfiguration, Localizable.StrExisting___WillBeLost___CreateNew, Pelrorix.Windows.Controls.TaskDialogButton.YesNo) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
			{
				return;
			}

			// Replaces the working copy with an empty one on the same info service; clearing the
			// selection then empties the displayed list if a category was selected.
			_viewModel.CoE_Info = new EtherCAT_CoE_Info(_viewModel.CoE_Info.InfoService);
			_viewModel.SelectedCategory = null;
		}

		private void ResetConfigItem_Click(object sender, RoutedEventArgs e)
		{
			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrResetConfiguration, Localizable.StrExisting__WillBeLost___DefaultConfiguration___, Pelrorix.Windows.Controls.TaskDialogButton.YesNo) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
			{
				return;
			}

			// Defaults are reloaded into the current working copy, then the category flagged
			// IsSelected is chosen, or none.
			_viewModel.CoE_Info.LoadDeviceDefault();
			_viewModel.SelectedCategory = _viewModel.CoE_Info.Categories.FirstOrDefault(c => c.IsSelected);
		}

		/// <summary>
		/// The file is loaded into a new CoE info, so the working copy is replaced only after
		/// loading succeeds; exceptions are reported instead of thrown.
		/// </summary>
		private void ImportConfig_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrImportingConfiguration, Localizable.StrExisting___WillBeLost___Overwrite___, Pelrorix.Windows.Controls.TaskDialogButton.YesNo) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					return;
				}

				FileOpenDialog fileOpenDialog = new FileOpenDialog(_extCoEConfig)
				{
					Title = Localizable.StrImportCoEConfiguration,
					Filter = _filterCoEFiles
				};

				var dlgResultImport = fileOpenDialog.ShowDialog();
				if (dlgResultImport != true)
				{
					return;
				}

				var newInfo = new EtherCAT_CoE_Info(_viewModel.CoE_Info.InfoService);
				newInfo.LoadFromFile(fileOpenDialog.FileName, false);
				_viewModel.CoE_Info = newInfo;
				_viewModel.SelectedCategory = _viewModel.CoE_Info.Categories.FirstOrDefault(c => c.IsSelected);
			}
			catch (Exception exception)
			{
				MPErrorReport.ReportError(this, Localizable.StrErrorSavingConfiguration, exception);
			}
		}

		private void ImportMergeConfig_Click(object sender, RoutedEventArgs e)
		{
			// Flushes the list into a category first, asking for a category name if needed. The
			// file is then loaded into the current working copy, with the last argument true where
			// plain import passes false.
			if (!_viewModel.PrepareForSaving())
			{
				return;
			}

			try
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrMergingConfigurations, Localizable.StrDoYouWantToMergeExistingConfigurationWithDataImportedFromFile, Pelrorix.Windows.Controls.TaskDialogButton.YesNo) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					return;
				}

				FileOpenDialog fileOpenDialog = new FileOpenDialog(_extCoEConfig)
				{
					Title = Localizable.StrImportCoEConfiguration,
					Filter = _filterCoEFiles
				};

				var dlgResultImport = fileOpenDialog.ShowDialog();
				if (dlgResultImport != true)
				{
					return;
				}

				_viewModel.CoE_Info.LoadFromFile(fileOpenDialog.FileName, true);
				_viewModel.SelectedCategory = _viewModel.CoE_Info.Categories.FirstOrDefault(c => c.IsSelected);
			}
			catch (Exception exception)
			{
				MPErrorReport.ReportError(this, Localizable.StrErrorSavingConfiguration, exception);
			}
		}

		private void ExportConfig_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!_viewModel.PrepareForSaving())
				{
					return;
				}

				var info = _viewModel.CoE_Info;
				// The suggested file name is the info's constructed name with the extension
				// changed.
				FileSaveDialog fileSaveDialog = new FileSaveDialog(_extCoEConfig)
				{
					FileName = Path.ChangeExtension(info.ConstructCoEInfoName(), _extCoEConfig),
					Title = Localizable.StrExportCoEConfiguration,
					Filter = _filterCoEFiles
				};

				var dlgResultExport = fileSaveDialog.ShowDialog();
				if (dlgResultExport != true)
				{
					return;
				}

				// Only the current category is flagged IsSelected before saving, so import, merge
				// and reset select it again.
				var selectedCategory = _viewModel.SelectedCategory;
				foreach (var cat in info.Categories)
				{
					cat.IsSelected = cat == selectedCategory;
				}

				info.SaveToFile(fileSaveDialog.FileName);
			}
			catch (Exception exception)
			{
				MPErrorReport.ReportError(this, Localizable.StrErrorExportingConfiguration, exception);
			}
		}

		#endregion Add/Remove objects.

		#endregion Object move buttons

		#region Search

		/// <summary>
		/// Moves the PropertyChanged subscription from the old params to the new ones; removing
		/// before adding prevents a double subscription when the same object is passed again.
		/// </summary>
		void IQuickFindTarget.QuickFind(IFindReplaceTextParams filterParams)
		{
			if (_filterParams != null)
			{
				_filterParams.PropertyChanged -= OnFilterParams_PropertyChanged;
			}

			_filterParams = filterParams;

			if (_filterParams != null)
			{
				_filterParams.PropertyChanged -= OnFilterParams_PropertyChanged;
				_filterParams.PropertyChanged += OnFilterParams_PropertyChanged;
			}

			UpdateSearchStrings();
		}

		/// <summary>
		/// A case-insensitive i: prefix searches only addresses, n: only names, and anything else
		/// searches both. Example: "n:speed" sets only _searchName, to "speed". Blank text clears
		/// both searches, and the view is refreshed in every case.
		/// </summary>
		private void UpdateSearchStrings()
		{
			_searchIndex = _searchName = null;
			var searchString = _filterParams?.SearchString;
			if (!string.IsNullOrWhiteSpace(searchString))
			{
				if (searchString.StartsWith("i:", StringComparison.InvariantCultureIgnoreCase))
				{
					_searchIndex = searchString.Substring(2);
				}
				else if (searchString.StartsWith("n:", StringComparison.InvariantCultureIgnoreCase))
				{
					_searchName = searchString.Substring(2);
				}
				else
				{
					_searchIndex = _searchName = searchString;
				}
			}
			_autoDetectedObjectsCV.Refresh();
		}

		private void OnFilterParams_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to SearchString refilter the view.
			if (e.PropertyName == nameof(_filterParams.SearchString))
			{
				UpdateSearchStrings();
			}
		}

		/// <summary>
		/// Accepts an auto-detected entry whose index lies in the selected range when either no
		/// search is set or its address text or name contains the matching search string, ignoring
		/// case. Reading Name here may queue an info fetch.
		/// </summary>
		private void AutoDetectedObjects_Filter(object sender, FilterEventArgs e)
		{
			var entryModel = e.Item as EntryModelAutoDetected;
			e.Accepted = entryModel != null
				&& (
					(_searchIndex == null && _searchName == null)
					|| (_searchIndex != null && entryModel.Address.ToString().IndexOf(_searchIndex, StringComparison.InvariantCultureIgnoreCase) >= 0)
					|| (_searchName != null && entryModel.Name != null && entryModel.Name.IndexOf(_searchName, StringComparison.InvariantCultureIgnoreCase) >= 0)
				)
				// ensure we're in correct range
				&& entryModel.Address.Index >= _minIndex && entryModel.Address.Index <= _maxIndex;
		}

		#endregion Search

		#region Drive index ranges

		/// <summary>
		/// One choice of the drive range combo box; both bounds are inclusive.
		/// </summary>
		private class IndexFilterInfo
		{
			public string Name { get; set; }

			public uint MinIndex { get; set; }

			public uint MaxIndex { get; set; }

			public bool IsSelected { get; set; }
		}

		/// <summary>
		/// The 0x6000-0x6FFF range is preselected, and the last choice has no upper bound.
		/// </summary>
		private IndexFilterInfo[] _driveIndexFilters = new IndexFilterInfo[]
		{
			new IndexFilterInfo { Name = Localizable.Str_0000_1FFF_CommunicationProfile, MinIndex = 0x0000, MaxIndex = 0x1FFF },
			new IndexFilterInfo { Name = Localizable.Str_2000_5FFF_ManufacturerObjects, MinIndex = 0x2000, MaxIndex = 0x5FFF },
			new IndexFilterInfo { Name = Localizable.Str_6000_6FFF_CiA402Objects, MinIndex = 0x6000, MaxIndex = 0x6FFF, IsSelected = true },
			new IndexFilterInfo { Name = Localizable.Str_0000_FFFF_AllObjects, MinIndex = 0x0000, MaxIndex = uint.MaxValue },
		};

		private void OnObjectIndexRanges_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selected item that is not a range leaves the limits unchanged, but the view is
			// still refreshed.
			if (__cbObjectIndexRanges.SelectedItem is IndexFilterInfo driveIndexFilter)
			{
				_minIndex = driveIndexFilter.MinIndex;
				_maxIndex = driveIndexFilter.MaxIndex;
			}
			_autoDetectedObjectsCV.Refresh();
		}

		#endregion Drive index ranges
	}
}

/*
 * A folder picker control: a combo box lists the fixed drives and, under the drive that matches
 * the selected path, the chain of folders down to SelectedFolder, while a list box shows the
 * visible subfolders of that path. Every change to SelectedFolder, whether from code, the combo
 * box, the Up button or a rename, goes through OnPropertyChanged, which records missing paths in
 * _newFolderPath and calls UpdateLists to rebuild both lists. A missing folder appears as a ghost
 * entry with the new-folder icon, and only ghost entries can be renamed in place, through
 * StartEditing and EndEditing. The _skipUpdate and _skipSelectionChange flags stop list rebuilding
 * and selection events from triggering each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Jalvador.MotionPerfectSetupManagedBootstrapper
{
	/// <summary>
	/// Interaction logic for SelectFolder.xaml
	/// </summary>
	public partial class SelectFolder : UserControl, IDataErrorInfo
	{
		#region class NameWithIcon

		/// <summary>
		/// One row in either list; DisplayName, EditName and IsEditing raise PropertyChanged, while
		/// Path, Icon and Padding raise no notification when they change.
		/// </summary>
		public class NameWithIcon : INotifyPropertyChanged, IDataErrorInfo
		{
			public event PropertyChangedEventHandler PropertyChanged;
			public string Path { get; set; }
			public BitmapSource Icon { get; set; }
			private string _displayName;
			public string DisplayName
			{
				get { return _displayName; }
				set
				{
					if (_displayName != value)
					{
						_displayName = value;
						NotifyPropertyChanged();
					}
				}
			}
			private string _editName;
			public string EditName
			{
				get { return _editName; }
				set
				{
					if (_editName != value)
					{
						_editName = value;
						NotifyPropertyChanged();
					}
				}
			}
			public Thickness Padding { get; set; }
			private bool _isEditing;
			public bool IsEditing
			{
				get { return _isEditing; }
				set
				{
					if (_isEditing != value)
					{
						_isEditing = value;
						NotifyPropertyChanged();
						// Entering edit mode seeds EditName with the current DisplayName so the
						// text box starts from the shown name; leaving edit mode leaves EditName
						// untouched.
						if (value)
							EditName = DisplayName;
					}
				}
			}
			private void NotifyPropertyChanged([CallerMemberName] string propName = null)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
			}

			/// <summary>
			/// Non-empty only when EditName contains a character from GetInvalidFileNameChars; a
			/// null or whitespace-only name counts as valid; tbEditName_LostFocus uses this to
			/// decide whether to commit.
			/// </summary>
			public string Error => !string.IsNullOrWhiteSpace(_editName) && _editName.Any((c) => _invalidFileNameChars.Contains(c)) ? 
				Properties.Localizable.StrFolderNameContainsInvalidCharacters : 
				string.Empty;

			/// <summary>
			/// Same test as Error, but reported only for the EditName column, so bindings on other
			/// properties see no error.
			/// </summary>
			public string this[string columnName] =>
				columnName == nameof(EditName) && !string.IsNullOrWhiteSpace(_editName) && _editName.Any((c) => _invalidFileNameChars.Contains(c)) ? 
				Properties.Localizable.StrFolderNameContainsInvalidCharacters : 
				string.Empty;
		}
		#endregion

		private BitmapSource _iconFixedDrive = null;
		public BitmapSource IconFixedDrive
		{
			get
			{
				if (_iconFixedDrive == null)
					_iconFixedDrive = ShellAPIHelper.GetStockIcon(ShellAPIHelper.SHSTOCKICONID.SIID_DRIVEFIXED);
				return _iconFixedDrive;
			}
		}
		private BitmapSource _iconFolder = null;
		public BitmapSource IconFolder
		{
			get
			{
				if (_iconFolder == null)
					_iconFolder = ShellAPIHelper.GetStockIcon(ShellAPIHelper.SHSTOCKICONID.SIID_FOLDER);
				return _iconFolder;
			}
		}
		/// <summary>
		/// Besides being shown, this instance marks ghost entries: NewFolder_Click,
		/// ListBoxItem_KeyDown and StartEditing compare Icon to it by reference, so it must be
		/// created once and reused.
		/// </summary>
		private RenderTargetBitmap _iconNewFolder = null;
		public RenderTargetBitmap IconNewFolder
		{
			get
			{
				if (_iconNewFolder == null)
					_iconNewFolder = IconFolderWithOverlay("pack://application:,,,/MotionPerfectSetupManagedBootstrapper;component/Images/OverlayPlus.png");
				return _iconNewFolder;
			}
		}
		private RenderTargetBitmap _iconFolderUp = null;
		public RenderTargetBitmap IconFolderUp
		{
			get
			{
				if (_iconFolderUp == null)
					_iconFolderUp = IconFolderWithOverlay("pack://application:,,,/MotionPerfectSetupManagedBootstrapper;component/Images/OverlayUp.png");
				return _iconFolderUp;
			}
		}
		private RenderTargetBitmap IconFolderWithOverlay(string uriPath)
		{
			return IconFolderWithOverlay(new BitmapImage(new Uri(uriPath, UriKind.RelativeOrAbsolute)));
		}
		/// <summary>
		/// Draws the folder icon and the overlay aligned to the bottom-right of a canvas as large
		/// as both; e.g. a 16x16 folder with an 8x8 overlay gives a 16x16 bitmap with the overlay
		/// at (8,8); freezing makes the result immutable and shareable.
		/// </summary>
		private RenderTargetBitmap IconFolderWithOverlay(BitmapImage overlay)
		{
			BitmapSource src = IconFolder;

			int w = Math.Max(src.PixelWidth, overlay.PixelWidth);
			int h = Math.Max(src.PixelHeight, overlay.PixelHeight);
			RenderTargetBitmap bmp = new RenderTargetBitmap(w, h, src.DpiX, src.DpiY, PixelFormats.Pbgra32);

			DrawingVisual vis = new DrawingVisual();
			using (DrawingContext dc = vis.RenderOpen())
			{
				dc.DrawImage(src, new Rect(w - src.PixelWidth, h - src.PixelHeight, src.PixelWidth, src.PixelHeight));
				dc.DrawImage(overlay, new Rect(w - overlay.PixelWidth, h - overlay.PixelHeight, overlay.PixelWidth, overlay.PixelHeight));
			}

			bmp.Render(vis);
			bmp.Freeze();

			return bmp;
		}

		public string SelectedFolder
		{
			get { return (string)GetValue(SelectedFolderProperty); }
			set { SetValue(SelectedFolderProperty, value); }
		}
		/// <summary>
		/// Declared before SelectedFolderProperty because static field initializers run in textual
		/// order; otherwise the owner type passed to Register would be null.
		/// </summary>
		private static Type _myType = typeof(SelectFolder);
		/// <summary>
		/// Registered without a change callback; changes are handled in the OnPropertyChanged
		/// override.
		/// </summary>
		public static readonly DependencyProperty SelectedFolderProperty =
			DependencyProperty.Register("SelectedFolder", typeof(string), _myType);

		public ObservableCollection<NameWithIcon> SubFolders { get { return _subFolders; } }
		private ObservableCollection<NameWithIcon> _subFolders = new ObservableCollection<NameWithIcon>();

		/// <summary>
		/// The two character sets serve different checks: file-name characters validate a single
		/// renamed folder, and _separators splits the rest of _newFolderPath into segments.
		/// </summary>
		private static readonly char[] _invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
		private char[] _separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
		private NameWithIcon[] _fixedDrives;
		private CollectionViewSource _cvsSubFoldersSorted;

		/// <summary>
		/// Fixed drives are enumerated once, here, so drives that appear later are not listed until
		/// a new control is created.
		/// </summary>
		public SelectFolder()
		{
			_fixedDrives = DriveInfo.GetDrives()
				.Where((di) => di.DriveType == DriveType.Fixed)
				.Select((di) => new SelectFolder.NameWithIcon
				{
					Icon = IconFixedDrive,
					Path = di.Name,
					DisplayName = ShellAPIHelper.GetDisplayName(di.Name)
				})
				.ToArray();

			InitializeComponent();
			// The sorted view is defined in the XAML resources, so it can only be looked up after
			// InitializeComponent; TryFindResource yields null if the key is absent.
			this._cvsSubFoldersSorted = (this.TryFindResource("cvsSubFoldersSorted") as CollectionViewSource);
		}

		/// <summary>
		/// _newFolderPath keeps the deepest missing path selected so far, so its next missing
		/// segment can still be shown as a ghost after moving up. _skipUpdate suppresses
		/// UpdateLists, and _skipSelectionChange suppresses the selection handlers while lists are
		/// rebuilt.
		/// </summary>
		string _newFolderPath = null;
		private bool _skipUpdate = false;
		private bool _skipSelectionChange = false;

		/// <summary>
		/// Rebuilds both lists from SelectedFolder. For D:\A\B the combo list gets every drive, and
		/// after D:\ the nested calls add A (padding 12) and then B (padding 24), leaving B
		/// selected.
		/// </summary>
		private void UpdateLists()
		{
			if (_skipUpdate)
				return;

			try
			{
				_skipSelectionChange = true;		// to avoid recursion: updating combobox & list box, triggers SelectionChanged

				// update Explorer above SelectedPath
				List<NameWithIcon> drivesAndPath = new List<NameWithIcon>();
				var path = SelectedFolder;
				NameWithIcon selectedItem = null;
				// A relative or blank path has no root, so no drive matches and only the drives
				// are listed, with nothing selected.
				var mostFittingDrive = string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path) ? null : Path.GetPathRoot(path);
				foreach (var drive in _fixedDrives)
				{
					drivesAndPath.Add(drive);
					if (path != null)
					{
						if (path == drive.Path)
						{
							selectedItem = drive;
							continue;
						}
						else if (drive.Path == mostFittingDrive)
						{
							int depth = 1;

							Action<string> doForFolder = null;
							doForFolder = (path_) =>
							{
								// {drive} e.g. D:\ has already been loaded
								if (path_ == null || path_ == drive.Path) return;

								string parentDir = Path.GetDirectoryName(path_);
								if (parentDir == null) return;

								doForFolder(parentDir);
								// Each call adds its parent first, so entries run from the root
								// downward and selectedItem ends as the deepest entry, the path
								// itself; missing folders get the new-folder icon.
								drivesAndPath.Add(selectedItem = new NameWithIcon()
								{
									DisplayName = Path.GetFileName(path_),
									Icon = Directory.Exists(path_) ? IconFolder : IconNewFolder,
									Path = path_,
									Padding = new Thickness(depth++ * 12, 0, 0, 0)
								});
							};

							doForFolder(path);
							continue;
						}
					}
				}

				__cbDrivesAndPath.ItemsSource = drivesAndPath;
				__cbDrivesAndPath.SelectedItem = selectedItem;
				// Up is disabled for a null path or a root, where GetDirectoryName returns null.
				__btnUp.IsEnabled = path != null && Path.GetDirectoryName(path) != null;

				// update Subfolders
				_subFolders.Clear();
				if (!string.IsNullOrWhiteSpace(path))
				{
					var dir = new DirectoryInfo(path);
					if (dir.Exists)
					{
						foreach (var subDir in dir.GetDirectories())
						{
							// ignore Windows system folders
							var atrs = subDir.Attributes;
							if (atrs.HasFlag(FileAttributes.System) || atrs.HasFlag(FileAttributes.Hidden))
								continue;
							_subFolders.Add(new NameWithIcon()
							{
								DisplayName = subDir.Name,
								Path = subDir.FullName,
								Icon = IconFolder
							});
						}
					}

					// add ghost folder, if it is in the _newFolderPath
					if (_newFolderPath != null && _newFolderPath.StartsWith(path))
					{
						// Only the first missing segment below the current path is shown: with
						// path C:\Apps and _newFolderPath C:\Apps\Foo\Bar the remainder splits
						// into Foo and Bar, and C:\Apps\Foo is added as a ghost if it does not
						// exist.
						string sub = _newFolderPath.Substring(path.Length);
						if (!string.IsNullOrWhiteSpace(sub))
						{
							string[] folders = sub.Split(_separators, StringSplitOptions.RemoveEmptyEntries);
							if (folders.Length > 0)
							{
								string folder = folders[0];
								if (!string.IsNullOrWhiteSpace(folder))
								{
									string newFolderPath = System.IO.Path.Combine(path, folder);
									if (!Directory.Exists(newFolderPath))
									{
										_subFolders.Add(new NameWithIcon()
										{
											DisplayName = folder,
											Path = newFolderPath,
											Icon = IconNewFolder
										});
									}
								}
							}
						}
					}
				}

				// Done while _skipSelectionChange is still set, so clearing the selection does not
				// reach ListBox_SelectionChanged.
				__lbSubFolders.SelectedItem = null;
			}
			catch (Exception)
			{
			}
			finally
			{
				// Reset in finally so a failure part-way through, such as a folder that cannot be
				// listed, does not leave the selection handlers disabled.
				_skipSelectionChange = false;
			}
		}

		/// <summary>
		/// Re-applies sorting to the view over SubFolders; View is null until the
		/// CollectionViewSource has a source.
		/// </summary>
		void RefreshSubFolders()
		{
			CollectionViewSource cvs = _cvsSubFoldersSorted;
			ICollectionView icv = cvs.View;
			if (icv != null)
				icv.Refresh();
		}

		void UpdateSubFolders()
		{
			if (string.IsNullOrWhiteSpace(SelectedFolder))
			{
			}
			else
			{
			}
		}

		/// <summary>
		/// A missing path replaces _newFolderPath unless it is a prefix of it, so moving up from a
		/// missing C:\A\B\C to C:\A\B keeps the longer path for the ghost entry.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property == SelectedFolderProperty)
			{
				var path = this.SelectedFolder;
				if (!string.IsNullOrWhiteSpace(path))
				{
					if (!Directory.Exists(path))
					{
						if (_newFolderPath == null || !_newFolderPath.StartsWith(path))
							_newFolderPath = path;
					}
				}

				UpdateLists();
			}
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_skipSelectionChange)
				return;

			var item = __cbDrivesAndPath.SelectedItem as NameWithIcon;
			this.SelectedFolder = item == null ? null : item.Path;
		}

		/// <summary>
		/// A single click moves SelectedFolder to the clicked subfolder but, with _skipUpdate set,
		/// does not rebuild the lists, so the siblings stay visible.
		/// </summary>
		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_skipSelectionChange)
				return;

			try
			{
				_skipUpdate = true;

				var item = __lbSubFolders.SelectedItem as NameWithIcon;
				if (item == null) return;

				this.SelectedFolder = item.Path;
			}
			finally
			{
				_skipUpdate = false;
			}
		}

		/// <summary>
		/// SelectedFolder was already set by the click selection; rebuilding here opens that
		/// folder. Items in edit mode are ignored so double-clicking inside the text box does not
		/// navigate.
		/// </summary>
		private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			var element = sender as FrameworkElement;
			if (element == null) return;
			var nwi = element.DataContext as NameWithIcon;
			if (nwi == null) return;
			if (nwi.IsEditing) return;

			UpdateLists();
		}

		private void ListBoxItem_KeyDown(object sender, KeyEventArgs e)
		{
			var element = sender as FrameworkElement;
			if (element == null) return;
			var nwi = element.DataContext as NameWithIcon;
			if (nwi == null) return;

			if (e.Key == Key.F2)
			{
				// F2 renames only ghost entries that are not already being edited.
				if (!nwi.IsEditing && nwi.Icon == IconNewFolder)
					StartEditing(nwi);
			}
		}

		/// <summary>
		/// Uses the combo box's selected entry rather than SelectedFolder, and does nothing when
		/// the combo box has no selection.
		/// </summary>
		private void Up_Click(object sender, RoutedEventArgs e)
		{
			var item = __cbDrivesAndPath.SelectedItem as NameWithIcon;
			if (item == null) return;

			var parentFolder = Path.GetDirectoryName(item.Path);
			if (parentFolder==null) return;

			this.SelectedFolder = parentFolder;
		}

		/// <summary>
		/// Reuses the first existing ghost entry; otherwise adds one named with the localized
		/// new-folder text under SelectedFolder, then opens it for editing.
		/// </summary>
		private void NewFolder_Click(object sender, RoutedEventArgs e)
		{
			var ghostWithIcon = _subFolders.FirstOrDefault((f) => f.Icon == IconNewFolder);
			if (ghostWithIcon == null)
			{
				ghostWithIcon = new NameWithIcon()
				{
					DisplayName = Properties.Localizable.StrNewFolder,
					Icon = IconNewFolder,
					Path = System.IO.Path.Combine(SelectedFolder, Properties.Localizable.StrNewFolder)
				};
				_subFolders.Add(ghostWithIcon);
			}
			StartEditing(ghostWithIcon);
		}

		private void tbEditName_LostFocus(object sender, RoutedEventArgs e)
		{
			var tb = sender as TextBox;
			if (tb == null) return;

			var nwi = tb.DataContext as NameWithIcon;
			if (nwi == null) return;

			// Deferred so the check runs after the focus change completes; an invalid name puts
			// focus back in the text box, keeping edit mode.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				if (string.IsNullOrWhiteSpace(nwi.Error))
					EndEditing(nwi, true);
				else
					tb.Focus();
			}));
		}

		private void tbEditName_KeyDown(object sender, KeyEventArgs e)
		{
			// Return commits, Escape and Cancel discard; marking the key handled keeps it from
			// reaching the list box.
			if (e.Key == Key.Return || e.Key == Key.Cancel || e.Key == Key.Escape)
			{
				e.Handled = true;
				var tb = sender as TextBox;
				if (tb == null) return;

				var nwi = tb.DataContext as NameWithIcon;
				if (nwi == null) return;

				this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
				{
					EndEditing(nwi, e.Key == Key.Return);
				}));
			}
		}

		/// <summary>
		/// Focusing is deferred because the item's TextBox exists only after the template reacts to
		/// IsEditing; ScrollIntoView first helps ensure a container has been generated.
		/// </summary>
		private void StartEditing(NameWithIcon item)
		{
			if (item == null || item.Icon != IconNewFolder)
				return;

			item.IsEditing = true;
			this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				__lbSubFolders.ScrollIntoView(item);
				var cont = __lbSubFolders.ItemContainerGenerator.ContainerFromItem(item);
				var tb = FindChildByType<TextBox>(cont);
				if (tb != null)
				{
					tb.SelectAll();
					tb.Focus();
				}
			}));
		}

		/// <summary>
		/// Checks all direct children before descending into each child in turn, and returns the
		/// first match; a null parent, such as a missing container, yields null.
		/// </summary>
		private T FindChildByType<T>(DependencyObject parent) where T:DependencyObject
		{
			if (parent == null) return null;

			int childCount = VisualTreeHelper.GetChildrenCount(parent);

			for (var i = 0; i < childCount; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i) as T;
				if (child != null)
					return child;
			}

			for (var i = 0; i < childCount; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				var gc = FindChildByType<T>(child);
				if (gc != null)
					return gc;
			}

			return null;
		}

		/// <summary>
		/// If another entry already has the new name (case-sensitive), the ghost is removed instead
		/// of renamed. Otherwise its name and Path change, and SelectedFolder follows it without a
		/// rebuild; OnPropertyChanged still records the new missing path in _newFolderPath.
		/// </summary>
		private void EndEditing(NameWithIcon item, bool applyChange)
		{
			if (item == null || !item.IsEditing)
				return;

			item.IsEditing = false;

			// apply change
			if (applyChange && item.DisplayName != item.EditName)
			{
				if (SubFolders.Any((sf) => sf != item && string.Equals(sf.DisplayName, item.EditName))
				)
				{
					_subFolders.Remove(item);
				}
				else
				{
					item.DisplayName = item.EditName;
					item.Path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(item.Path), item.DisplayName);

					try
					{
						_skipUpdate = true;
						SelectedFolder = item.Path;
					}
					finally
					{
						_skipUpdate = false;
					}
				}
			}
		}

		/// <summary>
		/// Reports an error when SelectedFolder contains characters from GetInvalidPathChars; a
		/// blank value is not an error.
		/// </summary>
		public string Error =>
			!string.IsNullOrWhiteSpace(SelectedFolder) && SelectedFolder.Any((c) => _invalidPathChars.Contains(c)) ? 
			Properties.Localizable.StrSelectedPathContainsInvalidCharacters : 
			string.Empty;

		public string this[string columnName] =>
			columnName == "SelectedFolder" 
				&& !string.IsNullOrWhiteSpace(SelectedFolder) 
				&& SelectedFolder.Any((c) => _invalidPathChars.Contains(c)) ? 
					Properties.Localizable.StrSelectedPathContainsInvalidCharacters : 
					string.Empty;

		private static readonly char[] _invalidPathChars = System.IO.Path.GetInvalidPathChars();
		/// <summary>
		/// Returns true for null, empty or whitespace input as well, so callers get one test for an
		/// unusable path.
		/// </summary>
		public static bool HasInvalidCharsInPath(string path)
		{
			return string.IsNullOrWhiteSpace(path) || path.Any((c) => _invalidPathChars.Contains(c));
		}
	}
}

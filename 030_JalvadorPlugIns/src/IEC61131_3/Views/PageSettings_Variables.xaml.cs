/*
 * An options page that edits variable-related editor settings held in two stores, EditorSettings
 * and the plug-in's Properties.Settings. The constructor loads stored values into bindable
 * properties, and each setter raises a change notification only when the value actually differs.
 * SaveValues writes every property back to its store, saves both stores, and then applies the
 * editor settings. ResetValues follows the same read path as ReloadValues, but after restoring the
 * stores' defaults.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	/// <summary>
	/// Interaction logic for PageSettings_Variables.xaml
	/// </summary>
	public partial class PageSettings_Variables : PageSettingsBase
	{
		public override string HelpKeyword
		{
			get { return "MotionPerfect/Options_IEC61131_3_Editing"; }
		}

		public PageSettings_Variables()
		{
			TreePath = Localizable.TreePathIECSettingsVariables;

			InitializeComponent();

			// Values are loaded before DataContext is set, so the bindings see the stored settings
			// as soon as they attach.
			ReloadValues();

			this.DataContext = this;
		}

		#region XAML Binding Properties

		/// <summary>
		/// Backs AutoDeclareVar, which is persisted as EditorSettings.AutoDeclareVarInstance.
		/// </summary>
		private bool _autoDeclareVar;
		public bool AutoDeclareVar
		{
			get { return _autoDeclareVar; }
			set
			{
				if (_autoDeclareVar != value)
				{
					_autoDeclareVar = value;
					NotifyPropertyChanged("AutoDeclareVar");
				}
			}
		}

		/// <summary>
		/// Despite its name, this field backs PromptForInstance, which is persisted in
		/// EditorSettings.PromptForInstance.
		/// </summary>
		private bool _promptAfterInsert;
		public bool PromptForInstance
		{
			get { return _promptAfterInsert; }
			set
			{
				if (_promptAfterInsert != value)
				{
					_promptAfterInsert = value;
					NotifyPropertyChanged("PromptForInstance");
				}
			}
		}

		/// <summary>
		/// Backs AutoRemoveVars, persisted in EditorSettings.
		/// </summary>
		private bool _autoRemoveVar;
		public bool AutoRemoveVars
		{
			get { return _autoRemoveVar; }
			set
			{
				if (_autoRemoveVar != value)
				{
					_autoRemoveVar = value;
					NotifyPropertyChanged("AutoRemoveVars");
				}
			}
		}

        /// <summary>
        /// Backs RenameVariablesInFiles, persisted in Properties.Settings rather than in
        /// EditorSettings.
        /// </summary>
        private bool _autoRenameVariables;
        public bool RenameVariablesInFiles
        {
            get { return _autoRenameVariables; }
            set
            {
                if (_autoRenameVariables != value)
                {
                    _autoRenameVariables = value;
                    NotifyPropertyChanged("RenameVariablesInFiles");
                }
            }
        }

        /// <summary>
        /// Backs PromptForIOVar, persisted in EditorSettings.
        /// </summary>
        private bool _promptForIOVar;
		public bool PromptForIOVar
		{
			get { return _promptForIOVar; }
			set
			{
				if (_promptForIOVar != value)
				{
					_promptForIOVar = value;
					NotifyPropertyChanged("PromptForIOVar");
				}
			}
		}

        /// <summary>
        /// Backs ShowWarningWhenSwitchToTextMode, persisted in Properties.Settings.
        /// </summary>
        private bool _promptForTextMode;
        public bool ShowWarningWhenSwitchToTextMode
        {
            get { return _promptForTextMode; }
            set
            {
                if (_promptForTextMode != value)
                {
                    _promptForTextMode = value;
                    NotifyPropertyChanged("ShowWarningWhenSwitchToTextMode");
                }
            }
        }

        /// <summary>
        /// Enum.GetValues builds a new array on every get, and it lists every SortBy member as a
        /// choice.
        /// </summary>
        public Array SortCriterias
        {
            get { return Enum.GetValues(typeof(IECObjectGroup.SortBy)); }
        }

        /// <summary>
        /// Supplies both ListSortDirection members, Ascending and Descending, as choices.
        /// </summary>
        public Array SortDirections
        {
            get { return Enum.GetValues(typeof(System.ComponentModel.ListSortDirection)); }
        }

        /// <summary>
        /// This switch and the criterion and direction below apply to ordinary variables; the
        /// struct variables have their own separate set.
        /// </summary>
        private bool _enableSort;
        public bool EnableVariablesSort
        {
            get { return _enableSort; }
            set
            {
                if (_enableSort != value)
                {
                    _enableSort = value;
                    NotifyPropertyChanged("EnableVariablesSort");
                }
            }
        }

        /// <summary>
        /// The field is nullable so a binding can hold no selection; SaveValues stores null as 0.
        /// </summary>
        private IECObjectGroup.SortBy? _sortBy;
        public IECObjectGroup.SortBy? SortVariablesBy
        {
            get { return _sortBy; }
            set
            {
                if (_sortBy != value)
                {
                    _sortBy = value;
                    NotifyPropertyChanged("SortVariablesBy");
                }
            }
        }

        private System.ComponentModel.ListSortDirection? _sortDirection;
        public System.ComponentModel.ListSortDirection? SortVariablesDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    _sortDirection = value;
                    NotifyPropertyChanged("SortVariablesDirection");
                }
            }
        }

        /// <summary>
        /// This switch and the two fields below mirror the ordinary sort settings, but are stored
        /// under the struct-specific keys.
        /// </summary>
        private bool _enableStructSort;
        public bool EnableStructVariablesSort
        {
            get { return _enableStructSort; }
            set
            {
                if (_enableStructSort != value)
                {
                    _enableStructSort = value;
                    NotifyPropertyChanged("EnableStructVariablesSort");
                }
            }
        }

        private IECObjectGroup.SortBy? _sortStructBy;
        public IECObjectGroup.SortBy? SortStructVariablesBy
        {
            get { return _sortStructBy; }
            set
            {
                if (_sortStructBy != value)
                {
                    _sortStructBy = value;
                    NotifyPropertyChanged("SortStructVariablesBy");
                }
            }
        }

        private System.ComponentModel.ListSortDirection? _sortStructDirection;
        public System.ComponentModel.ListSortDirection? SortStructVariablesDirection
        {
            get { return _sortStructDirection; }
            set
            {
                if (_sortStructDirection != value)
                {
                    _sortStructDirection = value;
                    NotifyPropertyChanged("SortStructVariablesDirection");
                }
            }
        }

        /// <summary>
        /// Persisted in Properties.Settings, alongside the text-mode warning.
        /// </summary>
        private bool _showLocalVarBindingsWarning;
        public bool ShowLocalVarBindingsWarning
        {
            get { return _showLocalVarBindingsWarning; }
            set
            {
                if (_showLocalVarBindingsWarning != value)
                {
                    _showLocalVarBindingsWarning = value;
                    NotifyPropertyChanged("ShowLocalVarBindingsWarning");
                }
            }
        }

        #endregion

        /// <summary>
        /// EditorSettings is saved before Properties.Settings is filled in.
        /// IECEditorSettings.ApplyEditorSettings runs only after both stores have been saved.
        /// </summary>
        public override void SaveValues()
        {
            EditorSettings.Default.AutoDeclareVarInstance = AutoDeclareVar;
            EditorSettings.Default.AutoRemoveVars = AutoRemoveVars;
            EditorSettings.Default.PromptForInstance = PromptForInstance;
            EditorSettings.Default.PromptForIOVar = PromptForIOVar;

            EditorSettings.Default.Save();

            Properties.Settings.Default.ShowLocalVarBindingsWarning = ShowLocalVarBindingsWarning;

            Properties.Settings.Default.ShowWarningWhenSwitchToTextMode = ShowWarningWhenSwitchToTextMode;
            Properties.Settings.Default.EnableVariablesSort = EnableVariablesSort;
            // A missing selection is stored as 0. ReloadValues casts that 0 back to the SortBy
            // member with value 0, so after a reload the property is never null.
            Properties.Settings.Default.SortVariablesBy = SortVariablesBy.HasValue ? (int)SortVariablesBy.Value : 0;
            Properties.Settings.Default.SortVariablesDirection = SortVariablesDirection.HasValue ? (int)SortVariablesDirection.Value : 0;

            Properties.Settings.Default.EnableStructVariablesSort = EnableStructVariablesSort;
            Properties.Settings.Default.SortStructVariablesBy = SortStructVariablesBy.HasValue ? (int)SortStructVariablesBy.Value : 0;
            Properties.Settings.Default.SortStructVariablesDirection = SortStructVariablesDirection.HasValue ? (int)SortStructVariablesDirection.Value : 0;

            Properties.Settings.Default.RenameVariablesInFiles = RenameVariablesInFiles;

            Properties.Settings.Default.Save();
            IECEditorSettings.ApplyEditorSettings();
        }

        public override void ReloadValues()
        {
            // Reload replaces the store's in-memory values with the persisted ones, so edits that
            // were never saved are discarded before the properties are read.
            EditorSettings.Default.Reload();
            AutoDeclareVar = EditorSettings.Default.AutoDeclareVarInstance;
            AutoRemoveVars = EditorSettings.Default.AutoRemoveVars;
            PromptForInstance = EditorSettings.Default.PromptForInstance;
            PromptForIOVar = EditorSettings.Default.PromptForIOVar;

            Properties.Settings.Default.Reload();
            ShowLocalVarBindingsWarning = Properties.Settings.Default.ShowLocalVarBindingsWarning;
            ShowWarningWhenSwitchToTextMode = Properties.Settings.Default.ShowWarningWhenSwitchToTextMode;

            EnableVariablesSort = Properties.Settings.Default.EnableVariablesSort;
            // The stored int is cast directly to the enum without checking that it names a member.
            SortVariablesBy = (IECObjectGroup.SortBy)Properties.Settings.Default.SortVariablesBy;
            SortVariablesDirection = (ListSortDirection)Properties.Settings.Default.SortVariablesDirection;

            EnableStructVariablesSort = Properties.Settings.Default.EnableStructVariablesSort;
            SortStructVariablesBy = (IECObjectGroup.SortBy)Properties.Settings.Default.SortStructVariablesBy;
            SortStructVariablesDirection = (ListSortDirection)Properties.Settings.Default.SortStructVariablesDirection;

            RenameVariablesInFiles = Properties.Settings.Default.RenameVariablesInFiles;
        }

        /// <summary>
        /// Runs the same sequence as ReloadValues, except that Reset restores each store's defaults
        /// before the values are read back into the properties.
        /// </summary>
        public override void ResetValues()
        {
            EditorSettings.Default.Reset();
            AutoDeclareVar = EditorSettings.Default.AutoDeclareVarInstance;
            AutoRemoveVars = EditorSettings.Default.AutoRemoveVars;
            PromptForInstance = EditorSettings.Default.PromptForInstance;
            PromptForIOVar = EditorSettings.Default.PromptForIOVar;

            // Reset acts on the whole Settings class, so it also restores settings this page does
            // not show, such as bPromptConvertSpyList used by ConvertSpyListContent.
            Properties.Settings.Default.Reset();
            ShowLocalVarBindingsWarning = Properties.Settings.Default.ShowLocalVarBindingsWarning;
            ShowWarningWhenSwitchToTextMode = Properties.Settings.Default.ShowWarningWhenSwitchToTextMode;

            EnableVariablesSort = Properties.Settings.Default.EnableVariablesSort;
            SortVariablesBy = (IECObjectGroup.SortBy)Properties.Settings.Default.SortVariablesBy;
            SortVariablesDirection = (ListSortDirection)Properties.Settings.Default.SortVariablesDirection;

            EnableStructVariablesSort = Properties.Settings.Default.EnableStructVariablesSort;
            SortStructVariablesBy = (IECObjectGroup.SortBy)Properties.Settings.Default.SortStructVariablesBy;
            SortStructVariablesDirection = (ListSortDirection)Properties.Settings.Default.SortStructVariablesDirection;

            RenameVariablesInFiles = Properties.Settings.Default.RenameVariablesInFiles;
        }

	}
}

/*
 * Holds command definitions, command handlers and context-menu accessors for a global groups
 * resource dictionary, and works through the IMainWindow passed to its constructor. Most handlers
 * open a tool window by key on that main window. When the command parameter is a Variable or
 * DataType and the opened control is an INavigator of that type, they then navigate to it.
 * Creating and importing data types first check for a loaded project with writable global data,
 * then work through a disposable data type editor taken from that global data. Handlers with a try
 * block send exceptions to MPErrorReport with the localized error string instead of letting them
 * propagate.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Win32;
using Jalvador.Themes;
using Jalvador.SharedLibrary.Global;


namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for GlobalGroupsResources.xaml
	/// </summary>
	public partial class GlobalGroupsResources : ResourceDictionary
	{
		/// <summary>
		/// Main window that every handler uses to reach the project and open tool windows; only the
		/// constructor sets it.
		/// </summary>
		private IMainWindow _mw;
        /// <summary>
        /// Shared instance handed out by Instance; the public constructor can still make separate
        /// instances.
        /// </summary>
        private static GlobalGroupsResources _instance;
		public GlobalGroupsResources(IMainWindow mw)
		{
            _mw = mw;

            this.InitializeComponent();
        }

        /// <summary>
        /// Creates the shared dictionary on the first call and returns that same one on later
        /// calls, ignoring their mw argument, so the first caller's main window is used everywhere.
        /// No lock guards the null check.
        /// </summary>
        public static GlobalGroupsResources Instance(IMainWindow mw)
        {
            if (_instance == null)
            {
                _instance = new GlobalGroupsResources(mw);
            }
            return _instance;
        }

        public static RoutedCommand Cmd_UnifiedAPIAccess = new RoutedUICommand("API Symbols", "Cmd_UnifiedAPIAccess", typeof(GlobalGroupsResources));
        public static RoutedCommand Cmd_UnifiedAPIAccessDisable = new RoutedUICommand("Remove API Symbols", "Cmd_UnifiedAPIAccessDisable", typeof(GlobalGroupsResources));
		private void Cmd_UnifiedAPIAccess_Execute(object sender, ExecutedRoutedEventArgs e)
		{
            _mw.OpenToolWindow("tool_UnifiedAPIAccessConfigurationControl", true);
        }
        private void Cmd_UnifiedAPIAccessDisable_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The group comes from the DataContext of the element that raised the command. If
                // the sender is not a FrameworkElement, or its context is not an IItemGroup, null
                // is passed on to DisableUAPIConfig.
                var selectedGroup = ((sender as FrameworkElement)?.DataContext as IItemGroup);
                UnifiedAPIAccessGroup.DisableUAPIConfig(_mw, selectedGroup);
            }
            catch (Exception ex)
            {
                // A failure while disabling is reported here rather than escaping the command
                // handler.
                MPErrorReport.ReportError(sender, Properties.Localizable.StrError, ex);
            }
        }

        public ContextMenu MenuUnifiedAPIAccess
        {
            get
            {
                // Looks the menu up by its resource key; the as-cast gives null when the entry is
                // not a ContextMenu. The other menu properties work the same way.
                return this["cmUnifiedAPIAccess"] as ContextMenu;
            }
        }

        public static RoutedCommand Cmd_GlobalVariables = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.CmdGlobalVariables___, "Cmd_GlobalVariables", typeof(GlobalGroupsResources));

        private void Cmd_GlobalVariables_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The tool window opens even without a parameter. Navigation happens only when the
            // parameter is a Variable and the returned control implements INavigator<Variable>.
            IToolControl toolControl = this._mw.OpenToolWindow("tool_GlobalVariablesEditorControl", true);
            Variable parameter = e.Parameter as Variable;
            if (parameter != null)
            {
                if (toolControl is INavigator<Variable> manager)
                {
                    manager.NavigateTo(parameter);
                }
            }
        }

        public ContextMenu MenuGlobalVariables
        {
            get
            {
                return this["cmGlobalVariables"] as ContextMenu;
            }
        }

        public static RoutedCommand Cmd_GlobalDataTypes = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.CmdDataTypes___, "Cmd_GlobalDataTypes", typeof(GlobalGroupsResources));

        private void Cmd_GlobalDataTypes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The data types editor can be opened whatever the project state.
            e.CanExecute = true;
        }

        private void Cmd_GlobalDataTypes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IToolControl toolControl = this._mw.OpenToolWindow("tool_GlobalDataTypesEditorControl", true);

            DataType parameter = e.Parameter as DataType;
            if (parameter != null)
            {
                if (toolControl is INavigator<Jalvador.SharedLibrary.Global.DataType> manager)
                {
                    manager.NavigateTo(parameter);
                }
            }
        }

        public static RoutedCommand Cmd_CreateDataType = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.CmdCreateNewType___, "Cmd_CreateDataType", typeof(GlobalGroupsResources));
        /// <summary>
        /// Kinds of type that Cmd_CreateDataType can build; the text of the command parameter is
        /// parsed against these members.
        /// </summary>
        public enum DataType_t { Structure, Union, Enum, Bitfield };

        private void Cmd_CreateDataType_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Creation is enabled only with a parameter, a loaded project and global data that is
            // not read-only; the Execute handler repeats the same check before it does anything.
            e.CanExecute = e.Parameter != null && _mw.Project.IsProject && _mw.Project.GlobalData != null && (!_mw.Project.GlobalData.IsReadOnly);
        }

        public static readonly RoutedUICommand Cmd_ExportTypes = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.CmdExportTypes, nameof(Cmd_ExportTypes), typeof(GlobalGroupsResources));
        public static readonly RoutedUICommand Cmd_ImportTypes = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.CmdImportTypes, nameof(Cmd_ImportTypes), typeof(GlobalGroupsResources));

        private void Cmd_CreateDataType_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// The selected group ?
				IItemGroup selected_group = null;
				{
					// The new type goes into the group bound to the element that raised the
					// command; it stays null when there is none.
					FrameworkElement source = sender as FrameworkElement;
					if (source != null)
						selected_group = source.DataContext as IItemGroup;
				}

                if (e.Parameter != null && _mw.Project.IsProject && _mw.Project.GlobalData != null && (!_mw.Project.GlobalData.IsReadOnly))
                {
                    DataType parameter = null;

                    // The editor is disposed at the end of this block, before the new type's group
                    // is set and the editor window opens.
                    using (IDataTypeEditor editor = _mw.Project.GlobalData.CreateDataTypeEditor())
                    {
                        DataType_t type_t = DataType_t.Structure;
                        // Parsing accepts a name or a number. "Union" and "1" both give
                        // DataType_t.Union, which creates a union. A string that is neither a
                        // member name nor a number fails to parse, and "7" parses but matches no
                        // case. In both cases parameter stays null.
                        if (Enum.TryParse(e.Parameter.ToString(), out type_t))
                        {
                            switch (type_t)
                            {
                                case DataType_t.Structure:
                                    // Each kind passes its own base name to GenerateUniqueName,
                                    // together with the current global types and the project.
                                    parameter = editor.CreateStructure(GlobalDataManager.GenerateUniqueName("Structure", _mw.Project.GlobalData.Types, _mw.Project));
                                    break;
                                case DataType_t.Union:
                                    parameter = editor.CreateUnion(GlobalDataManager.GenerateUniqueName("Union", _mw.Project.GlobalData.Types, _mw.Project));
                                    break;
                                case DataType_t.Enum:
                                    parameter = editor.CreateEnum(GlobalDataManager.GenerateUniqueName("Enum", _mw.Project.GlobalData.Types, _mw.Project));
                                    break;
                                case DataType_t.Bitfield:
                                    // The base name here is "BitField", spelled differently from
                                    // the enum member Bitfield.
                                    parameter = editor.CreateBitField(GlobalDataManager.GenerateUniqueName("BitField", _mw.Project.GlobalData.Types, _mw.Project));
                                    break;
                            }
                        }
                    }

                    // Null means the parameter named no handled kind, so no group is set and no
                    // window opens.
                    if (parameter != null)
                    {
                        parameter.Group = selected_group;

                        // switch to the data type editor
                        if (this._mw.OpenToolWindow("tool_GlobalDataTypesEditorControl", true) is INavigator<Jalvador.SharedLibrary.Global.DataType> manager)
                        {
                            manager.NavigateTo(parameter);
                        }
                    }
                }
            }
			catch (Exception ex)
			{
				MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
			}
		}

        public ContextMenu MenuGlobalDataTypes
        {
            get
            {
                return this["cmGlobalDataTypes"] as ContextMenu;
            }
        }

        public ContextMenu MenuGlobalDataTypesSubFolder
        {
            get
            {
                return this["cmGlobalDataTypesSubFolder"] as ContextMenu;
            }
        }

        private void Cmd_ExportTypes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mw.Project.IsProject && _mw.Project.GlobalData != null)
            {
                // Export checks only for a project with global data, not for read-only state. It
                // shows the wizard through MPSingletons.MainWindow rather than _mw, centred on its
                // owner.
                MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ExportTypesWizard.CreateExportWizard(_mw.Project.GlobalData, null), true, WindowLocation.CenterOwner);
            }
        }

        private void Cmd_ImportTypes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike export, import requires global data that is not read-only.
            e.CanExecute = _mw.Project.IsProject && _mw.Project.GlobalData != null && (!_mw.Project.GlobalData.IsReadOnly);
        }

        private void Cmd_ImportTypes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_mw.Project.IsProject && _mw.Project.GlobalData != null && (!_mw.Project.GlobalData.IsReadOnly))
            {
                // The editor stays open while the import wizard runs, so the wizard works against
                // it, and it is disposed whether the dialog is accepted or not.
                using (var editor = _mw.Project.GlobalData.CreateDataTypeEditor())
                {
                    if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ImportTypesWizard.CreateImportWizard(_mw.Project.GlobalData, editor), true, WindowLocation.CenterOwner) == true)
                    {
                        // Only a result of true commits the import; false or null skips
                        // ImportExecuted.
                        editor.ImportExecuted();
                    }
                }
            }
        }
    }
}

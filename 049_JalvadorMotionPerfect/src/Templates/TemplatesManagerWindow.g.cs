#pragma warning disable 1591

using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Updates;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.MotionPerfect.Templates {
    
    
    /// <summary>
    /// TemplatesManagerWindow
    /// </summary>
    public class TemplatesManagerWindow : Jalvador.MotionPerfect.TemplatesWindowBase, System.IDisposable, Jalvador.SharedLibrary.IHelp, global::System.Windows.Markup.IComponentConnector {
        public static readonly RoutedCommand Cmd_Export = new RoutedUICommand(Localizable.StrExport, "Cmd_Export", typeof(TemplatesManagerWindow));
        public static readonly RoutedCommand Cmd_Import = new RoutedUICommand(Localizable.StrImport, "Cmd_Import", typeof(TemplatesManagerWindow));
        public static readonly RoutedCommand Cmd_Delete = new RoutedUICommand(Localizable.StrDelete, "Cmd_Delete", typeof(TemplatesManagerWindow));
        public static readonly RoutedCommand Cmd_Update = new RoutedUICommand(Localizable.StrCheckForUpdates___, "Cmd_Update", typeof(TemplatesManagerWindow));
        public static readonly RoutedCommand Cmd_CreateProject = new RoutedUICommand(StringTable.StrCreateProject___, "Cmd_CreateProject", typeof(TemplatesManagerWindow));

        private string _templateLoadError;
        private ProjectTemplate _selectedTemplate;
        private MainWindow _mw;
        private IDisposable _templateManagerReference;
        private Project _templateProject = new Project();
        internal Jalvador.MotionPerfect.GlobalItemFilterControl __filterControl;
        internal System.Windows.Controls.ListBox __templates;
        private bool _contentLoaded;

        public ProjectTemplate SelectedTemplate {
            get {
                return _selectedTemplate;
            }
            set {
                if (_selectedTemplate != value) {
                    _selectedTemplate = value;
                    NotifyPropertyChanged("SelectedTemplate");
                    LoadProject();
                }
            }
        }

        public IProject TemplateProject {
            get {
                return _templateProject;
            }
        }

        public string TemplateLoadError {
            get {
                return _templateLoadError;
            }
        }

        public override string HelpKeyword {
            get {
                return "MotionPerfect/Template_Manager";
            }
        }

        public TemplatesManagerWindow(MainWindow mw) {
            _mw = mw;
            _templateManagerReference = Singleton<ProjectTemplateManagerImpl>.Instance.BeginUse();
            Refresh(true, true);
            DataContext = this;
            InitializeComponent();
            FilterView(__templates.ItemsSource, true);
        }

        public void Dispose() {
            SelectedTemplate = null;
            _templateProject = null;
            if (_templateManagerReference != null) {
                _templateManagerReference.Dispose();
                _templateManagerReference = null;
            }
        }

        private void DisposeProject() {
            if (_templateProject != null && _templateProject.IsProject) {
                string projectFile = _templateProject.FileName;
                _templateProject.Reset();
                try {
                    Directory.Delete(Project.FolderFromFile(projectFile), true);
                } catch (Exception ex) {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }
        }

        private void LoadProject() {
            DisposeProject();
            _templateLoadError = string.Empty;
            if (SelectedTemplate != null) {
                string projectFile = string.Empty;
                for (int attempt = 0; attempt < 100; attempt++) {
                    projectFile = Path.GetTempFileName();
                    string name = Path.GetFileName(projectFile);
                    try {
                        if (File.Exists(projectFile)) {
                            File.Delete(projectFile);
                        }
                        if (Directory.Exists(projectFile)) {
                            Directory.Delete(projectFile, true);
                        }
                    } catch (Exception) {
                        continue;
                    }
                    projectFile = Path.Combine(projectFile, name);
                    projectFile += ".mpv3prj";
                    break;
                }
                try {
                    SelectedTemplate.CreateProject(projectFile, FolderCleanupMode.None, _mw.Controller);
                    _templateProject.LoadFromFile(projectFile, ProjectComponent.All, null);
                } catch (Exception ex) {
                    DisposeProject();
                    _templateLoadError = ex.Message;
                }
            }
            NotifyPropertyChanged("TemplateLoadError");
            NotifyPropertyChanged("TemplateProject");
        }

        private void Refresh(bool forceUpdate, bool autoSelection) {
            MainWindowExtensions.RunTryCatchBlock(_mw, new Action(() => {
                SelectedTemplate = null;
                Templates = Singleton<ProjectTemplateManagerImpl>.Instance.GetTemplates(forceUpdate);
                if (__templates != null) {
                    FilterView(__templates.ItemsSource, autoSelection);
                }
            }));
        }

        protected override void DeferredSelectFirst() {
            if (__templates != null) {
                Dispatcher.BeginInvoke(new Action(() => {
                    __templates.SelectedIndex = 0;
                }));
            }
        }

        protected override bool IsTemplateVisible(object p) {
            ProjectTemplate template = p as ProjectTemplate;
            if (template == null) {
                return false;
            }
            GlobalItemFilterControl.Group group = __filterControl.SelectedGroup;
            bool showUser = group == GlobalItemFilterControl.Group.UserOnly || group == GlobalItemFilterControl.Group.All;
            bool showStandard = group == GlobalItemFilterControl.Group.StandardOnly || group == GlobalItemFilterControl.Group.All;
            return IsTemplateVisibleCore(template, showUser, showStandard);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        private void OnFilterGroupChanged(object sender, EventArgs e) {
            FilterView(__templates.ItemsSource, true);
        }

        private void OnSelectedTagsChanged(object sender, EventArgs e) {
            FilterView(__templates.ItemsSource, true);
        }

        private void Cmd_HaveSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = SelectedTemplate != null;
        }

        private void Cmd_EnableOnCustomTemplateSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = SelectedTemplate != null && SelectedTemplate.IsUserObject;
        }

        private void Cmd_Export_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProjectTemplate template = SelectedTemplate;
            if (template != null) {
                MainWindowExtensions.RunTryCatchBlock(_mw, new Action(() => {
                    FileSaveDialog dialog = new FileSaveDialog("Export");
                    ((FileDialog<System.Windows.Forms.SaveFileDialog>)dialog).Filter = string.Format(StringTable.Filter_0_1_Files, StringTable.StrTemplate, ".TPL");
                    ((FileDialog<System.Windows.Forms.SaveFileDialog>)dialog).FileName = template.DisplayName;
                    if (((FileDialog<System.Windows.Forms.SaveFileDialog>)dialog).ShowDialog().GetValueOrDefault()) {
                        string fileName = ((FileDialog<System.Windows.Forms.SaveFileDialog>)dialog).FileName;
                        template.ExportToFile(fileName, false);
                        MainWindowExtensions.OpenFolderSelectFile(this, fileName, StringTable.StrTemplateZipped, StringTable.StrTemplateZippedDetails);
                    }
                }), Localizable.StrError, new Func<Exception, bool>(ex => ex.IsCancel()));
            }
        }

        private void Cmd_Import_Execute(object sender, ExecutedRoutedEventArgs e) {
            MainWindowExtensions.RunTryCatchBlock(_mw, new Action(() => {
                FileOpenDialog dialog = new FileOpenDialog("Export");
                dialog.Multiselect = true;
                ((FileDialog<System.Windows.Forms.OpenFileDialog>)dialog).Filter = string.Format(StringTable.Filter_0_1_Files, StringTable.StrTemplate, ".TPL");
                if (((FileDialog<System.Windows.Forms.OpenFileDialog>)dialog).ShowDialog().GetValueOrDefault()) {
                    SelectedTemplate = null;
                    using (Singleton<ProjectTemplateManagerImpl>.Instance.BeginUse()) {
                        foreach (string fileName in ((FileDialog<System.Windows.Forms.OpenFileDialog>)dialog).FileNames) {
                            try {
                                string importedName = Singleton<ProjectTemplateManagerImpl>.Instance.ImportCustomTemplate(fileName, this);
                                Refresh(false, false);
                                SelectedTemplate = Templates.FirstOrDefault(t => string.Compare(t.DisplayName, importedName, true) == 0);
                                __templates.ScrollIntoView(SelectedTemplate);
                            } catch (Exception ex) {
                                MPErrorReport.ReportError(this, string.Format(StringTable.ErrImportTemplate_0_, fileName), ex);
                            }
                        }
                    }
                }
            }), Localizable.StrError, new Func<Exception, bool>(ex => ex.IsCancel()));
        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e) {
            ProjectTemplate template = __templates.SelectedItem as ProjectTemplate;
            if (template != null) {
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, _mw.Window, StringTable.StrDeleteTemplate, StringTable.StrAreYouSureYouWantToDeleteThisTemplate, TaskDialogButton.YesNo, TaskDialogResult.Ok, true) != TaskDialogResult.Yes) {
                    return;
                }
                if (!MainWindowExtensions.RunTryCatchBlock(_mw, new Action(() => {
                    SelectedTemplate = null;
                    Singleton<ProjectTemplateManagerImpl>.Instance.DeleteCustomTemplate(template);
                }), Localizable.StrError, new Func<Exception, bool>(ex => ex.IsCancel()))) {
                    Refresh(true, true);
                }
            }
        }

        private void Cmd_Update_Execute(object sender, ExecutedRoutedEventArgs e) {
            MainWindowExtensions.RunTryCatchBlock(_mw, new Action(() => {
                TaskDialog taskDialog = new TaskDialog();
                MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Question);
                taskDialog.Header = StringTable.StrUpdateInstalledTemplates;
                taskDialog.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                taskDialog.TaskDialogButton = TaskDialogButton.OkCancel;
                taskDialog.TaskDialogWindow.Owner = this;
                taskDialog.TaskDialogWindow.IsCloseButtonEnabled = false;
                UpdatePackagesAction updateAction = new UpdatePackagesAction(taskDialog.TaskDialogWindow, StringTable.StrPleaseSelectHowToUpdateInstalledTemplates);
                taskDialog.Content = updateAction;
                taskDialog.Show();
                if (!taskDialog.TaskDialogWindow.DialogResult.GetValueOrDefault()) {
                    return;
                }
                using (Singleton<ProjectTemplateManagerImpl>.Instance.BeginUse()) {
                    if (updateAction.UserChoice == UpdatePackagesAction.Action.UpdateFromFile) {
                        FileOpenDialog dialog = new FileOpenDialog("Export");
                        ((FileDialog<System.Windows.Forms.OpenFileDialog>)dialog).Filter = string.Format(StringTable.Filter_0_1_Files, StringTable.StrTemplateUpdate, ".TPL");
                        if (((FileDialog<System.Windows.Forms.OpenFileDialog>)dialog).ShowDialog().GetValueOrDefault()) {
                            Singleton<ProjectTemplateManagerImpl>.Instance.InstallUpdate(((FileDialog<System.Windows.Forms.OpenFileDialog>)dialog).FileName);
                        } else {
                            return;
                        }
                    } else if (updateAction.UserChoice == UpdatePackagesAction.Action.UpdateOnline && !new SystemUpdater<IPredefinedObject>(Singleton<ProjectTemplateManagerImpl>.Instance).CheckForUpdate(StringTable.StrUpdatesOfProjectTemplatesAreAvailable, StringTable.StrYouHaveTheLatestVersionOfTemplatesInstalled, Jalvador.MotionPerfect.Properties.Settings.Default.URLTemplateUpdateCheck, Jalvador.MotionPerfect.Properties.Settings.Default.URLTemplateDownload, null, null, null, this)) {
                        return;
                    }
                    Refresh(true, true);
                    MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrTemplateUpdateInstalled, StringTable.StrYouHaveSuccessfullyInstalledTemplateUpdates, true);
                }
            }), new Func<Exception, bool>(ex => ex.IsCancel()));
        }

        private void Cmd_CreateProject_Execute(object sender, ExecutedRoutedEventArgs e) {
            MainWindowExtensions.RunTryCatchBlock(_mw, new Action(() => {
                ProjectTemplate template = __templates.SelectedItem as ProjectTemplate;
                ProjectFolderBrowserDescriptor descriptor = _mw.ProjectSelectFolder(ProjectFolderBrowserDialog.Mode.NewProject, _mw.Project.IsProject ? _mw.Project.FileName : string.Empty);
                if (descriptor != null) {
                    DialogResult = true;
                    _mw.ProjectClose(false);
                    template.CreateProject(descriptor.ProjectFile, descriptor.ProjectFolderCleanupMode, _mw.Controller);
                    _mw.ProjectManager.LoadProject(descriptor.ProjectFile, _mw);
                }
            }));
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/MotionPerfect;component/project/templates/templatesmanagerwindow.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            #line 38 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.Cmd_EnableOnCustomTemplateSelection_CanExecute);
            
            #line default
            #line hidden
            
            #line 38 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Cmd_Export_Execute);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 39 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Cmd_Import_Execute);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 40 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.Cmd_EnableOnCustomTemplateSelection_CanExecute);
            
            #line default
            #line hidden
            
            #line 40 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Cmd_Delete_Execute);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 41 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Cmd_Update_Execute);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 42 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.Cmd_HaveSelection_CanExecute);
            
            #line default
            #line hidden
            
            #line 42 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Cmd_CreateProject_Execute);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 52 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            this.__filterControl = ((Jalvador.MotionPerfect.GlobalItemFilterControl)(target));
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 57 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            this.__templates = ((System.Windows.Controls.ListBox)(target));
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 80 "..\..\..\..\Project\Templates\TemplatesManagerWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCloseClick);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

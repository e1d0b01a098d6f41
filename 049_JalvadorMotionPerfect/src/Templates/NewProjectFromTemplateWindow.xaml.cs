/*
 * Runs the dialog where the user picks a project template and sees a preview of it. Initialize
 * creates an empty preview Project, holds the template manager in use, and loads and filters the
 * template list. Each selection change builds the chosen template into a fresh temporary folder
 * and loads it into the preview. Any exception becomes TemplateLoadError, which keeps Create
 * disabled. Create closes the dialog with DialogResult true and exposes SelectedTemplate. Dispose
 * deletes the last preview folder and releases the manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Templates
{
	using System.IO;

    // using IDisposable in this window. Beware! Do not call Initialize more than once. If you create a method to replace Window_Loaded, make sure you dispose the previously loaded resources.
	public partial class NewProjectFromTemplateWindow : TemplatesWindowBase, IDisposable
    {
		public static readonly RoutedCommand Cmd_Create = new RoutedUICommand(StringTable.StrCreate, "Cmd_Create", typeof(NewProjectFromTemplateWindow));
		public override string HelpKeyword { get { return "MotionPerfect/Creating_a_New_Project"; } }
		/// <summary>
		/// Preview project; it stays null until Initialize, and while it is null the selection
		/// handler does nothing.
		/// </summary>
		private Project _templateProject;
		private string _templateLoadError;
        /// <summary>
        /// Handle returned by BeginUse, released and cleared in Dispose.
        /// </summary>
        private IDisposable _templateManagerReference;
        private MainWindow _mw;

		public NewProjectFromTemplateWindow(MainWindow mw)
		{
            _mw = mw;
            // Set before InitializeComponent so XAML bindings resolve against this window's
            // properties.
            DataContext = this;
            InitializeComponent();
		}

        public void Initialize()
        {
            _templateProject = new Project();
            _templateManagerReference = Jalvador.BaseLib.Singleton<ProjectTemplateManagerImpl>.Instance.BeginUse();
            Templates = Jalvador.BaseLib.Singleton<ProjectTemplateManagerImpl>.Instance.GetTemplates(true);
			// These notifications let bindings pick up the new preview object and the initial
			// error state.
			NotifyPropertyChanged("TemplateProject");
			NotifyPropertyChanged("TemplateLoadError");
			FilterView(__templates.ItemsSource, true);
        }

		public IProject TemplateProject
		{
			get { return _templateProject; }
		}

		public string TemplateLoadError
		{
			get { return _templateLoadError; }
		}

		public ProjectTemplate SelectedTemplate
		{
			get;
			private set;
		}
		#region command implementations

		private void Cmd_Create_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = __templates.SelectedItem != null && string.IsNullOrEmpty(TemplateLoadError);
		}

		private void Cmd_Create_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// Stored even when the error check fails, so the caller should read it only after
			// DialogResult is true.
			SelectedTemplate = __templates.SelectedItem as ProjectTemplate;
			if (SelectedTemplate != null && string.IsNullOrEmpty(TemplateLoadError))
			{
				DialogResult = true;
			}
		}

		#endregion command implementations
		#region GUI event handlers

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion GUI event handlers
		#region privates

		private void DisposeProject()
		{
			// IsProject false means nothing was loaded, so no folder is touched. Otherwise the
			// file name is captured before Reset, and its whole containing folder is deleted
			// recursively, with failures only logged.
			if (_templateProject != null && _templateProject.IsProject)
			{
				string fileName = _templateProject.FileName;
				_templateProject.Reset();
				try
				{
					Directory.Delete(Project.FolderFromFile(fileName), true);
				}
				catch (Exception exc)
				{
					Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
				}
			}
		}

		#endregion privates
		#region TemplatesWindowBase abstract and overriden

		protected override bool IsTemplateVisible(object p)
		{
			ProjectTemplate template = p as ProjectTemplate;
			if (template == null)
			{
				return false;
			}
			var group = __filterControl.SelectedGroup;
			// All sets both flags, while UserOnly and StandardOnly each set just one.
			bool userOnly = group == GlobalItemFilterControl.Group.UserOnly || group == GlobalItemFilterControl.Group.All;
			bool standardOnly = group == GlobalItemFilterControl.Group.StandardOnly || group == GlobalItemFilterControl.Group.All;

			return IsTemplateVisibleCore(template, userOnly, standardOnly);
		}

		protected override void DeferredSelectFirst()
		{
			if (__templates != null)
			{
				// Queued on the dispatcher, so index 0 is selected only after the current UI work
				// finishes.
				Dispatcher.BeginInvoke(new Action(() => { __templates.SelectedIndex = 0; }));
			}
		}

		#endregion TemplatesWindowBase abstract and overriden
		#region control event handlers

		private void OnTemplatesSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_templateProject == null)
			{
				return;
			}
			DisposeProject();
			_templateLoadError = string.Empty;
			ProjectTemplate template = __templates.SelectedItem as ProjectTemplate;
			if (template != null)
			{
                string tempFileName = string.Empty;
                // GetTempFileName creates an empty file. It is deleted so its name can serve as
                // the project folder: for example, tmp1A.tmp becomes tmp1A.tmp\tmp1A.tmp.mpv3prj
                // under the temp path. A failed delete retries with a new name, up to 100 times.
                for(int i = 0; i < 100; i++)
                {
				    tempFileName = System.IO.Path.GetTempFileName();
                    string name = System.IO.Path.GetFileName(tempFileName);
				    try
				    {
					    if (File.Exists(tempFileName))
					    {
						    File.Delete(tempFileName);
					    }
					    if (Directory.Exists(tempFileName))
					    {
						    Directory.Delete(tempFileName, true);
					    }
				    }
				    catch (Exception)
				    {
                        continue;
				    }
                    tempFileName = System.IO.Path.Combine(tempFileName, name);
				    tempFileName += ".mpv3prj";
                    
                    break;
                }
				// A failure here, such as a controller that is not connected in channel mode,
				// removes the partial preview and shows the message, which disables Create.
				try
				{
					template.CreateProject(tempFileName, FolderCleanupMode.Minimal, _mw.Controller);
					_templateProject.LoadFromFile(tempFileName, ProjectComponent.Application, null);
				}
				catch (Exception exc)
				{
					DisposeProject();
					_templateLoadError = exc.Message;
				}
			}
			NotifyPropertyChanged("TemplateLoadError");
			NotifyPropertyChanged("TemplateProject");
		}

		public void Dispose()
		{
			DisposeProject();
			// Cleared so that selection changes after disposal are ignored.
			_templateProject = null;
            if (_templateManagerReference != null)
            {
                _templateManagerReference.Dispose();
                _templateManagerReference = null;
            }
		}

		private void OnFilterGroupChanged(object sender, System.EventArgs e)
		{
			FilterView(__templates.ItemsSource, true);
		}

		private void OnSelectedTagsChanged(object sender, System.EventArgs e)
		{
			FilterView(__templates.ItemsSource, true);
		}

		#endregion control event handlers

    }
}

/*
 * Tracks a project's live task configuration: one TaskActiveConfiguration per ContainerTask, the
 * processes a task can autorun on, and the name of the stored configuration from
 * TaskConfigurationManager that matches the current settings. Changes to project items and renames
 * rebuild the task list and re-detect that name. Setting ConfigurationName applies the chosen
 * configuration, rebuilds without re-detection and saves the manager. Autorun edits go to the
 * controller. Dispose unhooks the project events and disposes the tasks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models.TaskManagement
{
	public class ProjectActiveConfiguration : NotifyPropertyChangedBase, IDisposable
	{
		#region Construction

		/// <summary>
		/// Subscribes to collection changes only when Items implements INotifyCollectionChanged,
		/// and to renames in every case; both trigger a full Update.
		/// </summary>
		public ProjectActiveConfiguration(IProject project, IController controller, TaskConfigurationManager manager)
		{
			this._project = project;
			this._controller = controller;
			this._manager = manager;
			_availableProcesses = ProcessAffinityItem.GenerateProcessList(controller.StaticData.Programs, null);

			INotifyCollectionChanged programsChange = _project.Items as INotifyCollectionChanged;
			if (programsChange != null)
				programsChange.CollectionChanged += OnProgramsChanged;
			_project.ProjectItemRenamed += OnProgramsChanged;

			Update(true);
		}

		private void OnProgramsChanged(object sender, EventArgs e)
		{
			Update(true);
		}

		#endregion

		public void Dispose()
		{
			if (_project != null)
			{
				INotifyCollectionChanged programsChange = _project.Items as INotifyCollectionChanged;
				if (programsChange != null)
					programsChange.CollectionChanged -= OnProgramsChanged;
				_project.ProjectItemRenamed -= OnProgramsChanged;

				_project = null;
			}
			_controller = null;
			_manager = null;
			_availableProcesses = null;

			if (_tasks != null)
			{
				foreach (var task in _tasks)
					task.Dispose();
				_tasks.Clear();
				_tasks = null;
			}
			_name = null;
		}

		/// <summary>
		/// Rebuilds one TaskActiveConfiguration per ContainerTask. If asked, it then selects the
		/// first stored configuration whose UpdateCurrent returns true, or an empty name when none
		/// does. UpdateCurrent can itself add entries for tasks that configuration did not know.
		/// </summary>
		private void Update(bool updateSelectedConfiguration)
		{
			foreach (var task in _tasks)
				task.Dispose();
			_tasks.Clear();

			foreach (var configurableTask in _project.Items.OfType<ContainerTask>())
				_tasks.Add(new TaskActiveConfiguration(configurableTask, this, _manager));

			if (updateSelectedConfiguration)
			{
				string foundName = string.Empty;
				bool found = false;
				foreach (var config in _manager.Configurations)
				{
					if (config.UpdateCurrent(_project))
					{
						foundName = config.Name;
						found = true;
						break;
					}
				}

				string name = string.Empty;
				if (found)
					name = foundName;
				else
					name = string.Empty;

				// The field is set directly instead of through ConfigurationName, so a detected
				// match is not applied again or serialized.
				if (name != _name)
				{
					_name = name;
					NotifyPropertyChanged("ConfigurationName");
				}
			}
		}

		/// <summary>
		/// A process counts as used when any autorun task targets its ProcessNum.
		/// </summary>
		public void UpdateAutoRunState(TaskActiveConfiguration modifiedConfiguration)
		{
			foreach (var process in _availableProcesses)
				process.IsUsed = _tasks.FirstOrDefault(t => t.IsAutorun && t.AutorunProcess == process.ProcessNum) != null;

			if (modifiedConfiguration != null)
				ApplyAutorun(modifiedConfiguration);
		}

		/// <summary>
		/// Calls the controller only when the autorun state or process differs. Failures, including
		/// the read-only check, are logged instead of thrown.
		/// </summary>
		public void ApplyAutorun(TaskActiveConfiguration configuration)
		{
			try
			{
				if (_manager.IsReadOnly)
					throw new InvalidOperationException("Can not modify configurations while tasks are running.");

				IRunnableItem cfg = _project.FindItemByName<IProjectItem>(configuration.TaskName) as IRunnableItem;
				if (cfg != null)
				{
					if (configuration.IsAutorun)
					{
						if (!cfg.IsAutorun || cfg.AutorunProcess != configuration.AutorunProcess)
							_controller.SetAutorun(cfg, configuration.AutorunProcess);
					}
					else
					{
						if (cfg.IsAutorun)
							_controller.ClearAutorun(cfg);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}
		}
		
		public void StoreAs(string newName)
		{
			_manager.StoreConfiguration(newName);
			ConfigurationName = newName;
		}

		/// <summary>
		/// The manager renames under the old name first; the setter then applies and saves the
		/// renamed configuration.
		/// </summary>
		public void Rename(string newName)
		{
			_manager.RenameConfiguration(ConfigurationName, newName);
			ConfigurationName = newName;
		}

		#region Properties

		public IEnumerable<ProcessAffinityItem> AvailableProcesses
		{
			get
			{
				return _availableProcesses;
			}
		}

		public string ConfigurationName
		{
			get
			{
				return _name;
			}
			// An empty name applies nothing but still rebuilds the tasks and serializes the
			// manager.
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged("ConfigurationName");

					if (!string.IsNullOrEmpty(_name))
						_manager.ApplyConfiguration(value);

					Update(false);

					_manager.Serialize();
				}
			}
		}

		public TaskConfigurationManager Manager
		{
			get
			{
				return _manager;
			}
		}

		/// <summary>
		/// With no selection, suggests "Debug" or "Release" from the first task's IsDebug, or
		/// "Unknown" when there are no tasks. Otherwise it prefixes the current name, e.g. "Copy of
		/// Debug".
		/// </summary>
		public string NewConfigurationName()
		{
			if (string.IsNullOrEmpty(ConfigurationName))
			{
				if (_tasks == null || !_tasks.Any())
					return "Unknown";

				if (_tasks.First().IsDebug)
					return "Debug";
				else
					return "Release";
			}
			else
				return string.Format("Copy of {0}", ConfigurationName);
		}

		public IEnumerable<TaskActiveConfiguration> Tasks
		{
			get
			{
				return _tasks;
			}
		}

		/// <summary>
		/// True only while no task is set to autorun.
		/// </summary>
		public bool EnableTasksIsAutoRun
		{
			get
			{
				return _tasks.Count(t => t.IsAutorun) < 1;
			}
		}

		internal void NotifyEnableTasksIsAutoRunChanged()
		{
			NotifyPropertyChanged("EnableTasksIsAutoRun");
		}

		#endregion

		#region Member
		
		public IEnumerable<ProjectConfiguration> Configurations
		{
			get
			{
				return _manager.Configurations;
			}
		}
		
		private string _name;

		private IProject _project;
		private IController _controller;
		private TaskConfigurationManager _manager;
		private IEnumerable<ProcessAffinityItem> _availableProcesses;
		private ObservableCollection<TaskActiveConfiguration> _tasks = new ObservableCollection<TaskActiveConfiguration>();

		#endregion
	}
}

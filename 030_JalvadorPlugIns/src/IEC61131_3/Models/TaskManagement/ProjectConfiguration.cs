/*
 * Stores a named set of TaskConfiguration entries, matched to a project's ContainerTasks by
 * display name. ApplyTo pushes entries to tasks, LoadFrom captures all tasks, and UpdateCurrent
 * checks whether the project still matches. A task without an entry gets one captured on the spot,
 * after its debug flag is set from whether Name equals "debug" ignoring case. So "Debug" gives
 * true and "Release" false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models.TaskManagement
{
	public class ProjectConfiguration : NotifyPropertyChangedBase, IXmlSerializable
	{
		#region Properties

		/// <summary>
		/// The new name is copied to every entry's Name.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged("Name");

					foreach (var task in _tasks)
						task.Name = value;
				}
			}
		}

		public IEnumerable<TaskConfiguration> TaskConfigurations
		{
			get
			{
				return _tasks;
			}
		}

		#endregion

		/// <summary>
		/// Entries for tasks no longer in the project are kept unchanged.
		/// </summary>
		public void ApplyTo(IProject project)
		{
			foreach (var task in project.Items.OfType<ContainerTask>())
			{
				TaskConfiguration inTask = TaskConfigurations.FirstOrDefault(c => c.TaskName == task.DisplayName);
				if (inTask != null)
					inTask.ApplyTo(task);
				else
				{
					task.Settings.IsDebugConfiguration = string.Compare(Name, "debug", true) == 0;
					task.Settings.Apply();

					inTask = new TaskConfiguration();
					inTask.LoadFrom(task);
					inTask.Name = Name;
					_tasks.Add(inTask);
				}
			}
		}

		public void LoadFrom(IProject project)
		{
			_tasks.Clear();
			foreach (var task in project.Items.OfType<ContainerTask>())
			{
				task.Settings.IsDebugConfiguration = string.Compare(Name, "debug", true) == 0;
				task.Settings.Apply();

				TaskConfiguration config = new TaskConfiguration();
				config.LoadFrom(task);
				config.Name = Name;
				_tasks.Add(config);
			}
		}

		/// <summary>
		/// Returns false at the first known task that differs, before capturing anything. Unknown
		/// tasks are captured only when all known tasks match, so a successful check can change
		/// those tasks' settings and this entry list. A project with no tasks matches.
		/// </summary>
		public bool UpdateCurrent(IProject project)
		{
			List<ContainerTask> notHandledTasks = new List<ContainerTask>();
			foreach (var task in project.Items.OfType<ContainerTask>())
			{
				TaskConfiguration config = _tasks.FirstOrDefault(t => t.TaskName == task.DisplayName);

				if (config == null)
					notHandledTasks.Add(task);
				else if (!config.IsCurrent(task))
					return false;
			}

			//new config
			if (notHandledTasks.Count > 0)
			{
				foreach (var task in notHandledTasks)
				{
					task.Settings.IsDebugConfiguration = string.Compare(Name, "debug", true) == 0;
					task.Settings.Apply();

					TaskConfiguration config = new TaskConfiguration();
					config.LoadFrom(task);
					config.Name = Name;
					_tasks.Add(config);
				}
			}

			return true;
		}

		/// <summary>
		/// The entry is not loaded from any task, so its other settings keep their defaults.
		/// </summary>
		public TaskConfiguration CreateTaskConfiguration(string taskName)
		{
			TaskConfiguration config = new TaskConfiguration
			{
				TaskName = taskName,
				IsDebug = string.Compare(Name, "debug", true) == 0
			};
			config.Name = Name;

			_tasks.Add(config);

			return config;
		}

		#region IXmlSerializable Member
		/// <summary>
		/// Name is set before the entries are replaced, so its propagation reaches only the
		/// discarded entries. A missing tasks element leaves the list empty.
		/// </summary>
		public void FromXml(XElement element)
		{
			Name = element.GetAttributeValueOrDefault<string>(s_keyName, string.Empty);

			_tasks.Clear();
			XElement xTasks = element.Element(s_keyTasks);
			if (xTasks != null)
			{
				foreach (XElement xEventManager in xTasks.Elements(s_keyTask))
				{
					TaskConfiguration config = new TaskConfiguration();
					config.FromXml(xEventManager);

					_tasks.Add(config);
				}
			}
		}

		public XElement ToXml(string elementName)
		{
			return new XElement(elementName,
								new XAttribute(s_keyName, Name), 
								new XElement(s_keyTasks,
                                    from config in TaskConfigurations
                                    select config.ToXml(s_keyTask)));
		}

		private const string s_keyName = "name";
		private const string s_keyTasks = "tasks";
		private const string s_keyTask = "task";

		#endregion

		public void RemoveTask(TaskConfiguration configuration)
		{
			_tasks.Remove(configuration);
		}

		private ObservableCollection<TaskConfiguration> _tasks = new ObservableCollection<TaskConfiguration>();
		private string _name;
	}
}

/*
 * Captures one task's settings: debug and free-run flags, cycle timing, autorun process and flag,
 * plus its program execution order. LoadFrom reads them from a ContainerTask, ApplyTo writes them
 * back and marks the task dirty, and IsCurrent compares them. Settings and programs are touched
 * only when the task content is loaded, while the autorun pair is handled in every case. The data
 * round-trips as XML attributes plus a programs child element.
 */
using System;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models.TaskManagement
{
	public class TaskConfiguration : NotifyPropertyChangedBase, IXmlSerializable
	{
		#region Construction

		public TaskConfiguration()
		{
		}

		/// <summary>
		/// Settings.Update runs first to refresh the values read. Without loaded content, task
		/// name, flags, timing and programs keep their previous values, so a fresh entry from an
		/// unloaded task has no TaskName.
		/// </summary>
		public void LoadFrom(ContainerTask task)
		{
			if (task.IsContentLoaded == true )
			{
				task.Settings.Update();

				_taskName = task.DisplayName;
				_isDebug = task.Settings.IsDebugConfiguration;
				_isFreeRun = task.Settings.IsFreeRun;
				_cycleTiming = task.Settings.CycleTiming;
			}
			
			_autorunProcess = task.AutorunProcess;
			_isAutorun = task.IsAutorun;

			if (task.IsContentLoaded == true )
			{
			    _programs.LoadFrom(task);                    
			}
		}

		/// <summary>
		/// All three settings are assigned before a single Apply commits them; SetDirty runs
		/// whether or not content is loaded.
		/// </summary>
		public void ApplyTo(ContainerTask task)
		{
			if (task.IsContentLoaded == true)
			{
				task.Settings.IsDebugConfiguration = _isDebug;
				task.Settings.IsFreeRun = _isFreeRun;
				task.Settings.CycleTiming = _cycleTiming;
				task.Settings.Apply();
			}

			task.AutorunProcess = _autorunProcess;
			task.IsAutorun = _isAutorun;

			if (task.IsContentLoaded == true)
			{
				// Reordering happens inside ProgramExecutionOrder.ApplyTo, which reloads the list
				// afterwards.
				_programs.ApplyTo(task);
			}

			task.SetDirty("TaskConfiguration.ApplyTo");
		}

		/// <summary>
		/// For an unloaded task, only the autorun pair is compared.
		/// </summary>
		public bool IsCurrent(ContainerTask task)
		{
			if (task.IsContentLoaded == true)
			{
				// CycleTiming is compared exactly as a double.
				return (task.Settings.IsDebugConfiguration == _isDebug &&
						task.Settings.IsFreeRun == _isFreeRun &&
						task.Settings.CycleTiming == _cycleTiming &&
						task.AutorunProcess == _autorunProcess &&
						task.IsAutorun == _isAutorun &&
						_programs.IsCurrent(task));
			}
			else
			{
				return ( task.AutorunProcess == _autorunProcess &&
						task.IsAutorun == _isAutorun );
			}
		}
		#endregion

		#region IXmlSerializable Member
		/// <summary>
		/// Missing attributes default to free-run on, cycle timing 200, autorun process -1, and
		/// false or empty for everything else. These differ from the field defaults a new instance
		/// starts with.
		/// </summary>
		public void FromXml(XElement element)
		{
			TaskName = element.GetAttributeValueOrDefault<string>(s_keyTaskName, string.Empty);
			Name = element.GetAttributeValueOrDefault<string>(s_keyName, string.Empty);
			IsDebug = element.GetAttributeValueOrDefault<bool>(s_keyIsDebug, false);
			IsFreeRun = element.GetAttributeValueOrDefault<bool>(s_keyIsFreeRun, true);
			CycleTiming = element.GetAttributeValueOrDefault<double>(s_keyCycleTiming, 200);
			AutorunProcess = element.GetAttributeValueOrDefault<int>(s_keyAutoRunProcess, -1);
			IsAutorun = element.GetAttributeValueOrDefault<bool>(s_keyIsAutoRun, false);

			Programs.FromXml(element.Element(s_keyPrograms));
		}

		/// <summary>
		/// Null names are written as empty strings, so they read back as empty.
		/// </summary>
		public XElement ToXml(string elementName)
		{
			return new XElement(elementName, 
								new XAttribute(s_keyTaskName, (TaskName ?? String.Empty)),
								new XAttribute(s_keyName, (Name ?? String.Empty)),
								new XAttribute(s_keyIsDebug, IsDebug),
								new XAttribute(s_keyIsFreeRun, IsFreeRun),
								new XAttribute(s_keyCycleTiming, CycleTiming),
								new XAttribute(s_keyAutoRunProcess, AutorunProcess),
								new XAttribute(s_keyIsAutoRun, IsAutorun),
								Programs.ToXml(s_keyPrograms)
				);
		}

		const string s_keyTaskName = "taskName";
		const string s_keyName = "name";
		const string s_keyIsDebug = "isDebug";
		const string s_keyIsFreeRun = "isFreeRun";
		const string s_keyCycleTiming = "cycleTiming";
		const string s_keyAutoRunProcess = "autorunProcess";
		const string s_keyIsAutoRun = "isAutorun";
		const string s_keyPrograms = "programs";
		#endregion

		#region Properties

		/// <summary>
		/// Each setter here raises its change notification only when the value actually changes.
		/// </summary>
		public String Name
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
				}
			}
		}

		public String TaskName
		{
			get
			{
				return _taskName;
			}
			set
			{
				if (_taskName != value)
				{
					_taskName = value;
					NotifyPropertyChanged("TaskName");
				}
			}
		}

		public bool IsDebug
		{
			get
			{
				return _isDebug;
			}
			set
			{
				if (_isDebug != value)
				{
					_isDebug = value;
					NotifyPropertyChanged("IsDebug");
				}
			}
		}

		public bool IsFreeRun
		{
			get
			{
				return _isFreeRun;
			}
			set
			{
				if (_isFreeRun != value)
				{
					_isFreeRun = value;
					NotifyPropertyChanged("IsFreeRun");
				}
			}
		}

		public double CycleTiming
		{
			get
			{
				return _cycleTiming;
			}
			set
			{
				if (_cycleTiming != value)
				{
					_cycleTiming = value;
					NotifyPropertyChanged("CycleTiming");
				}
			}
		}

		public int AutorunProcess
		{
			get
			{
				return _autorunProcess;
			}
			set
			{
				if (_autorunProcess != value)
				{
					_autorunProcess = value;
					NotifyPropertyChanged("AutorunProcess");
				}
			}
		}

		public bool IsAutorun
		{
			get
			{
				return _isAutorun;
			}
			set
			{
				if (_isAutorun != value)
				{
					_isAutorun = value;
					NotifyPropertyChanged("IsAutorun");
				}
			}
		}

		public ProgramExecutionOrder Programs
		{
			get
			{
				return _programs;
			}
		}
		
		#endregion

		#region Member

		private string _taskName;

		private string _name;
		private bool _isDebug;
		private bool _isFreeRun;
		/// <summary>
		/// Default for entries created without loading, such as those from CreateTaskConfiguration.
		/// </summary>
		private double _cycleTiming = 10.0;
		private int _autorunProcess;
		private bool _isAutorun;

		/// <summary>
		/// Each entry owns its own execution order list.
		/// </summary>
		private ProgramExecutionOrder _programs = new ProgramExecutionOrder();

		#endregion
	}
}

/*
 * Keeps an ordered list of ProgramInTask entries for a task's main programs, meaning those that
 * are not sub-programs, UDFBs or actions. Each entry is a program name and an enabled flag.
 * LoadFrom fills the list from the database and the task, IsCurrent compares enabled flags, and
 * ApplyTo writes flags and order back into the task and then reloads. The On* methods mirror
 * changes reported from elsewhere. Entries call RaiseProgramEnabled on this owner when their flag
 * changes, and the list round-trips as "program" child elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models.TaskManagement
{
	public class ProgramExecutionOrder : NotifyPropertyChangedBase, IXmlSerializable
	{
		public ProgramExecutionOrder()
		{
		}
		
		/// <summary>
		/// Matches entries to programs by display name and returns false at the first main program
		/// whose IsEnabledInCycle differs. Programs without an entry and entries without a program
		/// are not checked, so a task with no program instances is always current.
		/// </summary>
		public bool IsCurrent(ContainerTask task)
		{
			//get count
			uint program_qty = DBSrv.GetNbProgram(task.DbClient, task.ProjectID, (uint)ResourceType.RESTYPE_IEC_PROGRAM_INSTANCE);

			if (program_qty > 0)
			{
				uint[] iec_programs = new uint[program_qty];

				DBSrv.GetPrograms(task.DbClient, task.ProjectID, (uint)ResourceType.RESTYPE_IEC_PROGRAM_INSTANCE, iec_programs);

				foreach (uint progID in iec_programs)
				{
					IECObjectPOU prog = task.FindProgram(progID);

					if (prog != null && !prog.IsSubProgram && !prog.IsUDFB && !prog.IsAction)
					{
						ProgramInTask inTask = ProgramEntries.FirstOrDefault(e => e.Name == prog.DisplayName);

						if (inTask != null)
						{
							if (inTask.IsEnabled != prog.IsEnabledInCycle)
								return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Old entries are disposed so they drop their owner link. New entries are built in the
		/// order GetPrograms returns the IDs, and the constructor copies IsEnabledInCycle without
		/// raising ProgramEnabled.
		/// </summary>
		public void LoadFrom(ContainerTask task)
		{
			uint program_qty;

			foreach (var program in _programs)
				program.Dispose();
			_programs.Clear();

			//get count
			program_qty = DBSrv.GetNbProgram(task.DbClient, task.ProjectID, (uint)ResourceType.RESTYPE_IEC_PROGRAM_INSTANCE);

			if (program_qty > 0)
			{
				uint[] iec_programs = new uint[program_qty];

				DBSrv.GetPrograms(task.DbClient, task.ProjectID, (uint)ResourceType.RESTYPE_IEC_PROGRAM_INSTANCE, iec_programs);

				foreach (uint progID in iec_programs)
				{
					IECObjectPOU prog = task.FindProgram(progID);

					if (prog != null && !prog.IsSubProgram && !prog.IsUDFB && !prog.IsAction)
					{
						_programs.Add(new ProgramInTask(prog.DisplayName, prog.IsEnabledInCycle, this));
					}
				}
			}
		}
		
		/// <summary>
		/// Copies names and flags only; the new entries belong to this instance, so later flag
		/// changes raise this instance's events.
		/// </summary>
		public void LoadFrom(ProgramExecutionOrder other)
		{
			foreach (var program in _programs)
				program.Dispose();
			_programs.Clear();

			foreach (var program in other.ProgramEntries)
				_programs.Add(new ProgramInTask(program.Name, program.IsEnabled, this));
		}

		public void ApplyTo(ContainerTask task)
		{
			using (new DisableOnlineChange(task))
			{
				//set enabled state
				foreach (IECObjectPOU program in task.Programs)
				{
					if (!program.IsSubProgram && !program.IsUDFB && !program.IsAction)
					{
						ProgramInTask inTask = ProgramEntries.FirstOrDefault(p => p.Name == program.DisplayName);

						// A program with no matching entry is left enabled.
						program.IsEnabledInCycle = inTask == null || inTask.IsEnabled;
					}
				}

				// Entries are walked from last to first, so each program only has to move up until
				// it sits before the entry placed just after it. For list [A, B] and task order
				// [B, A], B is placed without moving. A then sits at index 1 and B at 0, so A
				// moves up once and the task becomes [A, B]. A failed move throws.
				if (_programs.Count > 0)
				{
					//move each one
					string lastProgramName = null;
					for (int i = _programs.Count - 1; i >= 0; i--)
					{
						IECObjectPOU proj = task.FindProgram(_programs[i].Name);

						if (proj != null && !proj.IsSubProgram && !proj.IsUDFB && !proj.IsAction)
						{
							while (lastProgramName != null && ProgramIsAfter(proj.DisplayName, lastProgramName, task))
							{
								if (!proj.Move(true))
									throw new ApplicationException(string.Format(Localizable.StrFailedToMoveProgram_0_, proj.DisplayName));
							}

							lastProgramName = _programs[i].Name;
						}
					}
				}
			}

			// Reloading after the online-change scope closes makes the list show the order and
			// flags the task actually ended up with.
			LoadFrom(task);
		}

		/// <summary>
		/// Returns whether target's index in task.Programs is at or past other's index. The index
		/// counts every program, but names match only main programs, and a null or empty other
		/// counts as position 0.
		/// </summary>
		private bool ProgramIsAfter(string target, string other, ContainerTask task)
		{
			int otherIndex = -1;
			if (string.IsNullOrEmpty(other))
				otherIndex = 0;

			int targetIndex = -1;
			if (string.IsNullOrEmpty(target))
				otherIndex = 0;

			int index = 0;
			foreach (var prog in task.Programs)
			{
				if (!prog.IsSubProgram && !prog.IsUDFB && !prog.IsAction)
				{
					if (targetIndex < 0 && target == prog.DisplayName)
						targetIndex = index;

					if (otherIndex < 0 && other == prog.DisplayName)
						otherIndex = index;
				}

				index++;

				if (targetIndex >= 0 && otherIndex >= 0)
					break;
			}

			return (targetIndex >= otherIndex);
		}

		/// <summary>
		/// Places source just after destination when it starts before it, otherwise just before it.
		/// For [A, B, C], Swap(A, C) gives [B, C, A] and Swap(C, A) gives [C, A, B]. No
		/// ProgramMoved event is raised.
		/// </summary>
		public void Swap(ProgramInTask source, ProgramInTask destination)
		{
			int sourceIndex = _programs.IndexOf(source);
			int destinationIndex = _programs.IndexOf(destination);

			if (sourceIndex < destinationIndex)
			{
				_programs.Insert(destinationIndex + 1, source);
				_programs.RemoveAt(sourceIndex);
			}
			else
			{
				// Inserting at or before the source shifts the original one place right, so it is
				// removed at sourceIndex + 1.
				int copyOfIndex = sourceIndex + 1;
				if (_programs.Count + 1 > copyOfIndex)
				{
					_programs.Insert(destinationIndex, source);
					_programs.RemoveAt(copyOfIndex);
				}
			}
		}

		/// <summary>
		/// Finds the entry by reference and moves it one step toward index 0 when up is true. At
		/// either end nothing moves and no event is raised.
		/// </summary>
		public void Move(ProgramInTask entry, bool up)
		{
			int index = -1;
			for (int i = 0; i < _programs.Count; i++)
			{
				if (_programs[i] == entry)
				{
					index = i;
					break;
				}
			}

			if (index < 0)
				throw new ArgumentException("Entry not found.");

			int destinationIndex = up ? index - 1 : index + 1;
			if (destinationIndex >= 0 && destinationIndex < _programs.Count)
			{
				_programs.Move(index, destinationIndex);

				RaiseProgramMoved(entry.Name, up);
			}
		}

		#region Event Handling

		public event EventHandler<ProgramEnabledEventArgs> ProgramEnabled;
		public event EventHandler<ProgramMovedEventArgs> ProgramMoved;

		/// <summary>
		/// Appends an enabled entry at the end without checking for an existing entry of that name.
		/// </summary>
		public void OnProgramAdded(string name)
		{
			_programs.Add(new ProgramInTask(name, true, this));
		}

		public void OnProgramRemoved(string name)
		{
			ProgramInTask program = _programs.FirstOrDefault(e => e.Name == name);

			if (program != null)
			{
				program.Dispose();
				_programs.Remove(program);
			}
		}

		public void OnProgramRenamed(string oldName, string newName)
		{
			ProgramInTask program = _programs.FirstOrDefault(e => e.Name == oldName);
			if (program != null)
				program.Name = newName;
		}

		/// <summary>
		/// Goes through Move, so a move reported from elsewhere is announced again on ProgramMoved.
		/// </summary>
		public void OnProgramMoved(string name, bool up)
		{
			ProgramInTask program = _programs.FirstOrDefault(e => e.Name == name);
			if (program != null)
				Move(program, up);
		}

		/// <summary>
		/// Sets IsEnabled through the entry's property, which raises ProgramEnabled only when the
		/// value changes.
		/// </summary>
		public void OnProgramEnabled(string name, bool enabled)
		{
			ProgramInTask program = _programs.FirstOrDefault(e => e.Name == name);

			if (program != null)
				program.IsEnabled = enabled;
		}

		internal void RaiseProgramEnabled(string name, bool enabled)
		{
			if (ProgramEnabled != null)
				ProgramEnabled(this, new ProgramEnabledEventArgs(name, enabled));
		}

		internal void RaiseProgramMoved(string name, bool up)
		{
			if (ProgramMoved != null)
				ProgramMoved(this, new ProgramMovedEventArgs(name, up));
		}

		#endregion

		#region IXmlSerializable Member
		/// <summary>
		/// Element order becomes execution order. An entry read as enabled raises ProgramEnabled
		/// while loading, because it starts out disabled.
		/// </summary>
		public void FromXml(XElement element)
		{
			foreach (var program in _programs)
				program.Dispose();
			_programs.Clear();
			
            //program entries
            foreach (XElement xEventManager in element.Elements(s_keyProgram))
            {
                ProgramInTask prog = new ProgramInTask(String.Empty, false, this);
                prog.FromXml(xEventManager);

                _programs.Add(prog);
            }
		}

		public XElement ToXml(string elementName)
		{
			return new XElement(elementName,
					from prog in _programs
					select prog.ToXml(s_keyProgram));
		}

		const string s_keyProgram = "program";
		#endregion

		public class ProgramEventArgs : EventArgs
		{
			public readonly string Name;

			public ProgramEventArgs(string name)
			{
				Name = name;
			}
		}

		public class ProgramEnabledEventArgs : ProgramEventArgs
		{
			public readonly bool Enabled;

			public ProgramEnabledEventArgs(string name, bool enabled)
			: base(name)
			{
				Enabled = enabled;
			}
		}

		public class ProgramMovedEventArgs : ProgramEventArgs
		{
			public readonly bool Up;

			public ProgramMovedEventArgs(string name, bool up)
			: base(name)
			{
				Up = up;
			}
		}

		#region Properties

		public IEnumerable<ProgramInTask> ProgramEntries
		{
			get
			{
				return _programs;
			}
		}
		#endregion

		#region Member

		private ObservableCollection<ProgramInTask> _programs = new ObservableCollection<ProgramInTask>();

		#endregion
	}
}

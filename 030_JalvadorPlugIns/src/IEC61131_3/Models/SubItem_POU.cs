/*
 * Represents one program unit as a project-tree sub-item that is either backed by a loaded program
 * object or, until one exists, only by a pending name. Naming and file queries defer to the
 * program when it is present and otherwise fall back to the stored name or an empty path.
 * OnAddedByUser drives creation: with no program it runs the add-program dialog, validates the
 * name and asks the container to build the program; once a program exists it opens that program's
 * window instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	public class SubItem_POU : SharedLibrary.ISubItem, INotifyPropertyChanged
	{
		public SubItem_POU(IECContainer container, POUDescriptor descriptor, IECObjectPOU program)
		{
			Container = container;
			ProgramDescriptor = descriptor;
			Program = program;
		}
		public SubItem_POU(IECContainer container, POUDescriptor descriptor, string programName)
		{
			Container = container;
			ProgramDescriptor = descriptor;
			_programName = programName;
		}

		public IECContainer Container { get; set; }
		public IECObjectPOU Program { get; set; }
		public POUDescriptor ProgramDescriptor { get; set; }
		/// <summary>
		/// Read by the naming members only while Program is null; once a program is attached, they
		/// ignore it.
		/// </summary>
		private string _programName = null;
		public SharedLibrary.ISubItemDescriptor Descriptor
		{
			get
			{
				return this.ProgramDescriptor;
			}
		}

		public SharedLibrary.IProjectItem Parent
		{
			get
			{
				return this.Container;
			}
		}

		/// <summary>
		/// Renames the backing program when present; otherwise only the pending name changes.
		/// </summary>
		public void Rename(string newName)
		{
			if (Program != null)
			{
				Program.Rename(newName);
			}
			else
			{
				_programName = newName;
			}
		}

		public string DisplayName
		{
			get
			{
				return (this.Program != null) ? this.Program.DisplayName : _programName;
			}
		}

		public string ItemName
		{
			get
			{
				return (this.Program == null) ? _programName : this.Program.ItemName;
			}
		}

		public virtual bool IsSupportRename
		{
			get { return false; }
		}

		public virtual void Rename(FrameworkElement sender)
		{

		}

		public virtual bool CanRename
		{
			get { return false;  }
		}
		public string FileName
		{
			get
			{
				return Path.GetFileName(this.FileNameAndPath);
			}
		}
		/// <summary>
		/// Empty when no program is attached, so FileName is then also empty.
		/// </summary>
		public string FileNameAndPath
		{
			get
			{
				return (this.Program != null) ? this.Program.GetProgramPath() : String.Empty;
			}
		}

		/// <summary>
		/// Explicit interface member that returns the same descriptor as the public Descriptor
		/// property.
		/// </summary>
		SharedLibrary.IItemDescriptorBase SharedLibrary.IItemBase.Descriptor
		{
			get
			{
				return this.ProgramDescriptor;
			}
		}

		public void OnAddedByUser(FrameworkElement sender, SharedLibrary.ItemOrigin origin)
		{
			if (Program == null)
			{
				AddNewProgramWindow win = new AddNewProgramWindow(Container, POUType.Main);
				win.ProgramName = this._programName;
				win.K5Language = ProgramDescriptor.ProgramLanguage;
				win.DisableLanguageSelection();
				try
				{
					// Convert.ToBoolean turns a null dialog result into false, so cancelling
					// leaves Program null.
					if (Convert.ToBoolean(Container.MainWindow.ShowChildDialog(Container.MainWindow.Window, win, true, WindowLocation.CenterOfParent)))
					{
						// A null or empty message means the name passed validation; any other
						// message skips creation without feedback.
						if (String.IsNullOrEmpty(ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(win.ProgramName,  win.Project,null)))
						{
							// The folder flags are derived from the chosen execution style, so a
							// SubProgram gets the first flag and a UDFB the second.
							this.Program = this.Container.AddNewProgram(win.ProgramName, win.ProgramDesc, win.ProgramLanguage, win.K5ExecStyle, this, VirtualFolder.FromContext(sender, Container.EnsureDefaultProgramFolder(win.K5ExecStyle == POUType.SubProgram, win.K5ExecStyle == POUType.UDFB)), win.OpenVariablesEditor, true, win.AddInOutVarsToUDFB);
						}
					}
				}
				catch (Exception ex)
				{
					// Uses Project, which is null when Container is null.
					SharedLibrary.MPErrorReport.ReportError(this.Project.MainWindow.Window, Localizable.TitleError, ex);
				}
			}
			else
			{
				ItemViewHibernation viewHibernation = new ItemViewHibernation();
				viewHibernation.OpenItemWindow(this.Program);
			}
		}

		public void OnDelete()
		{

		}
		#region ISubItem Members

		public void RemoveSubItem(SharedLibrary.ISubItem item, bool deleteLocalFiles)
		{
		}

		public IEnumerable<SharedLibrary.IItemBase> ChildItems
		{
			// Null rather than an empty sequence while no program is attached.
			get { return this.Program?.Actions; }
		}


		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		public SharedLibrary.IProject Project
		{
			get { return Container?.Project; }
		}

		public bool IsEditableItem
		{
			get { return this.Container.IsEditableItem; } 
		}


		public bool CanDelete
		{
			get
			{
				// With a program, deletion also needs it unprotected: CanDelete true and
				// IsProtected true gives false. Without a program, the container decides.
				return Program != null ? Program.CanDelete && !Program.IsProtected : Container != null && Container.CanDelete;
			}
			
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}

/*
 * Wraps one cam curve as a project sub-item under a CamGenItem, and caches the curve's output
 * type, move type and programming language in its own fields so bindings still have values while
 * no curve is attached. Changing ProfileType first asks PropertyChanging listeners. If they allow
 * it, CurveFactory builds a new curve and the item's cached settings are carried onto it.
 * Persistence goes through source text: ToXML and ToSourceCode write the curve with SectorWriter,
 * and FromXML and FromSourceCode read it back with SectorReader. Rename, copy, delete and name
 * validation work with the main window's open documents and the parent's child items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.CamGenTool
{
	#region Cam Profile Item (Project Item)
	public class ProfileItem : BaseLib.NotifyPropertyChangedBase, ISubItem, INotifyPropertyChanging
	{
		/// <summary>
		/// Language cached until a curve is attached; the Profile setter replaces it with the
		/// curve's own language.
		/// </summary>
		string _programmingLanguage = "MinoLin";
		string _profileType;
		string _id;
		Curve _profile;
		OutputType _outputType;
		MovementType _moveType;
		string _profileName;
		ProfileDescriptor _descriptor;
		CamGenItem _parent;

		public ProfileItem()
		{
			// Runs the full ProfileType setter, which creates a curve while Parent is still null
			// and _id is unset; no PropertyChanging listeners exist yet, so it cannot be
			// cancelled.
			ProfileType = ProfileTypes.First();
			// Assigned after the curve exists, so the ID setter also stamps this ID onto the new
			// curve.
			ID = Guid.NewGuid().ToString();
		}

		public ProfileItem(string name, CamGenItem parent, ProfileDescriptor descriptor)
			: this()
		{
			_profileName = name;
			_parent = parent;
			_descriptor = descriptor;
			// The curve built by this() got a null name, so the real name is applied here.
			if (Profile != null)
				Profile.Name = _profileName;
		}

		#region Public Properties

		/// <summary>
		/// get list of supported profile classes e.g. Arc, PointToPoint,...
		/// </summary>
		public IEnumerable<string> ProfileTypes { get { return CurveFactory.SupportedProfilesTypes; } }

		/// <summary>
		/// get list of supported move types  MoveTo, MoveToZeroEnd, MoveFromZero, MoveFromZero0
		/// </summary>
		public System.Collections.IEnumerable MoveTypes { get { return MoveCommandWriterFactory.EnumCodeWritersFor(_profile); } }
		/// <summary>
		/// get list of supported output types e.g. Output containing file format
		/// </summary>
		public System.Collections.IEnumerable OutputTypes { get { return CurveOutputWriterFactory.EnumCodeWritersFor(_profile); } }
		/// <summary>
		/// get list of supported programming languages
		/// </summary>
		public IEnumerable<string> ProgrammingLanguages
		{
			get 
			{
				return CodeGenerationManager.SupportedProgrammingLanguages; 
			}
		}
		/// <summary>
		/// Get/set profile class e.g. Arc, PointToPoint,... ; bound to combobox
		/// </summary>
		public string ProfileType
		{
			get { return _profileType; }
			set
			{
				if (_profileType != value)
				{
					var originalValue = _profileType; // keep a copy in case the action is cancelled
													  // Assign new value
					_profileType = value;
					// NotifyPropertyChanging returns false if the change was cancelled
					if (!NotifyPropertyChanging("ProfileType"))
					{
						// The restore is queued on the dispatcher instead of done inline, so the
						// old value and its notification arrive after this setter returns, and the
						// bound combobox re-reads the reverted type.
						Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
						{
							// undo changes because they should be Cancelled inside main project
							_profileType = originalValue;
							NotifyPropertyChanged("ProfileType");
						}), DispatcherPriority.Background);
						return;
					}
					// Detaches the old curve's handler; with a null curve the Profile setter keeps
					// the cached settings unchanged.
					Profile = null;
					Curve sector = CurveFactory.CreateSector(_profileType, Parent as ICurveContainer);
					if (sector != null)
						sector.UpdateCurve();
					// Captured before Profile = sector, because that assignment overwrites the
					// cached fields with the new curve's defaults.
					OutputType outputType = _outputType;
					string programmingLanguage = _programmingLanguage;
					Profile = sector;
					if (Profile != null)
					{
						// The new curve takes this item's output type (where the curve can write
						// it), language, name and ID; UpdateCurve runs only if output type or
						// language actually differed from the curve's defaults.
						bool changed = false;
						// OutputTypes now reflects the new curve, so an output type is carried
						// over only when the new curve has a writer for it; otherwise the curve's
						// default stays.
						if (Profile.OutputType != outputType && OutputTypes.Cast<OutputType>().Contains(outputType))
						{
							Profile.OutputType = outputType;
							// Re-read from the curve in case the curve adjusts the assigned value.
							_outputType = Profile.OutputType;
							changed = true;
						}
						Profile.Name = _profileName;
						if (Profile.ProgrammingLanguage != programmingLanguage)
						{
							Profile.ProgrammingLanguage = programmingLanguage;
							_programmingLanguage = Profile.ProgrammingLanguage;
							changed = true;
						}
						// Set directly, because _id has not changed and the ID setter would do
						// nothing.
						Profile.ID = _id;
						if (changed)
							Profile.UpdateCurve();
					}

					NotifyPropertyChanged("ProfileType");
					// OutputTypes and MoveTypes are computed from the current curve, so both lists
					// must be re-read after a class change.
					NotifyPropertyChanged("OutputTypes");
					NotifyPropertyChanged("MoveTypes");

					NotifyPropertyChanged("OutputType");
					NotifyPropertyChanged("ProgrammingLanguage");
				}
			}
		}

		/// <summary>
		/// get/set profile object e.g. Arc, PointToPoint,... is created and assigned when profile class is changed
		/// </summary>
		public Curve Profile
		{
			get { return _profile; }
			private set
			{
				// Unsubscribing before the swap stops a replaced curve from still pushing changes
				// into this item.
				if (_profile != value)
				{
					if (_profile != null)
						_profile.PropertyChanged -= OnProfilePropertyChanged;
					_profile = value;
					// A null curve keeps the last cached values, so settings survive the gap
					// between curves.
					_outputType = _profile != null ? _profile.OutputType : _outputType;
					_moveType = _profile != null ? _profile.MoveType : _moveType;
					_programmingLanguage = _profile != null ? _profile.ProgrammingLanguage : _programmingLanguage;
					if (_profile != null)
						_profile.PropertyChanged += OnProfilePropertyChanged;
					NotifyPropertyChanged("Profile");
					NotifyPropertyChanged("OutputType");
					NotifyPropertyChanged("MoveType");
					NotifyPropertyChanged("ProgrammingLanguage");
				}
			}
		}

		/// <summary>
		/// Update <see cref="OutputType"/> property binding when output type is changed in <see cref="Profile"/> 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnProfilePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Cached fields are updated and announced only when they actually differ. Any other
			// curve property is reported as a change of Profile as a whole.
			if (e.PropertyName == "OutputType")
			{
				if (_profile.OutputType != OutputType)
				{
					_outputType = _profile.OutputType;
					NotifyPropertyChanged("OutputType");
				}
			}
			else if (e.PropertyName == "MoveType")
			{
				if (_profile.MoveType != MoveType)
				{
					_moveType = _profile.MoveType;
					NotifyPropertyChanged("MoveType");
				}
			}
			else if (e.PropertyName == "ProgrammingLanguage")
			{
				if (_profile.ProgrammingLanguage != ProgrammingLanguage)
				{
					_programmingLanguage = _profile.ProgrammingLanguage;
					NotifyPropertyChanged("ProgrammingLanguage");
				}
			}
			else
			{
				NotifyPropertyChanged("Profile");

			}
		}

		/// <summary>
		/// Gets or sets the kind of an output file (output table, file into server, file into local disk)
		/// (binding action)
		/// </summary>
		public OutputType OutputType
		{
			get { return _outputType; }
			set
			{
				if (_outputType != value)
				{
					_outputType = value;
					if (_profile != null)
					{
						// When the curve supports IEditableObject, the assignment is wrapped in
						// BeginEdit/EndEdit. The value is then read back, because the curve
						// decides the final value. The curve's own PropertyChanged finds the cache
						// already equal, so only the notification below is raised.
						IEditableObject editable = _profile as IEditableObject;
						if (editable != null)
							editable.BeginEdit();
						_profile.OutputType = _outputType;
						if (editable != null)
							editable.EndEdit();
						_outputType = _profile.OutputType;
					}
					NotifyPropertyChanged("OutputType");
				}
			}
		}

		/// <summary>
		/// Gets or sets the type of the move command (MoveTo, MoveToZeroEnd, MoveFromZero, MoveFromZero0)
		/// (binding action)
		/// </summary>
		/// <value>The type of the move.</value>
		public MovementType MoveType
		{
			get { return _moveType; }
			set
			{
				if (_moveType != value)
				{
					_moveType = value;
					if (_profile != null)
					{
						IEditableObject editable = _profile as IEditableObject;
						if (editable != null)
							editable.BeginEdit();
						// Same edit-and-read-back pattern as OutputType.
						_profile.MoveType = _moveType;
						if (editable != null)
							editable.EndEdit();
						_moveType = _profile.MoveType;
					}
					NotifyPropertyChanged("MoveType");
				}
			}
		}

		public string ProgrammingLanguage
		{
			get { return _programmingLanguage; }
			set
			{
				if (_programmingLanguage != value)
				{
					_programmingLanguage = value;
					if (_profile != null)
					{
						IEditableObject editable = _profile as IEditableObject;
						if (editable != null)
							editable.BeginEdit();
						// Same edit-and-read-back pattern as OutputType.
						_profile.ProgrammingLanguage = _programmingLanguage;
						if (editable != null)
							editable.EndEdit();
						_programmingLanguage = _profile.ProgrammingLanguage;
					}
					NotifyPropertyChanged("ProgrammingLanguage");
				}
			}
		}

		/// <summary>
		/// Gets or sets a unique identifiaction of an item
		/// </summary>
		public string ID
		{
			get { return _id; }
			private set
			{
				// Private, so IDs change only at construction or when adopted from loaded source;
				// each change is mirrored onto the curve.
				if (_id != value)
				{
					_id = value;
					NotifyPropertyChanged("ID");
					if (_profile != null)
						_profile.ID = value;
				}
			}
		}

		/// <summary>
		/// Has no effect while no curve is attached.
		/// </summary>
		public void UpdateSectorIndex(uint sectorIndex)
		{
			if (Profile != null)
				Profile.Index = sectorIndex;
		}

		#endregion

		#region Compatibility checking

		/// <summary>
		/// Returns null rather than an empty list when there are no issues or the curve is not
		/// piecewise, so callers must handle null.
		/// </summary>
		public IEnumerable<ICompatibilityIssue> CompatibilityCheck(IController c)
		{
			List<ICompatibilityIssue> compatibilityIssues = null;

			if (Profile is BasePiecewiseCurve)
			{
				BasePiecewiseCurve profile = Profile as BasePiecewiseCurve;
				BasePiecewiseProfileControlPoint firstPnt = profile.ControlPoints.FirstOrDefault();
				BasePiecewiseProfileControlPoint lastPnt = profile.ControlPoints.LastOrDefault();
				// An empty control-point list gives two nulls and is skipped. With a single point,
				// that same point is checked both as LineStart and as LineEnd.
				if ((firstPnt != null) && (lastPnt != null))
				{
					// The first point is checked for LineStart while the last is checked for
					// LineEnd.
					if ((firstPnt.Type == ProfilePointType.LineStart) && !firstPnt.CanBeLineStart)
					{
						if (compatibilityIssues == null)
							compatibilityIssues = new List<ICompatibilityIssue>();
						compatibilityIssues.Add(new CI_InvalidPointType(firstPnt));
					}
					if ((lastPnt.Type == ProfilePointType.LineEnd) && !lastPnt.CanBeLineEnd)
					{
						if (compatibilityIssues == null)
							compatibilityIssues = new List<ICompatibilityIssue>();
						compatibilityIssues.Add(new CI_InvalidPointType(lastPnt));
					}
				}
			}
			return compatibilityIssues;
		}

		#endregion

		#region Serialization (CAM Profile)

		/// <summary>
		/// The writer is flushed but not disposed, because disposing it would close the memory
		/// stream; the position is rewound so reading starts at the first byte.
		/// </summary>
		static Stream GenerateStreamFromString(string s)
		{
			MemoryStream stream = new MemoryStream();
			StreamWriter writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}
		public void Rename(string newName)
		{
			// Called before _profileName changes, so the contents manager still sees the item
			// under its old name.
			MPSingletons.MainWindow.ItemContentsManager.RenameItemsContent(this, newName);
			_profileName = newName;
			Profile.Name = newName;
			foreach (var doc in MPSingletons.MainWindow.OpenDocuments)
			{
				if (doc.DataContext == this)
					doc.Title = newName;
			}
			// Refreshes every name-derived property, since all of them read _profileName.
			RaiseNameChanged();
		}



		/// <summary>
		/// Copy item
		/// </summary>
		/// <param name="newName">name of the new item</param>
		public ISubItem Copy(string newName)
		{
			// The new item is created through the descriptor in this item's parent group and
			// storage; a null return leads to the final return null.
			var info = new SelectItemGroupInfo(false, Parent.Group);
			ProfileItem p = CamGenItemDescriptor.CreateProfile(Parent.Project, newName, Parent.Storage, null, info) as ProfileItem;
			if (p != null)
			{
				// The field is set directly, bypassing the ProfileType setter and its cancellation
				// and notification path; a fresh curve of the same class is built just below.
				p._profileType = ProfileType;
				p._profile = null;
				p.Profile = CurveFactory.CreateSector(ProfileType, Parent as ICurveContainer);
				p.OutputType = OutputType;
				p.MoveType = MoveType;
				p.ProgrammingLanguage = ProgrammingLanguage;
				if (p.Profile != null)
				{
					p.Profile.OutputType = OutputType;
					p.Profile.Name = newName;
					p.Profile.ProgrammingLanguage = ProgrammingLanguage;
				}
				// Copies this curve's data into the new curve after the cached settings were
				// applied; UpdateCurve then recomputes it.
				Profile.CopyTo(p.Profile);
				if (p.Profile != null)
					p.Profile.UpdateCurve();
				p.NotifyPropertyChanged("ProfileType");
				p.NotifyPropertyChanged("OutputTypes");
				p.NotifyPropertyChanged("MoveTypes");
				p.NotifyPropertyChanged("OutputType");
				p.NotifyPropertyChanged("ProgrammingLanguage");
				CamGenItem camGenItemParent = Parent as CamGenItem;
				if (camGenItemParent != null)
					camGenItemParent.UpdateSectorIndeces();
				// The copy starts with an empty undo history.
				p.ResetUndoStack();
				return p;
			}
			return null;
		}

		void RaiseNameChanged()
		{
			NotifyPropertyChanged("DisplayName");
			NotifyPropertyChanged("ItemName");
			NotifyPropertyChanged("FileName");
			NotifyPropertyChanged("FileNameAndPath");
		}

		/// <summary>
		/// Construct output content based on existing type of profile and provided source code
		/// </summary>
		/// <param name="sourceCode">source code</param>
		/// <param name="name">optional name of profile or null if name is obtained from source code</param>
		public void FromSourceCode(string sourceCode, string name)
		{
			try
			{
				// Any exception here or below is swallowed silently, leaving the item unchanged or
				// partly updated.
				Curve sector = SectorReader.ReadSector(sourceCode, CodeGenerationManager.DefaultFactory.CreateGenerator(Project), Parent as ICurveContainer);
				if (sector != null)
				{
					// An ID stored in the source wins; otherwise the item's current ID is stamped
					// into the loaded curve.
					if (!string.IsNullOrEmpty(sector.ID))
						ID = sector.ID;
					else
						sector.ID = ID;
					// Set through the field because the ProfileType setter would discard the curve
					// just read and build a blank one.
					_profileType = sector.ProfileClass.ToString();
					if (!string.IsNullOrEmpty(name))
						sector.Name = name;
					Profile = sector;
					_profileName = Profile != null ? Profile.Name : string.Empty;
					NotifyPropertyChanged("ProfileType"); // to be displayed in UI
				}
				else
				{
					// No sector create. leave defaults
					ProfileType = CurveFactory.SupportedProfilesTypes.FirstOrDefault();
					_profileName = !string.IsNullOrEmpty(name) ? name : string.Empty;
				}
				RaiseNameChanged();			
			}
			catch (Exception)
			{
			}
		}

		public void FromXML(XElement xeToolContent)
		{
			// XElement.Value joins the text of all descendants, so the element holding the
			// ProfileCode child written by ToXML yields the stored source.
			FromSourceCode(xeToolContent.Value, null);
		}

		public void ToXML(XElement xeContent)
		{
			// false keeps the stored code to the profile body only, without the full-source
			// additions.
			string sc = ToSourceCode(false);
			xeContent.Add(new XElement("ProfileCode", sc));
		}

		/// <summary>
		/// Output current profile into single body of source code 
		/// </summary>
		/// <param name="fullSource">should be added #defines and subroutine declaration</param>
		/// <returns></returns>
		public string ToSourceCode(bool fullSource)
		{
			return SectorWriter.WriteSector(Profile, fullSource, null, CodeGenerationManager.DefaultFactory.CreateGenerator(Project));
		}

		public void ExportToFile(string fileName)
		{
			string sourceCode = ToSourceCode(false);
			CamGenItem.SaveSourceCode(sourceCode, fileName);
		}

		#endregion

		#region ISubItemDescriptor, ISubItemBase

		public ISubItemDescriptor Descriptor
		{
			get { return _descriptor; }
		}

		public IProjectItem Parent
		{
			get { return _parent; }
		}

		public string FileName
		{
			get { return _profileName; }
		}

		public string FileNameAndPath
		{
			// The item name is combined with the project's FileName, so this path lies under that
			// value.
			get { return Path.Combine(_parent.Project.FileName, FileName); }
		}

		IItemDescriptorBase IItemBase.Descriptor
		{
			get { return _descriptor; }
		}

		#endregion

		#region IItemBase

		public void OnAddedByUser(System.Windows.FrameworkElement sender, ItemOrigin origin)
		{
		}
		public void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
		{
		}
		public void OnDelete()
		{
			// close if opened document uses this item
			foreach (IDocumentContainer doc in MPSingletons.MainWindow.OpenDocuments.ToList())
			{
				if (doc.DataContext == this)
					doc.Close();
			}
		}

		public IEnumerable<IItemBase> ChildItems
		{
			get { return null; }
		}

		public string DisplayName
		{
			get { return _profileName; }
		}
		public string ItemName
		{
			get { return _profileName; }
		}
		public virtual bool IsSupportRename
		{
			get { return true; }
		}
		public virtual void Rename(FrameworkElement sender)
		{
			// Returns silently when the parent's descriptor disallows renaming.
			if (!Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanRename))
				return;
			// CheckNewName validates each proposal inside the dialog before it returns.
			string newName = RenameDlg.ShowRenameDlg(sender, DisplayName, CheckNewName, MPSingletons.MainWindow);

			try
			{
				// Failures are logged rather than rethrown, so a failed rename leaves the UI
				// running.
				Rename(newName);
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}
		}
		public virtual bool CanRename
		{
			get
			{
				// Each link is null-checked before use, and renaming is allowed only inside a real
				// project whose descriptor enables it.
				return Parent != null && Parent.Project != null && Parent.Descriptor != null &&
					   Parent.Project.IsProject && Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanRename);
			}
		}
		public void Dispose()
		{
		}

		#endregion
		public void ResetUndoStack()
		{
			if (Profile != null)
				Profile.ResetUndoStack();
		}

		#region IItemBase


		public IProject Project
		{
			get
			{
				if (Parent == null)
					return null;
				return Parent.Project;
			}
		}

		public bool IsEditableItem
		{
			get { return true; }
		}
		public virtual bool CanDelete
		{
			get
			{
				return Parent != null && Parent.Project != null && Parent.Descriptor != null &&
					   Parent.Project.IsProject && Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);
			}
		}

		#endregion

		#region IFileContent

		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		/// <summary>
		/// A listener vetoes a change by throwing OperationCanceledException, which becomes false.
		/// Other exceptions propagate, and with no listeners the change is always allowed.
		/// </summary>
		bool NotifyPropertyChanging([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanging != null)
			{
				try
				{
					PropertyChanging(this, new System.ComponentModel.PropertyChangingEventArgs(propertyName));
				}
				catch (OperationCanceledException)
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Rename

		private bool CheckNewName(RenameDlg dialog, string newName)
		{
			// Checks run in order: empty name, the controller's rules, the descriptor's rules,
			// then sibling clashes. The first failure shows its tooltip and stops.
			if (string.IsNullOrEmpty(newName))
			{
				dialog.ShowNameProblemTooltip(Localizable.ErrEmptyName);
				return false;
			}
			IProjectItem parentPrj = Parent;
			if (parentPrj != null && parentPrj.Project != null && parentPrj.Project.Controller != null)
			{
				String errorMessage = string.Empty;
				if (!parentPrj.Project.Controller.CanBeItemName(newName, false, out errorMessage))
				{
					dialog.ShowNameProblemTooltip(errorMessage);
					return false;
				}
				if (!Descriptor.CanBeItemName(parentPrj.Project, null, newName, out errorMessage))
				{
					dialog.ShowNameProblemTooltip(errorMessage);
					return false;
				}
			}
			foreach (var item in Parent.ChildItems)
			{
				if (this != item)
				{
					// Sibling comparison ignores case, so "Cam1" is rejected when "cam1" already
					// exists; the item itself is skipped, so its current name is accepted.
					if (string.Compare(item.ItemName, newName, true) == 0)
					{
						dialog.ShowNameProblemTooltip(Properties.Localizable.StrAProfileWithThisNameExists);
						return false;
					}
				}
			}
			return true;
		}
		#endregion
	}
	#endregion
}

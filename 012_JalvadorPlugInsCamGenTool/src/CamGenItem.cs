/*
 * Manages a project item that holds an ordered list of profile items and stores them in one
 * generated source file. That file is split into numbered "CamGen Sector" sections. Adding or
 * removing a profile renumbers the sector indices and marks the item as needing upload, and a
 * property change on any attached profile sets the same flag. LoadContent clears the current
 * profiles, then reads sections 1, 2, 3 and so on until one is missing. PrepareForProjectCheck
 * writes the file back as a header followed by each profile's code. Synchronizing in any direction
 * other than download checks every profile's compatibility with the controller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;

using Jalvador.CommunicationsLibrary;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;
using System.IO;
using System.Windows;

namespace Jalvador.PlugIns.CamGenTool
{
	public class CamGenItem : ProjectItemBase, ICurveContainer
	{
		public CamGenItem(IProject project, string name, ProgramStorage_t? storage)
			: base(project, name, CamGenItemDescriptor.Instance, storage)
		{
		}

		/// <summary>
		/// The file name comes from the descriptor and is looked up in the project folder. If that
		/// file does not exist, a new two-byte array is returned without reading anything.
		/// </summary>
		internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
		{
			string name = CamGenItemDescriptor.Instance.GetFileName(itemName);
			string path = Path.Combine(projectFolder, name);
			if (File.Exists(path))
			{
				return GetFileCRC(path);
			}
			else
			{
				return new byte[2];
			}
		}

		public void RemoveAll()
		{
			EraseContent();
		}

		/// <summary>
		/// Adds a new, empty profile, which goes through the same duplicate-name check as a loaded
		/// one.
		/// </summary>
		public ProfileItem AddProfile(string name, ProfileDescriptor descriptor)
		{
			var profItem = new ProfileItem(name, this, descriptor);
			AddProfile(profItem);
			return profItem;
		}

		/// <summary>
		/// The profile is parsed before the duplicate-name check. If the name clashes, the
		/// exception propagates and the parsed profile is never added to the list.
		/// </summary>
		public ProfileItem LoadProfile(string sourceCode, ProfileDescriptor descriptor, string name)
		{
			var profItem = new ProfileItem(name, this, descriptor);
			profItem.FromSourceCode(sourceCode, name);
			AddProfile(profItem);
			return profItem;
		}

		private void AddProfile(ProfileItem profile)
		{
			// check if we already have a profile with such name
			foreach (var item in ChildItems)
			{
				// Compares ItemName without regard to case, so "Cam1" and "cam1" count as the same
				// name.
				if (string.Compare(item.ItemName, profile.ItemName, true) == 0)
				{
					throw new ApplicationException(Jalvador.PlugIns.CamGenTool.Properties.Localizable.StrAProfileWithThisNameExists);
				}
			}

			_profiles.Add(profile);
			// This subscription is paired with the unsubscription in RemoveProfile.
			profile.PropertyChanged += OnProfilePropertyChanged;
			// Renumbers after the add so that sector indices keep following list order.
			UpdateSectorIndeces();
			FileNeedsUpload = true;
		}

		private void RemoveProfile(ProfileItem profile)
		{
			// Loops over a copy of the list, so closing a document cannot disturb the iteration.
			foreach (var document in MPSingletons.MainWindow.OpenDocuments.ToList())
				if (document.DataContext == profile)
					document.Close();

			MPSingletons.MainWindow.ItemContentsManager.DeleteItemsContent(profile);

			_profiles.Remove(profile);
			profile.PropertyChanged -= OnProfilePropertyChanged;
			UpdateSectorIndeces();
			FileNeedsUpload = true;
		}

		public bool HasProfileWithName(string name, ProfileItem existing)
		{
			// Compares against DisplayName without regard to case and skips the profile passed as
			// existing, so a profile is not reported as clashing with its own name.
			return _profiles.FirstOrDefault(i => i != existing && string.Compare(name, i.DisplayName, true) == 0) != null;
		}

		private void OnProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			FileNeedsUpload = true;
		}

		/// <summary>
		/// Numbering starts at 1, matching the section names LoadContent reads. For three profiles
		/// the indices are 1, 2 and 3; removing the middle one renumbers the rest to 1 and 2.
		/// </summary>
		public void UpdateSectorIndeces()
		{
			uint curIndex = 1;
			foreach (ProfileItem item in _profiles.OfType<ProfileItem>())
			{
				item.UpdateSectorIndex(curIndex);
				curIndex++;
			}
		}

		#region Overrides of ProjectItemBase 

		public override bool IsEditableItem => false;

		public override IEnumerable<IItemBase> ChildItems { get { return _profiles; } }

		public override bool CreateContent()
		{
			return false;
		}

		public override void EraseContent()
		{
			// Works on a copy because RemoveProfile removes entries from _profiles during the
			// loop.
			foreach (var item in _profiles.OfType<ProfileItem>().ToList())
			{
				RemoveProfile(item);
			}
			// Also drops any entries that are not ProfileItem, which the loop above skips.
			_profiles.Clear();

			// The profiles' content is deleted first, then this item's own content.
			MPSingletons.MainWindow.ItemContentsManager.DeleteItemsContent(this);
		}
		
		bool _isDirty;
		/// <summary>
		/// Raises a notification only when the value actually changes.
		/// </summary>
		public override bool FileNeedsUpload
		{
			get
			{
				return _isDirty;
			}
			set
			{
				if (_isDirty != value)
				{
					_isDirty = value;
					NotifyPropertyChanged("FileNeedsUpload");
				}
			}
		}

		public static string LoadSourceCode(string fileNameAndPath)
		{
			// Reads with the same encoding that SaveSourceCode writes with.
			return File.ReadAllText(fileNameAndPath, CommunicationsPort.GetEncoding());
		}

		public static void SaveSourceCode(string code, string fileNameAndPath)
		{
			File.WriteAllText(fileNameAndPath, code, CommunicationsPort.GetEncoding());
		}

		public override void LoadContent()
		{
			try
			{
				EraseContent();

				var text = CamGenItem.LoadSourceCode(this.FileNameAndPath);
				var helper = new ProfilesAutoGeneratedCodeHelper();
				helper.LoadProgramCode(text);

				int index = 1;
				string[] section;
				// Stops at the first missing section number. For sectors 1, 2 and 4, only the
				// first two are loaded.
				while ((section = helper.GetSectionContent("CamGen Sector" + index.ToString())) != null)
				{
					CamGenItemDescriptor.LoadProfile(this, helper.GetProgramCode(section), null);
					++index;
				}
				UpdateSectorIndeces();
				// Cleared last because each AddProfile call during loading sets the flag to true.
				FileNeedsUpload = false;
			}
			catch (Exception e)
			{
				// Wraps any failure with the item's display name and the original message, and
				// keeps the original exception as the inner exception.
				throw new ProjectItemLoadFailedException(this, string.Format(Jalvador.PlugIns.CamGenTool.Properties.Localizable.StrFailedToLoadContentOf_Error_, DisplayName, e.Message), e);
			}
		}

		public override void LoadFromXml(XmlElement element)
		{
			// do nothing
		}

		public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
		{
		}

		public override void OnDelete()
		{
		}

		private const string HeaderComment =
							"'Auto-generated code.\r\n" +
							"'Changes to this file may cause incorrect behavior and will be lost if\r\n" +
							"'the code is regenerated.\r\n";

		/// <summary>
		/// Renumbers first so each profile's generated code carries an index that matches its
		/// position in the file.
		/// </summary>
		public override void PrepareForProjectCheck(UserCancelEventArgs args)
		{
			UpdateSectorIndeces();
			StringBuilder builder = new StringBuilder();
			builder.Append(HeaderComment);

			foreach (ProfileItem profile in _profiles.OfType<ProfileItem>())
			{
				builder.Append(profile.ToSourceCode(false));
			}
			CamGenItem.SaveSourceCode(builder.ToString(), this.FileNameAndPath);
		}

		public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
		{
			// Items that are not among this item's profiles are ignored.
			if (_profiles.Contains((IItemBase)item))
				this.RemoveProfile(item as ProfileItem);
		}

		public override void SaveAsXml(XmlWriter sw)
		{
			return;
		}

		public override void SaveContentTo(string path, bool contentsOnly = false)
		{
			string toFilePath = Path.Combine(path, FileName);

			if (Project.IsProject)
			{

				//if project folder is specified and differs from controller's folder, copy project file first
				string fromFilePath = this.FileNameAndPath;

				// The paths are compared without regard to case, and the copy is skipped when
				// source and destination are the same file.
				if (string.Compare(toFilePath, fromFilePath, true) != 0)    // do not copy to same place, don't do an additional copy
				{
					File.Copy(fromFilePath, toFilePath, true);
				}
			}

			// Always create an empty file to appear in the user folder
			if (!File.Exists(toFilePath))
			{
				try
				{
					// Opening in Create mode and disposing at once leaves a zero-length file. A
					// failure is logged and not rethrown.
					using (var fs = new FileStream(toFilePath, FileMode.Create, FileAccess.ReadWrite))
					{
					}
				}
				catch (Exception e)
				{
					Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Error, e.Message, e);
				}
			}
		}

		public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
		{
			// we don't upload anything to XMP so don't do anything on download
			if (action != ProjectItemSyncAction.DownloadFromController)
			{
				// The check is routed through CancelableOperation in the UI context rather than
				// run directly.
				CancelableOperation.ExecuteInUIContext((ICommunicationsContext oc) =>
				{
					CompatibilityCheck(c);
				}, 500);
			}
		}

		public override void CloseOpenedContentEditors(UserCancelEventArgs args)
		{
			// Closes only editors whose DataContext is one of this item's profiles.
			foreach (var document in MPSingletons.MainWindow.OpenDocuments.ToList())
				if (document.DataContext is ProfileItem && _profiles.Contains<object>(document.DataContext))
					document.Close();
		}

		/// <summary>
		/// Collects issues from every profile, skipping null results, and shows the dialog only
		/// when at least one issue was found.
		/// </summary>
		private void CompatibilityCheck(IController c)
		{
			List<ICompatibilityIssue> issues = new List<ICompatibilityIssue>();

			foreach (ProfileItem profile in _profiles.OfType<ProfileItem>())
			{
				var res = profile.CompatibilityCheck(c);
				if (res != null)
				{
					issues.AddRange(res);
				}
			}

			if (issues.Count > 0)
			{
				CompatibilityIssuesControl.DisplayCompatibilityIssues(issues, this.DisplayName);
			}
		} 

		#endregion

		#region ICurveContainer implementation

		/// <summary>
		/// Yields the Profile of each ProfileItem in list order.
		/// </summary>
		IEnumerable<Curve> ICurveContainer.Curves
		{
			get
			{
				return _profiles
					.Where(p => p is ProfileItem)
					.Select(p => (p as ProfileItem).Profile);
			}
		}

		/// <summary>
		/// The accessors are empty, so handlers attached here are never called.
		/// </summary>
		event EventHandler ICurveContainer.CurvesChanged
		{
			add
			{
			}

			remove
			{
			}
		}
		#endregion

		#region NamedItemBase Overrides

		public override bool IsSupportRename => true;

		public override bool CanRename => false;

		#endregion

		#region Private data members

		/// <summary>
		/// ChildItems returns this collection directly.
		/// </summary>
		ObservableCollection<IItemBase> _profiles = new ObservableCollection<IItemBase>();

		#endregion
	}
}

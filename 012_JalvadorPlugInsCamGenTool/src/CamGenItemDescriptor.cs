/*
 * Defines the single project item type for the CAM library: files use the .CAM suffix and the
 * default item name is built from CAMLIB. It also provides the entry points that add profiles to
 * that library. CreateProfile and ImportProfile both find or create the library item first, and
 * then add a profile through it using one shared ProfileDescriptor. A resulting profile is opened
 * in its default editor. Name checks are delegated to a controller when one is found.
 */
namespace Jalvador.PlugIns.CamGenTool {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Xml;

	using CommunicationsLibrary;
	using ProfilesLib.Logic;
	using ProfilesLib.Models;
	using SharedLibrary;
	using PlugIns.CamGenTool.Properties;

	public class CamGenItemDescriptor : FixedSuffixItemDescriptor {
		public const string CAMGEN_ITEM_NAME = "CAMLIB";
		public const string CAMGEN_ITEM_SUFFIX = ".CAM";

		#region Singleton Instance
		/// <summary>
		/// The private constructor and this static field keep a single instance. CreateProfile
		/// finds the existing library by comparing descriptors against it.
		/// </summary>
		private static CamGenItemDescriptor _instance = new CamGenItemDescriptor();
		public static ItemDescriptor Instance { get { return _instance; } }
		#endregion

		public override IEnumerable<String> Tags { get { return new String[] { "CAM" }; } }

		/// <summary>
		/// One ProfileDescriptor is shared by every profile. It is passed to AddProfile,
		/// LoadProfile and the new-item dialog, and it is the only sub-item descriptor yielded.
		/// </summary>
		private static ProfileDescriptor _profileDescriptor = new ProfileDescriptor();
		private CamGenItemDescriptor() : base(CAMGEN_ITEM_SUFFIX, Themes.IconSet.CamItem, Localizable.StrCamLibrary, true, "CAM", ProgramType_t.Cam, ProgramStorage_t.Global, ProjectItemTypeCapabilities.Reset | ProjectItemTypeCapabilities.ShowInMachineHierarchy | ProjectItemTypeCapabilities.CanBeSubItem | ProjectItemTypeCapabilities.AllowMultiple
			// the capabilities the library's commands and profile editor ask this descriptor for
			| ProjectItemTypeCapabilities.UserCanView | ProjectItemTypeCapabilities.UserCanEdit | ProjectItemTypeCapabilities.UserCanRename | ProjectItemTypeCapabilities.UserCanDelete | ProjectItemTypeCapabilities.UserCanExport | ProjectItemTypeCapabilities.ControllerEdit | ProjectItemTypeCapabilities.CamGenConfiguration, new String[] { CAMGEN_ITEM_SUFFIX }, "103_0001") { }
		#region Profiles
		internal static ISubItem CreateProfile(IProject project, string name, ProgramStorage_t? storage, IEnumerable<IItemDescriptorBase> context, SelectItemGroupInfo groupInfo) {
			IProjectItem item = null;
			// The first item whose descriptor is this singleton is reused. A library is created,
			// and reported as added by the user, only when none exists.
			item = project.Items.FirstOrDefault(p => p.Descriptor == Instance);
			if (item == null) {
				item = project.CreateAndAddItem(((ItemDescriptorBase)Instance).GetItemName(CAMGEN_ITEM_NAME), Instance, storage, groupInfo);
				if (item != null) {
					item.OnAddedByUser(project.MainWindow.Window, ItemOrigin.User);
				}
			}
			// If creation returned null, or returned an item of another class, the operation stops
			// with the localized "no CAM library" error.
			if ((item == null) || ((item is CamGenItem) == false))
				throw new ApplicationException(Localizable.StrNoCamLibrary);
			// With no name given, the user is asked for one, and storage is passed by ref so the
			// dialog can change it. Cancelling throws CancelableOperationException rather than
			// returning null.
			if (String.IsNullOrEmpty(name)) {
				if (item.Project.MainWindow.SelectNewItemUI(project.MainWindow.Window, Localizable.TitleNewCamProfile, ref name, new List<IItemDescriptorBase>() { _profileDescriptor }, new List<IItemDescriptorBase>() { _profileDescriptor }, ref storage, false, groupInfo, Jalvador.Themes.WindowLocation.LeftBottom) == false) {
					throw new CancelableOperationException();
				}
			}
			var lib = item as CamGenItem;
			// The check above guarantees lib is not null here. A null result from AddProfile skips
			// opening the editor and is returned as is.
			ProfileItem result = lib != null ? lib.AddProfile(name, _profileDescriptor) : null;
			if (result != null) {
				item.Project.MainWindow.OpenDefaultEditor(result, true);
			}
			return result;
		}
		public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error) {
			if (string.IsNullOrWhiteSpace(name)) {
				error = SharedLibrary.Properties.Localizable.ErrEmptyName;
				return false;
			}
			// The controller is taken from the project first, then from MPSingletons.Controller.
			// With neither, any non-blank name is accepted and the error is empty.
			IController controller = project != null ? project.Controller : null;
			if (controller == null) {
				controller = MPSingletons.Controller;
			}
			if (controller != null) {
				return controller.CanBeItemName(name, false, out error);
			} else {
				error = string.Empty;
				return true;
			}
		}
		public override bool CanImport(IProject project, string itemFile, out string error) {
			// Every file is accepted here; whether it holds a profile is only found out in
			// ImportProfile.
			error = null;
			return true;
		}
		internal static ISubItem ImportProfile(IProject project, string name, string fileName, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo) {
			// This finds the library by class rather than by descriptor. If lib is still null,
			// LoadProfile returns null, so nothing is opened or renumbered.
			CamGenItem lib = project.Items.FirstOrDefault(i => i is CamGenItem) as CamGenItem;
			if (lib == null) {
				lib = project.CreateAndAddItem(((ItemDescriptorBase)CamGenItemDescriptor.Instance).GetItemName(CAMGEN_ITEM_NAME), CamGenItemDescriptor.Instance, storage, groupInfo) as CamGenItem;
				if (lib != null) {
					lib.OnAddedByUser(project.MainWindow.Window, ItemOrigin.User);
				}
			}
			var src = CamGenItem.LoadSourceCode(fileName);
			// The profiles helper splits the source into sections. Only the section named by the
			// pattern "CamGen Sector*" is loaded as a profile; if it is absent, null is returned.
			AutoGeneratedCodeHelper helper = new ProfilesAutoGeneratedCodeHelper()/*I need the new profiles helper */;
			helper.LoadProgramCode(src);
			var result = default(ProfileItem);
			var content = helper.GetSectionContent("CamGen Sector*");
			if (content != null) {
				result = LoadProfile(lib, helper.GetProgramCode(content), name) as ProfileItem;
			}
			if (result != null) {
				// After a successful load the library updates its sector indices before the new
				// profile is opened.
				lib.UpdateSectorIndeces();
				lib.Project.MainWindow.OpenDefaultEditor(result, true);
			}
			return result;
		}
		internal static ISubItem LoadProfile(CamGenItem parent, string sourceCode, string name) {
			if (parent == null) {
				return null;
			}
			return parent.LoadProfile(sourceCode, _profileDescriptor, name);
		}

		public override IEnumerable<IItemDescriptorBase> SubItemDescriptors { get { yield return _profileDescriptor; } }
		public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage) {
			return new CamGenItem(project, name, storage);
		}

		public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder) {
			return CamGenItem.GetItemCRC(itemName, serializedItem, projectFolder);
		}
		#endregion
		/// <summary>
		/// No upload check is requested for this item type.
		/// </summary>
		public override CheckOnUpload ActionOnUpload { get { return CheckOnUpload.None;} }
	}
}

/*
 * Describes a CAM profile sub-item, stored as .PROF and shown in the project. Creation and import
 * are routed to CamGenItemDescriptor's static CreateProfile and ImportProfile. Name validation
 * adds a conformity rule and a uniqueness check across every CAM library in the project.
 */
namespace Jalvador.PlugIns.CamGenTool {
	using System.Collections.Generic;

	using CommunicationsLibrary;
	using ProfilesLib.Logic;
	using ProfilesLib.Models;
	using SharedLibrary;
	using PlugIns.CamGenTool.Properties;

	public class ProfileDescriptor : SubItemDescriptor {
		public ProfileDescriptor() : base(Themes.IconSet.Profile, Localizable.StrCamProfile, true,
			delegate(IProject project, string name, ProgramStorage_t? storage, IEnumerable<IItemDescriptorBase> context, SelectItemGroupInfo groupInfo) { return CamGenItemDescriptor.CreateProfile(project, name, storage, context, groupInfo); },
			delegate(IProject project, string name, string fileName, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo) { return CamGenItemDescriptor.ImportProfile(project, name, fileName, storage, groupInfo); },
			new string[] { ".PROF" }, ProjectItemTypeCapabilities.Reset | ProjectItemTypeCapabilities.ShowInProject | ProjectItemTypeCapabilities.CanBeSubItem | ProjectItemTypeCapabilities.AllowMultiple) { }

		public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error) {
			// The base rules run first; their error text is kept when they fail.
			if (!base.CanBeItemName(project, item, name, out error)) {
				return false;
			}
			if (!ProjectItemNameChecker.IsNameOK(name, true)) {
				error = SharedLibrary.Properties.Localizable.StrNameDoesNotConform;
				return false;
			}
			// With a null project only the name rules apply. The item under check is passed along,
			// or null when it is not a ProfileItem. The first library that reports a matching name
			// stops the scan with the duplicate-name error.
			if (project != null) {
				foreach (var lib in project.Items) {
					if (lib is CamGenItem) {
						if ((lib as CamGenItem).HasProfileWithName(name, item as ProfileItem)) {
							error = Localizable.StrAProfileWithThisNameExists;
							return false;
						}
					}
				}
			}
			error = string.Empty;
			return true;
		}
	}
}

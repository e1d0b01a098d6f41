using System;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Combinable capability flags. Each value has a localized display name through its
	/// EnumLocalization key.
	/// </summary>
	[Flags]
	[EnumLocalization(typeof(Properties.Localizable))]
	public enum ProjectItemTypeCapabilities
	{
		[EnumLocalization("CapabilityNone")]
		None = 0x0000,
		[EnumLocalization("CapabilityCreate")]
		UserCanCreate = 0x0001,
		[EnumLocalization("CapabilityInternalStorageAllowed")]
		InternalStorageAllowed = 0x0002,
		/// <summary>
		/// The resource key spelling must match the localized resource exactly. Changing only one
		/// of them breaks the lookup.
		/// </summary>
		[EnumLocalization("CapabilitySDCardSorageAllowed")]
		SDCardSorageAllowed = 0x0004,
		[EnumLocalization("CapabilityMerge")]
		UserCanMerge = 0x0008,
		[EnumLocalization("CapabilityRename")]
		UserCanRename = 0x0010,
		[EnumLocalization("CapabilityImport")]
		UserCanImport = 0x0020,
		[EnumLocalization("CapabilityExport")]
		UserCanExport = 0x0040,
		[EnumLocalization("CapabilitySingleItem")]
		SingleItem = 0x0080,
		[EnumLocalization("CapabilityProjectItemType")]
		ProjectItemType = 0x0100,
		[EnumLocalization("CapabilityDelete")]
		UserCanDelete = 0x0200,
		[EnumLocalization("CapabilityEdit")]
		UserCanEdit = 0x0400,
		[EnumLocalization("CapabilityView")]
		UserCanView = 0x0800,
		[EnumLocalization("CapabilityNativeTextEditor")]
		CanUseNativeTextEditor = 0x1000,
		[EnumLocalization("CapabilityHidden")]
		Hidden = 0x2000,
		/// <summary>
		/// Flags without a localized name of their own: the item can be read back from the
		/// controller, sent to it, or named as a startup program; a collection holds other items.
		/// </summary>
		CanUpload = 0x4000,
		CanDownload = 0x8000,
		CanBeStartupProgram = 0x10000,
		Collection = 0x20000,
		/// <summary>
		/// The native item types' flags for deleting the item on the controller and for read-only
		/// content (deleting on the PC is UserCanDelete); their bits are this build's own values.
		/// </summary>
		CanDeleteFromController = 0x40000,	// this build's own value
		ReadOnly = 0x80000,					// this build's own value
		/// <summary>
		/// The HMI designer's flags: the item can be pasted into a project, compiled (a Program
		/// menu), saved, and takes its switchable capabilities from the functionality
		/// configuration (this build's own values).
		/// </summary>
		CanBePasted = 0x1000000,
		CanCompile = 0x2000000,
		CanBeSaved = 0x4000000,
		UseFunctionalityConfiguration = 0x8000000,
		/// <summary>
		/// The cam generator's flags (this build's own values): its library and profiles can be
		/// reset, show in the machine hierarchy or the project, are sub-items, may exist more than
		/// once; ControllerEdit lets profiles be added and copied, CamGenConfiguration lets a
		/// profile's configuration be edited.
		/// </summary>
		Reset = 0x10000000,
		ShowInMachineHierarchy = 0x20000000,
		ShowInProject = 0x40000000,
		CanBeSubItem = 0x100000,
		AllowMultiple = 0x200000,
		ControllerEdit = 0x400000,
		CamGenConfiguration = 0x800000
	}
}

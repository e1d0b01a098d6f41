using System;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Combinable capability flags. Each value has a localized display name through its
	/// EnumLocalization key.
	/// </summary>
	[Flags]
	[EnumLocalization(typeof(Properties.Localizable))]
	public enum ProjectItemTypeCapabilities : long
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
		/// The IEC plug-in's flags (this build's own values; the type is long to hold them): a task
		/// can sit under another task, be encrypted, be a library or depend on one, picks the items
		/// it contains, can be run; a program unit can be locked, removed at the root, drawn as free
		/// ladder or easy FBD; a virtual folder has operations and keeps its items' indices.
		/// </summary>
		CanBeChild = 0x10000000,
		CanBeEncrypted = 0x20000000,
		CanBeLibrary = 0x40000000,
		CanHaveLibraryDependency = 0x80000000L,
		ContainsItemsSelection = 0x100000000L,
		EasyFBD = 0x200000000L,
		FFLD = 0x400000000L,
		HasOperations = 0x800000000L,
		Lockable = 0x1000000000L,
		RemoveRootAllowed = 0x2000000000L,
		SupportsIndices = 0x4000000000L,
		CanRun = 0x8000000000L,
		/// <summary>The IEC plug-in's: a task's settings and protection can be changed, its programs' execution order edited.</summary>
		CanSettings = 0x10000000000L,
		EditExecutionOrder = 0x20000000000L,
		/// <summary>The IEC plug-in's name for importing and exporting together.</summary>
		CanImportExport = UserCanImport | UserCanExport,
		/// <summary>
		/// 049's rename command: the item can be renamed and is one that is sent to the controller,
		/// where the rename is made through its name (this build's own composite; each flag must be
		/// enabled).
		/// </summary>
		SupportsRemoteRenameViaNameProperty = UserCanRename | CanDownload,
		// 011's robot definitions program (this build's own values)
		/// <summary>The item can be edited in its guided editor.</summary>
		GuidedEdit = 0x40000000000L,
		CanEditInGuidedMode = GuidedEdit,
		/// <summary>The item can be copied into a new item.</summary>
		Copy = 0x80000000000L,
		/// <summary>What an application program can do: a single item the user creates, edits (text or guided), copies,
		/// imports, exports and deletes, kept on the controller or its card, and runs there.</summary>
		_Default_IappProgram = SingleItem | UserCanCreate | UserCanDelete | UserCanEdit | UserCanView | UserCanImport | UserCanExport
			| InternalStorageAllowed | SDCardSorageAllowed | CanUseNativeTextEditor | CanUpload | CanDownload | GuidedEdit | CanRun | Copy,
		/// <summary>
		/// The HMI designer's right to move pages and images between designs and to change a
		/// design's images and startup page (this build's own value).
		/// </summary>
		[EnumLocalization("CapabilityMove")]
		AllowMove = 0x100000000000L,
		/// <summary>
		/// The cam generator's flags (this build's own values): its library and profiles can be
		/// reset, show in the machine hierarchy or the project, are sub-items, may exist more than
		/// once; ControllerEdit lets profiles be added and copied, CamGenConfiguration lets a
		/// profile's configuration be edited.
		/// </summary>
		CanBeSubItem = 0x100000,
		AllowMultiple = 0x200000,
		ControllerEdit = 0x400000,
		CamGenConfiguration = 0x800000,
		Reset = 0x200000000000L,
		ShowInMachineHierarchy = 0x400000000000L,
		ShowInProject = 0x800000000000L,
		// this build's own values: capabilities the EtherCAT items name and nothing else in the tree
		// gives (copying is Copy above)
		CanHaveOverlays = 0x1000000000000L,
		Convert = 0x2000000000000L,
		DragDropToController = 0x4000000000000L,
		MultipleInstancesAllowed = 0x8000000000000L,
		ProjectExport2 = 0x10000000000000L,
		WriteFile = 0x20000000000000L,
		/// <summary>
		/// The HMI designer's: items of the type hold children (a design its pages); its page
		/// editor is enabled only then (this build's own value).
		/// </summary>
		CanHaveChildren = 0x40000000000000L,
		/// <summary>
		/// The alarm definitions' flag for items kept on a storage device, the only ones that may be
		/// renamed (this build's own value).
		/// </summary>
		StorageDevice = 0x80000000000000L,
		/// <summary>
		/// The recipe type's flags: its items go into a project archive, and it has commands of its
		/// own (this build's own values).
		/// </summary>
		Archive = 0x100000000000000L,			// this build's own value
		Commands = 0x200000000000000L,			// this build's own value
		/// <summary>
		/// The native program types' flags: items of the type can be held in a project, and the
		/// debugger may open them read-only (this build's own values).
		/// </summary>
		CanBeHeld = 0x400000000000000L,			// this build's own value
		DebuggerReadOnly = 0x800000000000000L,	// this build's own value
		/// <summary>Every flag above (this build's own value).</summary>
		All = 0xFFFFFFFFFFFFFFFL
	}
}

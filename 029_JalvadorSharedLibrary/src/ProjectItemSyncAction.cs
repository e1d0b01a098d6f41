namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// The action chosen for one item when the project and the controller are synchronised.
	/// </summary>
	public enum ProjectItemSyncAction
	{
		Undefined,
		Ignore,
		CopyToController,
		CopyToProject,
		Remove,
		Merged,
		// actions named by the project check, the resolve dialogs and the items' metadata
		// synchronisation; their numbers are this build's own values
		Custom_Resolve,             // this build's own value
		RetainCurrent,              // this build's own value
		Proceed,                    // this build's own value
		CheckIn,                    // this build's own value
		CheckOut,                   // this build's own value
		Upload,                     // this build's own value
		Download,                   // this build's own value
		Reset,                      // this build's own value
		Clear,                      // this build's own value
		SynchronizeModifiedDate,    // this build's own value
		GetMetadataFromController,  // this build's own value
		PreUpload,                  // this build's own value
		DownloadCompleted,          // this build's own value
		SetProjectPath,             // this build's own value
		DownloadFromController,     // this build's own value
		LoadAllFromController,      // this build's own value
		LoadAllFromFile,            // this build's own value
		// the IEC plug-in's actions after an upload, a reset or a cleanup of the controller
		UploadAllButIgnoreData,         // this build's own value
		UploadDataWithMountingBoards,   // this build's own value
		UploadProjectAndData,           // this build's own value
		SaveState,                      // this build's own value
		SaveStateAndOpen,               // this build's own value
		CleanupAndOpen,                 // this build's own value
		// the IEC plug-in's names for the actions above
		None = Undefined,
		ResetPLC = Reset,
		Cleanup = Clear,
		UploadProject = PreUpload,
		// Other names the project side uses for the actions above.
		DeleteItem = Remove,
		Eject = Remove,
		// this build's own values: the zero-copy transfers, the fast upload and the item's own changes
		DownloadZC = 100,
		UploadZC,
		UpFast,
		AddItem,
		LoadItem,
		ItemRenamed
	}
}

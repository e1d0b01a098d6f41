using System;

namespace Jalvador.SharedLibrary
{
	[Flags]
	public enum ProjectComponent : uint
	{
		/// <summary>
		/// Selects which parts of a project an operation affects. All sets every bit, including any
		/// not yet defined.
		/// </summary>
		ProjectFile = 0x00000001,
		ItemsContent = 0x00000002,
		Backups = 0x00000004,
		ItemContentsFile = 0x00000008,
		RemoteContentsFile = 0x00000010,
		DesktopLayoutFile = 0x00000020,
		All = 0xFFFFFFFF,
		/// <summary>Another name callers use for the project file, which lists the programs.</summary>
		Programs = ProjectFile,
		/// <summary>
		/// The IEC plug-in's name for the project file it rewrites after a task or library is
		/// removed (as 032 and 043 write ProjectFile after a removal).
		/// </summary>
		HMI = ProjectFile,
		/// <summary>
		/// A restore's own flags (this build's own values): IO keeps the item contents, user and
		/// remote contents files (.mpv3ic, .user, .mpv3rc), Files keeps the desktop layout file
		/// (.mpv3dlt); SomeVariables has the controller's variables reset when a project is loaded
		/// onto it.
		/// </summary>
		IO = 0x00000040,			// this build's own value
		Files = 0x00000080,			// this build's own value
		SomeVariables = 0x00000100,	// this build's own value
		/// <summary>
		/// Sets of components without the backups (this build's own values): Default is every
		/// component but the backups; MotionPerfectProject the project file with its items'
		/// contents, item contents, remote contents and desktop layout files; Application (a
		/// template) the same without the remote contents; READ_CONTENTS the project file and its
		/// items' contents.
		/// </summary>
		Default = All & ~Backups,	// this build's own value
		MotionPerfectProject = ProjectFile | ItemsContent | ItemContentsFile | RemoteContentsFile | DesktopLayoutFile,	// this build's own value
		Application = ProjectFile | ItemsContent | ItemContentsFile | DesktopLayoutFile,	// this build's own value
		READ_CONTENTS = ProjectFile | ItemsContent	// this build's own value
	}
}

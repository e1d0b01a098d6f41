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
		HMI = ProjectFile
	}
}

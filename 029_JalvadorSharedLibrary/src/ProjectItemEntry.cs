/*
 * Builds a program-protocol entry from a project item and keeps the item so callers can get back
 * from the entry to it.
 */
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;


namespace Jalvador.SharedLibrary {

	public class ProjectItemEntry : ProgramProtocol.ProgramEntry {
		public IProjectItem ProjectItem { get; private set; }

		/// <summary>
		/// A Trans item takes the type reported by its remote state once that state is known, and
		/// stays Trans until then.
		/// </summary>
		static ProgramType_t ProgramEntryTypeFromItem(IProjectItem projectItem) {
			if (projectItem.Type == ProgramType_t.Trans) {
				if (projectItem.RemoteState == null) {
					return ProgramType_t.Trans;
				} 
				return projectItem.RemoteState.Type;
			}
			return projectItem.Type;
		}

		/// <summary>
		/// The entry name is the file name for USER_FLASH storage and the item name for every other
		/// storage.
		/// </summary>
		public ProjectItemEntry(IProjectItem projectItem) :
			base(projectItem.FileNameAndPath, projectItem.EncryptionCRC, (projectItem.Storage == ProgramStorage_t.USER_FLASH) ? projectItem.FileName : projectItem.ItemName, 
				ProgramEntryTypeFromItem(projectItem), projectItem.Storage) {
			ProjectItem = projectItem;
		}

		/// <summary>
		/// Same as above, but also passes the download transfer type to the base entry.
		/// </summary>
		public ProjectItemEntry(IProjectItem projectItem, ProgramDownloadType_t transferType) :
			base(projectItem.FileNameAndPath, projectItem.EncryptionCRC, (projectItem.Storage == ProgramStorage_t.USER_FLASH) ? projectItem.FileName : projectItem.ItemName,
				ProgramEntryTypeFromItem(projectItem), projectItem.Storage, transferType) {
			ProjectItem = projectItem;
		}
	}
}

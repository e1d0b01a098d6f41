using System;
using System.IO;
using System.Linq;

namespace Jalvador.SharedLibrary.Cloud
{
	/// <summary>
	/// Discovers whether the current instance is an Google Drive (https://www.google.com/drive/) 
	/// about folder.
	/// </summary>
	public class GoogleDrive : CloudManagerBase
	{
		private const string DRIVE_FORMAT = "FAT32";
		private const string GOOGLE_FRIVE_FOLDER_NAME = "My Drive";

		public override string Name
		{
			get { return "Google Drive"; }
		}

		private readonly DriveInfo _drive;
		private readonly DirectoryInfo _folder;

		public GoogleDrive()
		{
			try
			{

				// Get a list of all logical drives.
				DriveInfo[] drives = DriveInfo.GetDrives();

				// Find g-drive candidates
				foreach (DriveInfo drive in drives)
				{
					try
					{
						// If the drive is ready, we would like to proceed with out check,
						// Only the CD drives are likely to be check to be ready
						if (drive.IsReady
							// G-drive on the fixed hard drive in our case,
							// Let's exclude network and other drives to save resources
							&& drive.DriveType == DriveType.Fixed
							// And this is fat32 drive, but NTFS is possible too?
							&& drive.DriveFormat == DRIVE_FORMAT)
						{
							// In the drive tree root there is only one visible folder with name "My Drive"
							// In addition folder has some folders at least one (all of them are hidden) 
							// First lets find this visible root folder with the name "My Drive"
							var rootDirectoryInfo = new DirectoryInfo(drive.RootDirectory.FullName);
							DirectoryInfo[] rootDirectories = rootDirectoryInfo.GetDirectories();
							DirectoryInfo driveRootFolder = rootDirectories.FirstOrDefault(item => item.Name == GOOGLE_FRIVE_FOLDER_NAME);
							// A drive is accepted only if it has a visible "My Drive" folder,
							// hidden folders everywhere else, and no files at its root.
							if (driveRootFolder != null
								// Checking all other root folders to be hidden
								&& this.CheckAllFolderOnRootLevelAreHidden(rootDirectories, driveRootFolder)
								// Checking to not have files on the root level of the drive
								&& rootDirectoryInfo.GetFiles().Count() == 0)
							{
								this._drive = drive;
								this._folder = driveRootFolder;
								// Only the first matching drive is used.
								break;
							}
						}
					}
					catch (Exception ex)
					{
						Logger.LogMessage(LogMessageType.Debug, string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrInformationForDrive_0_IsNotAvailable_, drive.Name), ex);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Debug, Jalvador.SharedLibrary.Properties.Localizable.StrGoogleDriveDetectionFailure_, ex);
			}
		}

		private bool CheckAllFolderOnRootLevelAreHidden(DirectoryInfo[] folders, DirectoryInfo googleDriveFolder)
		{
			foreach (var folder in folders)
			{
				if (folder != googleDriveFolder && 
				    !folder.Attributes.HasFlag(FileAttributes.Hidden))
				{
					return false;
				}
			}
			return true;
		}

		public override bool IsPathInSyncFolder(string path)
		{
			return  this._folder != null && 
					this.IsSubPath(this._folder.FullName, path);
		}
	}
}

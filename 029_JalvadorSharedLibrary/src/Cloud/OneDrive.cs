/*
 * Finds OneDrive sync roots from the user-scope environment variables OneDriveCommercial and
 * OneDriveConsumer, read once at construction. A path counts as synced when it lies under either
 * root. Missing or blank variables add nothing. A SecurityException while reading is logged at
 * debug level and that root is skipped, leaving the other one usable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace Jalvador.SharedLibrary.Cloud
{
	/// <summary>
	/// Discovers whether the current instance is an OneDrive (https://onedrive.live.com) 
	/// about folder.
	/// </summary>
	public class OneDrive : CloudManagerBase
	{
		private const string OneDriveFolderVaraibleName = "OneDrive";
		private const string OneDriveCommercialFolderVaraiableName = "OneDriveCommercial";
		private const string OneDriveConsumerFolderVariableName = "OneDriveConsumer";

		public override string Name
		{
			get { return OneDriveFolderVaraibleName; }
		}

		private class OneDriveFolderInfo
		{
			internal OneDriveFolderInfo(string path, bool isCommercial)
			{
				this.Path = path;
				this.IsCommercial = isCommercial;
			}

			internal string Path { get; }

			internal bool IsCommercial { get; }
		}

		private List<OneDriveFolderInfo> _paths = new List<OneDriveFolderInfo>();

		public OneDrive()
		{
			this.LoadPaths();
		}

		private void LoadPaths()
		{
			// The commercial root is added first, so it is also tested first; Any stops at the
			// first match.
			this.LoadPath(OneDriveCommercialFolderVaraiableName, true);
			this.LoadPath(OneDriveConsumerFolderVariableName, false);
		}

		/// <summary>
		/// The parameter is a variable name, not a path; EnvironmentVariableTarget.User reads the
		/// user's stored variables rather than this process's environment block.
		/// </summary>
		private void LoadPath(string path, bool isCommercial)
		{
			try
			{
				string tmp = Environment.GetEnvironmentVariable(path, EnvironmentVariableTarget.User);

				if (!string.IsNullOrWhiteSpace(tmp))
				{
					this._paths.Add(new OneDriveFolderInfo(tmp, isCommercial));
				}
			}
			catch (SecurityException ex)
			{
				Logger.LogMessage(LogMessageType.Debug, string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrLoadingOfTheOneDriveFolder_0_Fail_, path), ex);
			}
		}

		public override bool IsPathInSyncFolder(string path)
		{
			return this._paths.Any(item => this.IsSubPath(item.Path, path));
		}

	}
}

/*
 * Finds Dropbox sync roots by reading the JSON info file under the roaming application data
 * folder, or the local one when the first yields no roots. A path counts as synced when it lies
 * under any root's path. The DataContract classes map the file's "personal" and "business"
 * objects, and each one that is present is added to _paths at construction. A read or parse error
 * is logged rather than thrown, so constructing Dropbox never fails on a bad or missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace Jalvador.SharedLibrary.Cloud
{
	public class Dropbox : CloudManagerBase
	{
		#region Retrieving of directory in which dropbox is installed
		private const string APP_DATA_DROPBOX_INFO_FILE       = "%APPDATA%\\Dropbox\\info.json";
		private const string LOCAL_APP_DATA_DROPBOX_INFO_FILE = "%LOCALAPPDATA%\\Dropbox\\info.json";
		
		public override string Name
		{
			get { return "Dropbox"; }
		}
		#endregion
		#region JSON-derived objects
		[System.Runtime.Serialization.DataContract()]
		public class DropboxPath
		{
			[System.Runtime.Serialization.DataMember(Name = "path")]
			public string Path { get; set; }

			[System.Runtime.Serialization.DataMember(Name = "host")]
			public string Host { get; set; }

			[System.Runtime.Serialization.DataMember(Name = "is_team")]
			public bool IsTeam { get; set; }

			[System.Runtime.Serialization.DataMember(Name = "subscription_type")]
			public string SubscriptionType { get; set; }
		}

		[System.Runtime.Serialization.DataContract()]
		public class DropFolders
		{
			[System.Runtime.Serialization.DataMember(Name = "personal")]
			public DropboxPath Personal { get; set; }
			[System.Runtime.Serialization.DataMember(Name = "business")]
			public DropboxPath Business { get; set; }
		}
		#endregion

		private readonly List<DropboxPath> _paths = new List<DropboxPath>();


		public Dropbox()
		{
			this.LoadDropboxPaths();
		}

		private void LoadDropboxPaths()
		{
			// The local file is read only when the roaming one is absent, fails to parse or lists
			// no roots.
			if (!this.LoadDropboxPathsFromFile(APP_DATA_DROPBOX_INFO_FILE))
			{
				this.LoadDropboxPathsFromFile(LOCAL_APP_DATA_DROPBOX_INFO_FILE);
			}
		}

		private bool LoadDropboxPathsFromFile(string infoFilePathName)
		{
			var appDataInfoFilePathName = Environment.ExpandEnvironmentVariables(infoFilePathName);
			if (File.Exists(appDataInfoFilePathName))
			{
				try
				{
					using (var mStream = new MemoryStream(File.ReadAllBytes(appDataInfoFilePathName)))
					{
						var dropbox = (DropFolders)new DataContractJsonSerializer(typeof(DropFolders)).ReadObject(mStream);
						if (dropbox != null)
						{
							if (dropbox.Personal != null)
							{
								_paths.Add(dropbox.Personal);
							}
							if (dropbox.Business != null)
							{
								_paths.Add(dropbox.Business);
							}
						}
					}
					// Success means at least one root is known; a file holding neither object
					// returns false, so the caller moves on to the next file.
					return _paths.Count > 0;
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				}
			}
			return false;
		}


		/// <summary>
		/// With no roots loaded this is always false; otherwise the first root that contains the
		/// path ends the search.
		/// </summary>
		public override bool IsPathInSyncFolder(string path)
		{
			return this._paths.Any(item => this.IsSubPath(item.Path, path));
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jalvador.SharedLibrary.Cloud
{
	/// <summary>
	/// This class tries to find out if a filesystem object is part of unknonwn cloud and offline.
	/// </summary>
	public class UnknownCloud : CloudManagerBase
	{
		List<string> _paths = new List<string>();

		public override string Name
		{
			get
			{
				return Jalvador.SharedLibrary.Properties.Localizable.StrUnknownRemoteStorage;
			}
		}

		/// <summary>
		/// Detection is heuristic: a folder with recall-on-access content is treated as cloud and
		/// remembered for later calls.
		/// </summary>
		public override bool IsPathInSyncFolder(string path)
		{
			string existingPath = this.GetExistingPath(path);
			if (string.IsNullOrWhiteSpace(existingPath))
				return false;

			// Check if path already discoved to be of the unknown cloud
			if (this._paths.Any(item => this.IsSubPath(item, existingPath)))
				return true;

			try
			{
				// try and find out
				bool isLocalPresented = this.IsFolderLocalPresented(existingPath);
				if (!isLocalPresented)
				{
					// The original path is stored, not existingPath, even though existingPath is
					// the one that was checked.
					this.AddPath(path);
				}
				return !isLocalPresented;
			}
			catch (UnauthorizedAccessException)
			{
				// Something we don't have access to, what means maybe someone else has :)
			}
			return false;
		}
		public override bool IsFileInSyncFolder(string filePathName)
		{
			string filePath = Path.GetDirectoryName(filePathName);
			string existingPath = this.GetExistingPath(filePath);
			if (string.IsNullOrWhiteSpace(existingPath))
				return false;

			// Check if path already discoved to be of the unknown cloud
			if (this._paths.Any(item => this.IsSubPath(item, existingPath)))
				return true;

			try
			{
				if (File.Exists(filePathName))
				{
					// Files not held locally add their folder; present files fall through to
					// false.
					if (!this.IsFileLocalPresented(filePathName))
					{
						AddPath(filePath);
						return true;
					}
				}
				else
				{
					// For a missing file, the result comes from its nearest existing ancestor
					// folder.
					return this.IsPathInSyncFolder(existingPath);
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Something we don't have access to, what means maybe someone else has :)
			}
			return false;
		}
		/// <summary>
		/// Entries under the new path are dropped before it is added, keeping the list to the
		/// outermost roots; ToList lets items be removed while the loop runs.
		/// </summary>
		private void AddPath(string path)
		{
			_paths.ToList().ForEach(item =>
			{
				if(IsSubPath(path, item))
				{
					_paths.Remove(item);
				}
			});
			_paths.Add(path);
		}
	}
}

/*
 * Gives cloud providers shared checks for two things: whether a path lies under a sync root, and
 * whether a file's or folder's content is held on disk rather than left to be recalled. Subclasses
 * supply Name and IsPathInSyncFolder, and IsFileInSyncFolder passes the file's directory to it.
 * IsSubPath compares the two paths as URIs after adding a trailing separator to both, so "C:\Box"
 * is not taken as a base of "C:\Boxes" but is a base of itself. Local presence is judged from the
 * two recall attribute bits, read either on a file or on a folder and its direct children.
 */
using System;
using System.IO;

namespace Jalvador.SharedLibrary.Cloud
{
	/// <summary>
	/// A base abstract class containig set of general helper functions for the cloud
	/// </summary>
	public abstract class CloudManagerBase : ICloudManager
	{
		/// <summary>
		/// These are Windows attribute bits not named in FileAttributes; either one set means the
		/// content is fetched on open or on data access instead of being stored locally.
		/// </summary>
		private const int FILE_ATTRIBUTE_RECALL_ON_OPEN        = 0x00040000; // 262144
		private const int FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS = 0x00400000; // 4194304

		public abstract string Name { get; }

		public abstract bool IsPathInSyncFolder(string path);

		public virtual bool IsFileInSyncFolder(string filePathName)
		{
			return this.IsPathInSyncFolder(Path.GetDirectoryName(filePathName));
		}

		protected bool IsSubPath(string root, string path)
		{
			var uri1 = new Uri(AddBackSlash(root));
			var uri2 = new Uri(AddBackSlash(path));
			return uri1.IsBaseOf(uri2);
		}

		private static string AddBackSlash(string path)
		{
			string str = Path.DirectorySeparatorChar.ToString();
			if (!path.EndsWith(str))
				return path + str;
			return path;
		}

		public virtual bool IsFileLocalPresented(string filePathName)
		{
			if (File.Exists(filePathName))
			{
				var attr = File.GetAttributes(filePathName);
				return !this.CheckForRecallAttributes(attr);
			}
			return false;
		}
		private bool CheckForRecallAttributes(FileAttributes attributes)
		{
			int attrInt = (int)attributes;
			return (attrInt & FILE_ATTRIBUTE_RECALL_ON_OPEN) == FILE_ATTRIBUTE_RECALL_ON_OPEN || (attrInt & FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS) == FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS;
		}
		public virtual bool IsFolderLocalPresented(string path)
		{
			return Directory.Exists(path) && 
				IsFolderLocalPresented(new DirectoryInfo(path));
		}

		/// <summary>
		/// Walks up the parent directories until one exists and returns it; if no ancestor exists,
		/// Path.GetDirectoryName eventually gives null at the root and null is returned.
		/// </summary>
		protected string GetExistingPath(string path)
		{
			while (!Directory.Exists(path))
			{
				string zoo = Path.GetDirectoryName(path);
				path = zoo;
				if (zoo == null)
					break;
			}
			return path;
		}
		/// <summary>
		/// Checks only the folder itself and its immediate files and subfolders, not deeper levels;
		/// the first recall bit found gives false.
		/// </summary>
		private bool IsFolderLocalPresented(DirectoryInfo directoryInfo)
		{
			if (this.CheckForRecallAttributes(directoryInfo.Attributes))
			{
				return false;
			}

			foreach (var file in directoryInfo.EnumerateFiles())
			{
				if (this.CheckForRecallAttributes(file.Attributes))
					return false;
			}

			foreach (var folder in directoryInfo.EnumerateDirectories())
			{
				if (this.CheckForRecallAttributes(folder.Attributes))
					return false;
			}
			return directoryInfo.Exists;
		}

	}
}

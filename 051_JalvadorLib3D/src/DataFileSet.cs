using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Collection of file to represent a collection of data for import and export
	/// </summary>
	public class DataFileSet
	{
		public string RootPath{ get; private set; }

		public List<string> Files { get { return _files; } }
		List<string> _files = new List<string>();

		public DataFileSet(string fullFileName)
		{
			RootPath = Path.GetDirectoryName(fullFileName);
		}

		#region Access

		public void AddDataName(string file)
		{
			var filePath = RemoveRootPath(file);
			// Duplicates are found with an ordinal, case-sensitive comparison of the relative
			// path.
			if (_files.Contains(filePath) == false)
				_files.Add(filePath);
		}

		public void AddDataNames(IEnumerable<string> files)
		{
			if (files != null)
				foreach (var f in files)
					AddDataName(f);
		}

		/// <summary>
		/// Like AddDataName, but a file that cannot be part of the set (outside the root folder) is
		/// reported in problemLog instead of thrown, when a log is given.
		/// </summary>
		public void AddDataName(string file, List<string> problemLog)
		{
			try
			{
				AddDataName(file);
			}
			catch (ArgumentException ex)
			{
				if (problemLog == null)
					throw;
				problemLog.Add(ex.Message);
			}
		}

		public void AddDataNames(IEnumerable<string> files, List<string> problemLog)
		{
			if (files != null)
				foreach (var f in files)
					AddDataName(f, problemLog);
		}

		public string RemoveRootPath(string file)
		{
			string relativeOrAbsolutePath;
			// Only the leading characters are compared, ignoring case, and the match must end at
			// a folder boundary so a sibling folder whose name starts with the root name is excluded.
			if (String.Compare(file, 0, RootPath, 0, RootPath.Length, StringComparison.OrdinalIgnoreCase) == 0
				&& (RootPath.Length == 0 || file.Length == RootPath.Length
					|| IsDirectorySeparator(file[RootPath.Length])
					|| IsDirectorySeparator(RootPath[RootPath.Length - 1])))
			{
				int start = RootPath.Length;
				while (start < file.Length && IsDirectorySeparator(file[start]))
					start++;

				// A path that is the root itself, with or without trailing separators, is
				// rejected.
				if (start >= file.Length)
					throw new ArgumentException(String.Format("{0} is not a file", file));

				relativeOrAbsolutePath = file.Substring(start, file.Length - start);
			}
			else
			{
				// Relative paths are stored as given; absolute paths outside the root throw.
				if (Path.IsPathRooted(file))
					throw new ArgumentException(String.Format("{0} is not in the tree of{1}", file, RootPath));

				relativeOrAbsolutePath = file;
			}
			return relativeOrAbsolutePath;
		}

		private static bool IsDirectorySeparator(char c)
		{
			return c == System.IO.Path.DirectorySeparatorChar || c == System.IO.Path.AltDirectorySeparatorChar;
		}
		#endregion

		#region Data Transfer

		/// <summary>
		/// Copy all data files to the destinatino folder, and optionally change RootPath to destFolder
		/// </summary>
		public void CopyFilesTo(string destFolder, bool changeRoot)
		{
			foreach (var f in _files)
			{
				String destFile = System.IO.Path.Combine(destFolder, f);
				String destFolderOfFile = System.IO.Path.GetDirectoryName(destFile);

				if(!Directory.Exists(destFolderOfFile))
					Directory.CreateDirectory(destFolderOfFile);

				String srcFile = System.IO.Path.Combine(this.RootPath, f);
				// Existing destination files are overwritten. An exception partway through leaves
				// earlier files copied and RootPath unchanged.
				System.IO.File.Copy(srcFile, destFile, true);
			}

			if (changeRoot)
				this.RootPath = destFolder;
		}
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary.Cloud
{
	/// <summary>Allows to get informatio nabout presence of file or folder in some cloud nad whether information about file or folder presence is available locally.</summary>
	public sealed class CloudsLocalStorageManager
	{
		/// <summary>
		/// Lazy makes the single instance thread-safe, but each provider does its discovery work on
		/// first use.
		/// </summary>
		private static readonly Lazy<CloudsLocalStorageManager> _lazyInstance = new Lazy<CloudsLocalStorageManager>(
			() => new CloudsLocalStorageManager()
			);

		public static CloudsLocalStorageManager Instance => _lazyInstance.Value;

		private readonly List<ICloudManager> _clouds = new List<ICloudManager>();

		private CloudsLocalStorageManager()
		{
			LoadProviders();
		}

		private void LoadProviders()
		{
			this._clouds.Add(new Dropbox());
			this._clouds.Add(new GoogleDrive());
			this._clouds.Add(new OneDrive());
			// UnknownCloud must stay last; its IsPathInSyncFolder reports any non-local folder, so
			// providers placed after it would never be reached.
			this._clouds.Add(new UnknownCloud());
		}

		public ICloudManager GetCloudByType<T>() where T : ICloudManager
		{
			Type t = typeof(T);
			return _clouds.FirstOrDefault(item => t.IsInstanceOfType(item));
		}

		/// <summary>
		/// The first provider that claims the path wins; null is returned when none claims it.
		/// </summary>
		public ICloudManager GetCloudByPath(string path)
		{
			return _clouds.Find((item) => item.IsPathInSyncFolder(path));
		}
	}
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Jalvador.SharedLibrary
{
	/// <summary> Helper funcionalities while reading\writing to cache files on External devices. </summary>
	public static 	class CacheFileHelper
	{
		/// <summary> Gets the name of the file in the cache. </summary>
		/// <param name="controllerProductID"> ProductId of the connected controller. </param>
		/// <param name="controllerVersion">   Version of the connected controller. </param>
		/// <param name="isDevBuild">          Is current firmware a development firmware. </param>
		/// <param name="extension">           The file extension. </param>
		/// <returns> The name of the file in the cache. </returns>
		public	static	string	GetCacheFileName(int controllerProductID, double controllerVersion, bool isDevBuild, string extension)
		{
			// The invariant culture keeps the decimal separator a dot on every locale, and F10
			// fixes ten decimals, so version 2.5 gives "Controller_7_2.5000000000.xml" for product
			// 7. isDevBuild does not appear in the name.
			return Path.Combine(s_CacheFolder, (String.Format(CultureInfo.InvariantCulture, String.Format("Controller_{0}_{1:F10}.{2}", controllerProductID, controllerVersion, extension))));
		}

		/// <summary> Gets the name of the file in the cache. </summary>
		/// <param name="extension"> The file extension. </param>
		/// <returns> The name of the file in the cache. </returns>
		public	static	string	GetCacheFileName(string extension)
		{
			IController	controller = MPSingletons.Controller;
			// With no connected controller, product and version are both 0, so every disconnected
			// session shares one cache file per extension.
			return GetCacheFileName(	controller == null ? 0 : controller.ProductId ,
										controller == null ? 0 : controller.FirmwareVersion ,
										controller != null && controller.IsTestFirmwareBuild,
										extension);
		}

		/// <summary> Folder where the cache files will be located. </summary>
		public	static	readonly string					s_CacheFolder			= Path.Combine(AppFolders.s_AppDataAbsFolder, s_CacheSubFolder);

		/// <summary>
		/// Static fields initialise in text order, but a const is substituted at compile time, so
		/// s_CacheFolder above can use it safely.
		/// </summary>
		private const string s_CacheSubFolder = "Cache";

		/// <summary> Loads the text refered in the given file. </summary>
		/// <param name="fileName"> Name of the file. </param>
		/// <returns> Null (if file not found or unknown error), Text (from the file) </returns>
		public	static	string	LoadAllTextFromFile(string fileName)
		{
			// Any read failure, including a missing file, returns null, so callers must treat null
			// as "no cache".
			try																		{return File.ReadAllText(fileName, Encoding.UTF8);}
			catch (Exception)														{return null;}
		}

		/// <summary> Loads from file all the lines. </summary>
		/// <param name="fileName"> Name of the file. </param>
		/// <returns> All the lines. </returns>
		public	static	string[]	LoadAllLinesFromFile(string fileName)
		{
			// Returns null on any failure, as LoadAllTextFromFile does.
			try																		{return File.ReadAllLines(fileName, Encoding.UTF8);}
			catch (Exception)														{return null;}
		}

		/// <summary> Stores the file CRC in a text format, along with the file. </summary>
		/// <param name="fileName"> Name of the file. </param>
		/// <param name="crc">      The CRC. </param>
		public	static	void	StoreTextFileCrc(string fileName, uint crc)
		{
			// The CRC is stored as decimal text in a sibling file, e.g. "data.xml.crc" holding
			// "305419896".
			File.WriteAllText(String.Format("{0}.crc", fileName), (crc.ToString()));
		}

		/// <summary> Gets the text file CRC. </summary>
		/// <param name="fileName"> Name of the file. </param>
		/// <returns> The text file CRC. </returns>
		public	static	uint	GetTextFileCrc(string fileName)
		{
			fileName = String.Format("{0}.crc", fileName);
			// 0 doubles as "no CRC", so a real CRC of 0 cannot be told apart from a missing or
			// unreadable file.
			if (!File.Exists(fileName)) { return 0;}
			
			uint	res = 0;
			if (!UInt32.TryParse(File.ReadAllText(fileName), out res)) { return 0;}
			return res;
		}

		/// <summary> Safe save text to file: If directory not found, creates it. If save failed, it do not throw an exception. </summary>
		/// <param name="fileName">		 Name of the file. </param>
		/// <param name="strCachedContent">	Text to save to file. </param>
		public	static	void	SaveAllTextToFile(string fileName, string strCachedContent)
		{
			SaveToFileAndCreateDirectoryIfNotFound(fileName, () => File.WriteAllText(fileName, strCachedContent, Encoding.UTF8));
		}

		/// <summary> Saves all the specified lines to file. If target directory is not found, creates it. If not, then it do not throw an exception. </summary>
		/// <param name="fileName">			Name of the file. </param>
		/// <param name="strCachedLines">	The lines. </param>
		public	static	void	SaveAllLinesToFile(string fileName, string[] strCachedLines)
		{
			SaveToFileAndCreateDirectoryIfNotFound(fileName, () => File.WriteAllLines(fileName, strCachedLines, Encoding.UTF8));
		}

		/// <summary> Writes text to file; creates if not found. </summary>
		/// <param name="fileName"> Name of the file. </param>
		/// <param name="action">   The action. </param>
		private static void SaveToFileAndCreateDirectoryIfNotFound(string fileName, Action action)
		{
			// The write is tried first and the folder is made only on failure, so the common path
			// costs a single file operation.
			try
			{
				action();
			}
			catch (DirectoryNotFoundException)	// Directory not found
			{
				try
				{
					// Only s_CacheFolder is created, not the folder of fileName, so the retry
					// succeeds only for files directly in the cache folder.
					Directory.CreateDirectory(s_CacheFolder);	// Create the folder
					action();	// Write to file
				}
				catch (IOException)															{}
			}
			catch (Exception)
			{
				// IO outside internal memory exceptions are not handled here
			}
		}

		/// <summary> Query if this object can clean the cache. </summary>
		/// <returns> True if we can clean cache, false if not. </returns>
		public	static	bool	CanCleanCache
		{
			get
			{
				// An existing but empty folder counts as nothing to clean.
				try					{return Directory.Exists(s_CacheFolder) && Directory.EnumerateFileSystemEntries(s_CacheFolder).Any();}
				catch (Exception)	{return false;}
			}
		}

		/// <summary> Try to clean the cache. </summary>
		/// <returns> True if it succeeds, false if it fails. </returns>
		public	static	bool	CleanCache()
		{
			if (CanCleanCache)
				try
				{
					// The folder is deleted recursively and then recreated, so later saves find it
					// present. Only IOException is caught, so other exceptions still propagate.
					Directory.Delete(s_CacheFolder, true);
					Directory.CreateDirectory(s_CacheFolder);
					return true;
				}
				catch (IOException) { }
			return false;
		}
	}
}

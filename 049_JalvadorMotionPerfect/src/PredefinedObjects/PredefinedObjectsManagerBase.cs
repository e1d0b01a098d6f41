/*
 * Installs a set of packaged objects from a folder beside the main assembly into an
 * application-data folder, with a Version.xml file recording which version is installed. Callers
 * hold a BeginUse scope: the first open scope creates the in-memory lists and the last one to
 * close clears them. InitializeObjects unpacks on a background thread and then sets a flag;
 * CheckIfInitializedAndThrow waits for that flag and also requires an open scope. Updates arrive
 * as PredefinedObjectFile instances, whose extracted temp folder replaces the installed folder
 * when the update's version is newer.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.Xml;
using System.Xml.Linq;
using System.Threading;

namespace Jalvador.MotionPerfect.PredefinedObjects
{
	public abstract class PredefinedObjectsManagerBase<T> where T : PredefinedObject
	{
		/// <summary>
		/// Because this class is nested in a generic type, each closed T has its own flag. It is
		/// read and written only inside Solution.Instance.ExecuteInMyContext.
		/// </summary>
		private class SolutionDomainTemplateInitializedState : Singleton<SolutionDomainTemplateInitializedState>
		{
			public bool ObjectsInitialized { get; set; }
		}

		/// <summary>
		/// Registers itself with the manager on construction, and Dispose unregisters it, so each
		/// BeginUse result counts as one reference.
		/// </summary>
		private class UsageReference : IDisposable
		{
			private PredefinedObjectsManagerBase<T> _manager;
			public UsageReference(PredefinedObjectsManagerBase<T> manager)
			{
				manager.AddReference(this);
				_manager = manager;
			}

			public void Dispose()
			{
				_manager.RemoveReference(this);
			}
		}

		/// <summary>
		/// Its count is the reference count; zero means no caller is inside a BeginUse scope.
		/// </summary>
		private List<UsageReference> _references = new List<UsageReference>();

		/// <summary>
		/// Null outside a BeginUse scope; OnBeginUse creates it and OnFinalRelease clears it and
		/// sets it back to null.
		/// </summary>
		protected List<T> _installedObjects;
		protected bool _installedObjectsUpdated;
		protected List<T> _customObjects;
		protected bool _customObjectsUpdated;

		/// <summary>
		/// Subclasses copy or extract the objects from sourceFolder into destinationFolder. By the
		/// time this is called, the destination has been emptied and Version.xml has been copied
		/// into it.
		/// </summary>
		protected abstract void UnpackInstalledObjects( string sourceFolder, string destinationFolder );

		private void AddReference(UsageReference reference)
		{
			_references.Add(reference);
			if (_references.Count == 1)
			{
				OnBeginUse();
			}
		}

		/// <summary>
		/// Remove returns false for a reference that is already gone, so disposing the same scope
		/// twice cannot call OnFinalRelease a second time.
		/// </summary>
		private void RemoveReference(UsageReference reference)
		{
			bool removed = _references.Remove(reference);
			if (removed && _references.Count == 0)
			{
				OnFinalRelease();
			}
		}

		protected virtual void OnBeginUse()
		{
			_installedObjects = new List<T>();
			_installedObjectsUpdated = false;
			_customObjects = new List<T>();
			_customObjectsUpdated = false;
		}

		/// <summary>
		/// Expects the lists created by OnBeginUse, so it must only run after a matching
		/// OnBeginUse.
		/// </summary>
		protected virtual void OnFinalRelease()
		{
			_installedObjects.Clear();
			_installedObjects = null;
			_installedObjectsUpdated = false;
			_customObjects.Clear();
			_customObjects = null;
			_customObjectsUpdated = false;
		}

		public IDisposable BeginUse()
		{
			return new UsageReference(this);
		}

		/// <summary>
		/// Waits for initialization first, then throws if no BeginUse scope is open.
		/// </summary>
		protected void CheckIfInitializedAndThrow()
		{
			WaitInitialized();
			if (_references.Count == 0)
			{
				throw new InvalidOperationException(LocalResources.StringTable.StrManagerNotInitializedProperly);
			}
		}

		protected virtual void EnsureDirectories()
		{
			if (!Directory.Exists(AppFolders.s_AppDocumentsFolder))
			{
				Directory.CreateDirectory(AppFolders.s_AppDocumentsFolder);
			}
			if (!Directory.Exists(AppFolders.s_AppDataAbsFolder))
			{
				Directory.CreateDirectory(AppFolders.s_AppDataAbsFolder);
			}
			if (!Directory.Exists(s_InstalledObjectsAbsFolder))
			{
				Directory.CreateDirectory(s_InstalledObjectsAbsFolder);
			}
			if (!Directory.Exists(s_CustomObjectsAbsFolder))
			{
				Directory.CreateDirectory(s_CustomObjectsAbsFolder);
			}
		}

		#region Packaged objects
		/// <summary>
		/// A missing or unreadable installed version forces an unpack. A missing packaged version
		/// is logged and the installed objects are kept. Otherwise the objects are unpacked only
		/// when the packaged version is strictly greater; Version compares each part as a number,
		/// so 1.10 is greater than 1.2.
		/// </summary>
		protected virtual void UnpackPredefinedObjects()
		{
			Version installedVerion = null;
			string installedVersionFileName = Path.Combine(s_InstalledObjectsAbsFolder, s_VersionFileName);

			if (!File.Exists(installedVersionFileName) || ! ReadVersion(installedVersionFileName, s_keyObjects, out installedVerion))
			{
				UnpackInstalledObjects();
				return;
			}

			Version packagedObjectsVersion = null;
			string packagedVersionFileName = Path.Combine(s_ObjectsSourceAbsFolder, s_VersionFileName);

			if (!File.Exists(packagedVersionFileName) || !ReadVersion(packagedVersionFileName, s_keyObjects, out packagedObjectsVersion))
			{
				Logger.LogMessage(LogMessageType.Error, 
					string.Format(LocalResources.StringTable.StrInstalled_0_Missing_, s_keyObjects));
				return;
			}

			// compare installed version with version coming with the current build...
			if (packagedObjectsVersion > installedVerion)
			{
				UnpackInstalledObjects();
			}
		}

		/// <summary>
		/// Failures are logged and not rethrown, so initialization continues.
		/// </summary>
		protected virtual void UnpackInstalledObjects()
		{
			try
			{
				UnpackInstalledObjectsCore(s_ObjectsSourceAbsFolder);
			}
			catch (Exception exc)
			{
				Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
			}
		}

		/// <summary>
		/// Empties the installed folder, then writes the packaged Version.xml, then hands over to
		/// the subclass unpack.
		/// </summary>
		private void UnpackInstalledObjectsCore(string sourceFolder)
		{
			PrepareObjectsFolder();

			string destination = s_InstalledObjectsAbsFolder;
			string destFileName = Path.Combine(destination, s_VersionFileName);
			File.Copy(Path.Combine(sourceFolder, s_VersionFileName), destFileName, true);

			UnpackInstalledObjects(sourceFolder, destination);
		}

		/// <summary>
		/// Deletes every file and subfolder but keeps the installed folder itself. The in-memory
		/// installed list is cleared only when a scope has created it.
		/// </summary>
		protected void PrepareObjectsFolder()
		{
			if (_installedObjects != null)
				_installedObjects.Clear();
			_installedObjectsUpdated = false;

			string destination = s_InstalledObjectsAbsFolder;

			if (Directory.Exists(destination))
			{
				string[] files = Directory.GetFiles(destination);
				foreach (string file in files)
				{
					File.Delete(file);
				}
				string[] directories = Directory.GetDirectories(destination);
				foreach (string directory in directories)
				{
					Directory.Delete(directory, true);
				}
			}

			EnsureDirectories();
		}
		#endregion

		protected const string s_VersionFileName = "Version.xml";
		protected const string s_keyVersion = "version";
		protected const string s_keyReleaseNotes = "notes";

		/// <summary>
		/// The constructor derives these from one folder name: a folder name of X gives X under the
		/// main assembly folder, under app data and under documents.
		/// </summary>
		protected readonly string s_ObjectsSourceAbsFolder;

		protected readonly string s_InstalledObjectsAbsFolder;
		protected readonly string s_CustomObjectsAbsFolder;
		public readonly string s_keyObjects;

		protected PredefinedObjectsManagerBase(string objectsFolderName, string keyObjects)
		{
			s_keyObjects = keyObjects;
			s_ObjectsSourceAbsFolder = Path.Combine(AppFolders.s_MainAssemblyFolder, objectsFolderName);
			s_InstalledObjectsAbsFolder = Path.Combine(AppFolders.s_AppDataAbsFolder, objectsFolderName);
			s_CustomObjectsAbsFolder = Path.Combine(AppFolders.s_AppDocumentsFolder, objectsFolderName);
		}

		private bool TemplatesInitialized()
		{
			return Solution.Instance.ExecuteInMyContext(
				(s) =>
				{
					return Singleton<SolutionDomainTemplateInitializedState>.Instance.ObjectsInitialized;
				});
		}

		/// <summary>
		/// Returns at once if the flag is already set. Otherwise it polls every 100 ms in a
		/// cancelable operation until the flag is set or the operation is cancelled.
		/// </summary>
		private void WaitInitialized()
		{
			if (TemplatesInitialized())
				return;
		
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				(oc) =>
				{
					while (true)
					{
						if (TemplatesInitialized() || oc.Cancel)
							return;
						Thread.Sleep(100);
					}
				}
				, new SimpleCommunicationsContext(), 500);
		}

		/// <summary>
		/// Returns straight away; the flag is set only when the worker thread finishes.
		/// </summary>
		public void InitializeObjects()
		{
			Thread workerThread = new Thread(InitializeThreadProc);

			workerThread.Start();
		}

		private void InitializeThreadProc()
		{
			try
			{
				EnsureDirectories();
				UnpackPredefinedObjects();
			}
			catch (Exception exc)
			{
				Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
			}
			finally
			{
				// Set inside finally so the flag becomes true even when unpacking failed, which
				// lets WaitInitialized stop polling.
				Solution.Instance.ExecuteInMyContext((s) =>
				{
					Singleton<SolutionDomainTemplateInitializedState>.Instance.ObjectsInitialized = true;
				});
			}
		}

		/// <summary>
		/// Falls back to 0.0 when the installed Version.xml is missing or unreadable.
		/// </summary>
		public Version Version
		{
			get
			{
				Version ret = null;
				string versionFileName = Path.Combine(s_InstalledObjectsAbsFolder, s_VersionFileName);

				if (!File.Exists(versionFileName) || !ReadVersion(versionFileName, s_keyObjects, out ret))
					ret = new Version(0, 0);

				return ret;
			}
		}

		public string ReleaseNotes
		{
			get
			{
				string ret = string.Empty;
				string versionFileName = Path.Combine(s_InstalledObjectsAbsFolder, s_VersionFileName);

				if (!File.Exists(versionFileName) || !ReadReleaseNotes(versionFileName, s_keyObjects, out ret))
					return string.Empty;

				return ret;
			}
		}

		/// <summary>
		/// Only returns a random path under the temp folder, deleting any file or folder already
		/// there; it does not create the directory.
		/// </summary>
		protected static string EnsureTempFolder()
		{
			string tempFolderName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

			if (File.Exists(tempFolderName))
			{
				File.Delete(tempFolderName);
			}

			if ( Directory.Exists(tempFolderName) )
			{
				Directory.Delete(tempFolderName, true);
			}

			return tempFolderName;
		}

		protected static void UnzipToTarget(string sourceFile, string destinationDirectory)
		{
			using (Stream fileStream = System.IO.File.OpenRead(sourceFile))
			{
				FastZip fz = new FastZip();
				// Extracts every entry and overwrites existing files in the destination.
				fz.ExtractZip(fileStream, destinationDirectory, FastZip.Overwrite.Always, null, null, null, false, false);
			}
		}

		/// <summary>
		/// The root element name must match rootName ignoring case, and its "version" attribute
		/// must parse as a Version. Any failure is logged and returns false with version null. For
		/// example, an objects root with version="2.1" yields 2.1.
		/// </summary>
		protected static bool ReadVersion(string fileName, string rootName, out Version version)
		{
			version = null;
			try
			{
				XmlDocument verDoc = new XmlDocument();
				// A null resolver stops the document from loading external resources while it is
				// parsed.
				verDoc.XmlResolver = null;
				verDoc.Load(fileName);

				if (verDoc.DocumentElement == null || string.Compare(verDoc.DocumentElement.Name, rootName, true) != 0)
				{
					// invalid input
					throw new XmlException(LocalResources.StringTable.StrUnexpectedRootElement);
				}

				string verAttr = verDoc.DocumentElement.GetAttribute(s_keyVersion);
				if (string.IsNullOrEmpty(verAttr) || !Version.TryParse(verAttr, out version))
				{
					// invalid input
					throw new ApplicationException(LocalResources.StringTable.StrMissingVersionTag);
				}
				return true;
			}
			catch (Exception exc)
			{
				Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
			}
			return false;
		}

		/// <summary>
		/// Reads the file as a stream. The root must match rootName exactly (ReadStartElement is
		/// case-sensitive). The root's first child is used when it is itself "notes"; otherwise a
		/// "notes" element inside that child is looked for. Every failure returns false without
		/// logging.
		/// </summary>
		protected static bool ReadReleaseNotes(string fileName, string rootName, out string releaseNotes)
		{
			releaseNotes = string.Empty;
			try
			{
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				xmlReaderSettings.IgnoreWhitespace = true;

				using (XmlReader textReader = XmlReader.Create(fileName, xmlReaderSettings))
				{
					textReader.ReadStartElement(rootName);
					XElement verElem = XNode.ReadFrom(textReader) as XElement;
					XElement noteElem = (string.Compare(s_keyReleaseNotes, verElem.Name.LocalName, true) == 0) ? verElem : verElem.Element(s_keyReleaseNotes);
					if (noteElem != null)
					{
						releaseNotes = noteElem.Value;
					}
					else
					{
						// invalid input
						throw new ApplicationException(LocalResources.StringTable.StrMissingReleaseNotesTag);
					}
					// Requires the root's end tag to come next, so any second child under the root
					// makes this throw, and the method returns false.
					textReader.ReadEndElement();
				}
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Follows the same rules as ReadVersion, but parses an int attribute named by the caller
		/// and leaves crc at 0 on failure.
		/// </summary>
		protected static bool ReadCRC(string fileName, string rootName, string attributeName, out int crc)
		{
			crc = 0;
			try
			{
				XmlDocument verDoc = new XmlDocument();
				verDoc.XmlResolver = null;
				verDoc.Load(fileName);

				if (verDoc.DocumentElement == null || string.Compare(verDoc.DocumentElement.Name, rootName, true) != 0)
				{
					// invalid input
					throw new XmlException(LocalResources.StringTable.StrUnexpectedRootElement);
				}

				string crcAttr = verDoc.DocumentElement.GetAttribute(attributeName);
				if (string.IsNullOrEmpty(crcAttr) || !int.TryParse(crcAttr, out crc))
				{
					// invalid input
					throw new ApplicationException(LocalResources.StringTable.StrMissingCrcTag);
				}
				return true;
			}
			catch (Exception exc)
			{
				Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
			}
			return false;
		}

		/// <summary>
		/// Installs when there is no readable installed version or the installed version is
		/// strictly lower. An equal or higher version throws; for example, installed 2.0 and update
		/// 2.0 throws.
		/// </summary>
		protected void InstallUpdate<IT>(PredefinedObjectFile<IT> update)
			where IT : IPredefinedObject
		{
			CheckIfInitializedAndThrow();
			Version installedVerion = null;
			string installedVersionFileName = Path.Combine(s_InstalledObjectsAbsFolder, s_VersionFileName);

			if (!File.Exists(installedVersionFileName) || !ReadVersion(installedVersionFileName, s_keyObjects, out installedVerion) || installedVerion < update.Version)
			{
				update.Install(this);
			}
			else
			{
				throw new ApplicationException(LocalResources.StringTable.ErrUpdateNotInstalled);
			}
		}

		/// <summary>
		/// Wraps one update archive. The constructor picks a temp folder and registers it with a
		/// DirectoryCleanupList, which Dispose releases. Subclasses fill in Version, ReleaseNotes
		/// and Objects.
		/// </summary>
		protected abstract class PredefinedObjectFile<IT> : IDisposable, IPredefinedObjectFile<IT>
			where IT : IPredefinedObject
		{
			public Version Version { get; protected set; }
			public string ReleaseNotes { get; protected set; }

			protected string _fileName = string.Empty;
			public string FileName { get { return _fileName; } }
			protected string _tempFolder = string.Empty;
			protected DirectoryCleanupList _dcl = new DirectoryCleanupList(true);

			public abstract IEnumerable<IT> Objects
			{
				get;
			}

			protected PredefinedObjectFile(string fileName)
			{
				_fileName = fileName;
				_tempFolder = PredefinedObjectsManagerBase<T>.EnsureTempFolder();

				_dcl = new DirectoryCleanupList(true);
				_dcl.Add(_tempFolder);
			}

			protected virtual void UnpackFile()
			{
				PredefinedObjectsManagerBase<T>.UnzipToTarget(_fileName, _tempFolder);
			}

			/// <summary>
			/// Copies whatever is in the temp folder, so the file must already be unpacked. The
			/// version check is done by InstallUpdate, not here.
			/// </summary>
			public void Install(PredefinedObjectsManagerBase<T> manager)
			{
				manager.PrepareObjectsFolder();
				Windows.Native.DirectoryCopy.CopyDirectory(_tempFolder, manager.s_InstalledObjectsAbsFolder);
			}

			public void Dispose()
			{
				// Nulling the list makes further Dispose calls do nothing.
				if (_dcl != null)
				{
					_dcl.Dispose();
					_dcl = null;
				}
			}
		}
	}
}

/*
 * Keeps the lists of installed and user-created item packages that are read from folders on disk,
 * and moves packages into and out of them. Reads scan each package subfolder with
 * ItemPackage.TryRead into the cached lists _installedObjects and _customObjects, and mark
 * installed entries as deprecated from a list in the version file; the updated flags let later
 * reads reuse that cache. Import opens .pkg files through the nested PackageFile, compares their
 * contents with current packages by Id and version string, asks the user when a window is given,
 * and copies new ones to the custom folder. Update generation zips packages together with a
 * version and CRC XML file, and PackageFile checks that CRC when it reads an update back.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Xml;

    using ICSharpCode.SharpZipLib.Zip;

    using Jalvador.BaseLib;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.PredefinedObjects;
    using Jalvador.MotionPerfect.Updates;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.XSD;

    /// <summary>
    /// Manager for item packages; CheckIfInitializedAndThrow guards the public entry points, so the
    /// base class must be initialized before they are called.
    /// </summary>
    public sealed class ItemPackageManagerImpl : PredefinedObjectsManagerBase<ItemPackage>, IPredefinedObjectsManager<IPackage>, IPredefinedObjectsContainer<IPackage>
    {
        private const string s_PackagesFolderName = "Packages";
        private const string s_keyPackages = "packages";
        private const string s_keyDeprecated = "deprecated";

        /// <summary>
        /// Pairs of package id and version read from the version file's deprecated elements; an
        /// empty version matches every version of that id.
        /// </summary>
        private List<KeyValuePair<string, string>?> _deprecatedPackages = new List<KeyValuePair<string, string>?>();

        public ItemPackageManagerImpl() : base(s_PackagesFolderName, s_keyPackages)
        {
        }
        
        /// <summary>
        /// Rebuilds _deprecatedPackages from the version file in the source folder; a missing file
        /// leaves the list empty.
        /// </summary>
        private void ReadDeprecated()
        {
            _deprecatedPackages.Clear();

            string fileName = System.IO.Path.Combine(s_ObjectsSourceAbsFolder, s_VersionFileName);

            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(fileName);

                    // The root element must be named packages, ignoring case; otherwise the
                    // XmlException below is logged and nothing is added.
                    if (xmlDoc.DocumentElement == null || !string.Equals(xmlDoc.DocumentElement.Name, s_keyPackages, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new XmlException(MotionPerfect.LocalResources.StringTable.StrUnexpectedRootElement);
                    }

                    foreach (var child in xmlDoc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    {
                        if (string.Equals(child.Name, s_keyDeprecated, StringComparison.OrdinalIgnoreCase))
                        {
                            string id = child.GetAttribute("id");
                            string ver = child.GetAttribute("Version");

                            // Elements with no id attribute are skipped, while a missing Version
                            // attribute gives an empty string, which later means all versions.
                            if (!string.IsNullOrEmpty(id))
                            {
                                KeyValuePair<string, string> dep = new KeyValuePair<string,string>(id, ver);
                                _deprecatedPackages.Add(dep);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Load and format errors are only logged, so a bad version file just means no
                    // package is marked deprecated.
                    Logger.LogMessage(LogMessageType.Error, e.Message, e);
                }
            }
        }

        /// <summary>
        /// Folds the CRC of every package found in each subfolder of folder into one CRC16 value;
        /// both update generation and PackageFile call it, so both sides must see the same package
        /// set.
        /// </summary>
        private static int CalculateCRC(string folder)
        {
            var crc = new CRC16();
            
            crc.Initialize();

            foreach (var pkgDir in System.IO.Directory.GetDirectories(folder))
            {
                IEnumerable<ItemPackage> pkgs = null;

                // An unreadable subfolder throws rather than being skipped, so a folder with any
                // broken package gets no checksum.
                if (!ItemPackage.TryRead(pkgDir, string.Empty, true, out pkgs))
                {
                    throw new ApplicationException(MotionPerfect.LocalResources.StringTable.ErrSpecifiedFileIsNotAValidUpdateFile);
                }

                foreach (var item in pkgs)
                {
                    // Each package CRC is fed as its decimal string, so the result depends on that
                    // text and on the order that GetDirectories returns.
                    crc.ComputeHash(item.CRC.ToString());
                }
            }

            // Hashing an empty string produces the final value; its first two bytes are read as an
            // unsigned 16-bit number, giving 0 to 65535, and a null hash gives 0.
            var hash = crc.ComputeHash("");
            return hash == null ? 0 : BitConverter.ToUInt16(hash, 0);
        }

        /// <summary>
        /// Unzips every .pkg file in sourceFolder into destinationFolder; a file that fails is
        /// logged and the rest are still unpacked.
        /// </summary>
        protected override void UnpackInstalledObjects(string sourceFolder, string destinationFolder)
        {
            foreach (string file in System.IO.Directory.GetFiles(sourceFolder, string.Format("*{0}", ".pkg")))
            {
                try
                {
                    UnzipToTarget(file, destinationFolder);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e);
                }
            }
        }
        
        /// <summary>
        /// With an empty or null id, returns all packages ordered by Id; otherwise it filters the
        /// combined list by exact, case-sensitive Id while keeping the order that GetPackages
        /// gives.
        /// </summary>
        public IEnumerable<ItemPackage> GetPackagesById(string id, bool forceUpdate)
        {
            IEnumerable<ItemPackage> allPkgs = GetPackages(forceUpdate);
            
            if (!string.IsNullOrEmpty(id))
            {
                // Where is deferred, but it runs over the new list that GetPackages returns, so
                // later changes to the caches do not affect it.
                return allPkgs.Where(p => p.Id == id);
            }

            IEnumerable<ItemPackage> result = allPkgs.OrderBy(p => p.Id);
            return result;
        }

        /// <summary>
        /// Merges installed packages first and then user packages into a new list, so callers can
        /// keep it while the caches change.
        /// </summary>
        public IEnumerable<ItemPackage> GetPackages(bool forceUpdate)
        {
            var tmpPkgs = new List<ItemPackage>();

            tmpPkgs.AddRange(GetPackages(PredefinedObject.PredefinedObjectType.INSTALLED, forceUpdate));
            tmpPkgs.AddRange(GetPackages(PredefinedObject.PredefinedObjectType.USER, forceUpdate));

            // Sorting is by Order with higher values first, then by DisplayName, then by version
            // through VersionStringComparer.
            return tmpPkgs.OrderByDescending(p => p.Order).ThenBy(p => p.DisplayName).ThenBy(p => p.VersionString, VersionStringComparer.Instance).ToList();
        }

        /// <summary>
        /// Update files are opened with isUpdate true, so their Version.xml and CRC are checked
        /// before any package is read.
        /// </summary>
        IPredefinedObjectFile<IPackage> IPredefinedObjectsManager<IPackage>.ReadUpdateFile(string fileName)
        {
            CheckIfInitializedAndThrow();

            return new PackageFile(fileName, true);
        }

        /// <summary>
        /// Object files skip the update checks and are only unpacked.
        /// </summary>
        IPredefinedObjectFile<IPackage> IPredefinedObjectsManager<IPackage>.ReadObjectFile(string fileName)
        {
            CheckIfInitializedAndThrow();

            return new PackageFile(fileName, false);
        }

        IEnumerable<IPackage> IPredefinedObjectsContainer<IPackage>.Objects
        {
            // Always passes forceUpdate true, so each read of Objects rescans both folders.
            get { return GetPackages(true); }
        }

        /// <summary>
        /// Returns the cached list for the given type, refilling it from disk when forceUpdate is
        /// set or that type's updated flag is false; the caller receives the cache itself, not a
        /// copy.
        /// </summary>
        private IEnumerable<ItemPackage> GetPackages(PredefinedObject.PredefinedObjectType type, bool forceUpdate)
        {
            CheckIfInitializedAndThrow();

            EnsureDirectories();

            // Any type other than INSTALLED uses the custom list and, below, the custom folder.
            var packages = (type == PredefinedObject.PredefinedObjectType.INSTALLED) ? _installedObjects : _customObjects;

            if (forceUpdate || (!_customObjectsUpdated && (type == PredefinedObject.PredefinedObjectType.USER)) || (!_installedObjectsUpdated && (type == PredefinedObject.PredefinedObjectType.INSTALLED)))
            {
                if (type == PredefinedObject.PredefinedObjectType.INSTALLED)
                {
                    // The deprecated list is reloaded only for installed packages, so it stays
                    // current before the installed entries are flagged.
                    ReadDeprecated();
                }

                packages.Clear();

                System.IO.DirectoryInfo baseDIF = new System.IO.DirectoryInfo((type == PredefinedObject.PredefinedObjectType.INSTALLED) ? s_InstalledObjectsAbsFolder : s_CustomObjectsAbsFolder);
                
                foreach (var pkgDIF in baseDIF.EnumerateDirectories())
                {
                    IEnumerable<ItemPackage> pkgEnum = null;

                    // Subfolders that TryRead rejects are silently skipped here, unlike in
                    // CalculateCRC; the third argument is true only for user packages.
                    if (ItemPackage.TryRead(pkgDIF.FullName, string.Empty, type == PredefinedObject.PredefinedObjectType.USER, out pkgEnum))
                    {
                        foreach (var package in pkgEnum)
                        {
                            // A package is deprecated when an entry's id matches its Id ignoring
                            // case and that entry's version is empty or equals its version string;
                            // for example, an entry with this id and no version deprecates every
                            // installed version of it.
                            if ((type == PredefinedObject.PredefinedObjectType.INSTALLED) && (_deprecatedPackages.Any(d => (string.Equals(d.Value.Key, package.Id, StringComparison.OrdinalIgnoreCase)) && (string.IsNullOrEmpty(d.Value.Value) || string.Equals(d.Value.Value, package.VersionString, StringComparison.OrdinalIgnoreCase)))))
                            {
                                package.IsDeprecated = true;
                            }

                            packages.Add(package);
                        }
                    }
                }
                // The comparison result is negated, so the newest version comes first.
                packages.Sort((x, y) => -VersionStringComparer.CompareVersions(x.VersionString, y.VersionString));

                _installedObjectsUpdated = true;
            }

            return packages;
        }

        /// <summary>
        /// Sorts the packages in the given files into imported (new Id and version pairs) and
        /// existing (already present), asks for confirmation when parent is set, and copies the new
        /// ones to the custom folder.
        /// </summary>
        public void ImportPackage(string[] files, Window parent, out List<ItemPackage> imported, out List<ItemPackage> existing)
        {
            CheckIfInitializedAndThrow();

            imported = new List<ItemPackage>();
            existing = new List<ItemPackage>();

            StringBuilder sbExisting = new StringBuilder();
            StringBuilder sbImported = new StringBuilder();

            // Opened files are kept here so that the finally block can dispose each one, including
            // when a later file fails to open.
            PackageFile[] pkgs = new PackageFile[files.Length];

            try
            {
                for (int i = 0; i < files.Length; i++)
                {
                    PackageFile pkg = new PackageFile(files[i], false);
                    pkgs[i] = pkg;

                    // Only the first package of each file forces a rescan; later ones reuse the
                    // cache that this rescan filled.
                    bool cfg = true;

                    foreach (ItemPackage item in pkg.Objects.OfType<ItemPackage>())
                    {
                        // A package counts once for each current package that has the same Id and
                        // version string, whether installed or user-created.
                        foreach (var existPkg in GetPackagesById(item.Id, cfg).Where(p => p.VersionString == item.VersionString))
                        {
                            existing.Add(item);
                        }

                        cfg = false;
                    }

                    // Everything in this file that was not put into existing is to be imported.
                    imported.AddRange(pkg.Objects.OfType<ItemPackage>().Except(existing));
                }

                foreach (var exp in existing)
                {
                    sbExisting.Append(string.Format("{0}, v{1}\r\n", exp.DisplayName, exp.VersionString));
                }

                foreach (var imp in imported)
                {
                    sbImported.Append(string.Format("{0}, v{1}\r\n", imp.DisplayName, imp.VersionString));
                }

                // With nothing to import, an error is shown and nothing is copied; it either says
                // the files hold no packages or lists the ones that already exist.
                if (imported.Count == 0)
                {
                    if (existing.Count == 0)
                    {
                        if (parent != null)
                        {
                            SharedLibrary.MPMessageBox.Show(MPMessageBox.Outlook.Error, parent, LocalResources.StringTable.TitleImportPackages, LocalResources.StringTable.StrTheSpecifiedFileDoesNotContainPackacges, Pelrorix.Windows.Controls.TaskDialogButton.Ok, Pelrorix.Windows.Controls.TaskDialogResult.Ok, true);
                        }
                    }
                    else
                    {
                        if (parent != null)
                        {
                            SharedLibrary.MPMessageBox.Show(MPMessageBox.Outlook.Error, parent, LocalResources.StringTable.TitleImportPackages, string.Format(LocalResources.StringTable.StrTheSpecifiedPackagesAlreadyExist_0_, sbExisting.ToString()), Pelrorix.Windows.Controls.TaskDialogButton.Ok, Pelrorix.Windows.Controls.TaskDialogResult.Ok, true);
                        }
                    }
                }
                else
                {
                    if (existing.Count == 0)
                    {
                        // Cancelling returns at once, but the finally block still runs and,
                        // because nothing was copied, removes every cancelled entry from imported.
                        if ((parent != null) && (SharedLibrary.MPMessageBox.Show(MPMessageBox.Outlook.Warning, parent, LocalResources.StringTable.TitleImportPackages, string.Format(LocalResources.StringTable.StrTheFollowingPackagesWillBeImported_0_, sbImported.ToString()), Pelrorix.Windows.Controls.TaskDialogButton.OkCancel, Pelrorix.Windows.Controls.TaskDialogResult.Ok, true) != Pelrorix.Windows.Controls.TaskDialogResult.Ok))
                        {
                            return;
                        }
                    }
                    else
                    {
                        if ((parent != null) && (SharedLibrary.MPMessageBox.Show(MPMessageBox.Outlook.Warning, parent, LocalResources.StringTable.TitleImportPackages, string.Format(LocalResources.StringTable.StrImportPackages_0_SkipPackages_1_, sbImported.ToString(), sbExisting.ToString()), Pelrorix.Windows.Controls.TaskDialogButton.OkCancel, Pelrorix.Windows.Controls.TaskDialogResult.Ok, true) != Pelrorix.Windows.Controls.TaskDialogResult.Ok))
                        {
                            return;
                        }
                    }

                    // The copy happens only after confirmation, or without any prompt when parent
                    // is null.
                    for (int i = 0; i < imported.Count; i++)
                    {
                        imported[i].CopyTo(s_CustomObjectsAbsFolder);
                    }
                }
            }
            finally
            {
                // After a rescan, each entry in both lists is replaced by the instance now on disk
                // with the same Id and version, and entries that have no match are dropped.
                // Callers therefore get live cache objects rather than the temporary ones from the
                // opened files.
                List<ItemPackage> packages = GetPackages(true).ToList();

                int j = 0;
                while (j < imported.Count)
                {
                    var pkg = imported[j];

                    var f = packages.FirstOrDefault(x => (x.Id == pkg.Id && x.VersionString == pkg.VersionString));
                    if (f != null)
                    {
                        imported[j++] = f;
                    }
                    else
                    {
                        imported.RemoveAt(j);
                    }
                }

                j = 0;
                while (j < existing.Count)
                {
                    var pkg = existing[j];

                    var f = packages.FirstOrDefault(x => (x.Id == pkg.Id && x.VersionString == pkg.VersionString));
                    if (f != null)
                    {
                        existing[j++] = f;
                    }
                    else
                    {
                        existing.RemoveAt(j);
                    }
                }

                // Disposing each PackageFile releases its unpacked temporary contents; slots stay
                // null for files that failed to open.
                for (int i = 0; i < pkgs.Length; i++)
                {
                    if (pkgs[i] != null)
                    {
                        pkgs[i].Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick one or more .pkg files and imports them; if the dialog is cancelled,
        /// both lists are empty.
        /// </summary>
        public void ImportPackage(Window parent, out List<ItemPackage> imported, out List<ItemPackage> existing)
        {
            var openFileDialog1 = new FileOpenDialog(SharedLibrary.Properties.Localizable.StrImport)
            {
                Multiselect = true
            };
            openFileDialog1.Filter = string.Format(LocalResources.StringTable.Filter_0_1_Files, LocalResources.StringTable.StrPackage, ".pkg");

            if (openFileDialog1.ShowDialog() == true)
            {
                // The import runs inside the BeginUse scope and goes through the singleton
                // instance rather than this object.
                using (BeginUse())
                {
                    Singleton<ItemPackageManagerImpl>.Instance.ImportPackage(openFileDialog1.FileNames, parent, out imported, out existing);
                }
            }
            else
            {
                imported = new List<ItemPackage>();
                existing = new List<ItemPackage>();
            }
        }

        /// <summary>
        /// The same, reporting as errors the chosen packages that were not imported because that
        /// version already exists (one line each).
        /// </summary>
        public void ImportPackage(Window parent, out List<ItemPackage> imported, out List<string> errors)
        {
            ImportPackage(parent, out imported, out List<ItemPackage> existing);
            // Each existing package becomes one line made of its display name and the localized
            // already-exists message.
            errors = existing.ConvertAll(p => p.DisplayName + ": " + LocalResources.StringTable.StrThatVersionOfThePackageAlreadyExists);
        }

        /// <summary>
        /// Deletes a single user package, or every version that has its Id when allVersions is set;
        /// installed packages are never removed, and for those it returns false.
        /// </summary>
        public bool DeletePackage(ItemPackage pkg, bool allVersions)
        {
            CheckIfInitializedAndThrow();

            if (allVersions)
            {
                // The parent of this package's folder is the folder that holds all of its
                // versions, and it is removed only when every version is deleted.
                var parent = System.IO.Directory.GetParent(pkg.Location);

                bool ret = true;

                var pkgs = GetPackagesById(pkg.Id, true);

                foreach (var item in pkgs)
                {
                    // The &= keeps going after a failure, so all deletable versions are removed
                    // even when one is installed and makes the result false.
                    ret &= DeletePackage(item, false);
                }

                if(ret)
                {
                    parent.Delete(true);
                }

                return ret;
            }
            else
            {
                // Only entries held in the user cache are deleted; the cache entry is removed, the
                // updated flag is cleared so the next read rescans, and the folder is deleted
                // recursively.
                if (_customObjects.Contains(pkg))
                {
                    _customObjects.Remove(pkg);
                    _customObjectsUpdated = false;
                    System.IO.Directory.Delete(pkg.Location, true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a package from the project into the custom folder and then marks the user cache
        /// stale, so it appears on the next read.
        /// </summary>
        public ItemPackage CreatePackageFromProjectGroup(IProject project, string sourceId, bool sourceIsGroup, string encryptingAuthority, string name, string icon, string description, string author, string version, string helpFile, IEnumerable<int> productIds, double? minFwVersion, IEnumerable<string> tags, int order, Func<IProjectItem, bool> filter, global_t globals)
        {
            CheckIfInitializedAndThrow();

            EnsureDirectories();

            string packageFolder = s_CustomObjectsAbsFolder;
            var pkg = ItemPackage.CreatePackageFromProjectGroup(project, sourceId, sourceIsGroup, encryptingAuthority, name, icon, description, author, version, helpFile, productIds, minFwVersion, packageFolder, tags, order, filter, globals);
            _customObjectsUpdated = false;

            return pkg;
        }
        
        /// <summary>
        /// Opens the file as a checked update and passes it to the base class installer; disposing
        /// it afterwards releases the unpacked contents.
        /// </summary>
        public void InstallUpdate(string fileLocation)
        {
            using (var packageFile = new PackageFile(fileLocation, true))
            {
                this.InstallUpdate<IPackage>(packageFile);
            }
        }

        /// <summary>
        /// Builds an update archive: the packages are copied to a source folder and zipped as
        /// Packages.pkg in a staging folder next to a version XML file that holds the version, the
        /// CRC and any release notes, and the staging folder is then zipped to targetFile.
        /// </summary>
        void IPredefinedObjectsManager<IPackage>.GenerateUpdate(IEnumerable<IPackage> packages, Version version, string releaseNotes, string targetFile)
        {
            var sourceFolder = EnsureTempFolder();
            var stagingFolder = EnsureTempFolder();

            // Both temporary folders are registered with the cleanup list, which handles them when
            // this block ends, including on failure.
            using (var cleanup = new DirectoryCleanupList(true))
            {
                System.IO.Directory.CreateDirectory(sourceFolder);
                System.IO.Directory.CreateDirectory(stagingFolder);
                cleanup.Add(sourceFolder);
                cleanup.Add(stagingFolder);

                foreach (var pkg in packages)
                {
                    pkg.CopyTo(sourceFolder);
                }

                // The CRC is taken from the copied package folders, which is the same layout
                // PackageFile rebuilds when it unzips Packages.pkg, so the values should agree.
                int crc = CalculateCRC(sourceFolder);

                // Entries carry UTC creation times and Unicode names, and empty directories are
                // kept.
                using (System.IO.Stream zipFile = new System.IO.FileStream(System.IO.Path.Combine(stagingFolder, "Packages.pkg"), System.IO.FileMode.Create))
                {
                    FastZip fastZip = new FastZip();

                    var zipFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc)
                    {
                        IsUnicodeText = true
                    };

                    fastZip.EntryFactory = zipFactory;
                    fastZip.CreateEmptyDirectories = true;

                    fastZip.CreateZip(zipFile, sourceFolder, true, null, null);
                }

                using (System.IO.FileStream writer = new System.IO.FileStream(System.IO.Path.Combine(stagingFolder, s_VersionFileName), System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(writer, System.Text.Encoding.UTF8))
                    {
                        xmlWriter.Formatting = System.Xml.Formatting.Indented;
                        xmlWriter.Indentation = 4;

                        xmlWriter.WriteStartDocument();
                        // The root element holds the formatted update version and the CRC as
                        // attributes; release notes are written as CDATA only when they are not
                        // empty.
                        xmlWriter.WriteStartElement(s_keyObjects);
                        xmlWriter.WriteAttributeString(s_keyVersion, UpdateVersionFormatter.FormatUpdateVersion(version));
                        xmlWriter.WriteAttributeString("crc", crc.ToString());

                        if (!string.IsNullOrEmpty(releaseNotes))
                        {
                            xmlWriter.WriteStartElement(s_keyReleaseNotes);
                            xmlWriter.WriteCData(releaseNotes);
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                    }
                }

                // The outer archive holds the staging folder, which means Packages.pkg and the
                // version file.
                using (System.IO.Stream stream = new System.IO.FileStream(targetFile, System.IO.FileMode.Create))
                {
                    FastZip fastZip = new FastZip();

                    var zipFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc)
                    {
                        IsUnicodeText = true
                    };

                    fastZip.EntryFactory = zipFactory;
                    fastZip.CreateEmptyDirectories = true;
                    
                    fastZip.CreateZip(stream, stagingFolder, true, null, null);
                }
            }
        }

        /// <summary>
        /// A package archive unpacked into _tempFolder by the base class; for updates it also
        /// unzips the inner .pkg files and checks the version and CRC, throwing
        /// ApplicationException on any failure.
        /// </summary>
        private class PackageFile : PredefinedObjectFile<IPackage>
        {
            /// <summary>
            /// Filled on first read of Objects and then reused.
            /// </summary>
            private List<IPackage> _packages;

            public PackageFile(string fileName, bool isUpdate) : base(fileName)
            {
                UnpackFile();
                
                if (isUpdate)
                {
                    // Each inner .pkg is unzipped in place and then deleted, so only package
                    // folders and the version file are left.
                    foreach (string file in System.IO.Directory.GetFiles(_tempFolder, string.Format("*{0}", ".pkg")))
                    {
                        UnzipToTarget(file, _tempFolder);
                        System.IO.File.Delete(file);
                    }

                    Version version = null;

                    string verFile = System.IO.Path.Combine(_tempFolder, "Version.xml");

                    // A missing or unreadable version makes the file invalid; the release notes,
                    // by contrast, are optional.
                    if (!System.IO.File.Exists(verFile) || !ReadVersion(verFile, s_keyPackages, out version))
                    {
                        throw new ApplicationException(MotionPerfect.LocalResources.StringTable.ErrSpecifiedFileIsNotAValidUpdateFile);
                    }

                    this.Version = version;

                    string releaseNotes = string.Empty;

                    if (System.IO.File.Exists(verFile) && ReadReleaseNotes(verFile, s_keyPackages, out releaseNotes))
                    {
                        this.ReleaseNotes = releaseNotes;
                    }

                    int crc = 0;

                    if (!ReadCRC(verFile, s_keyPackages, "crc", out crc))
                    {
                        throw new ApplicationException(MotionPerfect.LocalResources.StringTable.ErrSpecifiedFileIsNotAValidUpdateFile);
                    }

                    // The CRC is recomputed from the unpacked folders; a value of 0 is rejected
                    // even when the stored CRC is also 0.
                    int tmpCrc = CalculateCRC(_tempFolder);

                    if (tmpCrc == 0 || tmpCrc != crc)
                    {
                        throw new ApplicationException(MotionPerfect.LocalResources.StringTable.ErrSpecifiedFileIsNotAValidUpdateFile);
                    }

                    this.CRC = crc;
                }
            }
            
            /// <summary>
            /// Reads every subfolder of the temporary folder as packages; a single unreadable
            /// folder throws and leaves the cache as far as it got.
            /// </summary>
            public override IEnumerable<IPackage> Objects
            {
                get
                {
                    if (_packages == null)
                    {
                        _packages = new List<IPackage>();

                        foreach (var pkgDir in System.IO.Directory.GetDirectories(_tempFolder))
                        {
                            IEnumerable<ItemPackage> pkgs = null;

                            if (!ItemPackage.TryRead(pkgDir, string.Empty, true, out pkgs))
                            {
                                throw new ApplicationException(MotionPerfect.LocalResources.StringTable.ErrSpecifiedFileIsNotAValidUpdateFile);
                            }

                            _packages.AddRange(pkgs);
                        }
                    }

                    return _packages;
                }
            }

            /// <summary>
            /// The verified CRC, set only for update files and 0 otherwise.
            /// </summary>
            public int CRC
            {
                get;
                private set;
            }
        }
    }
    
    /// <summary>
    /// Exposes the shared ItemPackageManagerImpl instance through Singleton.
    /// </summary>
    public class ItemPackageManager : Singleton<ItemPackageManagerImpl>
    {
    }
}

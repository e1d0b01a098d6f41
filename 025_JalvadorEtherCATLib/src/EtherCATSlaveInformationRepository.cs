/*
 * Keeps a folder of ESI files mirrored in the shared registry. The constructor registers every
 * file already in the folder. ImportFile copies a new file, plus the module, profile and image
 * files it references, into the folder before registering it. DeleteFile unregisters a file and
 * gathers the referenced files that no other registered file still uses. Each referenced name is
 * resolved through TryGetPathInRoot, so only paths that stay inside the folder are copied or
 * collected. Dispose unregisters everything this instance registered.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Properties;
using Jalvador.SharedLibrary;
using IO = System.IO;
#endregion Using Directives

namespace Jalvador.EtherCATLib
{
    /// <summary>
    /// Provides a known location for the path of user esi files.
    /// </summary>
    public class EtherCATSlaveInformationRepository : IDisposable
    {
        #region Fields

        /// <summary>
        /// Folder that holds the ESI files and the referenced files copied next to them; relative
        /// references are resolved against it.
        /// </summary>
        private string _root;
        /// <summary>
        /// Passed to every registration this instance makes, including imported files.
        /// </summary>
        private bool _isReadOnly;
        /// <summary>
        /// Only the registrations made by this instance, so Dispose and DeleteFile never touch
        /// entries registered elsewhere.
        /// </summary>
        private List<IEtherCATSlaveInformation> _files;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EtherCATSlaveInformationRepository"/> class.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        public EtherCATSlaveInformationRepository(string root, bool isReadOnly)
        {
            _root = root;
            _isReadOnly = isReadOnly;

            // If the folder cannot be listed, the error is logged and the repository stays usable
            // with an empty list, because _files is assigned before GetFiles runs.
            try
            {
                _files = new List<IEtherCATSlaveInformation>();

                foreach (string file in IO.Directory.GetFiles(root))
                {
                    // A file that fails to register is logged and skipped, so one bad file does
                    // not stop the rest of the folder from loading.
                    try
                    {
                        _files.Add(EtherCATSlaveInformationRegistry.RegisterSlaveInformation(file, isReadOnly));
                    }
                    catch (Exception ex)
                    { Jalvador.SharedLibrary.Logger.LogMessage(LogMessageType.Error, ex.Message, ex); }
                }
            }
            catch (Exception ex)
            {
                Jalvador.SharedLibrary.Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        #endregion Constructors

        #region Methods

        #region Import

        /// <summary>
        /// Imports the specified ESI file and copies it to the local folder repository.
        /// </summary>
        /// <param name="path">The path to the esi XML file.</param>
        /// <returns></returns>
        public IEtherCATSlaveInformation ImportFile(string path)
        {
            // Referenced files are looked up relative to the source file's folder and copied under
            // the same relative names below _root.
            string fileName = IO.Path.GetFileName(path);
            string folder = IO.Path.GetDirectoryName(path);
            string sourceFile = path;
            string destinationFileName = IO.Path.Combine(_root, fileName);

            string destinationFile = destinationFileName;

            // The check runs before any copy, so a name clash leaves both the existing file and
            // its registration untouched.
            if (IO.File.Exists(destinationFile))
            {
                throw new IO.IOException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFile_0_AlreadyExists_, fileName));
            }

            // Every file copied during the import is added to cleanUp. The list is cleared only
            // after registration succeeds, so on any earlier exception it still holds all the
            // copies when it is disposed.
            using (FileCleanupList cleanUp = new FileCleanupList(true))
            {
                IO.File.Copy(sourceFile, destinationFileName);
                cleanUp.Add(destinationFileName);

                // The copy in _root is parsed, not the source. A parse error here is outside the
                // try below and therefore reaches the caller without the missing-file wrapping.
                EtherCATInfo eInfo = EsiFileLoader.Load(destinationFileName);
                try
                {
                    if (eInfo.InfoReference != null)
                    {
                        foreach (string infoReference in eInfo.InfoReference)
                        {
                            // CopyFile returns the path inside _root, so the external module file
                            // is read from the copy. Profile files named by its modules are then
                            // copied from the source folder too.
                            ModuleType[] modules = EsiFileLoader.LoadExternalModules(CopyFile(folder, infoReference, cleanUp));
                            if (modules != null && modules.Any())
                            {
                                foreach (ModuleType module in modules)
                                {
                                    if (module.Profile?.Item is string)
                                    {
                                        CopyFile(folder, module.Profile.Item as string, cleanUp);
                                    }
                                }
                            }
                        }
                    }
                    // Device, module, vendor and group references are handled the same way: only
                    // string items are copied, and only items tagged ImageFile16x14 for the vendor
                    // and group images.
                    if (eInfo.Descriptions.Devices != null)
                    {
                        foreach (EtherCATInfoDescriptionsDevice device in eInfo.Descriptions.Devices)
                        {
                            if (device.Profile != null)
                            {
                                foreach (DeviceTypeProfile profile in device.Profile)
                                {
                                    if (profile.Item is string)
                                    {
                                        CopyFile(folder, profile.Item as string, cleanUp);
                                    }
                                }
                            }
                        }
                    }

                    if (eInfo.Descriptions.Modules != null)
                    {
                        foreach (EtherCATInfoDescriptionsModule module in eInfo.Descriptions.Modules)
                        {
                            if (module.Profile?.Item is string)
                            {
                                CopyFile(folder, module.Profile.Item as string, cleanUp);
                            }
                        }
                    }

                    if (eInfo.Vendor != null && eInfo.Vendor.Item != null)
                    {
                        if (eInfo.Vendor.ItemElementName == ItemChoiceType.ImageFile16x14)
                        {
                            CopyFile(folder, eInfo.Vendor.Item.ToString(), cleanUp);
                        }
                    }

                    if (eInfo.Descriptions.Groups != null)
                    {
                        foreach (EtherCATInfoDescriptionsGroup group in eInfo.Descriptions.Groups)
                        {
                            if (group.Item != null)
                            {
                                if (group.ItemElementName == ItemChoiceType1.ImageFile16x14)
                                {
                                    CopyFile(folder, group.Item.ToString(), cleanUp);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Missing referenced files are reported as an ApplicationException naming the
                    // imported file, with the original exception kept as the inner exception.
                    if (ex is IO.DirectoryNotFoundException || ex is IO.FileNotFoundException)
                    {
                        throw new ApplicationException(string.Format(Localizable.StrCanNotImportFile_0_2_2_ProbablyTheFileOrOneOfTheModuleFilesItReferencesAreMissing_2_2_1_, IO.Path.GetFileName(path), ex.Message, Environment.NewLine), ex);
                    }

                    // Any other exception is rethrown through PreserveStack.
                    throw ex.PreserveStack();
                }

                // Registration happens only after every referenced file has been copied and parsed
                // without error.
                IEtherCATSlaveInformation retVal = EtherCATSlaveInformationRegistry.RegisterSlaveInformation(destinationFile, _isReadOnly);

                _files.Add(retVal);
                cleanUp.Clear();
                return retVal;
            }
        }

        /// <summary>
        /// Copies the file from the source folder to the local ESI folder.
        /// </summary>
        /// <param name="sourceRootPath">The folder to copy from.</param>
        /// <param name="fileName">The name of the file.</param>
        private string CopyFile(string sourceRootPath, string fileName, FileCleanupList fcl)
        {
            // Example: with _root "C:\esi" and fileName "..\x.xml", the path resolves to
            // "C:\x.xml", falls outside the folder, and the import throws before anything is
            // copied.
            string destinationPath;
            if (!TryGetPathInRoot(fileName, out destinationPath))
            {
                throw new IO.IOException(string.Format("The referenced file '{0}' is outside the folder '{1}'.", fileName, _root));
            }
            string sourcePath = IO.Path.Combine(sourceRootPath, fileName);
            // A missing source is skipped without error, and an existing destination is kept and
            // never added to fcl. The destination path is returned in both cases.
            if (IO.File.Exists(sourcePath) && !IO.File.Exists(destinationPath))
            {
                // Reference names can contain subfolders, so the target folder is created first.
                EnsureFolder(destinationPath);
                IO.File.Copy(sourcePath, destinationPath);
                fcl.Add(destinationPath);
            }

            return destinationPath;
        }

        /// <summary>
        /// Ensures that the folder for a given fileName exists.
        /// </summary>
        /// <param name="path">The path to ensure.</param>
        private void EnsureFolder(string path)
        {
            // CreateDirectory does nothing if the folder already exists.
            IO.Directory.CreateDirectory(IO.Path.GetDirectoryName(path));
        }

        /// <summary>
        /// Resolves a file name relative to the local ESI folder and tells whether it stays inside it.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="fullPath">The resolved full path.</param>
        private bool TryGetPathInRoot(string fileName, out string fullPath)
        {
            // An empty or null _root falls back to the current directory.
            string rootPath = IO.Path.GetFullPath(string.IsNullOrEmpty(_root) ? "." : _root);
            // The trailing separator stops a sibling such as "C:\esi2\a.xml" from passing the
            // prefix test for root "C:\esi".
            if (!rootPath.EndsWith(IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                rootPath += IO.Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses ".." segments, and Combine returns fileName itself when it is
            // rooted, so absolute names and names that climb out of the folder both fail the
            // StartsWith check. The comparison ignores case.
            fullPath = IO.Path.GetFullPath(IO.Path.Combine(rootPath, fileName));
            return fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds the full path of a file in the local ESI folder to the list.
        /// </summary>
        /// <param name="files">The list of files.</param>
        /// <param name="fileName">The name of the file.</param>
        private void AddPathInRoot(List<string> files, string fileName)
        {
            // Names that resolve outside the folder are silently left out of the list.
            string fullPath;
            if (TryGetPathInRoot(fileName, out fullPath))
            {
                files.Add(fullPath);
            }
        }

        #endregion Import

        #region Delete

        /// <summary>
        /// Deletes the specified esi XML file.
        /// </summary>
        /// <param name="fileName">Name of the XML file.</param>
        /// <exception cref="System.InvalidOperationException">Can not delete the file.</exception>
        public void DeleteFile(string fileName)
        {
            // Matching is an exact, case-sensitive comparison on FileName. A name not in this
            // repository also throws InvalidOperationException.
            IEtherCATSlaveInformation file = _files.FirstOrDefault(f => f.FileName == fileName);
            if (file != null)
            {
                // Read-only registrations are rejected before anything is unregistered.
                if (file.IsReadOnly)
                {
                    throw new InvalidOperationException(string.Format(Localizable.StrFile_0_IsASystemFileAndCanNotBeDeleted_, fileName));
                }
                // Unregistering also disposes the registration if it implements IDisposable.
                EtherCATSlaveInformationRegistry.UnregisterSlaveInformation(file);
                string fullPath = IO.Path.Combine(_root, fileName);

                // The cleanup list is disposed before _files.Remove runs at the end of this
                // method.
                using (FileCleanupList cleanUp = new FileCleanupList(false))
                {
                    // The deleted entry is still in _files at this point, hence the explicit
                    // exclusion. Every other registered file is parsed from disk so that files it
                    // references are left alone; the set ignores case, matching TryGetPathInRoot.
                    HashSet<string> sharedFiles = new HashSet<string>(_files.Where(f => f != file).SelectMany(f => GetReferencedFiles(IO.Path.Combine(_root, f.FileName))), StringComparer.OrdinalIgnoreCase);
                    // The file itself is still on disk here, so its references can be read.
                    // Read-only flags are cleared on the files that no other file shares.
                    cleanUp.AddRange(MakeFilesReadWrite(GetReferencedFiles(fullPath).Where(f => !sharedFiles.Contains(f))));
                }

                _files.Remove(file);
            }
            else
            {
                throw new InvalidOperationException(string.Format(Localizable.StrFile_0_IsASystemFileAndCanNotBeDeleted_, fileName));
            }
        }

        /// <summary>
        /// Makes the files read write.
        /// </summary>
        /// <param name="files"></param>
        static private IEnumerable<string> MakeFilesReadWrite(IEnumerable<string> files)
        {
            // Only files that exist are returned, whether or not they were read-only before.
            List<string> removedAttributeFiles = new List<string>();
            foreach (string file in files)
            {
                string removedFile = RemoveReadOnlyAttribute(file);
                if (!string.IsNullOrEmpty(removedFile))
                {
                    removedAttributeFiles.Add(removedFile);
                }
            }
            return removedAttributeFiles;
        }

        /// <summary>
        /// Removes the read only attribute.
        /// </summary>
        /// <param name="file">The file.</param>
        static private string RemoveReadOnlyAttribute(string file)
        {
            // A missing file yields an empty string, which MakeFilesReadWrite filters out.
            if (IO.File.Exists(file))
            {
                IO.FileAttributes attributes = IO.File.GetAttributes(file);
                // Example: for attributes ReadOnly | Archive, the mask leaves only Archive. A file
                // without the flag is returned unchanged.
                if ((attributes & IO.FileAttributes.ReadOnly) == IO.FileAttributes.ReadOnly)
                {
                    attributes = attributes & ~IO.FileAttributes.ReadOnly;
                    IO.File.SetAttributes(file, attributes);
                }
                return file;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the referenced files.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        /// <returns></returns>
        private IEnumerable<string> GetReferencedFiles(string fullPath)
        {
            // The result can hold duplicates when several entries name the same file. The set in
            // DeleteFile absorbs them.
            List<string> filesToDelete = new List<string>();
            EtherCATInfo infox = EsiFileLoader.Load(fullPath);
            if (infox.InfoReference != null)
            {
                foreach (string infoReference in infox.InfoReference)
                {
                    string filename;
                    // References outside the folder are skipped entirely, so their external module
                    // files are never read.
                    if (!TryGetPathInRoot(infoReference, out filename))
                    {
                        continue;
                    }
                    // The external module file is read from inside the folder, because ImportFile
                    // copied it there under the same relative name.
                    ModuleType[] modules = EsiFileLoader.LoadExternalModules(filename);
                    if (modules != null && modules.Any())
                    {
                        foreach (ModuleType module in modules)
                        {
                            if (module.Profile != null && module.Profile.Item is string)
                            {
                                AddPathInRoot(filesToDelete, module.Profile.Item as string);
                            }
                        }
                    }

                    // The module file is listed after its profiles.
                    filesToDelete.Add(filename);
                }
            }
            if (infox.Descriptions.Devices != null)
            {
                foreach (EtherCATInfoDescriptionsDevice device in infox.Descriptions.Devices)
                {
                    if (device.Profile != null)
                    {
                        foreach (DeviceTypeProfile profile in device.Profile)
                        {
                            if (profile.Item is string)
                            {
                                AddPathInRoot(filesToDelete, profile.Item as string);
                            }
                        }
                    }
                }
            }

            if (infox.Descriptions.Modules != null)
            {
                foreach (EtherCATInfoDescriptionsModule module in infox.Descriptions.Modules)
                {
                    if (module.Profile?.Item is string)
                    {
                        AddPathInRoot(filesToDelete, module.Profile.Item as string);
                    }
                }
            }

            if (infox.Vendor != null && infox.Vendor.Item != null)
            {
                if (infox.Vendor.ItemElementName == ItemChoiceType.ImageFile16x14)
                {
                    AddPathInRoot(filesToDelete, infox.Vendor.Item.ToString());
                }
            }

            if (infox.Descriptions.Groups != null)
            {
                foreach (EtherCATInfoDescriptionsGroup group in infox.Descriptions.Groups)
                {
                    if (group.Item != null)
                    {
                        if (group.ItemElementName == ItemChoiceType1.ImageFile16x14)
                        {
                            AddPathInRoot(filesToDelete, group.Item.ToString());
                        }
                    }
                }
            }
            // The ESI file itself is always listed last, even when it has no references.
            filesToDelete.Add(fullPath);

            return filesToDelete;
        }

        #endregion Delete

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The null check makes a second Dispose call a no-op, because _files is set to null on
            // the first.
            if (_files != null)
            {
                foreach (IEtherCATSlaveInformation item in _files)
                {
                    // Only registry entries are removed here; the files remain in the folder.
                    EtherCATSlaveInformationRegistry.UnregisterSlaveInformation(item);
                }

                _files.Clear();
                _files = null;
            }
        }

        #endregion IDisposable Members

        #endregion Methods
    }
}

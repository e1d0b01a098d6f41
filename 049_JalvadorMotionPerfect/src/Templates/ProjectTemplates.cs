/*
 * Keeps project templates as folders and supplies them to the rest of the program: installed
 * templates are unpacked from .TPL archives, and user templates are saved from projects or
 * imported from template files. GetTemplates scans the installed or custom folder into cached
 * lists, guarded by per-type "updated" flags; save, delete and import clear the custom flag so the
 * next read rescans the disk. Import and update both go through the nested TemplateFile, which
 * unzips an archive into a temporary folder, reads a version file for updates and exposes each
 * subfolder that reads as a template. GenerateUpdate goes the other way: it copies templates and a
 * version XML into a temporary folder and zips it. Most public methods first call
 * CheckIfInitializedAndThrow, so the base manager must be initialized before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.PredefinedObjects;
using Jalvador.MotionPerfect.Updates;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect.Templates
{
    /// <summary>
    /// A derived <see cref="ProjectTemplateManagerImpl"/> singleton access class.
    /// </summary>
    public class ProjectTemplateManager : Singleton<ProjectTemplateManagerImpl>
    {
    }

    /// <summary>
    /// Encapsulates a singleton class for project template management.
    /// </summary>
    public sealed class ProjectTemplateManagerImpl : PredefinedObjectsManagerBase<ProjectTemplate>, IPredefinedObjectsManager<IPredefinedObject>, IPredefinedObjectsContainer<IPredefinedObject>
    {
        /// <summary>
        /// Passed to the base constructor together with the templates key.
        /// </summary>
        private const string s_TemplatesFolderName = "ProjectTemplates";
        /// <summary>
        /// Also used as the root element name of the version XML, both when it is written in
        /// GenerateUpdate and when it is read in TemplateFile.Unpack.
        /// </summary>
        private const string s_keyTemplates = "templates";

        /// <summary>
        /// Initializes an instance of a <see cref="ProjectTemplateManager"/> singleton class object.
        /// </summary>
        public ProjectTemplateManagerImpl()
            : base(s_TemplatesFolderName, s_keyTemplates)
        {
        }

        #region PredefinedObjectsManagerBase

        /// <summary>
        /// <see cref="PredefinedObjectsManagerBase{T}.UnpackInstalledObjects"/> implementation.
        /// </summary>
        /// <param name="sourceFolder">Source installation folder.</param>
        /// <param name="destinationFolder">Destination installation folder.</param>
        protected override void UnpackInstalledObjects(string sourceFolder, string destinationFolder)
        {
            // Each archive is unpacked into a folder named after the file without its extension;
            // for example, "Basic.TPL" goes to destinationFolder\Basic.
            foreach (string file in Directory.GetFiles(sourceFolder, String.Format("*{0}", ".TPL")))
            {
                // A failure is logged per archive and the loop goes on, so one unreadable archive
                // does not stop the rest from being unpacked.
                try
                {
                    string templateFolderName = Path.GetFileNameWithoutExtension(file);
                    string destinationTemplateFolder = Path.Combine(destinationFolder, templateFolderName);
                    UnzipToTarget(file, destinationTemplateFolder);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        #endregion // PredefinedObjectsManagerBase

        #region Public methods

        /// <summary>
        /// Gets all project templates (both installed and custom).
        /// </summary>
        /// <param name="forceUpdate">True to force a refresh, false to load on startup only.</param>
        public IEnumerable<ProjectTemplate> GetTemplates(bool forceUpdate)
        {
            // Both lists are merged, highest Order first and ties broken by DisplayName; a
            // template with Order 5 comes before one with Order 1. ToList returns a new list, so
            // this overload does not hand out the cached lists.
            return GetTemplates(PredefinedObject.PredefinedObjectType.INSTALLED, forceUpdate)
            .Concat(GetTemplates(PredefinedObject.PredefinedObjectType.USER, forceUpdate))
            .OrderByDescending(t => t.Order)
            .ThenBy(t => t.DisplayName)
            .ToList();
        }

        /// <summary>
        /// Gets regular (<see cref="PredefinedObject.PredefinedObjectType.INSTALLED"/>) or custom (<see cref="PredefinedObject.PredefinedObjectType.USER"/>) project templates.
        /// </summary>
        /// <param name="type">A template type.</param>
        /// <param name="forceUpdate">True to force a refresh, false to load on startup only.</param>
        public IEnumerable<ProjectTemplate> GetTemplates(PredefinedObject.PredefinedObjectType type, bool forceUpdate)
        {
            CheckIfInitializedAndThrow();
            EnsureDirectories();
            // This refers to the cached field itself, so the clear and refill below update the
            // cache in place.
            List<ProjectTemplate> list = (type == PredefinedObject.PredefinedObjectType.INSTALLED) ? _installedObjects : _customObjects;

            // Rescans when forced or when the flag for the requested type has been cleared;
            // otherwise the cached list is returned unchanged.
            if (forceUpdate || (!_customObjectsUpdated && (type == PredefinedObject.PredefinedObjectType.USER)) || (!_installedObjectsUpdated && (type == PredefinedObject.PredefinedObjectType.INSTALLED)))
            {
                list.Clear();
                DirectoryInfo directory = new DirectoryInfo((type == PredefinedObject.PredefinedObjectType.INSTALLED) ? s_InstalledObjectsAbsFolder : s_CustomObjectsAbsFolder);

                if (type == PredefinedObject.PredefinedObjectType.INSTALLED)
                {
                    // The built-in empty template is added before the folder scan; its final place
                    // depends on the version sort below.
                    list.Add(new EmptyProjectTemplate());
                }

                foreach (DirectoryInfo subDirectory in directory.EnumerateDirectories())
                {
                    ProjectTemplate template;
                    // Subfolders that do not read as a template are skipped without error; the
                    // second argument marks user templates.
                    if (ProjectTemplate.TryRead(subDirectory.FullName, type == PredefinedObject.PredefinedObjectType.USER, out template))
                    {
                        list.Add(template);
                    }
                }

                if (type == PredefinedObject.PredefinedObjectType.INSTALLED)
                {
                    _installedObjectsUpdated = true;
                }
                else
                {
                    _customObjectsUpdated = true;
                }

                // The comparison is negated to sort by descending version, so "2.0" comes before
                // "1.5". The bool overload of GetTemplates reorders by Order and name afterwards.
                list.Sort((x, y) => -VersionStringComparer.CompareVersions(x.VersionString, y.VersionString));
            }

            // Returns the cached list instance, not a copy.
            return list;
        }

        /// <summary>
        /// Exports a specified project as a template.
        /// </summary>
        /// <param name="projectManager">An <see cref="IProjectManager"/> object.</param>
        /// <param name="project">An <see cref="IProject"/> object.</param>
        /// <param name="components">A list of <see cref="ProjectComponent"/> items that define things to exclude from the template.</param>
        /// <param name="name">A template name.</param>
        /// <param name="icon">An icon XAML template.</param>
        /// <param name="description">A template description.</param>
        /// <param name="author">A template author.</param>
        /// <param name="version"> A template version.</param>
        /// <param name="helpFile">A template help file.</param>
        /// <param name="productIds"> A list of the Product ID's supported by this template.</param>
        /// <param name="minFwVersion">A minimum FW version.</param>
        /// <param name="tags">A list of tags.</param>
        /// <param name="order">A template order.</param>
        /// <param name="assignFileName">True to assign file name, false otherwise (for new project).</param>
        /// <param name="programFilter">A program filter.</param>
        public void SaveProjectAsTemplate(IProjectManager projectManager, IProject project, ProjectComponent components, string name, string icon, string description, string author, string version, string helpFile, IEnumerable<int> productIds, double? minFwVersion, IEnumerable<string> tags, int order, bool assignFileName, Func<IProject, IProjectItem, bool> programFilter)
        {
            CheckIfInitializedAndThrow();
            EnsureDirectories();
            // User templates are always written into the custom folder.
            string targetFolder = s_CustomObjectsAbsFolder;
            ProjectTemplate.SaveProjectAsTemplate(projectManager, project, components, name, icon, description, author, version, helpFile, productIds, minFwVersion, targetFolder, tags, order, assignFileName, programFilter);
            // Clearing the flag makes the next USER read rescan the folder and pick up the new
            // template.
            _customObjectsUpdated = false;
        }

        /// <summary>
        /// Deletes a specified custom template.
        /// </summary>
        /// <param name="template">A template to be deleted.</param>
        public void DeleteCustomTemplate(ProjectTemplate template)
        {
            CheckIfInitializedAndThrow();
            // The template is removed from the cache and the flag is cleared before the disk
            // check, so the next read rescans even if no folder is deleted below.
            _customObjects.Remove(template);
            _customObjectsUpdated = false;
            string fileName = template.Location;
            ProjectTemplate check;
            // The folder is deleted recursively only when its location still reads as a user
            // template; otherwise nothing on disk is touched.
            if (ProjectTemplate.TryRead(fileName, true, out check))
            {
                Directory.Delete(fileName, true);
            }
        }

        /// <summary>
        /// Updates properties of the specified template.
        /// </summary>
        /// <param name="template">An <see cref="ProjectTemplate"/> object.</param>
        /// <param name="templateName">A new template name.</param>
        /// <param name="templateDescription">A new template description.</param>
        public void UpdateProperties(ProjectTemplate template, string templateName, string templateDescription, string templateAuthor, string templateVersion, string templateIcon)
        {
            CheckIfInitializedAndThrow();

            // The comparison ignores case, so renaming "Demo" to "demo" does not take this branch.
            if (string.Compare(template.DisplayName, templateName, true) != 0)
            {
                // Another custom template that already has the new name is deleted, so two custom
                // templates do not end up sharing a name.
                ProjectTemplate existingTemplate = _customObjects.FirstOrDefault(t => string.Compare(t.DisplayName, templateName, true) == 0);
                if (existingTemplate != null)
                {
                    DeleteCustomTemplate(existingTemplate);
                }
            }

            // The new values are applied to the template object itself.
            template.UpdateProperties(templateName, templateDescription, templateAuthor, templateVersion, templateIcon);
        }

        /// <summary>
        /// Imports a template from a specified file.
        /// </summary>
        /// <param name="fileName">A name of the template file.</param>
        /// <param name="parent">A parent window.</param>
        /// <returns>A name of the template that was imported.</returns>
        public string ImportCustomTemplate(string fileName, Window parent)
        {
            CheckIfInitializedAndThrow();
            // Installed templates are read with a forced refresh and user templates from the
            // cache. The result is taken once, before any template in the file is imported, and
            // the dialog validator checks names against it.
            IEnumerable<IPredefinedObject> existingTemplates = (this as IPredefinedObjectsContainer<IPredefinedObject>).Objects;

            using (TemplateFile file = new TemplateFile(fileName))
            {
                try
                {
                    // Not an update: the archive is extracted into a temporary subfolder named
                    // after the file, and no version file is required.
                    file.Unpack(false);
                }
                catch (Exception ex)
                {
                    // Any unpack failure is rethrown as an ApplicationException that names the
                    // file and keeps the cause as the inner exception.
                    throw new ApplicationException(String.Format(StringTable.ErrFile_0_DoesNotContainValidTemplate, fileName), ex);
                }

                // An archive that extracts but contains no folder readable as a template is
                // rejected the same way.
                if (!file.Objects.Any())
                {
                    throw new ApplicationException(String.Format(StringTable.ErrFile_0_DoesNotContainValidTemplate, fileName));
                }

                // Holds the name of the last accepted template; it stays empty if every dialog is
                // cancelled.
                string templateName = String.Empty;
                foreach (ProjectTemplate template in file.Objects.OfType<ProjectTemplate>())
                {
                    // The validator returns an error message to reject a name or null to accept
                    // it. It checks, in order, the name rules, a clash with existing templates,
                    // and a clash with another template in the same file.
                    NameDialog dlg = new NameDialog(StringTable.StrEnterTemplateName, (object s, string n) =>
                    {
                        string msg = String.Empty;
                        if (!ProjectTemplate.CanBeTemplateName(n, out msg))
                        {
                            return msg;
                        }

                        if (existingTemplates.FirstOrDefault(t => String.Compare(t.DisplayName, n, true) == 0) != null)
                        {
                            return StringTable.StrATemplateWithSuchNameAlreadyExists;
                        }

                        // The template being named is excluded, so keeping its own name is not
                        // reported as a clash within the file.
                        if (file.Objects.FirstOrDefault(t => String.Compare(t.DisplayName, n, true) == 0 && t != template) != null)
                        {
                            return StringTable.StrATemplateWithSuchNameAlreadyExistsInSpecifiedTemplateFile;
                        }

                        return null;
                    });

                    // The dialog opens prefilled with the template's current name.
                    dlg.ItemName = template.DisplayName;
                    if (MainWindow.Instance.ShowChildDialog(parent, dlg) == true)
                    {
                        templateName = dlg.ItemName;
                        // Looks up the chosen name in a freshly rescanned user list; a match is
                        // deleted before the new template is copied in.
                        ProjectTemplate existing = GetTemplates(PredefinedObject.PredefinedObjectType.USER, true).FirstOrDefault(t => String.Compare(t.DisplayName, templateName, true) == 0);

                        if (existing != null)
                        {
                            DeleteCustomTemplate(existing);
                        }

                        // Only a name that differs ignoring case is written back through Save
                        // before copying.
                        if (String.Compare(templateName, template.DisplayName, true) != 0)
                        {
                            template.Save(templateName);
                        }

                        // Copies the template into the custom folder and clears the flag so the
                        // next read rescans it.
                        template.CopyTo(s_CustomObjectsAbsFolder);
                        _customObjectsUpdated = false;
                    }
                }

                // When a file holds several templates, only the last accepted name is returned.
                return templateName;
            }
        }

        /// <summary>
        /// Installs an update from the specified file.
        /// </summary>
        /// <param name="fileLocation">A name of the update file.</param>
        public void InstallUpdate(string fileLocation)
        {
            // An update unpack also requires a readable version file; see TemplateFile.Unpack.
            using (TemplateFile file = new TemplateFile(fileLocation))
            {
                try
                {
                    file.Unpack(true);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(String.Format(StringTable.ErrFile_0_DoesNotContainValidTemplate, fileLocation), ex);
                }

                // The base class installs the unpacked contents; the using block disposes the file
                // afterwards.
                InstallUpdate<IPredefinedObject>(file);
            }
        }

        #endregion // Public methods

        #region IPredefinedObjectsManager<IPredefinedObject> Members

        /// <summary>
        /// On success the unpacked file is returned undisposed, and the caller is responsible for
        /// disposing it; it is disposed here only when unpacking fails.
        /// </summary>
        IPredefinedObjectFile<IPredefinedObject> IPredefinedObjectsManager<IPredefinedObject>.ReadUpdateFile(string fileName)
        {
            TemplateFile file = new TemplateFile(fileName);
            try
            {
                file.Unpack(true);
            }
            catch (Exception ex)
            {
                file.Dispose();
                throw new ApplicationException(String.Format(StringTable.ErrFile_0_DoesNotContainValidTemplate, fileName), ex);
            }

            return file;
        }

        /// <summary>
        /// The same as ReadUpdateFile, but unpacks as a plain template archive without the
        /// version-file check.
        /// </summary>
        IPredefinedObjectFile<IPredefinedObject> IPredefinedObjectsManager<IPredefinedObject>.ReadObjectFile(string fileName)
        {
            TemplateFile file = new TemplateFile(fileName);
            try
            {
                file.Unpack(false);
            }
            catch (Exception ex)
            {
                file.Dispose();
                throw new ApplicationException(String.Format(StringTable.ErrFile_0_DoesNotContainValidTemplate, fileName), ex);
            }

            return file;
        }

        #endregion // IPredefinedObjectsManager<IPredefinedObject> Members

        #region IPredefinedObjectsContainer<IPredefinedObject> Members

        /// <summary>
        /// Installed templates are always rescanned, while user templates come from the cache once
        /// loaded; a new list holding both is returned.
        /// </summary>
        IEnumerable<IPredefinedObject> IPredefinedObjectsContainer<IPredefinedObject>.Objects
        {
            get
            {
                List<IPredefinedObject> templates = new List<IPredefinedObject>();
                templates.AddRange(GetTemplates(PredefinedObject.PredefinedObjectType.INSTALLED, true));
                templates.AddRange(GetTemplates(PredefinedObject.PredefinedObjectType.USER, false));
                return templates;
            }
        }

        #endregion // IPredefinedObjectsContainer<IPredefinedObject> Members

        #region IPredefinedObjectsManager<IPredefinedObject> Members

        void IPredefinedObjectsManager<IPredefinedObject>.GenerateUpdate(IEnumerable<IPredefinedObject> templates, Version version, string releaseNotes, string targetFile)
        {
            string tempFolder = EnsureTempFolder();
            // The temporary folder is registered with the cleanup list that this block disposes
            // once the archive is written.
            using (DirectoryCleanupList cleanupList = new DirectoryCleanupList(true))
            {
                Directory.CreateDirectory(tempFolder);
                cleanupList.Add(tempFolder);

                foreach (IPredefinedObject t in templates)
                {
                    // Each template copies itself into the temporary folder, so the templates sit
                    // beside the version file at the root of the archive.
                    t.CopyTo(tempFolder);
                }

                // The version XML has the templates key as its root element and the formatted
                // version as an attribute; release notes are written as a CDATA child only when
                // they are not empty.
                using (var stream = new FileStream(Path.Combine(tempFolder, s_VersionFileName), FileMode.Create, FileAccess.ReadWrite))
                using (var writer = new XmlTextWriter(stream, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;

                    writer.WriteStartDocument();
                    writer.WriteStartElement(s_keyTemplates);
                    writer.WriteAttributeString(s_keyVersion, UpdateVersionFormatter.FormatUpdateVersion(version));
                    if (!String.IsNullOrEmpty(releaseNotes))
                    {
                        writer.WriteStartElement(s_keyReleaseNotes);
                        writer.WriteCData(releaseNotes);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }

                using (Stream outputStream = new FileStream(targetFile, FileMode.Create))
                {
                    // FastZip zips the whole temporary folder recursively with no file or
                    // directory filters. Entries take their creation time in UTC, names are stored
                    // as Unicode and empty directories are kept.
                    FastZip z = new FastZip();
                    ZipEntryFactory factory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc);
                    factory.IsUnicodeText = true;
                    z.EntryFactory = factory;
                    z.CreateEmptyDirectories = true;
                    z.CreateZip(outputStream, tempFolder, true, null, null);
                }
            }
        }
        #endregion // IPredefinedObjectsManager<IPredefinedObject> Members

        /// <summary>
        /// Encapsulates an import template file.
        /// </summary>
        private class TemplateFile : PredefinedObjectFile<IPredefinedObject>
        {
            /// <summary>
            /// Set by Unpack and read by the UnpackFile override, so Unpack has to be the entry
            /// point that triggers extraction.
            /// </summary>
            private bool _isUpdate;
            /// <summary>
            /// Built on first access to Objects and reused after that.
            /// </summary>
            private List<IPredefinedObject> _templates;

            public TemplateFile(string fileName)
                : base(fileName)
            {
            }

            public void Unpack(bool isUpdate)
            {
                _isUpdate = isUpdate;
                UnpackFile();

                if (_isUpdate)
                {
                    Version version = null;
                    // An update archive must have Version.xml at the root of its temporary folder;
                    // a missing file or a version that cannot be read rejects the archive.
                    string versionFile = Path.Combine(_tempFolder, "Version.xml");
                    if (!File.Exists(versionFile) || !ReadVersion(versionFile, s_keyTemplates, out version))
                    {
                        throw new ApplicationException(StringTable.ErrSpecifiedFileIsNotAValidUpdateFile);
                    }

                    Version = version;
                    string releaseNotes = String.Empty;
                    // Release notes are optional; without them ReleaseNotes is left unset.
                    if (File.Exists(versionFile) && (ReadReleaseNotes(versionFile, s_keyTemplates, out releaseNotes)))
                    {
                        ReleaseNotes = releaseNotes;
                    }
                }
            }

            protected override void UnpackFile()
            {
                // An update archive is extracted straight into the temporary folder, so each
                // top-level folder in it is a template. A plain archive goes into a subfolder
                // named after the file; for example, "Demo.tpl" goes to _tempFolder\Demo, which is
                // then the single template.
                if (_isUpdate)
                {
                    UnzipToTarget(_fileName, _tempFolder);
                }
                else
                {
                    string folder = Path.Combine(_tempFolder, Path.GetFileNameWithoutExtension(_fileName));
                    UnzipToTarget(_fileName, folder);
                }
            }

            public override IEnumerable<IPredefinedObject> Objects
            {
                get
                {
                    // The folder is scanned only once; later reads return the same list even if
                    // the temporary folder changes.
                    if (_templates == null)
                    {
                        _templates = new List<IPredefinedObject>();
                        foreach (string directory in Directory.GetDirectories(_tempFolder))
                        {
                            ProjectTemplate template;
                            // Only directories are listed, so Version.xml and other files are
                            // ignored, and subfolders that do not read as a user template are
                            // skipped.
                            if (ProjectTemplate.TryRead(directory, true, out template))
                            {
                                _templates.Add(template);
                            }
                        }
                    }

                    return _templates;
                }
            }
        }
    }
}

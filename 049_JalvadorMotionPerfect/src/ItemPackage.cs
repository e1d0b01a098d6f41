/*
 * Represents a versioned package of project items kept on disk as a folder holding a Package.xml
 * description and a Package.zip archive of item content. CreatePackageFromProjectGroup saves the
 * chosen project items to a temporary folder, derives two checksums from them, writes the
 * description through SaveToXml and zips the content. Loading runs the other way: TryRead builds
 * one package per subfolder, and LoadFromXml fills in the id, checksums, entries and globals.
 * ExtractContentsToFolder unpacks the archive and recomputes the checksums to reject altered
 * content. ExportToFile and CopyTo move a package out, either in its stored layout or as a
 * project.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Drawing;
using System.ComponentModel;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.PredefinedObjects;
using Windows.Native;

using StringTable = Jalvador.MotionPerfect.LocalResources.StringTable;

namespace Jalvador.MotionPerfect
{
   /// <summary>
   /// A package lives in a folder laid out as root/id/version, as CreatePackageFromProjectGroup
   /// builds it; CopyTo and ExportToFile depend on that two-level layout through the parent folder
   /// name.
   /// </summary>
   [DebuggerDisplay("Name={DisplayName}, Ver={Version}, Id={Id}")]
   public class ItemPackage : PredefinedObject, IPackage
   {
      /// <summary>
      /// Extension appended by ExportFileName, so "Axis" at version "1.2" gives "Axis 1.2.pkg".
      /// </summary>
      public const string PACKAGE_EXT = ".pkg";
      private const string s_Package = "Package";

      /// <summary>
      /// Description file read by the private constructor and written by
      /// CreatePackageFromProjectGroup, both directly inside the package folder.
      /// </summary>
      private const string s_InfoFileName = "Package.xml";
      private const string s_PackageFileName = "Package.zip";           // Archive containing package contents

      protected override ComponentResourceKey DefaultIconKey { get { return s_PackageIconKey; } }

      /// <summary>
      /// Element names shared by LoadFromXml and SaveToXml; on load they are matched without regard
      /// to case.
      /// </summary>
      private const string s_keyPackage = "Package";
      private const string s_keyEntries = "entries";
      private const string s_keyGlobals = "globals";
      public const string s_keyCRC = "crc";
      public const string s_keyCRC2 = "crc2";
      public const string s_keyID = "id";
      public const string s_keyEncryptingAuthority = "EncryptingAuthority";
      public const string s_keyEntry = "entry";

      public string Id { get; private set; }
      public IEnumerable<IItemPackageEntry> Entries { get { return _entries; } }
      /// <summary>
      /// Filled only by LoadFromXml, from "entry" elements, or by CreatePackageFromProjectGroup,
      /// from reference entries; Entries exposes this list without copying it.
      /// </summary>
      private List<IItemPackageEntry> _entries = new List<IItemPackageEntry>();

      /// <summary>
      /// True for an installed package that the package list marks as deprecated.
      /// </summary>
      public bool IsDeprecated { get; set; }
      /// <summary>
      /// Set from the "globals" element on load or from the caller on creation; SaveToXml writes
      /// the element only when this is not null.
      /// </summary>
      private global_t _globals;
      public global_t Globals { get { return _globals; } }

      /// <summary>
      /// Unpacks the archive into targetDir, overwriting existing files, then checks the unpacked
      /// items against the stored checksums and throws on any mismatch. A package whose CRC is 0 is
      /// refused before anything is extracted.
      /// </summary>
      public void ExtractContentsToFolder(string targetDir)
      {
         if (CRC == 0)
            throw new ApplicationException(StringTable.StrPackageDoesNotHaveAValidCRC);

         if (!Directory.Exists(targetDir))
            Directory.CreateDirectory(targetDir);

         using (FileStream fs = File.OpenRead(Path.Combine(_path, s_PackageFileName)))
         {
            FastZip z = new FastZip();
            // The trailing true restores entry timestamps, and the false leaves the stream open
            // for the surrounding using block to close.
            z.ExtractZip(fs, targetDir, FastZip.Overwrite.Always, null, null, null, true, false);
         }

         // Check CRCs
         bool crc2Check = CRC2.HasValue;
         // With CRC2 present, each entry's hash is taken from a freshly initialized CRC16 and
         // XORed into these two bytes, so the result does not depend on entry order. For example,
         // hashes 12 34 and 56 78 accumulate to 44 4C, which reads as 0x4C44 on a little-endian
         // machine.
         byte[] crcAccum = new byte[2] { 0, 0 };
         CRC16 crc2 = new CRC16();
         crc2.Initialize();

         // An entry without a descriptor cannot be hashed, so the whole check fails rather than
         // skipping it.
         foreach (IItemPackageEntry item in Entries)
         {
            if (item.Descriptor == null)
               throw new ApplicationException(StringTable.StrUnsupportedProjectItemTypeFoundInPackage);
            if (crc2Check)
            {
               crc2.Initialize();
               byte[] h = crc2.ComputeHash(item.Descriptor.GetSerializedItemCRC(item.ItemName, null, targetDir));
               crcAccum[0] ^= h[0];
               crcAccum[1] ^= h[1];
            }
            else
            {
               // Without CRC2, the older scheme is used: every entry is fed to the same CRC16
               // without re-initializing between them, matching the fullCrc2 sequence in
               // CreatePackageFromProjectGroup.
               crc2.ComputeHash(item.Descriptor.GetSerializedItemCRC(item.ItemName, null, targetDir));
            }
         }

         if (crc2Check)
         {
            if (BitConverter.ToUInt16(crcAccum, 0) != CRC2.Value)
               throw new ApplicationException(StringTable.StrPackageCRCMismatch_PackageProbablyHasBeenModifiedOutsideMotionPerfect_);
         }
         else
         {
            // The final call with an empty string gives the value that is compared against CRC.
            ushort crc = BitConverter.ToUInt16(crc2.ComputeHash(""), 0);
            if (crc != CRC)
               throw new ApplicationException(StringTable.StrPackageCRCMismatch_PackageProbablyHasBeenModifiedOutsideMotionPerfect_);
         }
      }

      public string EncryptingAuthority { get; private set; }

      /// <summary>
      /// Legacy checksum; LoadFromXml requires it and parses it as an int, while creation stores a
      /// 16-bit value here.
      /// </summary>
      public int CRC
      {
         get { return _crc; }
         private set { _crc = value; }
      }
      private int _crc;

      /// <summary>
      /// Order-independent XOR checksum. It is null when the description has no parsable "crc2"
      /// element, which switches ExtractContentsToFolder to the legacy CRC check.
      /// </summary>
      public int? CRC2
      {
         get { return _crc2; }
         private set { _crc2 = value; }
      }
      private int? _crc2 = 0;

      public string ExportFileName { get { return string.Format("{0} {1}{2}", DisplayName, VersionString, PACKAGE_EXT); } }
      public string DisplayNameAndVersion { get { return string.Format("{0} {1}", DisplayName, VersionString); } }

      /// <summary>
      /// Used by CreatePackageFromProjectGroup, which adds the entries and globals after
      /// construction. CRC2 always ends up with a value on this path.
      /// </summary>
      public ItemPackage(string path, string id, string encryptingAuthority, string displayName, string description, string icon,
         string author, string version, string helpFile, IEnumerable<int> productIds, double? minFwVersion,
         IEnumerable<string> tags, int crc, int crc2, bool isUserObject, int order)
         : base(path, displayName, description, icon, author, version, helpFile, productIds,
         minFwVersion, tags, null, isUserObject, order)
      {
         Id = id;
         EncryptingAuthority = encryptingAuthority;
         CRC = crc;
         CRC2 = crc2;
      }

      /// <summary>
      /// Loads a package from its folder's Package.xml and throws unless the id, display name and
      /// version string are all non-empty.
      /// </summary>
      private ItemPackage(string path, bool isUserObject)
         : base(path, isUserObject)
      {
         string fileName = Path.Combine(path, s_InfoFileName);
         LoadFromXmlFile(fileName, s_Package);

         if (string.IsNullOrEmpty(Id) || string.IsNullOrEmpty(DisplayName) || string.IsNullOrEmpty(VersionString))
            throw new ApplicationException(StringTable.StrSpecifiedLocationDoesNotContainAValidPackage);
      }

      /// <summary>
      /// Locate all packages
      /// </summary>
      /// <param name="folderPath">Base folder for packages to search</param>
      /// <param name="name">Name of the package - not used now</param>
      public static bool TryRead(string folderPath, string name, bool isUserObject, out IEnumerable<ItemPackage> packages)
      {
         // Stays null until one subfolder loads, so an empty folder, or one where every subfolder
         // fails, returns false with packages set to null.
         List<ItemPackage> resultPackages = null;
         DirectoryInfo allPackagesDI = new DirectoryInfo(folderPath);
         // Each immediate subfolder is treated as one package. A missing folderPath makes
         // EnumerateDirectories throw, and that exception is not caught here.
         foreach (DirectoryInfo allPackagesVerDI in allPackagesDI.EnumerateDirectories())
         {
            try
            {
               ItemPackage package = new ItemPackage(allPackagesVerDI.FullName, isUserObject);
               if (resultPackages == null)
                  resultPackages = new List<ItemPackage>();
               resultPackages.Add(package);
            }
            catch (Exception ex)
            {
               // A subfolder that fails to load is logged and skipped, so one bad package does not
               // stop the others from loading.
               Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
         }

         packages = resultPackages;
         return packages != null;
      }

      public override string CopyTo(string destination)
      {
         DirectoryInfo srcDI = new DirectoryInfo(_path);
         // The package folder's parent is named after the package id, so the copy lands in
         // destination/id before the base copy runs into it.
         string packageNameWithVersion = srcDI.Parent.Name;
         string pathWithVersion = Path.Combine(destination, packageNameWithVersion);
         if (!Directory.Exists(pathWithVersion))
            Directory.CreateDirectory(pathWithVersion);

         return base.CopyTo(pathWithVersion);
      }

      /// <summary>
      /// Builds a zip at fileName from a temporary folder that the cleanup list removes when the
      /// using block ends. With rawContentsOnly, the archive holds an editable project; without it,
      /// it holds the package folder in its stored layout.
      /// </summary>
      public override void ExportToFile(string fileName, bool rawContentsOnly)
      {
         using (DirectoryCleanupList cleanup = new DirectoryCleanupList(true))
         {
            string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            cleanup.Add(tempFolder);

            // The random name should not exist yet; anything found there is removed so that later
            // creation starts from an empty folder.
            if (Directory.Exists(tempFolder))
               Directory.Delete(tempFolder, true);
            if (File.Exists(tempFolder))
               File.Delete(tempFolder);

            if (rawContentsOnly)
            {
               // Extract package to a temp folder and write in project format

               if (File.Exists(fileName))
                  File.Delete(fileName);
               if (Directory.Exists(fileName))
                  Directory.Delete(fileName, true);
               Directory.CreateDirectory(tempFolder);
               // Content and project file go under tempFolder/DisplayName, so the zip has one
               // top-level folder named after the package.
               string pkgFolder = Path.Combine(tempFolder, DisplayName);

               // Extract package onto temp folder
               {
                  FastZip z = new FastZip();
                  z.ExtractZip(Path.Combine(_path, s_PackageFileName), pkgFolder, string.Empty);
               }

               // set up project file

               using (Project project = new Project())
               {
                  string projectFile = Path.Combine(pkgFolder, DisplayName + ".mpv3prj");
                  // The project file is written before any items are added and written again after
                  // they are added; the last argument differs between the two calls.
                  project.SaveContentToFile(projectFile, ProjectComponent.ProjectFile, FolderCleanupMode.Minimal, true);

                  foreach (IItemPackageEntry item in Entries)
                  {
                     IProjectItem projItem = item.Descriptor.CreateProjectItem(project, item.DisplayName, item.Storage);
                     project.AddItem(projItem, null);

                     // Encryption and autorun settings are copied from the entry only for items
                     // that report themselves as encrypted.
                     if (projItem.IsItemEncrypted)
                     {
                        projItem.EncryptionCRC = item.EncryptionCRC;
                        projItem.EncryptionGroup = item.EncryptionGroup;
                        if (projItem is IRunnableItem rprojItem)
                        {
                           rprojItem.IsAutorun = item.IsAutorun;
                           rprojItem.AutorunProcess = item.AutorunProcess;
                        }
                     }
                  }

                  project.SaveContentToFile(projectFile, ProjectComponent.ProjectFile, FolderCleanupMode.Minimal, false);
               }

               // Now save the package into a zip
            }
            else
            {
               // Just copy package to the temp folder - keep package format
               // Doing that because I need to maintain the versions during copy
               DirectoryInfo di = new DirectoryInfo(_path);
               // Recreates the id and version folder pair under the temp folder so the zip keeps
               // the root/id/version layout that TryRead and CopyTo expect.
               string newFolderWithMajorVers = Path.Combine(tempFolder, di.Parent.Name);
               string newFolderWithFullVers = Path.Combine(newFolderWithMajorVers, di.Name);
               Directory.CreateDirectory(tempFolder);
               Directory.CreateDirectory(newFolderWithMajorVers);
               Directory.CreateDirectory(newFolderWithFullVers);
               DirectoryCopy.CopyDirectory(_path, newFolderWithFullVers);
            }

            using (Stream fsOut = new FileStream(fileName, FileMode.Create))
            {
               FastZip    fz = new FastZip();

               // Entries are stamped with the files' UTC creation time and flagged as having
               // Unicode names.
               ZipEntryFactory entryFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc);
               entryFactory.IsUnicodeText = true;
               fz.EntryFactory = entryFactory;

               fz.CreateEmptyDirectories = true;
               // Zips the whole temp folder recursively, including empty directories.
               fz.CreateZip(fsOut, tempFolder, true, null, null);
            }
         }
      }


      /// <summary>
      /// Clears the id and entries before the base load, so a failed load leaves no stale entries
      /// behind. Scalar elements take the last occurrence, entries from several "entries" elements
      /// accumulate, and unknown elements are ignored.
      /// </summary>
      protected override void LoadFromXml(XmlElement root)
      {
         Id = null;
         _entries.Clear();
         base.LoadFromXml(root);

         string _id = string.Empty;
         string _encryptingAuthority = string.Empty;
         string _crc = string.Empty;
         string _crc2 = string.Empty;
         List<IItemPackageEntry> entries = new List<IItemPackageEntry>();

         foreach (XmlElement xmlElement in root.ChildNodes.OfType<XmlElement>())
         {
            if (string.Equals(xmlElement.Name, s_keyCRC, StringComparison.OrdinalIgnoreCase))
               _crc = xmlElement.InnerText;
            else if (string.Equals(xmlElement.Name, s_keyCRC2, StringComparison.OrdinalIgnoreCase))
               _crc2 = xmlElement.InnerText;
            else if (string.Equals(xmlElement.Name, s_keyID, StringComparison.OrdinalIgnoreCase))
               _id = xmlElement.InnerText;
            else if (string.Equals(xmlElement.Name, s_keyEncryptingAuthority, StringComparison.OrdinalIgnoreCase))
               _encryptingAuthority = xmlElement.InnerText;
            else if (string.Equals(xmlElement.Name, s_keyEntries, StringComparison.OrdinalIgnoreCase))
            {
               foreach (var itemPackage in xmlElement.ChildNodes.OfType<XmlElement>())
               {
                  // Only "entry" children, matched without regard to case, become entries; any
                  // other children are skipped.
                  if (string.Compare(itemPackage.Name, s_keyEntry, true) == 0)
                  {
                     ItemPackageEntry_XML itemPackageEntryXml = new ItemPackageEntry_XML();
                     itemPackageEntryXml.LoadFromXml(itemPackage);
                     entries.Add(itemPackageEntryXml);
                  }
               }
            }
            else if (string.Equals(xmlElement.Name, s_keyGlobals, StringComparison.OrdinalIgnoreCase))
            {
               // Looks for the child whose name matches global_t's XmlRoot element name, or
               // "global" when the type has no such attribute.
               string rootName = Attribute.GetCustomAttribute(typeof(global_t), typeof(XmlRootAttribute)) is XmlRootAttribute rootAttr ? rootAttr.ElementName : "global";
               ParameterRepository.DeserializeFromXMLNode<global_t>(xmlElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.Name == rootName), out _globals);
            }
         }

         if (string.IsNullOrEmpty(_id))
            throw new ApplicationException(StringTable.StrPackageFileDoesNotContainAValidPackageID);

         // Parses directly into the _crc field; a missing or non-numeric crc throws before Id is
         // assigned.
         if (string.IsNullOrEmpty(_crc) || !int.TryParse(_crc, out this._crc))
            throw new ApplicationException(StringTable.StrPackageDoesNotHaveAValidCRC);
         // A missing or unparsable crc2 is stored as null rather than rejected.
         if (!string.IsNullOrEmpty(_crc2) && int.TryParse(_crc2, out int crc2))
            CRC2 = crc2;
         else
            CRC2 = null;
         // Id and EncryptingAuthority are assigned only after every check has passed.
         Id = _id;
         EncryptingAuthority = _encryptingAuthority;

         this._entries.AddRange(entries);
      }

      /// <summary>
      /// Writes the elements that LoadFromXml reads back. Omitting crc2 when it has no value, and
      /// omitting entries when there are none, keeps the round trip consistent.
      /// </summary>
      protected override void SaveToXml(XmlWriter sw)
      {
         base.SaveToXml(sw);

         sw.WriteElementString(s_keyID, Id);
         sw.WriteElementString(s_keyEncryptingAuthority, EncryptingAuthority);
         sw.WriteElementString(s_keyCRC, CRC.ToString());
         if (CRC2.HasValue)
            sw.WriteElementString(s_keyCRC2, CRC2.Value.ToString());

         if (_entries.Count > 0)
         {
            sw.WriteStartElement(s_keyEntries);

            foreach (var entry in Entries)
            {
               // Each entry writes its own content inside an "entry" wrapper, which is the element
               // name LoadFromXml looks for.
               sw.WriteStartElement(s_keyEntry);
               entry.SaveToXml(sw);
               sw.WriteEndElement();
            }

            sw.WriteEndElement();
         }
         if (_globals != null)
         {
            sw.WriteStartElement(s_keyGlobals);
            ParameterRepository.SerializeToXMLWriter(sw, _globals, false);
            sw.WriteEndElement();
         }
      }

      /// <summary>
      /// Returns null when the name is valid, and otherwise the message for the first rule it
      /// breaks: empty, non-conforming, or a duplicate display name ignoring case. skipPackage is
      /// left out of the duplicate check so a package can keep its own name.
      /// </summary>
      public static string CheckIfNameIsValid(string name, IEnumerable<ItemPackage> packages, ItemPackage skipPackage)
      {
         if (string.IsNullOrEmpty(name))
            return Localizable.ErrEmptyName;
         if (!ProjectItemNameChecker.IsNameOK(name, true))
            return Localizable.StrNameDoesNotConform;
         if (packages != null && packages.Any(pkg => (skipPackage == null || skipPackage != pkg) && string.Equals(pkg.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
            return StringTable.StrPackageWithSuchNameAlreadyExists;
         return null;
      }

      /// <summary>
      /// Create package
      /// </summary>
      public static ItemPackage CreatePackageFromProjectGroup(IProject project, string sourceId, bool sourceIsGroup,
         string encryptingAuthority, string name, string icon, string description, string author, string version, string helpFile,
         IEnumerable<int> productIds, double? minFwVersion, string destinationRoot,
         IEnumerable<string> tags, int order, Func<IProjectItem, bool> filter, global_t globals)
      {
         // Any existing file or folder at destinationRoot/sourceId/version is removed, so creating
         // a package replaces an earlier one of the same id and version.
         string packageFolder = Path.Combine(Path.Combine(destinationRoot, sourceId), version);
         if (File.Exists(packageFolder))
            File.Delete(packageFolder);
         if (Directory.Exists(packageFolder))
            Directory.Delete(packageFolder, true);
         Directory.CreateDirectory(packageFolder);

         // copy icon
         if (!string.IsNullOrEmpty(icon) && Path.IsPathRooted(icon) && File.Exists(icon))
         {
            string fileName = Path.GetFileName(icon);
            string newFileName = Path.Combine(packageFolder, fileName);
            // Skips the copy when the icon already sits at the target path; the comparison ignores
            // case.
            if (string.Compare(icon, newFileName, true) != 0)
            {
               long imgDPI = 0;
               int imgWidth = 0;
               int imgHeigth = 0;
               ImageTools.GetImageInfo(icon, out imgWidth, out imgHeigth);
               // Icons that are not exactly 32 by 32 are scaled to that size; icons that already
               // are get copied unchanged.
               if (imgWidth != 32 || imgHeigth != 32)
               {
                  using (Bitmap image = ImageTools.LoadImage(icon, out imgDPI))
                  using (Bitmap scaledImg = ImageTools.ScaleImage(image, 32, 32))
                  {
                     scaledImg.Save(newFileName);
                  }
               }
               else
               {
                  File.Copy(icon, newFileName, true);
               }
            }
            // Only the bare file name is stored, since the file now lives inside the package
            // folder; a missing or relative icon path leaves the icon empty.
            icon = fileName;
         }
         else
         {
            icon = string.Empty;
         }

         // copy help
         if (!string.IsNullOrEmpty(helpFile) && Path.IsPathRooted(helpFile) && File.Exists(helpFile))
         {
            string fileName = Path.GetFileName(helpFile);
            string newFileName = Path.Combine(packageFolder, fileName);
            if (string.Compare(helpFile, newFileName, true) != 0)
            {
               File.Copy(helpFile, newFileName, true);
            }
            // Same rule as the icon: a rooted, existing help file is copied in and referenced by
            // name only, and anything else becomes empty.
            helpFile = fileName;
         }
         else
         {
            helpFile = string.Empty;
         }


         string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
         Directory.CreateDirectory(tempFolder);

         byte[] CRC2_Accum = new byte[2] { 0x00, 0x00 };

         // crc2 is re-initialized for each item to give a per-item hash for the XOR accumulator.
         // fullCrc2 runs across all items for the legacy CRC, mirroring the check in
         // ExtractContentsToFolder.
         CRC16 crc2 = new CRC16();
         CRC16 fullCrc2 = new CRC16();
         fullCrc2.Initialize();

         List<IProjectItem> itemsToProcess = new List<IProjectItem>();

         foreach (var projItem in project.Items)
         {
            // && binds tighter than ||, so an item matches either by its group id when
            // sourceIsGroup is set, or by its own id otherwise.
            if (sourceIsGroup && projItem.Group != null && projItem.Group.Id == sourceId || !sourceIsGroup && projItem.Id == sourceId)
            {
               if (filter == null || filter(projItem))
               {
                  // Items are hashed from their saved copies in tempFolder, which is the same
                  // content the zip receives.
                  projItem.SaveContentTo(tempFolder, true);
                  itemsToProcess.Add(projItem);

                  fullCrc2.ComputeHash(projItem.Descriptor.GetSerializedItemCRC(projItem.ItemName, null, tempFolder));
                  crc2.Initialize();
                  byte[] h2=crc2.ComputeHash(projItem.Descriptor.GetSerializedItemCRC(projItem.ItemName, null, tempFolder));
                  CRC2_Accum[0] ^= h2[0];
                  CRC2_Accum[1] ^= h2[1];
               }
            }
         }

         byte[] h = fullCrc2.ComputeHash("");
         // The legacy CRC falls back to 0 if no hash is returned, and ExtractContentsToFolder
         // refuses packages with a CRC of 0.
         ushort crc = h!=null?BitConverter.ToUInt16(h,0):(ushort)0;
         ushort crc2_Accum = BitConverter.ToUInt16(CRC2_Accum, 0);

         ItemPackage folder = new ItemPackage(packageFolder,
            sourceId, encryptingAuthority,
            name, description, icon, author, version, helpFile,
            productIds, minFwVersion, tags, crc, crc2_Accum, true, order);
         foreach (var projItem in itemsToProcess)
            folder._entries.Add(new ItemPackageEntry_Reference(projItem));
         folder._globals = globals;

         // save folder description
         string initFile = Path.Combine(packageFolder, s_InfoFileName);
         // The description is written with the checksums, entries and globals before the archive
         // is built.
         folder.SaveToXmlFile(initFile, s_Package);

         string packageZipFile = Path.Combine(packageFolder, s_PackageFileName);
         // Zipping runs through CancelableOperation; the temp folder is deleted afterwards, once
         // this call returns.
         CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {

               if (File.Exists(packageZipFile))
               {
                  try
                  {
                     File.Delete(packageZipFile);
                  }
                  catch (Exception) { }           // Do nothing - this zip file don't have to exist
               }
               using (Stream fs = new FileStream(packageZipFile, FileMode.Create))
               {
                  FastZip    fz = new FastZip();

                  ZipEntryFactory entryFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc);
                  entryFactory.IsUnicodeText = true;
                  fz.EntryFactory = entryFactory;

                  fz.CreateEmptyDirectories = true;
                  fz.CreateZip(fs, tempFolder, true, null, null);
               }
            }, new SimpleCommunicationsContext(), 100);

         Directory.Delete(tempFolder, true);

         return folder;
      }

      /// <summary>
      /// True when any entry's type is encrypted; a package with no entries returns false.
      /// </summary>
      public bool RequiresProjectKey
      {
         get
         {
            foreach (var entry in Entries)
            {
               if (entry.Type.IsEncrypted())
                  return true;
            }

            return false;
         }
      }

      /// <summary>
      /// Returned by DefaultIconKey, so packages fall back to this icon.
      /// </summary>
      public static readonly ComponentResourceKey s_PackageIconKey =IconSet.Package_32;
   }
}

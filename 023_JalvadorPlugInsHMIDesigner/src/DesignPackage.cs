using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The file of a design or library as the HMI client takes it from the controller: a zip
    /// holding "&lt;name&gt;.tgm" (the manifest: device, pages, images, component defaults,
    /// libraries) beside the page (.TGD) and image files it lists. DesignItem writes and reads its
    /// content through it.
    /// </summary>
    public static class DesignPackage
    {
        public const string TgmExtension = ".tgm";

        /// <summary>
        /// The format a design is written in when no client tells a newer one: the HMI client's
        /// engine version 1.37.1.2428 (this build's own value; the client takes a manifest whose
        /// VerMajor is its own).
        /// </summary>
        public static readonly Version DefaultCompatibility = new Version(1, 37, 1, 2428);

        // the manifest's names, as the client's TGM reader takes them
        public const string KeyTgm = "TGM";
        public const string KeyVerMajor = "VerMajor";
        public const string KeyVerMinor = "VerMinor";
        public const string KeyDevice = "Device";
        public const string KeyPlatform = "Platform";
        public const string KeyScreenResolution = "ScreenResolution";
        public const string KeyStartupPage = "StartupPage";
        public const string KeyLegacyTextBoxMode = "LegacyTextBoxMode";
        public const string KeyPages = "Pages";
        public const string KeyImages = "Images";
        public const string KeyTGT = "TGT";
        public const string KeyAssemblies = "Assemblies";
        public const string KeyAssembly = "Assembly";
        public const string KeyComponents = "Components";
        public const string KeyComponent = "Component";
        public const string KeyExterns = "Externs";
        public const string KeyLibrary = "Library";
        public const string KeyName = "Name";
        public const string KeyPage = "Page";
        public const string KeyFile = "File";
        // the designer's own: the client version the design is made for (the client skips it)
        public const string KeyCompatibility = "Compatibility";

        /// <summary>
        /// Name of the manifest entry in a design's file ("MAIN.HMI" holds "MAIN.tgm").
        /// </summary>
        public static string TgmEntryName(string packageFile)
        {
            return Path.GetFileNameWithoutExtension(packageFile) + TgmExtension;
        }

        /// <summary>
        /// Writes the package: the manifest (its root element and version written here, the rest
        /// by writeBody) and the files, taken from folder.
        /// </summary>
        public static void Write(string packageFile, Version compatibility, Action<IXmlWriter> writeBody, string folder, IEnumerable<string> files)
        {
            string tmp = packageFile + ".tmp";
            using (var zip = new ZipOutputStream(File.Create(tmp)))
            {
                zip.SetLevel(6);
                var entry = new ZipEntry(TgmEntryName(packageFile)) { DateTime = DateTime.Now };
                zip.PutNextEntry(entry);
                var tgm = new MemoryStream();
                var writer = new TGDXmlWriter(tgm);
                writer.WriteStartDocument();
                writer.WriteStartElement(KeyTgm);
                writer.WriteAttributeString(KeyVerMajor, (compatibility ?? new Version(1, 0)).Major.ToString());
                writer.WriteAttributeString(KeyVerMinor, Math.Max(0, (compatibility ?? new Version(1, 0)).Minor).ToString());
                writeBody?.Invoke(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                tgm.Position = 0;
                tgm.CopyTo(zip);
                zip.CloseEntry();

                foreach (var file in files.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    string path = Path.Combine(folder, file);
                    if (!File.Exists(path))
                        continue;
                    zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)) { DateTime = File.GetLastWriteTime(path) });
                    using (var source = File.OpenRead(path))
                        source.CopyTo(zip);
                    zip.CloseEntry();
                }
                zip.Finish();
            }
            if (File.Exists(packageFile))
                File.Delete(packageFile);
            File.Move(tmp, packageFile);
        }

        /// <summary>
        /// Writes the manifest's Device element with what the client reads in it: the screen, the
        /// start page, the pages and images (written by writePages / writeImages), the component
        /// defaults of the design's private TGT and, for a design, the libraries it uses (null for
        /// a library).
        /// </summary>
        public static void WriteDevice(IXmlWriter w, Jalvador.HMIComponents.HMIDesign device, string startupPage, Version compatibility,
            Action<IXmlWriter> writePages, Action<IXmlWriter> writeImages, PrivateTGT tgt, IEnumerable<string> libraries)
        {
            w.WriteStartElement(KeyDevice);
            w.WriteAttributeString(KeyPlatform, ((int)ComponentPlatform.WindowsDesktop).ToString());
            w.WriteAttributeString(KeyScreenResolution, string.Format("{0}x{1}", device.ScreenSize.Width, device.ScreenSize.Height));
            if (!string.IsNullOrEmpty(startupPage))
                w.WriteAttributeString(KeyStartupPage, startupPage);
            if (device.LegacyTextBoxMode)
                w.WriteAttributeString(KeyLegacyTextBoxMode, "True");
            if (compatibility != null)
                w.WriteAttributeString(KeyCompatibility, compatibility.ToString());

            w.WriteStartElement(KeyPages);
            writePages?.Invoke(w);
            w.WriteEndElement();

            if (tgt != null)
            {
                w.WriteStartElement(KeyTGT);
                w.WriteStartElement(KeyAssemblies);
                w.WriteStartElement(KeyAssembly);
                w.WriteStartElement(KeyComponents);
                foreach (Component component in tgt.Components)
                {
                    w.WriteStartElement(KeyComponent);
                    component.SaveInTGM(w);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }

            w.WriteStartElement(KeyImages);
            writeImages?.Invoke(w);
            w.WriteEndElement();

            if (libraries != null)
            {
                w.WriteStartElement(KeyExterns);
                foreach (var library in libraries)
                {
                    w.WriteStartElement(KeyLibrary);
                    w.WriteAttributeString(KeyName, library);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }

        /// <summary>
        /// Reads back the component defaults that WriteDevice wrote of a design's private TGT: each
        /// component is taken again from the client library (tgt.AddComponent) and given the
        /// defaults the design had for it.
        /// </summary>
        public static void ReadComponents(XmlElement device, PrivateTGT tgt)
        {
            var components = device?[KeyTGT]?[KeyAssemblies]?[KeyAssembly]?[KeyComponents];
            if (components == null)
                return;
            foreach (XmlElement element in components.ChildNodes.OfType<XmlElement>().Where(e => e.Name == KeyComponent))
            {
                var component = tgt.AddComponent(element[Component.s_KeyType]?.InnerText);
                if (component == null)
                    continue;
                var defaults = new List<Property>();
                var properties = element[Component.s_KeyProperties];
                if (properties != null)
                {
                    foreach (XmlElement p in properties.ChildNodes.OfType<XmlElement>().Where(e => e.Name == Component.s_KeyProperty))
                    {
                        var property = new Property();
                        using (var reader = new XmlNodeReader(p))
                        {
                            reader.MoveToContent();
                            if (property.Load(reader, TGT.LoadMode.All))
                                defaults.Add(property);
                        }
                    }
                }
                component.SetDefaults(defaults);
            }
        }

        /// <summary>
        /// The page files a manifest lists, in order (the client loads them so).
        /// </summary>
        public static List<string> PageFiles(XmlDocument tgm)
        {
            var files = new List<string>();
            if (tgm?.DocumentElement == null)
                return files;
            var holder = tgm.DocumentElement[KeyDevice] ?? tgm.DocumentElement;
            var pages = holder[KeyPages];
            if (pages != null)
            {
                foreach (XmlElement page in pages.ChildNodes.OfType<XmlElement>().Where(e => e.Name == KeyPage))
                    files.Add(page.GetAttribute(KeyFile));
            }
            return files;
        }

        /// <summary>
        /// The manifest of a package, or null when the file holds none.
        /// </summary>
        public static XmlDocument ReadTgm(string packageFile)
        {
            using (var zip = new ZipFile(packageFile))
            {
                ZipEntry entry = FindTgm(zip, packageFile);
                if (entry == null)
                    return null;
                var doc = new XmlDocument();
                using (var stream = zip.GetInputStream(entry))
                    doc.Load(stream);
                return doc;
            }
        }

        /// <summary>
        /// Unpacks the files of a package (not its manifest) into folder; returns their names.
        /// </summary>
        public static List<string> Extract(string packageFile, string folder)
        {
            var names = new List<string>();
            using (var zip = new ZipFile(packageFile))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (!entry.IsFile || entry.Name.EndsWith(TgmExtension, StringComparison.OrdinalIgnoreCase))
                        continue;
                    string name = Path.GetFileName(entry.Name);
                    using (var input = zip.GetInputStream(entry))
                    using (var output = File.Create(Path.Combine(folder, name)))
                        input.CopyTo(output);
                    names.Add(name);
                }
            }
            return names;
        }

        /// <summary>
        /// Gives the manifest the name the package's file has (after the file was renamed or
        /// copied under another name). A package without manifest is left alone.
        /// </summary>
        public static void FixTgmName(string packageFile)
        {
            if (!File.Exists(packageFile))
                return;
            string wanted = TgmEntryName(packageFile);
            using (var zip = new ZipFile(packageFile))
            {
                ZipEntry entry = FindTgm(zip, packageFile);
                if (entry == null || string.Equals(entry.Name, wanted, StringComparison.Ordinal))
                    return;
                var content = new MemoryStream();
                using (var stream = zip.GetInputStream(entry))
                    stream.CopyTo(content);
                content.Position = 0;
                zip.BeginUpdate();
                zip.Delete(entry);
                zip.Add(new StreamSource(content), wanted);
                zip.CommitUpdate();
            }
        }

        private static ZipEntry FindTgm(ZipFile zip, string packageFile)
        {
            ZipEntry entry = zip.GetEntry(TgmEntryName(packageFile));
            if (entry != null)
                return entry;
            foreach (ZipEntry e in zip)
            {
                if (e.IsFile && e.Name.EndsWith(TgmExtension, StringComparison.OrdinalIgnoreCase))
                    return e;
            }
            return null;
        }

        private class StreamSource : IStaticDataSource
        {
            private readonly Stream _stream;

            public StreamSource(Stream stream)
            {
                _stream = stream;
            }

            public Stream GetSource()
            {
                return _stream;
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;
using IgnorantEventArgs = System.Xml.Schema.ValidationEventArgs;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Image = System.Windows.Media.Imaging.BitmapImage;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents controller/server wide parameters that can be configured via a configuration file section. 
    /// </summary>
    public static class ParameterRepository
    {
        #region StaticDataLoaders

        public const string s_XMLDataStreamsPrefix = "Jalvador.SharedLibrary.XMLData.";
        /// <summary>
        /// Composes to "Jalvador.SharedLibrary.XMLData.ControllerData.".
        /// </summary>
        public const string s_ControllerXMLDataStreamPrefix = s_XMLDataStreamsPrefix + "ControllerData.";

        /// <summary>
        /// Reads the static data of a controller product.
        /// </summary>
        /// <param name="controllerProductID">The product ID of the controller.</param>
        /// <param name="controllerVersion">The version of the controller</param>
        /// <param name="data">The controller static data.</param>
        public static void LoadControllerParameters(int controllerProductID,
            double controllerVersion, out controllerStaticData_t data)
        {
            // Product 12 reads Controller_12.xml from the static controller folder.
            string fileName = string.Format(@"{0}\Controller_{1}.xml", FullControllerStaticXMLDataFolder, controllerProductID);
            staticDataHelper.ReadControllerData(fileName, out data);
        }

        /// <summary>
        /// Lists (ID, Name) pairs from the static controller files. A file that fails to load or
        /// lacks either value is skipped. A missing folder still throws, because only the per-file
        /// read is inside the try.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, string>> EnumKnownControllers()
        {
            var result = new List<KeyValuePair<int, string>>();
            // This is a file-system wildcard, not a regular expression. A pattern with a
            // three-letter extension also matches longer extensions that start with it, such as
            // ".xmlx". Such files go through the silent catch if they cannot be read.
            var regExPattern = @"Controller_*.xml";
            foreach (var filePath in Directory.EnumerateFiles(FullControllerStaticXMLDataFolder, regExPattern, SearchOption.TopDirectoryOnly))
            {
                controllerStaticData_t epc = null;
                try
                {
                    staticDataHelper.ReadControllerData(filePath, out epc);
                    // Both flags are required because XmlSerializer leaves unset members at their
                    // defaults, such as an ID of 0.
                    if (epc != null && epc.IDSpecified && epc.NameSpecified)
                    {
                        KeyValuePair<int, string> kvp = new KeyValuePair<int,string>(epc.ID, epc.Name);
                        result.Add(kvp);
                    }
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        #endregion

        #region Deserializers

        /// <summary>
        /// Deserializes an XML record from a file into an instance of type T. See <see cref="DeserializeFromXMLReader&lt;T&gt;"/>
        /// for a description of schema validation features.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="fileNameXML">The data file containing the XML <c>&lt;controllerConfiguration&gt;</c> element.</param>
        /// <param name="streamXSD">The assembly resource containing the XSD schema to use to validate the XML file (can be null).</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        /// <remarks>A valid XSD schema representing the valid input type for the <paramref name="fileNameXML"/> 
        /// is required for the <paramref name="streamXSD"/> parameter!</remarks>
        public static void DeserializeFromXMLFile<T>(string fileNameXML, Stream streamXSD, out T data) where T : class
        {
            // With no readable schema the settings stay null, and XmlReader.Create then reads
            // without validation. With a schema, validation errors throw, since errors are not
            // ignored.
            XmlReaderSettings xrs = null;
            if (streamXSD != null && streamXSD.CanRead)
            {
                xrs = new XmlReaderSettings();
                PrepareXmlSettingsForSchemaValidation(xrs, false);
                AddSchemaToXmlSettings(xrs, streamXSD);
            }
            DeserializeFromXMLFile<T>(fileNameXML, xrs, out data);
        }

        /// <summary>
        /// Deserializes an XML record from a file into an instance of type T.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="fileNameXML">The data file containing the XML <c>&lt;controllerConfiguration&gt;</c> element.</param>
        /// <param name="resourceXSD">The assembly resource containing the XSD schema to use to validate the XML file (can be null).</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        /// <remarks>A valid XSD schema representing the valid input type for the <paramref name="fileNameXML"/> 
        /// is required for the <paramref name="resourceXSD"/> parameter!</remarks>
        public static void DeserializeFromXMLFile<T>(string fileNameXML, string resourceXSD, out T data) where T : class
        {
            // An unknown resource name yields a null stream, so the file is then read without
            // validation. The stream is disposed only after deserialization.
            using (var streamXSD = s_ThisAssembly.GetManifestResourceStream(resourceXSD))
                DeserializeFromXMLFile(fileNameXML, streamXSD, out data);
        }

        /// <summary>
        /// Deserializes an XML record from a file into an instance of type T.
        /// See <see cref="DeserializeFromXMLReader&lt;T&gt;"/> for a description of schema validation features.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="fileNameXML">The data file containing the XML <c>&lt;controllerConfiguration&gt;</c> element.</param>
        /// <param name="xrs">Reader settings to use when reading the XML (including a schema, if desired).</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        public static void DeserializeFromXMLFile<T>(string fileNameXML, XmlReaderSettings xrs, out T data) where T : class
        {
            string filePath;
            if (Path.IsPathRooted(fileNameXML))
            {
                filePath = fileNameXML;
            }
            else
            {
                // Relative names resolve against FullXMLDataFolder, not the working directory.
                filePath = Path.Combine(FullXMLDataFolder, fileNameXML);
            }
            // Failures while opening the file, such as a missing file, come from here and are not
            // wrapped in ApplicationException.
            using (var xr = XmlReader.Create(filePath, xrs))
            {
                DeserializeFromXMLReader(xr, out data);
            }
        }

        /// <summary>
        /// Deserializes an XML record from a stream into an instance of type T. See <see cref="DeserializeFromXMLReader&lt;T&gt;">DeserializeFromXMLReader</see>
        /// for a description of schema validation features.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="streamXML">The data stream containing the XML <c>&lt;controllerConfiguration&gt;</c> element.</param>
        /// <param name="streamXSD">The data stream containing the XSD schema to use to validate the XML file (can be null).</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        /// <remarks>A valid XSD schema representing the valid input type for the <paramref name="streamXML"/> 
        /// is required for the <paramref name="streamXSD"/> parameter!</remarks>
        public static void DeserializeFromXMLStream<T>(Stream streamXML, Stream streamXSD, out T data) where T : class
        {
            XmlReaderSettings xrs = null;
            if (streamXSD != null && streamXSD.CanRead)
            {
                xrs = new XmlReaderSettings();
                PrepareXmlSettingsForSchemaValidation(xrs, false);
                AddSchemaToXmlSettings(xrs, streamXSD);
            }
            DeserializeFromXMLStream(streamXML, xrs, out data);
        }

        /// <summary>
        /// Deserializes an XML record from a stream into an instance of type T.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="streamXML">The data stream containing the XML <c>&lt;controllerConfiguration&gt;</c> element.</param>
        /// <param name="resourceXSD">The assembly resource containing the XSD schema to use to validate the XML file (can be null).</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        /// <remarks>A valid XSD schema representing the valid input type for the <paramref name="streamXML"/> 
        /// is required for the <paramref name="resourceXSD"/> parameter!</remarks>
        public static void DeserializeFromXMLStream<T>(Stream streamXML, string resourceXSD, out T data) where T : class
        {
            using (var streamXSD = s_ThisAssembly.GetManifestResourceStream(resourceXSD))
                DeserializeFromXMLStream(streamXML, streamXSD, out data);
        }

        /// <summary>
        /// Deserializes an XML record from a stream into an instance of type T. See <see cref="DeserializeFromXMLReader&lt;T&gt;"/>
        /// for a description of schema validation features.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="streamXML">The data stream containing the XML <c>&lt;controllerConfiguration&gt;</c> element.</param>
        /// <param name="xrs">Reader settings to use when reading the XML (including a schema, if desired).</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        /// <remarks>A valid XSD schema representing the valid input type for the <paramref name="streamXML"/> 
        /// is required in the <paramref name="xrs">reader settings</paramref>!</remarks>
        public static void DeserializeFromXMLStream<T>(Stream streamXML, XmlReaderSettings xrs, out T data) where T : class
        {
            if (streamXML == null)
                throw new ArgumentNullException("streamXML");
            // Default reader settings leave CloseInput false, so unless xrs sets it the caller's
            // stream stays open and remains the caller's to dispose.
            using (var xr = XmlReader.Create(streamXML, xrs))
                DeserializeFromXMLReader(xr, out data);
        }

        /// <summary>
        /// Deserializes an XML record from a <c>XmlReader</c> into an instance of type T.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="reader">An <c>XmlReader</c> instance containing at least one XML
        /// element in the constructor's registered namespace.</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        public static void DeserializeFromXMLReader<T>(XmlReader reader, out T data) where T : class
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            try
            {
                // The constructor that takes only a type reuses its generated serializer across
                // calls.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                var dataInst = serializer.Deserialize(reader) as T;
                // This throw is caught below and wrapped again, with the source appended.
                if (dataInst == null)
                    throw new ApplicationException(string.Format(Properties.Localizable.ErrDeserializeDataTypeX, typeof(T).Name));
                data = dataInst;
            }
            catch (Exception e)
            {
                // The message is the outer text, then the first inner message in brackets, then
                // the source. Example: outer "A" and inner "B" give "A\n[B]\n" followed by the
                // processing text. Deeper inner exceptions are not shown.
                StringBuilder strMsg = new StringBuilder(e.Message);
                if (e.InnerException != null)
                {
                    strMsg.Append("\n[");
                    strMsg.Append(e.InnerException.Message);
                    strMsg.Append("]\n");
                }
                // For a file this names its URI. A reader over a stream with no base URI names no
                // source.
                strMsg.AppendFormat(Jalvador.SharedLibrary.Properties.Localizable.StrProcessing_0_, reader.BaseURI);
                throw new ApplicationException(strMsg.ToString(), e);
            }
        }

        /// <summary>
        /// Deserializes an XML record from an XML node into an instance of type T.
        /// </summary>
        /// <typeparam name="T">A type associated with the legal content of the XML element.</typeparam>
        /// <param name="node">An XML node instance containing at least one XML
        /// element in the constructor's registered namespace.</param>
        /// <param name="data">An instance of a type T object containing the read configuration data.</param>
        public static void DeserializeFromXMLNode<T>(XmlNode node, out T data) where T : class
        {
            if (node == null)
                throw new ArgumentNullException("node");
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (XmlNodeReader nodeReader = new XmlNodeReader(node))
                {
                    var dataInst = serializer.Deserialize(nodeReader) as T;
                    if (dataInst == null)
                        throw new ApplicationException(string.Format(Properties.Localizable.ErrDeserializeDataTypeX, typeof(T).Name));
                    data = dataInst;
                }
            }
            catch (Exception e)
            {
                StringBuilder strMsg = new StringBuilder(e.Message);
                if (e.InnerException != null)
                {
                    strMsg.Append("\n[");
                    strMsg.Append(e.InnerException.Message);
                    strMsg.Append("]\n");
                }
                strMsg.AppendFormat(Jalvador.SharedLibrary.Properties.Localizable.StrProcessing_0_, node.BaseURI);
                throw new ApplicationException(strMsg.ToString(), e);
            }
        }

        #endregion

        #region Serializers

        /// <summary>
        /// Serializes the specified data as an XML element and writes it to using the specified <see cref="XmlWriter"/>.
        /// </summary>
        /// <typeparam name="T">The data type to be serialized and <see cref="XmlElementAttribute">associated with
        /// an XML element</see>.</typeparam>
        /// <param name="writer">The destination <see cref="XmlWriter"/> for the serialized output.</param>
        /// <param name="data">The data object to serialize.</param>
        /// <param name="omitRootNamespace"><c>true</c> to omit the serialization of the namespace prefix for the
        /// root element; <c>false</c> to write out the entire element.</param>
        public static void SerializeToXMLWriter<T>(XmlWriter writer, T data, bool omitRootNamespace = false) where T : class
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // Mapping only the empty prefix to the empty namespace stops XmlSerializer from
                // writing its default xmlns:xsi and xmlns:xsd declarations on the root.
                if (omitRootNamespace)
                {
                    var nsprefix = new XmlSerializerNamespaces();
                    nsprefix.Add("", "");
                    serializer.Serialize(writer, data, nsprefix);
                }
                else
                {
                    serializer.Serialize(writer, data);
                }
            }
            catch (Exception e)
            {
                StringBuilder strMsg = new StringBuilder(e.Message);
                if (e.InnerException != null)
                {
                    strMsg.Append("\n[");
                    strMsg.Append(e.InnerException.Message);
                    strMsg.Append("]\n");
                }
                throw new ApplicationException(strMsg.ToString(), e);
            }
        }

        #endregion

        #region Xml settings

        /// <summary>
        /// Prepares the settings for schema validation, validation errors reported as exceptions.
        /// </summary>
        public static void PrepareXmlSettingsForSchemaValidation(XmlReaderSettings xrs)
        {
            PrepareXmlSettingsForSchemaValidation(xrs, false);
        }

        /// <summary>
        /// Prepares the specified <c>XmlReaderSettings</c> instance instance for type <c>XSD</c> schema
        /// validation of an XML node data.
        /// </summary>
        /// <param name="xrs">The <c>XmlReaderSettings</c> instance to be prepared for XSD schema validation.</param>
        /// <param name="ignoreValidationErrors"><c>true</c> to ignore all validation errors, <c>false</c>
        /// to report validation errors as exceptions during deserialization.</param>
        public static void PrepareXmlSettingsForSchemaValidation(XmlReaderSettings xrs, bool ignoreValidationErrors)
        {
            if (xrs == null)
                throw new ArgumentNullException("xrs");
            // The resolver lets the reader follow external references such as schema locations and
            // includes. Each call adds one more handler, so preparing the same settings twice logs
            // every event twice.
            xrs.XmlResolver = new XmlUrlResolver();
            xrs.ValidationType = ValidationType.Schema;
            if (ignoreValidationErrors)
                xrs.ValidationEventHandler += ValidationEventHandlerIgnorant;
            else
                xrs.ValidationEventHandler += ValidationEventHandler;
        }

        /// <summary>
        /// Logs as a warning and never throws, so reading continues past invalid content.
        /// </summary>
        private static void ValidationEventHandlerIgnorant(object sender, IgnorantEventArgs e)
        {
            Logger.LogMessage(LogMessageType.Warning, e.Message, e.Exception, LogMessageSystemInfo.None);
        }

        /// <summary>
        /// Every event is logged at error level, but only error severity throws. That exception
        /// surfaces from the XmlReader, is wrapped by XmlSerializer and then again by
        /// DeserializeFromXMLReader.
        /// </summary>
        private static void ValidationEventHandler(object sender, IgnorantEventArgs e)
        {
            Logger.LogMessage(LogMessageType.Error, e.Message, e.Exception, LogMessageSystemInfo.None);
            if (e.Severity == XmlSeverityType.Error)
                throw new ApplicationException(e.Message, e.Exception);
        }

        /// <summary>
        /// Adds an XSD schema to the schema collection of the specified <c>XmlReaderSettings</c>
        /// instance.
        /// </summary>
        /// <param name="xrs">The <c>XmlReaderSettings</c> instance for which to setup XSD schema validation.</param>
        /// <param name="streamXSD">The XSD schema as a readable stream.</param>
        public static void AddSchemaToXmlSettings(XmlReaderSettings xrs, Stream streamXSD)
        {
            if (streamXSD != null && streamXSD.CanRead)
            {
                // Schema syntax errors throw through ValidationEventHandler here, before any XML
                // is read. An unreadable stream adds no schema.
                var schema = XmlSchema.Read(streamXSD, ValidationEventHandler);
                xrs.Schemas.Add(schema);
            }
        }

        #endregion

        #region Common Paths

        /// <summary>
        /// Static fields initialize in text order. This type and assembly must stay above the
        /// paths, and each path must stay below the one it combines. Moving one up leaves a null
        /// input, Path.Combine throws, and the whole class fails its type initializer.
        /// </summary>
        private static Type s_ThisType = typeof(ParameterRepository);
        private static Assembly s_ThisAssembly = s_ThisType.Assembly;
        /// <summary>
        /// Gets the application assembly folder.
        /// </summary>
        /// <value>The path to the application assembly folder.</value>
        public readonly static string s_AssemblyFolder = Path.GetDirectoryName(s_ThisAssembly.Location);
        /// <summary>
        /// Gets the absolute path to the XML data files folder.
        /// </summary>
        /// <value>The full path to the XML data files folder.</value>
        public readonly static string FullXMLDataFolder = Path.Combine(s_AssemblyFolder, "XMLData");
        /// <summary>
        /// Gets the absolute path to the XML drive data files folder.
        /// </summary>
        /// <value>The full path to the XML drive data files folder.</value>
        public readonly static string FullXMLDataDriveDataFolder = Path.Combine(FullXMLDataFolder, "DriveData");
        /// <summary>
        /// Gets the absolute path to the XML controller data files folder.
        /// </summary>
        /// <value>The full path to the XML controller data files folder.</value>
        public readonly static string FullControllerStaticXMLDataFolder = Path.Combine(FullXMLDataFolder, @"ControllerData\Static\");
        /// <summary>
        /// Gets the absolute path to the image files folder.
        /// </summary>
        /// <value>The full path to the image files folder.</value>
        public readonly static string FullHardwareImagesFolder = Path.Combine(s_AssemblyFolder, @"Images\Hardware");
        /// <summary>
        /// Gets the absolute path to the module image files folder.
        /// </summary>
        /// <value>The full path to the module image files folder.</value>
        public readonly static string FullModulesImageFolder = Path.Combine(FullHardwareImagesFolder, "Modules");
        #endregion

        #region Image path

        /// <summary>
        /// Shared cache of loaded images. Every access in this class locks on the dictionary
        /// itself.
        /// </summary>
        public static readonly ResourceDictionary ImageDictionary = new ResourceDictionary();

        /// <summary>
        /// Returns the cached image when one is present and not zero-sized. Without a WPF
        /// Application it loads nothing and yields a null key. Otherwise the load runs on the UI
        /// thread. On any failure the result is null but the key is still returned, so callers must
        /// test the returned image, not the key.
        /// </summary>
        private static ImageSource LoadImageCore(string imagePath, out ResourceKey resourceKey)
        {
            ImageSource image = null;

            // ComponentResourceKey compares by type and resource id, so the path string is the
            // cache key. Different spellings of one file make separate entries.
            var key = new ComponentResourceKey(s_ThisType, imagePath);

            lock (ImageDictionary)
            {
                image = ImageDictionary[key] as ImageSource;
            }

            // The dictionary is public, so an entry may not come from this loader. A zero-sized
            // entry is loaded again.
            if (image != null && image.Width != 0 && image.Height != 0)
            {
                resourceKey = key;

                return image;
            }

            // No WPF application means there is no dispatcher to load on, for example in test or
            // console hosts.
            if (Application.Current == null)
            {
                resourceKey = null;

                return null;
            }

            // The bitmap is created on the UI thread and has that thread's affinity until frozen.
            // The lambda assigns the captured local, which the synchronous call makes visible
            // below.
            var action = new Action(() =>
            {
                try
                {
                    if (!File.Exists(imagePath))
                        throw new ApplicationException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFileNotFound_0_, imagePath));
                    // UriKind.Absolute makes a relative path throw here, which ends in a null
                    // result.
                    image = new Image(new Uri(imagePath, UriKind.Absolute));
                    // By this point image already holds the new bitmap, so a zero-sized one is
                    // returned to the caller without being cached or frozen.
                    if (image.Height == 0 || image.Width == 0)
                        throw new ApplicationException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrZeroSizedImage_0_, imagePath));
                    // Freezing before caching lets any thread read the shared image.
                    image.Freeze();
                    lock (ImageDictionary)
                    {
                        ImageDictionary[key] = image;
                    }
                }
                catch (Exception)
                {
                }
            });

            Dispatcher someDispatcher = Application.Current.Dispatcher;

            // A background caller blocks until the UI thread has run the load, so it must not hold
            // anything the UI thread is waiting for.
            if (someDispatcher.Thread == Thread.CurrentThread)
            {
                action();
            }
            else
            {
                someDispatcher.Invoke(action);
            }
            resourceKey = key;

            return image;
        }

        /// <summary>
        /// Product 12 loads Images\Hardware\Controller_12.png, and an ID of zero or less uses the
        /// unknown-controller picture. A missing file still yields its own key, with nothing stored
        /// under it.
        /// </summary>
        public static ResourceKey LoadControllerImage(int controllerProductID)
        {
            ResourceKey result = null;
            if (controllerProductID > 0)
            {
                LoadImageCore(string.Format(@"{0}\Controller_{1}.png", FullHardwareImagesFolder, controllerProductID), out result);
            }
            else
            {
                result = LoadUnknownControllerImage();
            }
            return result;
        }

        public static ResourceKey LoadUnknownControllerImage()
        {
            ResourceKey result = null;
            LoadImageCore(string.Format(@"{0}\Controller_.png", FullHardwareImagesFolder), out result);
            return result;
        }

        public static ResourceKey LoadControllerModuleImage(int controllerProductID, int moduleID, bool bigImage)
        {
            ResourceKey result = null;
            string fullTableImageFilename = Path.Combine(FullModulesImageFolder, string.Format(bigImage ? "module_{0}_big.png" : "module_{0}.png", moduleID));
            // A null image, from a missing file or no application, falls back to the dummy module
            // picture. Example: module 7 with bigImage loads module_7_big.png.
            if (LoadImageCore(fullTableImageFilename, out result) == null)
            {
                result = LoadControllerDummyMountImage(controllerProductID, bigImage);
            }
            return result;
        }

        public static ResourceKey LoadControllerDummyMountImage(int controllerProductID, bool bigImage)
        {
            ResourceKey result = null;
            LoadImageCore(Path.Combine(FullModulesImageFolder, bigImage ? "module_dummy_big.png" : "module_dummy.png"), out result);
            return result;
        }

        public static ResourceKey LoadControllerMountImage(int controllerProductID, bool bigImage)
        {
            ResourceKey result = null;
            LoadImageCore(Path.Combine(FullModulesImageFolder, string.Format(bigImage ? "module_controller_{0}_big.png" : "module_controller_{0}.png", controllerProductID)), out result);
            return result;
        }

        /// <summary>
        /// The path must be absolute, because LoadImageCore builds an absolute URI from it.
        /// </summary>
        public static ResourceKey LoadImage(string filePath)
        {
            ResourceKey result = null;
            LoadImageCore(filePath, out result);
            return result;
        }

        #endregion

        #region Merging

        /// <summary>Serves as a marker attribute for specifying the member of a type that identifies
        /// that instance.</summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
        public class KeyAttribute : System.Attribute
        {
            /// <summary>Creates a new instance of the KeyAttribute class.</summary>
            public KeyAttribute()
            {
            }
        }

        /// <summary>Merges the <paramref name="source"/> to the <paramref name="target"/> / <c>source</c> is not modified.</summary>
        /// <typeparam name="T"> Type parameter</typeparam>
        /// <param name="source">Source object type T.</param>
        /// <param name="target">Target object type T.</param>
        public static void MergeTo<T>(this T source, T target) where T : class
        {
            // Reflection uses the static type T, not the runtime type, so members declared only on
            // a derived type are not merged. Both arguments must be non-null. The change count is
            // discarded.
            Merge(typeof(T), source, target);
        }
        #region Helpers

        /// <summary>
        /// Only a property that has a bool companion with the same name plus "Specified", marked
        /// XmlIgnore, takes part; all others are never copied. A source value is merged only when
        /// its flag is true and the value is not null. Returns the number of changes counted.
        /// </summary>
        static int Merge(Type type, object source, object target)
        {
            var result = 0;
            var sourceProperties = type.GetProperties();
            // "Specified" has 9 characters, so "IDSpecified" yields the base name "ID".
            var sourcePropertyInfosWithSpecified = from p in sourceProperties
                                                   where p.Name.EndsWith("Specified") && p.PropertyType == typeof(bool) &&
                                                      p.GetCustomAttributes(typeof(XmlIgnoreAttribute), false).Any()
                                                   select new { Prop = p, BasePropName = p.Name.Remove(p.Name.Length - 9) };

            foreach (var ps in from pf in sourceProperties
                               join ps in sourcePropertyInfosWithSpecified on pf.Name equals ps.BasePropName
                               select new { PropInfo = pf, PropSpec = ps.Prop })
            {
                var propSourceSpec = ps.PropSpec;
                if ((bool)propSourceSpec.GetValue(source, null))
                {
                    var propSource = ps.PropInfo;
                    var sourceValue = propSource.GetValue(source, null);
                    if (sourceValue != null)
                    {
                        var targetValue = propSource.GetValue(target, null);
                        // Equals on reference types without an override compares identity, so this
                        // shortcut mostly hits equal simple values. The target flag is still set,
                        // without counting a change.
                        if (sourceValue.Equals(targetValue))
                        {
                            propSourceSpec.SetValue(target, BoxedBool.True, null);
                            continue;
                        }
                        // The source reference itself is assigned, so source and target share that
                        // object or array afterwards.
                        if (targetValue == null)
                        {
                            SetTargetValue(propSource, propSourceSpec, target, sourceValue);
                            result++;
                            continue;
                        }
                        var propType = propSource.PropertyType;

                        // Primitives, string, enums, decimal and DateTime are copied directly.
                        if (propType.IsSimpleValue() || propType.IsEnum || propType == typeof(decimal) || propType == typeof(DateTime))
                        {
                            SetTargetValue(propSource, propSourceSpec, target, sourceValue);
                            result++;
                        }
                        else if (propType.IsArray)
                        {
                            var sourceElements = sourceValue as Array;
                            var targetElements = targetValue as Array;
                            var propElementType = propType.GetElementType();
                            if (propElementType.IsSimpleValue())
                            {
                                Array final;
                                // An empty source keeps the target array, and an empty target
                                // takes the source array. Both cases still count as one change.
                                if (sourceElements.Length == 0)
                                    final = targetElements;
                                else if (targetElements.Length == 0)
                                    final = sourceElements;
                                else
                                {
                                    // Target elements come first, then new source ones. Example:
                                    // target {1, 2} and source {2, 3} give {1, 2, 3}.
                                    var finalList = targetElements.OfType<object>().Union(sourceElements.OfType<object>()).Distinct().ToArray();
                                    // A typed array is created so the property receives, say,
                                    // int[] rather than object[]. Array.Copy unboxes the elements
                                    // into it.
                                    final = Array.CreateInstance(propElementType, finalList.Length);
                                    Array.Copy(finalList, final, finalList.Length);
                                }

                                SetTargetValue(propSource, propSourceSpec, target, final);
                                result++;
                            }
                            else
                            {
                                // Arrays of arrays are skipped, leaving the target as it was.
                                if (propElementType.IsArray)
                                    continue;
                                // The query is deferred, so the key properties are looked up again
                                // on every Count and every key comparison.
                                var keySpecs = from TargetIndex in propElementType.GetProperties()
                                               where TargetIndex.GetCustomAttributes(typeof(KeyAttribute), false).Any()
                                               select TargetIndex;
                                if (keySpecs.Count() > 0)
                                {
                                    var destinationList = new ArrayList();
                                    var mergedElements = (Array)sourceElements.Clone();
                                    foreach (var tElement in targetElements)
                                    {
                                        var tKeyValues = from pi in keySpecs
                                                         select pi.GetValue(tElement, null);

                                        object sElementFound = null;
                                        foreach (var sElement in sourceElements)
                                        {
                                            var sKeyValues = from pi in keySpecs
                                                             select pi.GetValue(sElement, null);
                                            // Key values compare with boxed Equals, in the order
                                            // GetProperties returns them. With duplicate source
                                            // keys the first match wins.
                                            if (tKeyValues.SequenceEqual(sKeyValues))
                                            {
                                                // The matching target element is merged into here
                                                // and takes the source element's place in the final
                                                // array below.
                                                result += Merge(propElementType, sElement, tElement);
                                                mergedElements.SetValue(tElement, Array.IndexOf(sourceElements, sElement));
                                                sElementFound = sElement;
                                                break;
                                            }
                                        }
                                        if (sElementFound == null)
                                        {
                                            destinationList.Add(tElement);
                                        }
                                    }
                                    if (destinationList.Count > 0)
                                    {
                                        // Source elements in source order, then unmatched target
                                        // elements. Example: target keys {A, B} and source keys
                                        // {B, C} give {B, C, A}, length 2 + 1 = 3.
                                        var destinationElements = Array.CreateInstance(propElementType, sourceElements.Length + destinationList.Count);
                                        mergedElements.CopyTo(destinationElements, 0);
                                        destinationList.CopyTo(destinationElements, sourceElements.Length);
                                        result += destinationList.Count;
                                        SetTargetValue(propSource, propSourceSpec, target, destinationElements);
                                    }
                                    else
                                    {
                                        // Every target element matched, so the target now holds
                                        // the source order with merged elements, and the
                                        // replacement counts no change.
                                        SetTargetValue(propSource, propSourceSpec, target, mergedElements);
                                    }
                                }
                                else
                                {
                                    // Without key properties, elements compare by Equals, so
                                    // distinct instances with equal content both stay.
                                    var finalList = targetElements.OfType<object>().Union(sourceElements.OfType<object>()).Distinct().ToArray();
                                    var final = Array.CreateInstance(propElementType, finalList.Length);
                                    Array.Copy(finalList, final, finalList.Length);
                                    SetTargetValue(propSource, propSourceSpec, target, final);
                                    result++;
                                }
                            }
                        }
                        else
                        {
                            // Nested objects are merged in place, and the target keeps its own
                            // instance.
                            result += Merge(propType, sourceValue, targetValue);
                        }
                    }
                }
            }
            return result;
        }

        static bool IsSimpleValue(this Type type)
        {
            return type.IsPrimitive || type == _typeofString;
        }

        /// <summary>
        /// The flag is forced true so that XmlSerializer writes the member; it omits members whose
        /// Specified flag is false.
        /// </summary>
        static void SetTargetValue(PropertyInfo prop, PropertyInfo propSpec, object target, object newValue)
        {
            prop.SetValue(target, newValue, null);
            propSpec.SetValue(target, BoxedBool.True, null);
        }

        private static readonly Type _typeofString = typeof(string);
        #endregion
        #endregion Merging
    }
}

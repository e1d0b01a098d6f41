/*
 * Keeps CoE object metadata for one device: data type, access and name for each object address,
 * plus a list of named object categories. Missing entries are filled on demand by querying the
 * info service, and the answers are cached. The state can be saved to an XML file or to the
 * application's XML registry under a key built from vendor and product ID. It can be read back
 * either as a full replacement or merged into what is already held. The static constructor builds
 * the shared XML writer and reader settings, including schema validation, once for all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.CO;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal class EtherCAT_CoE_Info : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Cached metadata per object address; GetCustomInfo and SetCustomInfo take a lock on this
        /// dictionary.
        /// </summary>
        private Dictionary<Object_t, CustomInfo> _customInfos;
        private ObservableCollectionEx<Category_t> _categories = new ObservableCollectionEx<Category_t>();
        /// <summary>
        /// Filled with vendor ID and product ID to form the registry key.
        /// </summary>
        private const string _keyCoEInfoTemplate = "CoEInfo_{0}_{1}";
        private static XmlWriterSettings _xws;
        private static XmlReaderSettings _xrs;

        public EtherCAT_CoE_InfoService InfoService
        {
            get;
            private set;
        }

        public IEnumerable<Object_t> Objects
        {
            get
            {
                return _customInfos.Keys;
            }
        }

        public ObservableCollectionEx<Category_t> Categories
        {
            get
            {
                return _categories;
            }
        }

        public Category_t GetCategoryByName(string categoryName)
        {
            return _categories.FirstOrDefault(c => c.Name == categoryName);
        }

        /// <summary>
        /// Looks for a category already tied to this control mode. If there is none, the category
        /// at position controlMode - 1 is claimed when its ControlMode is still 0, and the
        /// assignment stays. Example: controlMode 2 has no match, and _categories[1] has
        /// ControlMode 0, so it becomes 2 and is returned. Otherwise the result is null.
        /// </summary>
        public Category_t GetCategoryByControlMode(int controlMode)
        {
            var category = _categories.FirstOrDefault(c => c.ControlMode == controlMode);

            if (category == null)
            {
                int index = controlMode - 1;

                if (index >= 0 && index < _categories.Count)
                {
                    var matchingCategory = _categories[index];

                    if (matchingCategory.ControlMode == 0)
                    {
                        matchingCategory.ControlMode = controlMode;
                        return matchingCategory;
                    }
                }
            }

            return category;
        }

        /// <summary>
        /// A null or empty input only clears the list; items are cloned, so later edits here do not
        /// touch the caller's categories.
        /// </summary>
        public void SetCategories(IEnumerable<Category_t> categories)
        {
            _categories.Clear();

            if (categories != null && categories.Any())
            {
                foreach(var cat in categories)
                {
                    _categories.Add(cat.Clone());
                }
            }
        }

        /// <summary>
        /// The copy shares the info service and the CustomInfo instances (the dictionary copy holds
        /// the same references), but the categories are cloned.
        /// </summary>
        public EtherCAT_CoE_Info(EtherCAT_CoE_Info info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            InfoService = info.InfoService;
            _customInfos = new Dictionary<Object_t, CustomInfo>(info._customInfos);

            SetCategories(info.Categories);
        }

        public EtherCAT_CoE_Info(EtherCAT_CoE_InfoService infoService)
        {
            if (infoService == null)
            {
                throw new ArgumentNullException(nameof(infoService));
            }

            InfoService = infoService;
            _customInfos = new Dictionary<Object_t, CustomInfo>();
        }

        static EtherCAT_CoE_Info()
        {
            _xws = new XmlWriterSettings();
            _xrs = new XmlReaderSettings();

            InitXml();
        }

        public void Reset()
        {
            _customInfos.Clear();

            SetCategories(null);
        }

        /// <summary>
        /// Returns null when the address has no cached entry.
        /// </summary>
        public CustomInfo GetCustomInfo(Object_t address)
        {
            lock (_customInfos)
            {
                return _customInfos.ContainsKey(address) ? _customInfos[address] : null;
            }
        }

        /// <summary>
        /// Replaces any existing entry for the address.
        /// </summary>
        public void SetCustomInfo(Object_t address, DataType dataType, Access? access, string name)
        {
            lock (_customInfos)
            {
                _customInfos[address] = new CustomInfo(dataType, access, name);
            }
        }

        /// <summary>
        /// On a cache miss, both object and entry info are fetched through the service with the
        /// given context, and the result is cached. If either query returns null, null is returned
        /// and nothing is cached, so the next call queries the service again.
        /// </summary>
        public CustomInfo GetCombinedInfo(Object_t address, ICommunicationsContext context = null)
        {
            var customInfo = GetCustomInfo(address);

            if (customInfo == null)
            {
                EtherCAT_CoE_InfoService.ExecuteInContext(context, oc =>
                {
                    var objectInfo = InfoService.GetObjectInfo(address.Index, oc, true);

                    if (objectInfo != null)
                    {
                        var entryInfo = InfoService.GetEntryInfo(address.Index, address.SubIndex, oc, true);

                        if (entryInfo != null)
                        {
                            // For an object whose highest subindex is 0, the object's name is
                            // used. Otherwise, or when that name is null, the entry's Data text is
                            // used.
                            string name = (objectInfo != null && objectInfo.MaxSubIndex == 0 ? objectInfo.Name : null) ?? entryInfo.Data;

                            customInfo = new CustomInfo(entryInfo.DataType, entryInfo.Access, name);

                            SetCustomInfo(address, entryInfo.DataType, entryInfo.Access, name);
                        }
                    }
                });
            }

            return customInfo;
        }

        /// <summary>
        /// Objects and categories are compared pairwise in enumeration order, with CustomInfo
        /// values compared by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var info = obj as EtherCAT_CoE_Info;

            if (info == null)
            {
                return false;
            }

            var consts = this._categories;
            var constsB = info._categories;

            return _customInfos.SequenceEqual(info._customInfos) &&
                   (consts == null && constsB == null ||
                    consts != null && constsB != null && consts.SequenceEqual(constsB));
        }

        /// <summary>
        /// Combines the hashes by XOR, so the order of entries does not change the result.
        /// </summary>
        public override int GetHashCode()
        {
            return _customInfos.Aggregate(0, (s, ci) => s ^ ci.Key.Index.GetHashCode() ^ ci.Key.SubIndex.GetHashCode() ^ ci.Value.GetHashCode()) ^
                   (_categories == null ? 0 : _categories.Aggregate(0, (s, c) => s ^ c.GetHashCode()));
        }

        /// <summary>
        /// The writer indents its output. The reader validates against the CoEInfo schema embedded
        /// in this assembly, and with XmlResolver set to null it fetches no external resources
        /// while DTDs are still parsed.
        /// </summary>
        private static void InitXml()
        {
            _xws.Indent = true;

            ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs, false);
            _xrs.DtdProcessing = DtdProcessing.Parse;
            _xrs.XmlResolver = null;
            using (var schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.ModuleEtherCAT.XMLData.DriveData.EtherCAT.CoEInfo.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, schemaStream);
            }
        }

        /// <summary>
        /// Returns null when the service has no device. Example: vendor 2 and product 16 give
        /// "CoEInfo_2_16".
        /// </summary>
        public string ConstructCoEInfoName()
        {
            var device = InfoService.Device;

            return device == null ? null : string.Format(_keyCoEInfoTemplate, device.VendorID, device.ProductID);
        }

        /// <summary>
        /// Flattens the cache into ObjectInfo_t items. A null access is written as 0 with
        /// AccessSpecified false, and an empty cache or category list is written as null.
        /// </summary>
        private CoEInfo_t ToSerialization()
        {
            return new CoEInfo_t()
            {
                ObjectInfos = _customInfos.Any() ? _customInfos.Select(customInfo => new { customInfo, isi = customInfo.Key }).
                                                                Select(a => new { a, ci = a.customInfo.Value }).
                                                                Select(a => new { a, hasAccess = a.ci.Access != null }).
                                                                Select(a => new ObjectInfo_t()
                                                                {
                                                                    Index = a.a.a.isi.Index,
                                                                    SubIndex = a.a.a.isi.SubIndex,
                                                                    DataType = (int)a.a.ci.DataType,
                                                                    Access = a.hasAccess ? (int)a.a.ci.Access.Value : 0,
                                                                    AccessSpecified = a.hasAccess,
                                                                    Name = a.a.ci.Name
                                                                }).ToArray() : null,
                Categories = _categories != null && _categories.Any() ? _categories.ToArray() : null
            };
        }

        /// <summary>
        /// Without merge, cached objects are cleared and categories replaced. With merge, file
        /// entries overwrite the same addresses and others are kept. A category whose name already
        /// exists takes the file's objects only if the file lists some, and its position in the
        /// list is kept. Unknown category names are appended as clones.
        /// </summary>
        private void FromSerialization(CoEInfo_t CoEInfo, bool merge)
        {
            if (!merge)
            {
                _customInfos.Clear();
            }

            var objectInfos = CoEInfo.ObjectInfos;

            if (objectInfos != null)
            {
                foreach (var objectInfo in objectInfos)
                {
                    var address = (Object_t)objectInfo;
                    var dataType = (DataType)objectInfo.DataType;
                    // AccessSpecified false maps back to a null access, mirroring ToSerialization.
                    var access = objectInfo.AccessSpecified ? (Access?)objectInfo.Access : null;

                    SetCustomInfo(address, dataType, access, objectInfo.Name);
                }
            }

            var categories = CoEInfo.Categories;

            if (!merge)
            {
                SetCategories(categories);
            }
            else if (categories != null)
            {
                foreach (var yoCategory in categories)
                {
                    var workingCategory = _categories.FirstOrDefault(c => c.Name == yoCategory.Name);

                    if (workingCategory != null)
                    {
                        var myObjects = workingCategory.Objects;
                        var yoObjects = yoCategory.Objects;

                        if (yoObjects != null && yoObjects.Any())
                        {
                            var idx = _categories.IndexOf(workingCategory);

                            // Removing and re-inserting at the same index keeps the category order
                            // unchanged.
                            _categories.RemoveAt(idx);

                            if (myObjects != null && myObjects.Any())
                            {
                                // This category already exists in the current drive with some subindexes so do a union of the two to add only new subindexes from the file
                                var myObjectsUpdated = myObjects.Union(yoObjects).Distinct().ToArray();
                                // The rebuilt category carries only Name, the merged Objects and
                                // IsSelected from the existing one.
                                _categories.Insert(idx, new Category_t() { Name = workingCategory.Name, Objects = myObjectsUpdated, IsSelected = workingCategory.IsSelected });
                            }
                            else
                            {
                                // This category exists in the current drive but contains no subindexes yet so add the subindexes contained in the file to it
                                _categories.Insert(idx, yoCategory.Clone());
                            }
                        }
                    }
                    else
                    {
                        _categories.Add(yoCategory.Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Errors are logged as warnings and not rethrown; the file is written with indentation.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            try
            {
                var CoEInfo = ToSerialization();

                if (CoEInfo != null)
                {
                    using (var writer = XmlWriter.Create(fileName, _xws))
                    {
                        ParameterRepository.SerializeToXMLWriter(writer, CoEInfo, false);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        /// <summary>
        /// Without a device key nothing is stored and ContentSaved is not raised. Otherwise the
        /// serialized root element is stored under the key and the event fires afterwards.
        /// </summary>
        public void SaveToContent()
        {
            try
            {
                string key = ConstructCoEInfoName();

                if (key == null)
                {
                    return;
                }

                var CoEInfo = ToSerialization();
                var xmlRegistry = MPSingletons.MainWindow.XmlRegistry;

                if (CoEInfo != null)
                {
                    var doc = new XDocument();

                    using (var writer = doc.CreateWriter())
                    {
                        ParameterRepository.SerializeToXMLWriter(writer, CoEInfo, false);
                    }

                    xmlRegistry.SetXmlContent(key, doc.Root);
                }
                else
                {
                    xmlRegistry.RemoveXmlContent(key);
                }

                RaiseContentSaved();
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads the CoE file named by the device template as a full replacement; with no template
        /// file, everything is cleared.
        /// </summary>
        public void LoadDeviceDefault()
        {
            string coEInfoPath = (InfoService.Device != null && InfoService.Device.Template != null) ? InfoService.Device.Template.CoEInfoPath : null;

            if (!string.IsNullOrEmpty(coEInfoPath))
            {
                LoadFromFile(coEInfoPath, false);
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Relative names resolve against the catalog's EtherCAT XML folder, and the file is
        /// validated with the shared reader settings. If reading throws, the warning is logged and
        /// the current state stays as it was.
        /// </summary>
        public void LoadFromFile(string fileName, bool merge)
        {
            try
            {
                ParameterRepository.DeserializeFromXMLFile(Path.IsPathRooted(fileName) ? fileName : Path.Combine(EtherCATDeviceCatalog.PathEtherCATXmlData, fileName), _xrs, out CoEInfo_t CoEInfo);

                FromSerialization(CoEInfo, merge);
            }
            catch(Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true only when a key exists, content is found under it, and its first child
        /// element deserializes. The load always replaces the current state instead of merging.
        /// </summary>
        public bool LoadFromContent()
        {
            try
            {
                string key = ConstructCoEInfoName();

                if (key == null)
                {
                    return false;
                }

                var content = MPSingletons.MainWindow.XmlRegistry.FindXmlContent(key);

                if (content == null)
                {
                    return false;
                }

                var element = content.Elements().FirstOrDefault();

                if (element == null)
                {
                    return false;
                }

                using (var reader = element.CreateReader())
                {
                    ParameterRepository.DeserializeFromXMLReader(reader, out CoEInfo_t CoEInfo);

                    FromSerialization(CoEInfo, false);
                }

                return true;
            }
            catch(Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Static, so subscribers hear saves from every instance; the sender tells them which one.
        /// </summary>
        public static event EventHandler ContentSaved;
        private void RaiseContentSaved()
        {
            ContentSaved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Value object compared on all three properties; GetHashCode uses the same three, keeping
        /// it consistent with Equals.
        /// </summary>
        internal class CustomInfo : IEquatable<CustomInfo>
        {
            public DataType DataType
            {
                get; set;
            }
            public Access? Access
            {
                get; set;
            }
            public string Name
            {
                get; set;
            }

            public CustomInfo(DataType dataType, Access? access, string name)
            {
                DataType = dataType;
                Access = access;
                Name = name;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                var other = obj as CustomInfo;

                if (other == null)
                {
                    return false;
                }

                return DataType == other.DataType &&
                       Access == other.Access &&
                       Name == other.Name;
            }

            public override int GetHashCode()
            {
                return DataType.GetHashCode() ^ Access.GetHashCode() ^ (Name == null ? 0 : Name.GetHashCode());
            }

            public static bool operator ==(CustomInfo left, CustomInfo right)
            {
                // The static object.Equals handles null on either side before it calls the
                // overridden Equals.
                return Equals(left, right);
            }

            public static bool operator !=(CustomInfo left, CustomInfo right)
            {
                return !Equals(left, right);
            }

            bool IEquatable<CustomInfo>.Equals(CustomInfo other)
            {
                return this.Equals(other);
            }
        }
    }
}

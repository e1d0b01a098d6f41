/*
 * Keeps a most-recent-first history of opened projects, direct controller connections and URP
 * projects, saved as XML in MotionPerfect.hry under the application data folder. WorkHistoryEntry
 * holds one record and turns it into an Item element and back. WorkHistory is a singleton with one
 * collection per entry type. Adding an entry first removes an earlier matching entry of that type,
 * then inserts the new one at the front. Each add, remove or CleanHistory call goes through
 * NotifyCollectionsChanged, which saves the file and queues a reload in the other solution
 * contexts. LoadFromFile turns those notifications off while it rebuilds the collections, so
 * loading never rewrites the file.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Properties;

    /// <summary>
    /// One history record; WorkHistory chooses its collection by EntryType, and IsSameAs decides
    /// which older record a new one replaces.
    /// </summary>
    public class WorkHistoryEntry : BaseLib.NotifyPropertyChangedBase, IWorkHistoryEntry
    {
        #region Constants;
        /// <summary>
        /// This is public because WorkHistory.LoadFromFile uses it to pick entry elements out of
        /// the root element.
        /// </summary>
        public const string _keyItem = "Item";
        const string _keyType = "Type";
        const string _keyPath = "Path";
        const string _keyTitle = "Title";
        const string _keyIsStartup = "IsStartup";
        const string _keyTime = "Time";
        const string _keyConnectionDescription = "ConnectionDescription";
        const string _keyConnectionUserDescription = "UserDescription";

        const string _keyControllerInfo = "ControllerInfo";

        #endregion

        #region properties

        /// <summary>
        /// Members are stored by name through ToString and read back with Enum.Parse, so renaming a
        /// member stops entries of that type in existing files from loading.
        /// </summary>
        public enum Type
        {
            Project = 0,
            DirectConnection = 1,
            URP = 2
        }

        public Type EntryType { get; protected set; }
        public string Path { get; protected set; }
        public string Title { get; protected set; }
        public string ConnectionDescription { get; protected set; }
        public string ConnectionUserDescription { get; protected set; }
        public string ControllerInfo { get; protected set; }
        public DateTime Time { get; protected set; }
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor for XML deserialisation only
        /// </summary>
        public WorkHistoryEntry()
        {
            // Time marks when the entry was created; TryLoadFromXml overwrites it with the stored
            // value.
            Time = DateTime.Now;
        }

        #endregion

        #region public methods

        public static WorkHistoryEntry FromProject(Project p, ConnectionSettings cs)
        {
            // Non-project input returns null, which AddProject skips; cs is read for its
            // descriptions, so it must not be null.
            if (!p.IsProject)
                return null;

            return new WorkHistoryEntry()
            {
                EntryType = WorkHistoryEntry.Type.Project,
                Path = p.FileName,
                Title = System.IO.Path.GetFileNameWithoutExtension(p.FileName),
                ConnectionDescription = cs.Description,
                ConnectionUserDescription = cs.UserDescription,
                ControllerInfo = p.ProductName
            };
        }

        public static WorkHistoryEntry FromConnection(ConnectionSettings cs)
        {
            // Path holds the settings' string form, which IsSameAs parses back with
            // ConnectionSettings.CreateFromString to compare connections.
            return new WorkHistoryEntry()
            {
                EntryType = WorkHistoryEntry.Type.DirectConnection,
                Path = cs.ToString(),
                Title = cs.Description,
                ConnectionDescription = cs.Description,
                ConnectionUserDescription = cs.UserDescription
            };
        }

        public static WorkHistoryEntry FromURP(UserRobotProject project)
        {
            // URP entries carry empty connection descriptions and no ControllerInfo.
            return new WorkHistoryEntry()
            {
                EntryType = WorkHistoryEntry.Type.URP,
                Path = project.FileName,
                Title = project.FriendlyName,
                ConnectionDescription = String.Empty,
                ConnectionUserDescription = String.Empty
            };

        }

        /// <summary>
        /// Determines whether the specified item is the same as this item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if the specified item is same; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSameAs(WorkHistoryEntry item)
        {
            // Entries of different types never match, so a project and a connection with the same
            // Path are never treated as the same.
            if (item.EntryType != EntryType)
                return false;

            if (EntryType == Type.DirectConnection)
            {
                try
                {
                    ConnectionSettings cs = ConnectionSettings.CreateFromString(Path);
                    ConnectionSettings cs2 = ConnectionSettings.CreateFromString(item.Path);
                    // If both paths fail to parse to settings (null), they count as the same; if
                    // this side parses, the result is cs.Equals(cs2); if only the other side
                    // parses, they differ; an ApplicationException from parsing also means they
                    // differ.
                    if (cs == null && cs2 == null)
                    {
                        return true;
                    }



                    if (cs != null)
                    {
                        return cs.Equals(cs2);
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (ApplicationException)
                {
                    return false;
                }
            }
            else
            {
                // Projects and URPs match when both Path and Title are equal under
                // string.Compare's culture-sensitive, case-sensitive rules; two null values
                // compare as equal.
                return (string.Compare(item.Path, Path) == 0) &&
                        (string.Compare(item.Title, Title) == 0);
            }


        }

        public void SaveAsXml(XmlWriter sw)
        {
            // Writes one Item element; Time is written as the DateTime.ToBinary number so that
            // DateTime.FromBinary in TryLoadFromXml restores both value and Kind.
            sw.WriteStartElement(_keyItem);
            sw.WriteAttributeString(_keyType, this.EntryType.ToString());
            sw.WriteAttributeString(_keyPath, this.Path);
            sw.WriteAttributeString(_keyTitle, this.Title);
            sw.WriteAttributeString(_keyTime, this.Time.ToBinary().ToString());
            sw.WriteAttributeString(_keyConnectionDescription, ConnectionDescription);
            // ControllerInfo is left out when empty, and the user description is written as a
            // child element only when it is not whitespace; the writer is flushed after each
            // entry.
            if (!string.IsNullOrEmpty(ControllerInfo)) sw.WriteAttributeString(_keyControllerInfo, ControllerInfo);
            if (!String.IsNullOrWhiteSpace(this.ConnectionUserDescription))
                sw.WriteElementString(_keyConnectionUserDescription, this.ConnectionUserDescription);

            sw.WriteEndElement();
            sw.Flush();
        }

        /// <summary>
        /// Tries to load entry from an XML element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>
        /// 	<c>true</c> if succeeded, <c>false</c> otherwise.
        /// </returns>
        public bool TryLoadFromXml(XmlElement element)
        {
            try
            {
                // Any exception, such as an unknown type name or a missing or non-numeric Time,
                // rejects just this entry instead of stopping the whole load.
                this.EntryType = (Type)Enum.Parse(typeof(Type), element.GetAttribute(_keyType));
                this.Path = element.GetAttribute(_keyPath);
                // A project entry whose file no longer exists is dropped here, before its other
                // attributes are read, so stale projects vanish on the next load.
                if (EntryType==Type.Project)
                {
                    if (!File.Exists(this.Path))
                        return false;
                }
                this.Title = element.GetAttribute(_keyTitle);
                this.Time = DateTime.FromBinary(long.Parse(element.GetAttribute(_keyTime)));
                this.ConnectionDescription = element.GetAttribute(_keyConnectionDescription);
                // GetAttribute returns an empty string for a missing attribute, so an entry saved
                // without ControllerInfo loads with "" rather than null.
                this.ControllerInfo = element.GetAttribute(_keyControllerInfo);
                // Only the first UserDescription child is used; if there is none,
                // ConnectionUserDescription stays null.
                foreach (XmlElement e in element.ChildNodes)
                {
                    if (e.Name == _keyConnectionUserDescription)
                    {
                        this.ConnectionUserDescription = e.InnerText;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion //methods
    }

    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Hry")]
    public class WorkHistory : BaseLib.Singleton<WorkHistory>
    {
        #region constants

        public const string _keyHistory = "WorkHistory";
        private const string s_HistoryFile = "MotionPerfect.hry";
        /// <summary>
        /// This is worked out once when the type initializes, from the application data folder at
        /// that moment.
        /// </summary>
        private static readonly string s_HistoryAbsPath = Path.Combine(AppFolders.s_AppDataAbsFolder, s_HistoryFile);

        #endregion
        #region fields

        /// <summary>
        /// Each collection is kept newest first: AddInternal inserts at index 0.
        /// </summary>
        private ObservableCollectionEx<WorkHistoryEntry> _itemsPrj = new ObservableCollectionEx<WorkHistoryEntry>();

        private ObservableCollectionEx<WorkHistoryEntry> _itemsDc = new ObservableCollectionEx<WorkHistoryEntry>();

        private ObservableCollectionEx<WorkHistoryEntry> _itemsURP = new ObservableCollectionEx<WorkHistoryEntry>();

        #endregion

        #region properties

        public static ObservableCollectionEx<WorkHistoryEntry> ProjectItems
        {
            get
            {
                return Instance._itemsPrj;
            }
        }

        public static ObservableCollectionEx<WorkHistoryEntry> DcItems
        {
            get { return Instance._itemsDc; }
        }

        public static ObservableCollectionEx<WorkHistoryEntry> URPItems
        {
            get { return Instance._itemsURP; }
        }

        public static bool HasItems
        {
            get { return (Instance._itemsDc.Count > 0 || Instance._itemsPrj.Count > 0); }
        }
        #endregion

        #region Static Methods
        public static void AddProject(Project p, ConnectionSettings cs)
        {
            var entry = WorkHistoryEntry.FromProject(p, cs);
            if (entry != null)
                AddReplaceInternal(entry);
        }

        public static void AddConnection(ConnectionSettings cs)
        {
            var entry = WorkHistoryEntry.FromConnection(cs);
            if (entry != null)
                AddReplaceInternal(entry);
        }

        public static void AddURP(UserRobotProject p)
        {
            var entry = WorkHistoryEntry.FromURP(p);
            if (entry != null)
                AddReplaceInternal(entry);
        }


        public static void Remove(WorkHistoryEntry entry)
        {
            RemoveInternal(entry);
        }
        #endregion
        #region Methods

        /// <summary>
        /// Adds the WorkHistory entry, and removes older matching entries.
        /// </summary>
        /// <param name="entry">The entry.</param>
        private static void AddReplaceInternal(WorkHistoryEntry entry)
        {
            WorkHistoryEntry entryfound;
            // Only the first matching entry is removed; for example, adding connection X to [Y, X,
            // Z] gives [X, Y, Z].
            if (entry.EntryType == WorkHistoryEntry.Type.DirectConnection)
            {
                entryfound = Instance._itemsDc.FirstOrDefault(item => item.IsSameAs(entry));
                if (entryfound != null)
                    Instance._itemsDc.Remove(entryfound);
            }
            else if (entry.EntryType == WorkHistoryEntry.Type.Project)
            {
                entryfound = Instance._itemsPrj.FirstOrDefault(item => item.IsSameAs(entry));
                if (entryfound != null)
                    Instance._itemsPrj.Remove(entryfound);
            }
            else if (entry.EntryType == WorkHistoryEntry.Type.URP)
            {
                entryfound = Instance._itemsURP.FirstOrDefault(item => item.IsSameAs(entry));
                if (entryfound != null)
                    Instance._itemsURP.Remove(entryfound);
            }


            // The new entry goes to the front even when no match was found, so the collections
            // grow without limit here.
            AddInternal(entry);
        }

        /// <summary>
        /// Adds the WorkHistory entry
        /// </summary>
        /// <param name="entry">The entry.</param>
        private static void AddInternal(WorkHistoryEntry entry)
        {
            if (entry.EntryType == WorkHistoryEntry.Type.DirectConnection)
            {
                // Inserting at index 0 is what makes the newest entry come first; SaveAsXml and
                // LoadFromFile rely on this order.
                Instance._itemsDc.Insert(0, entry);
            }
            else if (entry.EntryType == WorkHistoryEntry.Type.Project)
            {
                Instance._itemsPrj.Insert(0, entry);
            }
            else if (entry.EntryType == WorkHistoryEntry.Type.URP)
            {
                Instance._itemsURP.Insert(0, entry);
            }


            // Each single add saves the file and notifies the other contexts, unless LoadFromFile
            // has turned notifications off.
            NotifyCollectionsChanged();
        }

        /// <summary>
        /// Remove connection enty from history.
        /// </summary>
        /// <param name="entry">The entry.</param>
        private static void RemoveInternal(WorkHistoryEntry entry)
        {
            if (entry.EntryType == WorkHistoryEntry.Type.DirectConnection)
            {
                Instance._itemsDc.Remove(entry);
            }
            else if (entry.EntryType == WorkHistoryEntry.Type.Project)
            {
                Instance._itemsPrj.Remove(entry);
            }
            else if (entry.EntryType == WorkHistoryEntry.Type.URP)
            {
                Instance._itemsURP.Remove(entry);
            }


            // An entry whose type matches no branch changes nothing but still triggers a save.
            NotifyCollectionsChanged();
        }

        /// <summary>
        /// Saves the WorkHistory to the file.
        /// </summary>
        internal static void Save()
        {
            // Save failures are logged and not rethrown, so a failed write does not stop the
            // change to the collections held in memory.
            try
            {
                SaveToFile(s_HistoryAbsPath);
            }
            catch (Exception ex)
            {
                AppLog.LogException(StringTable.StrFailedToSaveHistoryFile, ex);
            }
        }

        internal static void SaveToFile(string filename)
        {
            try
            {
                // FileMode.Create truncates an existing file, so the whole history is rewritten
                // every time.
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (XmlTextWriter sw = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
                    {
                        sw.Formatting = Formatting.Indented;
                        sw.Indentation = 4;

                        sw.WriteStartDocument();
                        SaveAsXml(sw);
                        sw.WriteEndDocument();
                    }
                }
            }
            catch (Exception ex)
            {
                //exception will be handled in the calling function
                throw new ApplicationException(StringTable.ErrSaveWorkHistory, ex);
            }
        }

        internal static void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyHistory);

            // Each collection is written oldest first so that reloading, which inserts each entry
            // at the front, rebuilds it newest first: [C, B, A] is written A, B, C and loads back
            // as [C, B, A].
            foreach (WorkHistoryEntry item in Instance._itemsPrj.Reverse<WorkHistoryEntry>())
            {
                item.SaveAsXml(sw);
            }
            foreach (WorkHistoryEntry item in Instance._itemsDc.Reverse<WorkHistoryEntry>())
            {
                item.SaveAsXml(sw);
            }
            foreach (WorkHistoryEntry item in Instance._itemsURP.Reverse<WorkHistoryEntry>())
            {
                item.SaveAsXml(sw);
            }

            sw.WriteEndElement();
            sw.Flush();
        }

        /// <summary>
        /// Loads all the necessary WorkHistory items form the file
        /// </summary>
        internal static void Load()
        {
            // All load errors are ignored; since LoadFromFile clears first, a bad file leaves the
            // history empty or only partly filled.
            try
            {
                LoadFromFile(s_HistoryAbsPath);
            }
            catch (Exception)
            {
            }
        }

        internal static void LoadFromFile(string filename)
        {
            // With this flag set, AddInternal does not save the file or broadcast a reload for
            // every entry read; the finally block resets it even after a failure.
            _skipNotifications = true;
            try
            {
                // The collections are cleared even when the file is missing, so a missing file
                // gives an empty history.
                Instance.Clear();

                if (File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    // A root element other than WorkHistory throws an ApplicationException, which
                    // Load swallows, leaving the history empty.
                    if (doc.DocumentElement == null || doc.DocumentElement.Name != _keyHistory)
                        throw new ApplicationException(SharedLibrary.Properties.Localizable.ErrUnexpectedXmlContent);

                    foreach (XmlElement item in doc.DocumentElement.ChildNodes)
                        if (item.Name == WorkHistoryEntry._keyItem)
                        {
                            WorkHistoryEntry entry = new WorkHistoryEntry();
                            if (entry.TryLoadFromXml(item))
                                AddInternal(entry);
                        }
                }
            }
            finally
            {
                _skipNotifications = false;
            }
        }

        /// <summary>
        /// This clears all three collections without saving or notifying; CleanHistory does both
        /// after it.
        /// </summary>
        public void Clear()
        {
            _itemsDc.Clear();
            _itemsPrj.Clear();
            _itemsURP.Clear();
        }

        public static void CleanHistory()
        {
            Instance.Clear();
            NotifyCollectionsChanged();
        }
        #endregion
        #region Inter-process communications
        //=======================================================

        private static bool _skipNotifications = false;
        /// <summary>
        /// Notifies the collections changed - saves changes & tells other sln instances about it
        /// </summary>
        private static void NotifyCollectionsChanged()
        {
            // True only while LoadFromFile runs, so reloading never saves the file or starts
            // another round of reloads.
            if (_skipNotifications)
                return;

            // The file is saved before any reload is queued, so the other contexts read the
            // updated history.
            Save();
            // The caller's DomainID is passed along, and each queued action reloads only when it
            // differs from Solution.DomainID as read when the action runs, so the context that
            // saved does not reload its own change.
            Solution.Instance.ExecuteInMyContext<Guid>((sol, domainId) =>
            {
                AppSolution.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (domainId != Solution.DomainID)
                    {
                        Load();
                    }
                }));

                foreach (var solWrap in sol.Items)
                {
                    // Each item in sol.Items gets the same check, queued through that item's own
                    // dispatcher with BeginInvoke, so the reloads run later and not during this
                    // call.
                    solWrap.Item.ExecuteInMyContext<Guid>((si, domId2) =>
                    {
                        si.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (domId2 != Solution.DomainID)
                            {
                                Load();
                            }
                        }));
                    }, domainId);
                }
            }, Solution.DomainID);
        }


        #endregion
        //=======================================================

    }



}

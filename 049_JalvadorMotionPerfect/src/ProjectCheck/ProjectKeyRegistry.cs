/*
 * Holds the project keys that can be applied to a controller for a named encryption authority. It
 * keeps two lists. _registry is searched by GetKey and ApplyProjectKey; it is filled by
 * AddLocalKey and, at construction, with authorities the controller lists. _cache is a set of
 * local keys read from ProjectKeyRegistry.xml in the application data folder at construction and
 * written back only by SaveCache. Local keys hold the key text and send it to the controller when
 * applied; remote keys name an authority whose key the controller already stores. Nothing here
 * copies cache entries into the registry; a caller can pass one from GetCachedKey to AddLocalKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.PROJECT_ENCRYPTION;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    public class ProjectKeyRegistry
    {
        #region Stuff

        /// <summary>
        /// Element and attribute names of the cache file. The root name is matched
        /// case-insensitively on load, but child element names and attribute names must match
        /// exactly.
        /// </summary>
        const string s_keyRegistry = "Registry";
        const string s_keyLocalKey = "LocalKey";
        const string s_keyProjectKey = "ProjectKey";
        const string s_keyKeyType = "KeyType";
        const string s_keyUser = "User";
        const string s_keySecurityCode = "SecurityCode";

        public const string KEY_PREDEFINED_JALVADOR = "JALVADOR";
        public const string KEY_PREDEFINED_JALVADOR_PSWD = "jalvador-auto";

        #endregion

        #region Data

        /// <summary>
        /// Shared with every key created here; keys use it to read the security code and send
        /// commands.
        /// </summary>
        IController _controller;
        /// <summary>
        /// Persistent local keys; this class adds only LocalProjectKey instances to it.
        /// </summary>
        readonly List<ProjectKey> _cache = new List<ProjectKey>();
        /// <summary>
        /// Keys available to GetKey, searched in insertion order.
        /// </summary>
        readonly List<ProjectKey> _registry = new List<ProjectKey>();

        #endregion

        #region Constructor(s)

        public ProjectKeyRegistry(IController controller)
        {
            _controller = controller;
            // The cache is loaded whether or not the controller supports a remote registry.
            LoadCache();
            if (_controller.SupportsFeature("ProjectKeyRegistry"))
            {
                try
                {
                    // Each authority name the controller returns becomes a RemoteProjectKey. A
                    // failed list command is raised as OperationCanceledException when cancelled,
                    // and otherwise as ApplicationException carrying the error text.
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        IEnumerable<string> encryptionKeys;
                        if (!_controller.CommandQueue.ExecuteKeyRegistryList(out encryptionKeys, oc))
                        {
                            if (oc.Cancel)
                            {
                                throw new OperationCanceledException();
                            }
                            throw new ApplicationException(string.Format(StringTable.StrFailedToReadStoredProjectKeysOnController_0_, oc.Error.ErrorString));
                        }

                        // A successful command may still give null, which just means no remote
                        // keys are added.
                        if (encryptionKeys != null)
                        {
                            foreach (string authority in encryptionKeys)
                            {
                                AddRemoteKey(authority);
                            }
                        }
                    }, new SimpleCommunicationsContext(), 500);
                }
                catch (Exception e)
                {
                    // Failures do not stop construction. The registry keeps whatever remote keys
                    // were added before the failure, and a cancellation is not logged.
                    if (!e.IsCancel())
                    {
                        Logger.LogMessage(LogMessageType.Error, e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        private ProjectKeyRegistry()
            : base()
        {
        }

        #endregion

        #region Methods

        private void AddRemoteKey(string authority)
        {
            // Null or blank authority names are skipped.
            if (!string.IsNullOrWhiteSpace(authority))
            {
                _registry.Add(new RemoteProjectKey(_controller, authority));
            }
        }

        void LoadCache()
        {
            string cacheFile = Path.Combine(AppFolders.s_AppDataAbsFolder, "ProjectKeyRegistry.xml");
            // A missing cache file is normal and leaves the cache empty.
            if (!File.Exists(cacheFile))
            {
                return;
            }

            try
            {
                XmlDocument content = new XmlDocument();
                content.Load(cacheFile);
                // A file with a different root element is rejected; the exception is caught below
                // and the cache stays empty.
                if (string.Compare(content.DocumentElement.Name, s_keyRegistry, ignoreCase: true) != 0)
                {
                    throw new ApplicationException(StringTable.StrInvalidProjectKeyRegistryFile);
                }


                // OfType skips text and comment nodes, and elements other than LocalKey are
                // ignored.
                foreach (XmlElement node in content.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    string nodeName = node.Name;
                    switch (nodeName)
                    {
                        case s_keyLocalKey:
                        {
                            LocalProjectKey loadedKey = LocalProjectKey.Load(node, _controller);
                            // Load returns null for incomplete entries, which are dropped without
                            // an error.
                            if (loadedKey != null)
                            {
                                _cache.Add(loadedKey);
                            }
                            break;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown; entries added before the error remain in the
                // cache.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        public void SaveCache()
        {
            try
            {
                // FileMode.Create replaces any existing file, so after a successful save the file
                // holds exactly the current cache.
                using (FileStream cacheFile = new FileStream(Path.Combine(AppFolders.s_AppDataAbsFolder, "ProjectKeyRegistry.xml"), FileMode.Create))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    // The writer leaves the file stream open so that the outer using statement
                    // owns and closes it.
                    settings.CloseOutput = false;
                    settings.Encoding = Encoding.UTF8;
                    settings.Indent = true;

                    using (XmlWriter sw = XmlWriter.Create(cacheFile, settings))
                    {
                        sw.WriteStartDocument();

                        sw.WriteStartElement(s_keyRegistry);
                        foreach (ProjectKey key in _cache)
                        {
                            LocalProjectKey localKey = key as LocalProjectKey;
                            if (localKey != null)
                            {
                                // Save writes only entries that satisfy the same conditions Load
                                // checks, so every written entry loads back.
                                localKey.Save(sw);
                            }
                        }
                        sw.WriteEndElement();

                        sw.WriteEndDocument();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed save is only logged; the caller gets no indication of it.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Added to the registry as given and never cached.
        /// </summary>
        public void AddLocalKey(ProjectKey localKey)
        {
            _registry.Add(localKey);
        }

        public void AddLocalKey(string user, string projectKey, PROJECT_ENCRYPTION.KeyType_t projectKeyType, bool cacheKey)
        {
            // The security code is captured now. For a ControllerKey, IsMatch later fails if the
            // controller reports a different code.
            LocalProjectKey key = new LocalProjectKey(projectKey, projectKeyType, _controller.GetSecurityCode(), user, _controller);
            _registry.Add(key);
            if (cacheKey)
            {
                // Caching only changes memory; the file changes when SaveCache is called.
                CacheKey(key);
            }
        }

        /// <summary>
        /// Replaces a cached key only if it has the same authority and key type. Example: the cache
        /// holds A/ControllerKey and A with another type. Caching a new A/ControllerKey removes the
        /// first entry, keeps the second and appends the new one, leaving two entries for A. A
        /// stored ControllerKey whose security code no longer matches is not found by IsMatch, so
        /// it stays.
        /// </summary>
        private void CacheKey(LocalProjectKey key)
        {
            IEnumerable<ProjectKey> matches = _cache.Where(k => k.IsMatch(key.EncryptionAuthority));
            if (!matches.Any())
            {
                _cache.Add(key);
                return;
            }

            // ToList takes a snapshot first: removing from _cache while the lazy Where query is
            // still enumerating it would throw InvalidOperationException.
            foreach (LocalProjectKey match in matches.OfType<LocalProjectKey>().ToList())
            {
                if (match.IsOfSameType(key))
                {
                    _cache.Remove(match);
                }
            }

            _cache.Add(key);
        }

        /// <summary>
        /// Returns the first match that needs no confirmation, otherwise the first match in
        /// insertion order, or null. Example: a local key for "A" added before a remote key for "A"
        /// still loses to the remote one, because only local keys require confirmation.
        /// </summary>
        public ProjectKey GetKey(string user)
        {
            IEnumerable<ProjectKey> matches = _registry.Where(k => k.IsMatch(user));
            if (!matches.Any())
            {
                return null;
            }

            ProjectKey key = matches.FirstOrDefault(k => !k.RequireConfirmation);
            if (key != null)
            {
                return key;
            }

            return matches.First();
        }

        public ProjectKey GetCachedKey(string user)
        {
            // Returns the first cached match, or null; ControllerKey entries match only under the
            // current security code.
            return _cache.Where(k => k.IsMatch(user)).FirstOrDefault();
        }

        public void ApplyProjectKey(string group)
        {
            // The group name is matched as the key's authority.
            ProjectKey key = GetKey(group);
            if (key == null)
            {
                // A missing key throws here; exceptions from Apply propagate to the caller.
                throw new ApplicationException(string.Format(StringTable.StrMissingKeyForGroupX, group));
            }

            key.Apply();
        }

        #endregion

        #region Properties

        public int Count
        {
            // Counts registry keys only, not cached ones.
            get { return _registry.Count; }
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Common shape of a key: IsMatch compares a name against the authority that subclasses
        /// set, and Apply pushes the key to the controller.
        /// </summary>
        public abstract class ProjectKey
        {
            public abstract bool IsMatch(string user);
            public abstract void Apply();
            public abstract bool RequireConfirmation { get; }
            public abstract string Key { get; }

            public string EncryptionAuthority
            {
                get;
                protected set;
            }

            /// <summary>
            /// Default constructor
            /// </summary>
            protected ProjectKey()
                : base()
            {
            }
        }

        /// <summary>
        /// A key whose text is held in memory, with its type and the controller security code it
        /// was created or loaded with.
        /// </summary>
        class LocalProjectKey
            :
            ProjectKey
        {
            private readonly string _projectKey;
            private readonly PROJECT_ENCRYPTION.KeyType_t _projectKeyType;
            private readonly IController _controller;
            private readonly string _securityCode;

            public LocalProjectKey(string projectKey, PROJECT_ENCRYPTION.KeyType_t projectKeyType, string securityCode, string encryptionAuthority, IController controller)
                : base()
            {
                this.EncryptionAuthority = encryptionAuthority;
                _projectKey = projectKey;
                _projectKeyType = projectKeyType;
                _controller = controller;
                _securityCode = securityCode;
            }

            public override bool IsMatch(string user)
            {
                // A ControllerKey matches only while the controller reports the same security code it
                // was stored with. Keys of any other type match by authority alone.
                return EncryptionAuthority == user && (_securityCode == _controller.GetSecurityCode() || _projectKeyType != KeyType_t.ControllerKey);
            }

            public override void Apply()
            {
                // NoKey is sent to the controller as ControllerKey.
                _controller.SetProjectKey(_projectKey, _projectKeyType != KeyType_t.NoKey ? _projectKeyType : KeyType_t.ControllerKey);
            }

            public override bool RequireConfirmation
            {
                get { return true; }
            }

            public override string Key { get { return _projectKey; } }

            /// <summary>
            /// Compares authority and key type only; key text and security code are ignored.
            /// </summary>
            public bool IsOfSameType(LocalProjectKey other)
            {
                return this.EncryptionAuthority == other.EncryptionAuthority && this._projectKeyType == other._projectKeyType;
            }

            /// <summary>
            /// GetAttribute returns an empty string for a missing attribute. So an entry without
            /// ProjectKey or User, or a ControllerKey without SecurityCode, returns null.
            /// </summary>
            public static LocalProjectKey Load(XmlElement element, IController controller)
            {
                string projectKey = element.GetAttribute(s_keyProjectKey);
                string projectKeyType = element.GetAttribute(s_keyKeyType);
                string user = element.GetAttribute(s_keyUser);
                string securityCode = element.GetAttribute(s_keySecurityCode);

                if (!string.IsNullOrEmpty(projectKey) && !string.IsNullOrEmpty(user))
                {
                    KeyType_t keyType = KeyType_t.NoKey;
                    // A missing or unknown KeyType attribute falls back to ControllerKey.
                    if (!Enum.TryParse(projectKeyType, out keyType))
                    {
#pragma warning disable 0612
                        keyType = KeyType_t.ControllerKey;
#pragma warning restore 0612
                    }

                    if (!string.IsNullOrEmpty(securityCode) || keyType != KeyType_t.ControllerKey)
                    {
                        return new LocalProjectKey(projectKey, keyType, securityCode, user, controller);
                    }
                    return null;
                }
                return null;
            }

            /// <summary>
            /// Writes nothing for an entry lacking key text, authority, or (for a ControllerKey) a
            /// security code. The SecurityCode attribute is left out when empty.
            /// </summary>
            public void Save(XmlWriter sw)
            {
                if (!string.IsNullOrEmpty(_projectKey) &&
                    (!string.IsNullOrEmpty(_securityCode) || _projectKeyType != KeyType_t.ControllerKey) &&
                    !string.IsNullOrEmpty(EncryptionAuthority))
                {
                    sw.WriteStartElement(s_keyLocalKey);
                    sw.WriteAttributeString(s_keyProjectKey, _projectKey);
                    sw.WriteAttributeString(s_keyKeyType, _projectKeyType.ToString());
                    if (!string.IsNullOrEmpty(_securityCode))
                    {
                        sw.WriteAttributeString(s_keySecurityCode, _securityCode);
                    }
                    sw.WriteAttributeString(s_keyUser, EncryptionAuthority);
                    sw.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Refers to a key stored on the controller under an authority name; the key text is never
        /// held here.
        /// </summary>
        class RemoteProjectKey
            :
            ProjectKey
        {
            readonly IController _controller;

            public RemoteProjectKey(IController controller, string groupName)
                : base()
            {
                _controller = controller;
                EncryptionAuthority = groupName;
            }

            /// <summary>
            /// Stores the key on the controller during construction. A failed store command raises
            /// an exception inside the operation, cancellation being distinguished as in the
            /// registry constructor.
            /// </summary>
            public RemoteProjectKey(IController controller, string groupName, string projectKey, KeyType_t keyType)
                : base()
            {
                _controller = controller;
                EncryptionAuthority = groupName;

                CancelableOperation.ExecuteInThread(oc =>
                {
                    if (!_controller.CommandQueue.ExecuteKeyRegistryStore(groupName, projectKey, keyType, oc))
                    {
                        if (oc.Cancel)
                        {
                            throw new OperationCanceledException();
                        }
                        throw new ApplicationException(string.Format(StringTable.StrFailedToStoreProjectKeyForEncryptionAuthority_0_1_, EncryptionAuthority, oc.Error.ErrorString));
                    }
                }, new SimpleCommunicationsContext(), 500);
            }

            public override bool IsMatch(string user)
            {
                // Matches on the authority alone; no security code check applies.
                return EncryptionAuthority == user;
            }

            public override bool RequireConfirmation
            {
                // Returning false makes GetKey prefer remote keys over local ones for the same
                // authority.
                get { return false; }
            }

            /// <summary>
            /// There is no key to read on the remote controller
            /// </summary>
            public override string Key
            {
                get { throw new NotSupportedException(); }
            }

            public override void Apply()
            {
                // The controller is first told to use its stored key for this authority.
                // SetProjectKey is then called with an empty key and NoKey, so no key text is
                // sent.
                CancelableOperation.ExecuteInThread(oc =>
                {
                    if (!_controller.CommandQueue.ExecuteKeyRegistryUse(EncryptionAuthority, oc))
                    {
                        if (oc.Cancel)
                        {
                            throw new OperationCanceledException();
                        }
                        throw new ApplicationException(string.Format(StringTable.StrFailedToUseStoredProjectKeyForEncryptionAuthority_0_1_, EncryptionAuthority, oc.Error.ErrorString));
                    }
                }, new SimpleCommunicationsContext(), 500);
                _controller.SetProjectKey(string.Empty, KeyType_t.NoKey);
            }
        }

        #endregion
    }
}

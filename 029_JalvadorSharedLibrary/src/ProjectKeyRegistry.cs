/*
 * Keeps project keys for a controller, matched by encryption authority. It holds two lists: the
 * registry, which GetKey and ApplyProjectKey search, and a cache of local keys persisted as
 * ProjectKeyRegistry.xml in the application data folder. The constructor loads the cache file.
 * When the controller supports the ProjectKeyRegistry feature, it also adds one remote key per
 * authority the controller reports. Local keys enter the registry only through AddLocalKey, and
 * only the overload with cacheKey set updates the cache that SaveCache writes out. On Apply, a
 * local key sends its key value to the controller, while a remote key tells the controller to use
 * a key it already stores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using static Jalvador.CommunicationsLibrary.PROJECT_ENCRYPTION;

namespace Jalvador.SharedLibrary
{
	public class ProjectKeyRegistry
	{
		/// <summary>
		/// Sets the contract for all keys: IsMatch decides whether a key serves an authority, Apply
		/// loads it into the controller, and RequireConfirmation false marks a key that GetKey
		/// prefers.
		/// </summary>
		public abstract class ProjectKey
		{
			abstract public void Apply();

			abstract public bool IsMatch(string user);
			abstract public bool RequireConfirmation { get; }
			abstract public string Key { get; }

			public string EncryptionAuthority { get; protected set; }

            protected ProjectKey() { }
		}

		private class LocalProjectKey : ProjectKey
		{
			private readonly string _projectKey;
			private readonly KeyType_t _projectKeyType;
			private readonly IController _controller;
			private readonly string _securityCode;

			public LocalProjectKey(string projectKey, KeyType_t projectKeyType, string securityCode, string encryptionAuthority, IController controller)
			{
				EncryptionAuthority = encryptionAuthority;
				_projectKey = projectKey;
				_projectKeyType = projectKeyType;
				_controller = controller;
				_securityCode = securityCode;
			}

			/// <summary>
			/// Matches only its own authority. Even then, it matches only if its key type is other
			/// than 0 or it was stored with the security code the controller reports now.
			/// </summary>
			public override bool IsMatch(string user) => (EncryptionAuthority == user) 
				&& ((_securityCode == _controller.GetSecurityCode()) || _projectKeyType != 0);

		    /// <summary>
		    /// NoKey is not sent to the controller; it is mapped to type 0 first.
		    /// </summary>
		    public override void Apply() => _controller.SetProjectKey(_projectKey, (_projectKeyType == KeyType_t.NoKey) ? 0 : _projectKeyType);

		    public override bool RequireConfirmation => true;
		    public override string Key => _projectKey;

		    /// <summary>
		    /// Treats two local keys as the same kind when their authority and key type agree;
		    /// CacheKey uses this to replace an older cached key.
		    /// </summary>
		    public bool IsOfSameType(LocalProjectKey other)
		    {
		    	return (EncryptionAuthority == other.EncryptionAuthority) && (_projectKeyType == other._projectKeyType);
		    }

		    /// <summary>
		    /// Returns null for entries without a key value or user. It also returns null for
		    /// entries that have neither a security code nor a key type other than 0. An unparsable
		    /// KeyType counts as 0.
		    /// </summary>
		    public static LocalProjectKey Load(XmlElement element, IController controller)
			{
				string projectKey = element.GetAttribute(s_keyProjectKey);
				string keyType = element.GetAttribute(s_keyKeyType);
				string user = element.GetAttribute(s_keyUser);
				string securityCode = element.GetAttribute(s_keySecurityCode);

				if (!string.IsNullOrEmpty(projectKey) && !string.IsNullOrEmpty(user))
				{
					KeyType_t keyTypeParsed = KeyType_t.NoKey;
					if (!Enum.TryParse(keyType, out keyTypeParsed)) 
                        keyTypeParsed = 0;

					if (!string.IsNullOrEmpty(securityCode) || (keyTypeParsed != 0))
					{
				        return new LocalProjectKey(projectKey, keyTypeParsed, securityCode, user, controller);
					}
				}
				return null;
			}

			public void Save(XmlWriter sw)
			{
				// Writes only entries that Load would accept: a key value, a security code or a
				// non-zero type, and a non-empty authority.
				if (!string.IsNullOrEmpty(_projectKey) && (!string.IsNullOrEmpty(_securityCode) || (_projectKeyType != 0)))
				{
					if (!string.IsNullOrEmpty(EncryptionAuthority))
					{
						sw.WriteStartElement(s_keyLocalKey);
						sw.WriteAttributeString(s_keyProjectKey, _projectKey);
						sw.WriteAttributeString(s_keyKeyType, _projectKeyType.ToString());
						if (!string.IsNullOrEmpty(_securityCode)) 
                            sw.WriteAttributeString(s_keySecurityCode, _securityCode);
						sw.WriteAttributeString(s_keyUser, EncryptionAuthority);
						sw.WriteEndElement();
					}
				}
			}
		}

		/// <summary>
		/// Represents a key kept on the controller under an authority name. The key value itself is
		/// never held here, so Key throws.
		/// </summary>
		class RemoteProjectKey : ProjectKey
		{
			readonly IController _controller;

			public RemoteProjectKey(IController controller, string groupName)
			{
				_controller = controller;
				EncryptionAuthority = groupName;
			}

			/// <summary>
			/// Stores the key on the controller at once through
			/// CancelableOperation.ExecuteInThread. A cancel surfaces as
			/// OperationCanceledException, and any other failure as ApplicationException carrying
			/// the controller's error text.
			/// </summary>
			public RemoteProjectKey(IController controller, string groupName, string projectKey, KeyType_t keyType)
			{
				_controller = controller;
				EncryptionAuthority = groupName;

				CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
					(oc) =>
					{
                        if (!ExecuteKeyRegistryStore(_controller.CommandQueue, groupName, projectKey, keyType, oc))
						{
							if (oc.Cancel) throw new OperationCanceledException();
							else throw new ApplicationException(string.Format(Localizable.StrFailedToStoreProjectKeyForEncryptionAuthority_0_1_, EncryptionAuthority, oc.Error.ErrorString));
						}
					},
					new SimpleCommunicationsContext(),
					500
				);
			}

			public override bool IsMatch(string user) => (EncryptionAuthority == user);
			public override bool RequireConfirmation => false;
            public override string Key => throw new NotSupportedException();

            /// <summary>
            /// Asks the controller to switch to its stored key for this authority, then calls
            /// SetProjectKey with an empty NoKey value. If the first step fails, the thrown
            /// exception skips that SetProjectKey call.
            /// </summary>
            public override void Apply()
			{
				CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
					(oc) =>
					{
                        if (!ExecuteKeyRegistryUse(_controller.CommandQueue, EncryptionAuthority, oc))
						{
							if (oc.Cancel) throw new OperationCanceledException();
							else throw new ApplicationException(string.Format(Localizable.StrFailedToUseStoredProjectKeyForEncryptionAuthority_0_1_, EncryptionAuthority, oc.Error.ErrorString));
						}
					},
					new SimpleCommunicationsContext(),
					500
				);

				_controller.SetProjectKey(string.Empty, KeyType_t.NoKey);
			}
		}

		/// <summary>
		/// _cache holds local keys mirrored to the XML file; _registry holds the keys that GetKey
		/// searches.
		/// </summary>
		List<ProjectKey> _cache = new List<ProjectKey>();
		List<ProjectKey> _registry = new List<ProjectKey>();
		readonly IController _controller;

		public ProjectKeyRegistry(IController controller)
		{
			_controller = controller;

			// The cache is loaded before the controller query, so cached keys are available even
			// if that query fails.
			LoadCache();

			if (_controller.SupportsFeature("ProjectKeyRegistry"))
			{
				// Any failure while listing the controller's stored keys is logged as a warning
				// unless it was a cancel. Construction still completes, keeping whatever remote
				// keys were added before the failure.
				try
				{
					CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
						(oc) =>
						{
							IEnumerable<string> authorities = null;

							if (!ExecuteKeyRegistryList(_controller.CommandQueue, out authorities, oc))
							{
								if (oc.Cancel) throw new OperationCanceledException();
                                else throw new ApplicationException(string.Format(Localizable.StrFailedToReadStoredProjectKeysOnController_0_, oc.Error.ErrorString));
							}

							if (authorities !=null)
								foreach (string encryptionAuthority in authorities)
								{
									AddRemoteKey(encryptionAuthority);
								}
						},
						new SimpleCommunicationsContext(),
						500
					);
				}
				catch (Exception e)
				{
					if (!e.IsCancel()) Logger.LogMessage(LogMessageType.Warning, e.Message, e);
				}
			}
		}

        const string s_keyRegistry = "Registry";
        const string s_keyLocalKey = "LocalKey";
        const string s_keyProjectKey = "ProjectKey";
        const string s_keyKeyType = "KeyType";
        const string s_keyUser = "User";
        const string s_keySecurityCode = "SecurityCode";

        public const string KEY_PREDEFINED_JALVADOR = "JALVADOR";
		public const string KEY_PREDEFINED_JALVADOR_PSWD = "<PREDEFINED_KEY_PASSWORD>";

        private ProjectKeyRegistry()
        { }

		private void AddRemoteKey(string authority)
		{
			// Blank or whitespace authority names are ignored.
			if (!string.IsNullOrWhiteSpace(authority)) _registry.Add(new RemoteProjectKey(_controller, authority));
		}

		private void LoadCache()
		{
			string fn = System.IO.Path.Combine(AppFolders.s_AppDataAbsFolder, "ProjectKeyRegistry.xml");
			if (System.IO.File.Exists(fn))
			{
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(fn);

					// The root name is compared ignoring case, but child elements must be named
					// LocalKey exactly. Entries that Load rejects are skipped.
					if (string.Compare(xmlDocument.DocumentElement.Name, s_keyRegistry, true) != 0) throw new ApplicationException(Localizable.StrInvalidProjectKeyRegistryFile);
					foreach (XmlElement item in xmlDocument.DocumentElement.ChildNodes.OfType<XmlElement>())
					{
						if (item.Name == s_keyLocalKey)
						{
							LocalProjectKey key = LocalProjectKey.Load(item, _controller);
							if (key != null) _cache.Add(key);
						}
					}
				}
				catch (Exception e)
				{
					// Keys read before the error remain in the cache.
					Logger.LogMessage(LogMessageType.Warning, e.Message, e);
				}
			}
		}

		public void SaveCache()
		{
			try
			{
				// FileMode.Create replaces the whole file with the current cache. Only
				// LocalProjectKey entries are written, each subject to Save's own checks.
				using (var fs = new System.IO.FileStream(System.IO.Path.Combine(AppFolders.s_AppDataAbsFolder, "ProjectKeyRegistry.xml"), System.IO.FileMode.Create))
				using (XmlWriter sw = XmlWriter.Create(fs, new XmlWriterSettings() { CloseOutput = false, Encoding = Encoding.UTF8, Indent = true }))
                {
                    sw.WriteStartDocument();
                    sw.WriteStartElement(s_keyRegistry);
					foreach (var key in _cache)
					{
						if (key is LocalProjectKey) (key as LocalProjectKey).Save(sw);
					}
                    sw.WriteEndElement();
                    sw.WriteEndDocument();
				}
			}
			catch (Exception e)
			{
				Logger.LogMessage(LogMessageType.Warning, e.Message, e);
			}
		}

		/// <summary>
		/// Adds the key to the registry only; the cache and the file stay unchanged.
		/// </summary>
		public void AddLocalKey(ProjectKey localKey)
		{
			_registry.Add(localKey);
		}

		public void AddLocalKey(string user, string projectKey, KeyType_t projectKeyType, bool cacheKey)
		{
			// Binds the key to the controller's current security code, which IsMatch later checks
			// for type-0 keys.
			LocalProjectKey newKey = new LocalProjectKey(projectKey, projectKeyType, _controller.GetSecurityCode(), user, _controller);

			_registry.Add(newKey);

			if (cacheKey) CacheKey(newKey);
		}

		private void CacheKey(LocalProjectKey key)
		{
			// Matching goes through IsMatch, so a cached type-0 entry stored with a different
			// security code counts as no match. The query is lazy, and ToList below takes a
			// snapshot so entries can be removed during the loop. Only cached keys of the same
			// type are replaced; a matching key of another type stays beside the new one.
			var keysMatchingUser = _cache.Where((k) => { return k.IsMatch(key.EncryptionAuthority); });
			if (!keysMatchingUser.Any()) _cache.Add(key);
			else
			{
				foreach (var k in keysMatchingUser.OfType<LocalProjectKey>().ToList())
				{
					if (k.IsOfSameType(key)) _cache.Remove(k);
				}
				_cache.Add(key);
			}
		}

		public ProjectKey GetKey(string user)
		{
			// Keys that need no confirmation win; among the key classes here, those are remote
			// keys. Otherwise the first matching key in insertion order is returned, or null if
			// none match.
			var keysMatchingUser = _registry.Where((k) => { return k.IsMatch(user); });
			if (!keysMatchingUser.Any()) return null;
			var prefered = keysMatchingUser.FirstOrDefault((k) => { return !k.RequireConfirmation; });
		    if (prefered!=null) return prefered;
			return keysMatchingUser.First();
		}

		public ProjectKey GetCachedKey(string user)
		{
            // Returns the first cached key that matches the authority, under the same
            // security-code rule used for the registry.
            return _cache.Where((k) => { return k.IsMatch(user); }).FirstOrDefault();
		}

		/// <summary>
		/// Throws ApplicationException when no registered key matches the group. Apply itself can
		/// also throw for remote keys.
		/// </summary>
		public void ApplyProjectKey(string group)
		{
			var key = GetKey(group);
			if (key == null) throw new ApplicationException(string.Format(Localizable.StrMissingKeyForGroupX, group));
			key.Apply();
		}

		/// <summary>
		/// Counts registry keys only, not cached ones.
		/// </summary>
		public int Count => _registry.Count;
	}
}

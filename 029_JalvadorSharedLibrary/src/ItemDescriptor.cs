/*
 * Describes one kind of project item (its type, default storage, search order, UI group and
 * capability flags) and creates or loads items of that kind. Capabilities listed in
 * FunctionalitiesCapabilities are also exposed as functionalities, each keyed by an item-type
 * prefix and the flag's numeric value, and the list is built once and cached on first access.
 * ApplySettings stores one functionality configuration per key, and GetFunctionalitySettings
 * parses its XML the first time it is read. IsCapabilityEnabled then lets a stored configuration's
 * Enabled value override the plain flag check, and it splits composite capability values into
 * single flags that must all be enabled.
 */
namespace Jalvador.SharedLibrary
{
	using CommunicationsLibrary;
	using Functionalities;
	using SharedLibrary.Properties;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	public abstract class ItemDescriptor : ItemDescriptorBase, IProjectItemDescriptor, IFunctionalityProvider
	{
		/// <summary>
		/// Shared two-byte array; the runtime fills new byte arrays with zeros.
		/// </summary>
		public static readonly Byte[] ZeroCRC = new Byte[2];
		/// <summary>
		/// Capabilities that can be switched on or off through functionality configuration; a
		/// single flag outside this set is decided by the Capabilities flags alone and never gets a
		/// functionality entry.
		/// </summary>
		public static ProjectItemTypeCapabilities FunctionalitiesCapabilities = ProjectItemTypeCapabilities.UserCanCreate | ProjectItemTypeCapabilities.UserCanMerge | ProjectItemTypeCapabilities.UserCanRename | ProjectItemTypeCapabilities.UserCanImport | ProjectItemTypeCapabilities.UserCanExport | ProjectItemTypeCapabilities.UserCanDelete | ProjectItemTypeCapabilities.UserCanEdit | ProjectItemTypeCapabilities.UserCanView | ProjectItemTypeCapabilities.AllowMove;
		public ItemDescriptor(ResourceKey iconKey, string friendlyName, bool itemNameIsFileName, string itemType, ProgramType_t remoteType, ProgramStorage_t remoteStorage, ProjectItemTypeCapabilities capabilities, uint searchOrder, IEnumerable<string> fileExtensions, string uiGroup, double? minimumFwVersionSupported = null)
			: base(iconKey, friendlyName, itemNameIsFileName, fileExtensions, capabilities)
		{
			// A null item type gets ArgumentNullException before the empty check below, which
			// would also reject null but with a different exception type; the base constructor has
			// already run by then.
			if (itemType == null)
			{
				throw new ArgumentNullException(nameof(itemType));
			}

			if (string.IsNullOrEmpty(itemType))
			{
				throw new ArgumentException(Localizable.StrEmptyStringCanNotBeItemSType, nameof(itemType));
			}

			ItemType = itemType;
			Type = remoteType;
			DefaultStorage = remoteStorage;
			SearchOrder = searchOrder;
			UIGroup = uiGroup;
			MinimumFirmwareVersionSupported = minimumFwVersionSupported;
		}
		/// <summary>
		/// Keys that can be passed as uiGroup to the constructor and are returned by UIGroup.
		/// </summary>
		public const string UIGroup_Native = "101_0001"; // Native program
		public const string UIGroup_Robotic = "102_0001"; // Robotic
		public const string UIGroup_Native_Low = "103_0001"; // Native low level
		public const string UIGroup_HMID = "104_0001"; // HMI Data
		public const string UIGroup_HMIL = "104_0002"; // HMI Library
		public const string UIGroup_IEC = "105_0001"; // IEC
		public const string UIGroup_Sample = "999_0001"; // Samples

		/// <summary>
		/// Filled on the first read of Functionalities and reused after that.
		/// </summary>
		private IEnumerable<IFunctionality> _functionalities;

		public string ItemType { get; private set; }
		public ProgramType_t Type { get; private set; }
		public ProgramStorage_t DefaultStorage { get; private set; }

		private readonly List<UIComponetInstallationInfo> _UICreators = new List<UIComponetInstallationInfo>();

		public abstract IEnumerable<string> Tags { get; }

		public abstract IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage);

		public abstract byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder);

		public abstract void OnProjectSynchronized(IProject p);

		/// <summary>
		/// Creates the item through the derived CreateProjectItem and copies the source file over
		/// the item's own path, overwriting any file already there. The copy is skipped when the
		/// two paths differ only in letter case or not at all. The returned IDisposable is null
		/// here.
		/// </summary>
		public virtual IDisposable LoadProjectItem(IProject project, string name, ProgramStorage_t? storage, string fileToLoadFrom, out IProjectItem projectItem)
		{
			var item = this.CreateProjectItem(project, name, storage);
			var fileName = item.FileNameAndPath;

			if (string.Compare(fileName, fileToLoadFrom, true) != 0)
			{
				System.IO.File.Copy(fileToLoadFrom, fileName, true);
			}

			projectItem = item;
			return null;
		}

		/// <summary>
		/// A null type or storage matches any value; the name must be non-null and non-empty.
		/// </summary>
		public virtual bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
			=> this.CheckTypeStorageAndNameNonEmpty(name, type, storage);

		public abstract CheckOnUpload ActionOnUpload { get; }

		protected bool CheckTypeStorageAndNameNonEmpty(string name, ProgramType_t? type, ProgramStorage_t? storage)
			=> this.IsTypeOK(type) && this.IsStorageOK(storage) && !string.IsNullOrEmpty(name);

		public uint SearchOrder { get; private set; }

		/// <summary>
		/// Null means no type filter, so it passes; otherwise the type must equal this descriptor's
		/// Type.
		/// </summary>
		public bool IsTypeOK(ProgramType_t? type)
		{
			if (type.HasValue)
			{
				if (type == this.Type)
				{
					return true;
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Null passes. Internal needs InternalStorageAllowed, SD_Card needs SDCardSorageAllowed,
		/// and any other storage value fails.
		/// </summary>
		public bool IsStorageOK(ProgramStorage_t? storage)
		{
			if (storage.HasValue)
			{
				if (storage == ProgramStorage_t.Internal && this.Capabilities.IsSet(ProjectItemTypeCapabilities.InternalStorageAllowed))
				{
					return true;
				}

				return storage == ProgramStorage_t.SD_Card && this.Capabilities.IsSet(ProjectItemTypeCapabilities.SDCardSorageAllowed);
			}

			return true;
		}

		public virtual ProjectItemEntry CreateProgramEntry(IProjectItem projectItem)
			=> new ProjectItemEntry(projectItem);

		public virtual bool IsUnknown => this.Type == ProgramType_t.UnknownProgram;

		/// <summary>
		/// Minimum firmware version supported for this item
		/// Value = null means that there is no minimum requirement
		/// </summary>
		public virtual double? MinimumFirmwareVersionSupported
		{
			get;
			protected set;
		}

		/// <summary>
		/// Applies only to descriptors with the SingleItem flag. It throws when the project already
		/// holds any item whose Descriptor is this same descriptor object, so it must run before
		/// the new item is added.
		/// </summary>
		public static void ThrowOnSingletoneCheck(IProjectItemDescriptor descriptor, IProject project)
		{
			if ((descriptor.Capabilities & ProjectItemTypeCapabilities.SingleItem) == ProjectItemTypeCapabilities.SingleItem)
			{
				foreach (var item in project.Items)
				{
					if (item.Descriptor == descriptor)
					{
						throw new ProjectItemSingleInstanceException(string.Format(Localizable.MsgOnlyOneItemOfTypeXAllowed, descriptor.FriendlyName), descriptor);
					}
				}
			}
		}

		/// <summary>
		/// Returns a key that identifies a UI component group
		/// </summary>
		public string UIGroup { get; private set; }

		/// <summary>
		/// Global functionalities
		/// </summary>
		public IEnumerable<string> SupportedGlobalFunctionalities { get; protected set; }

		/// <summary>
		/// A single flag is enabled when it is held (see HoldsCapability). If it is also switchable
		/// and a configuration is stored for it, that configuration's Enabled value decides; with
		/// no stored configuration, a held switchable flag counts as enabled. A composite value
		/// recurses over each defined single flag it contains, so a value combining UserCanImport
		/// and UserCanExport is enabled only when both are.
		/// </summary>
		public override bool IsCapabilityEnabled(ProjectItemTypeCapabilities capability)
		{
			// A composite name (CanImportExport) is enabled when each of its flags is.
			if (!IsSingleFlag(capability))
				return Enum.GetValues(typeof(ProjectItemTypeCapabilities)).Cast<ProjectItemTypeCapabilities>()
					.Where(c => c != ProjectItemTypeCapabilities.None && IsSingleFlag(c) && capability.IsSet(c)).All(IsCapabilityEnabled);

			var result = HoldsCapability(capability);

			if (result && FunctionalitiesCapabilities.IsSet(capability))
			{
				// Return the configuration enablement when the functionality is supported
				var config = GetFunctionalitySettings(this.CreateFunctionalityKey(capability));
				if (config != null)
				{
					result = config.Item1.Enabled;
				}
			}

			return result;
		}

		/// <summary>
		/// A descriptor that uses the functionality configuration holds every switchable capability
		/// (enabled unless the configuration turns it off); others hold just their own flags.
		/// </summary>
		private bool HoldsCapability(ProjectItemTypeCapabilities capability) =>
			Capabilities.IsSet(capability) || (FunctionalitiesCapabilities.IsSet(capability) && Capabilities.IsSet(ProjectItemTypeCapabilities.UseFunctionalityConfiguration));

		/// <summary>
		/// One flag (or None). Composite names such as CanImportExport are no functionality of their
		/// own: each of their flags is one already.
		/// </summary>
		private static bool IsSingleFlag(ProjectItemTypeCapabilities capability) =>
			((long)capability & ((long)capability - 1)) == 0;

		/// <summary>
		/// Checks if any capability is enabled for this item
		/// </summary>
		public bool IsAnyCapabilityEnabled()
		{
			// Only single switchable flags are tested, so capabilities outside
			// FunctionalitiesCapabilities never make this true; the loop stops at the first
			// enabled one.
			foreach (ProjectItemTypeCapabilities capability in Enum.GetValues(typeof(ProjectItemTypeCapabilities)))
			{
				if (capability != ProjectItemTypeCapabilities.None && IsSingleFlag(capability) && FunctionalitiesCapabilities.IsSet(capability))
				{
					if (this.IsCapabilityEnabled(capability))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Prefix used by CreateFunctionalityKey; defaults to ItemType.
		/// </summary>
		protected virtual string GetItemTypeFunctionalityPrefix()
		{
			return this.ItemType;
		}

		/// <summary>
		/// Name of the configuration sub-path that groups this descriptor's functionalities;
		/// defaults to FriendlyName.
		/// </summary>
		protected virtual string GetFunctionalityConfigurationGroupName()
		{
			return this.FriendlyName;
		}

		public IEnumerable<IFunctionality> Functionalities
		{
			get
			{
				// Built once, so later changes that would affect HoldsCapability are not reflected
				// in the cached list.
				if (_functionalities == null)
				{
					_functionalities = this.GetFunctionalities();
				}

				return _functionalities;
			}
		}

		/// <summary>
		/// Produces one functionality per single switchable flag this descriptor holds, in enum
		/// value order. Each is placed under the project-items path, in a sub-path named by
		/// GetFunctionalityConfigurationGroupName and shown with IconKey.
		/// </summary>
		protected virtual List<IFunctionality> GetFunctionalities()
		{
			var result = new List<IFunctionality>();
			foreach (ProjectItemTypeCapabilities capability in Enum.GetValues(typeof(ProjectItemTypeCapabilities)))
			{
				// IsSingleFlag skips composite values: x & (x - 1) is zero only for zero and
				// powers of two, e.g. 8 & 7 = 0 while 12 & 11 = 8.
				if (capability != ProjectItemTypeCapabilities.None && IsSingleFlag(capability))
				{
					if (FunctionalitiesCapabilities.IsSet(capability) && HoldsCapability(capability))
					{
						var name = capability.ToLocalize();
						var function = new FunctionalityDescriptor(
							this.CreateFunctionalityKey(capability),
							name,
							path: new SharedLibrary.Functionalities.FunctionalityPath(Localizable.FunctionalityPathProjectItems,
								subPath: new SharedLibrary.Functionalities.FunctionalityPath(this.GetFunctionalityConfigurationGroupName(), this.IconKey)),
							applyConfiguration: this.ApplySettings,
							checkConfiguration: null,
							createConfigurationPage: cfg => this.CreateConfigurationPage(cfg),
							defaultConfiguration: func => this.GetDefaultConfiguration(func));

						result.Add(function);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// For example, prefix "PRG" and flag value 16 give "PRG_16". The numeric value is used,
		/// not the flag name, so renaming a flag keeps the key.
		/// </summary>
		public string CreateFunctionalityKey(ProjectItemTypeCapabilities capability) =>
			string.Format("{0}_{1}", this.GetItemTypeFunctionalityPrefix(), ((int)capability).ToString());

		/// <summary>
		/// Entries are keyed by the configuration object, so every earlier entry with the same Key
		/// string is removed first. Otherwise GetFunctionalitySettings, which takes the first
		/// match, could return a stale entry.
		/// </summary>
		protected IFunctionalityAccessibilityCheck ApplySettings(IFunctionalityConfiguration configuration)
		{
			foreach (var existing in this._functionalityConfigurationSettings.Keys.Where(k => k.Key == configuration.Key).ToList())
				this._functionalityConfigurationSettings.Remove(existing);
			// UseDefault stores an empty FunctionalityItemBase; otherwise null marks the entry to
			// be parsed from its XML on the next GetFunctionalitySettings call.
			this._functionalityConfigurationSettings[configuration] = configuration.UseDefault ? new Jalvador.SharedLibrary.Functionalities.FunctionalityItemBase() : null;

			// This read performs that parse, so both the event and the return value see the parsed
			// item. The tuple cannot be null here because the entry was just stored.
			var tuple = GetFunctionalitySettings(configuration.Key);

			if (OnFunctionalityConfigurationChanged != null)
			{
				// inform the item descriptor that the configuration has changed
				OnFunctionalityConfigurationChanged(this, new FunctionalityConfigurationEventArgs(tuple.Item1, tuple.Item2));
			}

			// Null when the configuration had no XML and UseDefault was false.
			return tuple.Item2;
		}

		/// <summary>
		/// The default configuration enables the functionality and copies its key, name and
		/// description.
		/// </summary>
		protected virtual FunctionalityConfiguration GetDefaultConfiguration(IFunctionality functionality)
			=> new FunctionalityConfiguration
			{
				Key = functionality.Key,
				Name = functionality.Name,
				Description = functionality.Description,
				Functionality = functionality,
				Enable = true
			};

		/// <summary>
		/// Returns a FunctionalityItem which serializes the Description
		/// should return null on unmatched key
		/// derived classes should override
		/// </summary>
		protected virtual FunctionalityItem CreateDescription(string functionalityKey)
		{
			return null;
		}

		/// <summary>
		/// Returns the tuple of I Function configuration and Function Item Base
		/// </summary>
		/// <param name="key">the functionality descriptor key</param>
		/// <returns>the functionality configuration and functionality item</returns>
		public virtual Tuple<IFunctionalityConfiguration, FunctionalityItemBase> GetFunctionalitySettings(string key)
		{
			// KeyValuePair is a struct, so when nothing matches the result is a default pair with
			// a null Key, and the method returns null.
			var tuple = this._functionalityConfigurationSettings.FirstOrDefault(item => item.Key.Key == key);

			if (tuple.Key == null)
			{
				return null;
			}

			// Parsed once: the parsed FunctionalityItem replaces the null value, so later reads
			// reuse it. With no Configuration XML the value stays null and Item2 is null.
			if (tuple.Value == null)
			{
				if (tuple.Key.Configuration != null)
				{
					var description = new FunctionalityItem();
					description.FromXml(tuple.Key.Configuration);
					_functionalityConfigurationSettings[tuple.Key] = description;
				}
			}

			var value = _functionalityConfigurationSettings[tuple.Key];
			return new Tuple<IFunctionalityConfiguration, FunctionalityItemBase>(tuple.Key, value);
		}

		public event FunctionalityConfigurationChange OnFunctionalityConfigurationChanged;
		/// <summary>
		/// Maps each applied configuration to its settings item; a null value means the XML has not
		/// been parsed yet or there is nothing to parse.
		/// </summary>
		private readonly IDictionary<IFunctionalityConfiguration, Jalvador.SharedLibrary.Functionalities.FunctionalityItemBase> _functionalityConfigurationSettings
			= new Dictionary<IFunctionalityConfiguration, Jalvador.SharedLibrary.Functionalities.FunctionalityItemBase>();

		/// <summary>
		/// No page is offered when CreateDescription returns null, which the base version always
		/// does.
		/// </summary>
		protected virtual IFunctionalitySettingsPage CreateConfigurationPage(IFunctionality functionality)
		{
			var description = CreateDescription(functionality.Key);
			if (description != null)
			{
				return new FunctioinalityConfigurationPage(functionality, description);
			}

			return null;
		}

		/// <summary>
		/// Empty here; derived descriptors can override it to react.
		/// </summary>
		public virtual void FunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
		{
		}
	}
}

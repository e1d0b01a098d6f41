/*
 * Base for item descriptors. It keeps the icon, friendly name, file extensions and capability
 * flags given at construction, and it normalises item names. Names are trimmed and upper-cased
 * with the invariant culture. GetItemName picks the file-name or display-name form according to
 * ItemNameIsFileName, and the suffix helpers add or strip a fixed ending. Capability checks here
 * are plain flag tests that derived classes can override.
 */
namespace Jalvador.SharedLibrary
{
	using Functionalities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;

	public abstract class ItemDescriptorBase : IItemDescriptorBase
	{
		/// <summary>
		/// Utility method to check if a name is a valid item name
		/// Though not required in every case an item name is not only the filename
		/// </summary>
		public abstract bool CanBeItemName(IProject project, IItemBase item, string name, out string error);

		/// <summary>
		/// Utility method to check if a file can be imported
		/// </summary>
		public abstract bool CanImport(IProject project, string itemFile, out string error);

		public ItemDescriptorBase(ResourceKey iconKey, string friendlyName, bool itemNameIsFileName, IEnumerable<string> fileExtensions, ProjectItemTypeCapabilities capabilities)
		{
			IconKey = iconKey;
			FriendlyName = friendlyName;
			ItemNameIsFileName = itemNameIsFileName;
			FileExtensions = fileExtensions;
			Capabilities = capabilities;
		}
		public ResourceKey IconKey
		{
			get;
			private set;
		}
		public string FriendlyName
		{
			get;
			private set;
		}

		public bool ItemNameIsFileName
		{
			get;
			private set;
		}

		/// <returns>Always returns null for this kind of descriptor (used by derived classes, to avoid code clatter)</returns>
		public virtual IEnumerable<IItemDescriptorBase> SubItemDescriptors => null;

		/// <summary>
		/// Both forms default to the same trimmed upper-case text; they differ only when a derived
		/// class overrides one of them.
		/// </summary>
		public virtual string GetItemName(string name)
		{
			if (ItemNameIsFileName == false)
			{
				return this.GetDisplayName(name);
			}
			else
			{
				return this.GetFileName(name);
			}
		}

		public virtual string GetDisplayName(string name) => this.TrimAndMakeUpper(name);
		public virtual string GetFileName(string name) => this.TrimAndMakeUpper(name);
		public virtual IEnumerable<string> FileExtensions { get; private set; }

		/// <summary>
		/// Only an ISubItemDescriptor listed in SubItemDescriptors can be a child; a descriptor
		/// without a sub-item list accepts none.
		/// </summary>
		public virtual bool CanBeParentOf(IItemDescriptorBase d)
		{
			if (this.SubItemDescriptors == null)
			{
				return false;
			}
			else
			{
				var subItemDescriptor = d as ISubItemDescriptor;
				if (subItemDescriptor == null)
				{
					return false;
				}

				return this.SubItemDescriptors.Contains(subItemDescriptor);
			}
		}

		public virtual IEnumerable<IItemDescriptorBase> DependencyTypes => null;

		/// <summary>
		/// Null stays null; the invariant culture keeps upper-casing the same under every system
		/// locale.
		/// </summary>
		protected string TrimAndMakeUpper(string name)
		{
			if (name != null)
			{
				return name.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// For example, " prog " with ".prg" gives "PROG.PRG", and "a.PRG" stays "A.PRG" because
		/// the ending check ignores case. An empty or null suffix only normalises the name.
		/// </summary>
		protected string GetNameWithSuffix(string name, string fixedSuffix)
		{
			name = this.TrimAndMakeUpper(name);

			if (string.IsNullOrEmpty(fixedSuffix))
			{
				return name;
			}

			if (name.EndsWith(fixedSuffix, StringComparison.InvariantCultureIgnoreCase))
			{
				return name;
			}
			else
			{
				return name + fixedSuffix;
			}
		}

		/// <summary>
		/// For example, "main.prg" with ".PRG" gives "MAIN"; a name without the ending is returned
		/// normalised.
		/// </summary>
		protected string GetNameNoSuffix(string name, string fixedSuffix)
		{
			name = this.TrimAndMakeUpper(name);

			if (string.IsNullOrEmpty(fixedSuffix))
			{
				return name;
			}

			if (name.EndsWith(fixedSuffix, StringComparison.InvariantCultureIgnoreCase))
			{
				return name.Remove(name.Length - fixedSuffix.Length);
			}
			else
			{
				return name;
			}
		}

		public virtual ProjectItemTypeCapabilities Capabilities
		{
			get;
		}

		/// <summary>
		/// Plain flag test; ItemDescriptor overrides it to add functionality configuration.
		/// </summary>
		public virtual bool IsCapabilityEnabled(ProjectItemTypeCapabilities capability) => this.Capabilities.IsSet(capability);
	}
}

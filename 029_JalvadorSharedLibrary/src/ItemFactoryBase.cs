/*
 * Holds a fixed set of item descriptors. It installs each one as a component under
 * "App.ProjectItemDescriptions" when the factory registers and uninstalls the same descriptors
 * under that name when it unregisters.
 */
namespace Jalvador.SharedLibrary
{
	using System.Collections.Generic;

	/// <summary>
	/// Base class for Item Description providers.
	/// </summary>
	public class ItemFactoryBase : FactoryBase
	{
		private ItemDescriptor[] _itemDescriptions;

		public IEnumerable<ItemDescriptor> ItemDescriptions => this._itemDescriptions;

		public ItemFactoryBase(params ItemDescriptor[] itemDescriptions)
		{
			// The params array is kept as passed, without copying.
			_itemDescriptions = itemDescriptions;
		}

		protected override void OnRegister()
		{
			foreach (var item in this.ItemDescriptions)
			{
				MPSingletons.App.InstallComponent(
					"App.ProjectItemDescriptions",
					item,
					item);
			}
		}

		protected override void OnUnregister()
		{
			foreach (var item in this.ItemDescriptions)
			{
				MPSingletons.App.UninstallComponent("App.ProjectItemDescriptions", item);
			}
		}
	}
}

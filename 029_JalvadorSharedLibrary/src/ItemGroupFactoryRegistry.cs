/*
 * Provides delegate-backed group factories and two static registries that look them up. Each
 * registry maps a group type to a table of factories keyed by id. In each type's table, the
 * empty-string id is the fallback when a requested id has no entry of its own. The model registry
 * creates IItemGroup instances. The UI registry supplies context menus, a default action with its
 * description, and an icon, chosen by a group's Id and Type.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Jalvador.BaseLib;
using System.Windows.Resources;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Adapts a creation delegate to IItemGroupFactory and passes all arguments through unchanged.
	/// </summary>
	public class ItemGroupFactoryImpl : IItemGroupFactory
	{
		Func<string, string, IProject, IController, IItemGroup> _creator;

		public ItemGroupFactoryImpl(Func<string, string , IProject, IController, IItemGroup> creator)
		{
			_creator = creator;
		}

        public IItemGroup CreateGroup(string groupId, string groupName, IProject project, IController controller) => _creator(groupId, groupName, project, controller);
    }

	/// <summary>
	/// Adapts two delegates and two fixed values to IItemGroupUIFactory. The menu delegate receives
	/// the incoming menu with root, group and main window, and its result is returned as is.
	/// </summary>
	public class ItemGroupUIFactoryImpl : IItemGroupUIFactory
	{
		Func<ContextMenu, IItemGroup, IItemGroup, IMainWindow, ContextMenu> _creator;
		Func<IMainWindow, IItemGroup, bool> _defaultAction;
			
		public ItemGroupUIFactoryImpl(Func<ContextMenu, IItemGroup, IItemGroup, IMainWindow, ContextMenu> creator, Func<IMainWindow, IItemGroup, bool> defaultAction, string defaultGroupActionDescription, ResourceKey groupIcon)
		{
			_defaultAction = defaultAction;
			_creator = creator;
			DefaultGroupActionDescription = defaultGroupActionDescription;
			GroupIcon = groupIcon;
		}

		public string DefaultGroupActionDescription { get; }

        public ResourceKey GroupIcon { get; }

        public bool DefaultGroupAction(IMainWindow mw, IItemGroup group)
		{
			return _defaultAction(mw, group);
		}

		public ContextMenu UpdateContextMenu(ContextMenu menu, IItemGroup root, IItemGroup group, IMainWindow mainWindow)
		{
			return _creator(menu, root, group, mainWindow);
		}
	}

	public static class ItemGroupFactoryRegistry
	{
		static Dictionary<string, Dictionary<string, IItemGroupFactory>> _factories = new Dictionary<string, Dictionary<string, IItemGroupFactory>>();

		public static void RegisterFactory(string id, string groupType, IItemGroupFactory factory)
		{
			// Registering an id that already exists for the type replaces the earlier factory.
			if (!_factories.ContainsKey(groupType)) _factories[groupType] = new Dictionary<string, IItemGroupFactory>();
			_factories[groupType][id] = factory;
		}

		public static void UnregisterFactory(string id, string groupType)
		{
			if (_factories.ContainsKey(groupType))
			{
				var groupFactories = _factories[groupType];

				groupFactories.Remove(id);
				// The type entry is dropped once its last factory is removed, so later lookups for
				// that type throw.
				if (groupFactories.Count == 0) _factories.Remove(groupType);
			}
		}

		public static IItemGroupFactory GetFactory(string id, string groupType)
		{
			// Throws KeyNotFoundException when nothing is registered for the type. It also throws
			// when the id is unknown and the type has no empty-id fallback entry.
			var collection = _factories[groupType];

			if (collection.ContainsKey(id)) return collection[id];
			else return collection[string.Empty];
		}

        /// <summary>
        /// The id selects the factory and is also passed on as the new group's id.
        /// </summary>
        public static IItemGroup CreateGroup(string id, string groupType, string groupName, IProject project, IController controller = null)
            => GetFactory(id, groupType).CreateGroup(id, groupName, project, controller);
    }

	public static class ItemGroupUIFactoryRegistry
	{
		static Dictionary<string, Dictionary<string, IItemGroupUIFactory>> _factories = new Dictionary<string, Dictionary<string, IItemGroupUIFactory>>();

		public static void RegisterFactory(string id, string groupType, IItemGroupUIFactory factory)
		{
			if (!_factories.ContainsKey(groupType)) _factories[groupType] = new Dictionary<string, IItemGroupUIFactory>();
			_factories[groupType][id] = factory;
		}

		public static void UnregisterFactory(string id, string groupType)
		{
			if (_factories.ContainsKey(groupType))
			{
				var groupTypeFactories = _factories[groupType];

				groupTypeFactories.Remove(id);
				if (groupTypeFactories.Count == 0) _factories.Remove(groupType);
			}
		}

		/// <summary>
		/// Uses the same lookup as the model registry: the exact id first, then the type's empty-id
		/// entry, otherwise KeyNotFoundException.
		/// </summary>
		public static IItemGroupUIFactory GetFactory(string id, string groupType)
		{
			var collection = _factories[groupType];
			if (collection.ContainsKey(id)) return collection[id];
			else return collection[string.Empty];
		}

		public static ContextMenu BuildContextMenu(ContextMenu menu, IItemGroup root, IItemGroup group, IMainWindow mainWindow)
		{
			// When a root is given, its Id and Type choose the factory; otherwise the group's own
			// values do. Both root and group are handed to the factory.
			return GetFactory(root?.Id ?? group.Id, root?.Type ?? group.Type).UpdateContextMenu(menu, root, group, mainWindow);
		}

		public static string DefaultGroupActionDescription(IItemGroup group)
		{
			// Shares the id-then-fallback lookup, so an unregistered type throws before the null
			// check is reached.
			var factory = GetFactory(group.Id, group.Type);
			if (factory == null) return string.Empty;
			else return factory.DefaultGroupActionDescription;
		}

		public static ResourceKey GroupIcon(IItemGroup group)
		{
			// Looks up by the group's own Id, then falls back to the type's empty-id entry.
			return GetFactory(group.Id, group.Type).GroupIcon;
		}

	}
}

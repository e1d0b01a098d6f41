/*
 * Walks WPF resource dictionaries to turn SolidColorBrush and Pen values into ItemModels and to
 * map how dictionaries nest. EnumResources pushes each dictionary onto a parents stack, creates or
 * reuses a model for every value through GetOrCreateModel, records the stack as a path on that
 * model, then descends into merged dictionaries and pops. A duplicationCheck dictionary shared
 * across calls keeps one model per value. EnumerateDictionaries separately builds a
 * DictionaryInstance tree, and CountInstances sets on each node how many distinct dictionary
 * objects share its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.ColorTuner
{
    public class ResourceEnumerator
    {
        /// <summary>
        /// Node in the tree of merged dictionaries; its constructor links it into the parent's
        /// Children.
        /// </summary>
        public class DictionaryInstance
        {
            public DictionaryInstance Parent { get; private set; }
            public ResourceDictionary Dictionary { get; private set; }
            public int InstanceCount { get; set; }
            public List<DictionaryInstance> Children { get; } = new List<DictionaryInstance>();
            /// <summary>
            /// Falls back to the dictionary's type name when it has no Source, so all source-less
            /// dictionaries of one type share a single key in CountInstances.
            /// </summary>
            public string Src => this.Dictionary.Source?.ToString() ?? this.Dictionary.GetType().FullName;
            public DictionaryInstance(ResourceDictionary dict, DictionaryInstance parent)
            {
                this.Dictionary = dict;
                this.Parent = parent;
                if (this.Parent != null)
                {
                    this.Parent.Children.Add(this);
                }
            }
            public void DbgDump()
            {
                foreach (var child in this.Children)
                {
                    child.DbgDump();
                }
            }
        }

        /// <summary>
        /// A value already in duplicationCheck returns its existing model with newItem false, so
        /// the caller records another path without listing the model twice. Values other than
        /// SolidColorBrush or Pen return null and are not stored. A null duplicationCheck creates a
        /// new model every time.
        /// </summary>
        public static ItemModel GetOrCreateModel(object value, ResourceDictionary resourceDictionary, object key, ItemModel.UpdateVisualsNotifier redrawUI, Dictionary<object, ItemModel> duplicationCheck, out bool newItem)
        {
            ItemModel item = null;
            newItem = false;
            if (duplicationCheck == null || !duplicationCheck.TryGetValue(value, out item))
            {
                if (value is SolidColorBrush scb)
                {
                    item = new SolidColorBrushModel(scb, resourceDictionary, key, redrawUI);
                }
                else if (value is Pen pen)
                {
                    item = new PenModel(pen, resourceDictionary, key, redrawUI);
                }

                if (item != null)
                {
                    newItem = true;
                    if (duplicationCheck != null)
                    {
                        duplicationCheck.Add(value, item);
                    }
                }
            }
            return item;
        }

        public static void EnumResources(ResourceDictionary resourceDictionary, IList<ResourceDictionary> parents, ItemModel.UpdateVisualsNotifier redrawUI, bool recursive, List<ItemModel> items, Dictionary<object, ItemModel> duplicationCheck)
        {
            var dbgRoot = EnumerateDictionaries(resourceDictionary);
            CountInstances(dbgRoot);
            dbgRoot.DbgDump();

            if (parents == null)
            {
                parents = new List<ResourceDictionary>();
            }
            // parents works as a stack: pushed here and popped at the end, so after a full call
            // the caller's list is unchanged. For example, key K in merged dictionary A of the
            // application dictionary records the path [App, A].
            parents.Add(resourceDictionary);
            foreach (var key in resourceDictionary.Keys)
            {
                var value = resourceDictionary[key];
                var item = ResourceEnumerator.GetOrCreateModel(value, resourceDictionary, key, redrawUI, duplicationCheck, out bool newItem);
                if (item != null)
                {
                    // ToArray takes a snapshot of the stack; storing the list itself would pick up
                    // later pushes and pops.
                    item.DictionaryChain.Paths.Add(parents.ToArray());
                    if (newItem)
                    {
                        items.Add(item);
                    }
                }
            }
            if (recursive)
            {
                foreach (var dic in resourceDictionary.MergedDictionaries)
                {
                    EnumResources(dic, parents, redrawUI, true, items, duplicationCheck);
                }
            }
            // Removes the entry pushed above before returning to the caller.
            parents.RemoveAt(parents.Count - 1);
        }

        private static void EnumerateDictionaries(DictionaryInstance root)
        {
            foreach (ResourceDictionary dict in root.Dictionary.MergedDictionaries)
            {
                EnumerateDictionaries(new DictionaryInstance(dict, root));
            }
        }

        public static DictionaryInstance EnumerateDictionaries(ResourceDictionary root)
        {
            DictionaryInstance start = new DictionaryInstance(root, null);
            ResourceEnumerator.EnumerateDictionaries(start);
            return start;
        }

        /// <summary>
        /// Builds the tree for leaf's own resources, then walks visual parents to the first
        /// FrameworkElement ancestor. It builds that ancestor's tree recursively and appends leaf's
        /// tree to its root's Children, so the result is the topmost ancestor's tree. The appended
        /// node keeps a null Parent.
        /// </summary>
        public static DictionaryInstance EnumerateDictionaries(FrameworkElement leaf)
        {
            DictionaryInstance instances = EnumerateDictionaries(leaf.Resources);
            DependencyObject parent;
            DependencyObject current = leaf;
            while((parent=VisualTreeHelper.GetParent(current)) != null)
            {
                if(parent is FrameworkElement s)
                {
                    var next = EnumerateDictionaries(s);
                    next.Children.Add(instances);
                    return next;
                }
                current = parent;
            }
            return instances;
        }

        /// <summary>
        /// Groups nodes by Src in registry; the instances set makes sure a dictionary object
        /// reached twice is listed only once.
        /// </summary>
        public static void CountInstances(DictionaryInstance root, Dictionary<string, List<DictionaryInstance>> registry, HashSet<ResourceDictionary> instances)
        {

            string src = root.Src;
            
            if (!registry.TryGetValue(src, out var lst))
            {
                lst = new List<DictionaryInstance>();
                registry[src] = lst;
            }

            if(!instances.Contains(root.Dictionary))
            {
                lst.Add(root);
                instances.Add(root.Dictionary);
            }

            foreach (var child in root.Children)
            {
                CountInstances(child, registry, instances);
            }
        }

        public static void CountInstances(DictionaryInstance root)
        {
            HashSet<ResourceDictionary> instances = new HashSet<ResourceDictionary>();
            Dictionary<string, List<DictionaryInstance>> registry = new Dictionary<string, List<DictionaryInstance>>();
            CountInstances(root, registry, instances);
            foreach (var lst in registry.Values)
            {
                foreach (var instance in lst)
                {
                    // Every node with a given Src gets the count of distinct dictionaries with
                    // that Src, so one theme file loaded into two separate dictionaries gives both
                    // nodes a count of 2.
                    instance.InstanceCount = lst.Count;
                }
            }
        }
    }
}

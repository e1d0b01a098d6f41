/*
 * A singleton registry of hibernation managers keyed by the string form of a key. Documents, items
 * and XML are routed to the first registered manager that claims them. Registration stores a
 * manager under key.ToString(), and each lookup reads that same form; the XML path uses the
 * element name as the key. The search methods scan managers in dictionary order and return the
 * first match or null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    internal class HibernationManager : Singleton<HibernationManager>
    {
        public static void Register(Object key, IHibernationManager hibernator)
        {
            // Registering again under a key with the same string form replaces the earlier manager
            // without error.
            Instance._hibernators[key.ToString()] = hibernator;
        }

        public static bool Remove(Object key)
        {
            return Instance._hibernators.Remove(key.ToString());
        }

        public static IHibernationManager GetHibernatorByKey(object key)
        {
            // The indexer throws KeyNotFoundException when nothing is registered under this key.
            return Instance._hibernators[key.ToString()];
        }

        public static IHibernationManager FindHibernatorOf(IDocumentControl doc)
        {
            foreach (var h in Instance._hibernators.Values)
                if (h.IsHibernatorOf(doc))
                    return h;
            return null;
        }

        public static string GetHibernatorKeyOf(IDocumentControl doc)
        {
            foreach (var key in Instance._hibernators)
                if (key.Value.IsHibernatorOf(doc))
                    return key.Key.ToString();
            return null;
        }

        public static string GetHibernatorKey(IHibernationManager manager)
        {
            foreach (var key in Instance._hibernators)
                if (key.Value == manager)
                    return key.Key.ToString();
            return null;
        }

        public static IEnumerable<IHibernationManager> EnumHibernatorsFor(IItemBase item)
        {
            List<IHibernationManager> list = new List<IHibernationManager>();
            foreach (var h in Instance._hibernators.Values)
                if (h.IsEditorFor(item.Descriptor))
                    list.Add(h);
            return list;
        }

        public static IHibernatedContent CreateHibernation(IDocumentControl doc)
        {
            // Returns null both for a null document and for a document that no manager claims.
            if (doc == null)
                return null;
            IHibernationManager hm = FindHibernatorOf(doc);
            if (hm != null)
                return hm.CreateHibernation(doc);
            return null;
        }

        public static IHibernatedContent CreateHibernation(XElement xml)
        {
            // The element name must equal a registered key's string form; an unknown name throws.
            return Instance._hibernators[xml.Name.ToString()].CreateHibernation(xml);
        }

        public static IHibernatedContent CreateDefaultEditorFor(IItemBase prs, object parameter)
        {
            // The parameter is cast with "as", so a parameter that is not EditorOpenArgs reaches
            // the manager as null.
            foreach (var h in Instance._hibernators.Values)
                if (h.IsDefaultEditorFor(prs, parameter as EditorOpenArgs))
                    return h.CreateHibernation(prs, parameter as EditorOpenArgs);
            return null;
        }

        /// <summary>
        /// Every key stored here is a string from ToString, even though the dictionary is typed on
        /// Object.
        /// </summary>
        private Dictionary<Object, IHibernationManager> _hibernators = new Dictionary<Object, IHibernationManager>();
    }
}

/*
 * Keeps one process-wide map from string keys to hibernation managers, which save and restore
 * document editors. Lookups either scan that map for a manager that claims a document or item, or
 * index it directly by key or by XML element name. The manager registered first under the key
 * "Program" becomes the default text editor manager. CreateDefaultEditorFor consults that manager
 * only after every other manager has declined. Every member is static and works through the
 * Singleton instance, so all callers share the same registrations.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class HibernationManagerRegistry : Singleton<HibernationManagerRegistry>
    {
        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static void Register( object key, IHibernationManager hibernator )
        {
            // Keys are always stored as their ToString() text, so two different key objects with
            // the same text refer to the same entry.
            string strKey = key.ToString();

            // The indexer overwrites silently, so registering an existing key again replaces the
            // earlier manager.
            Instance._hibernators[strKey] = hibernator;

            // The default is set only once; a later "Program" registration replaces the map entry
            // but not the default, and Remove does not clear it either.
            if ( Instance._defaultTextEditorHibernator == null )
            {
                if( strKey == "Program" )
                {
                    Instance._defaultTextEditorHibernator = hibernator;
                }
            }
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static bool Remove( object key )
        {
            return Instance._hibernators.Remove( key.ToString() );
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static IHibernationManager GetHibernatorByKey( object key )
        {
            // The Dictionary indexer throws KeyNotFoundException for a key that was never
            // registered, unlike the Find and Get...Of methods, which return null.
            return Instance._hibernators[key.ToString()];
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static IHibernationManager FindHibernatorOf( IDocumentControl doc )
        {
            // When several managers claim the same document, the first one in dictionary
            // enumeration order wins.
            foreach ( var hibernator in Instance._hibernators.Values )
            {
                if ( hibernator.IsHibernatorOf( doc ) )
                {
                    return hibernator;
                }
            }
            return null;
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static string GetHibernatorKeyOf( IDocumentControl doc )
        {
            foreach ( var item in Instance._hibernators )
            {
                if ( item.Value.IsHibernatorOf( doc ) )
                {
                    return item.Key.ToString();
                }
            }
            return null;
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static string GetHibernatorKey( IHibernationManager manager )
        {
            foreach ( var item in Instance._hibernators )
            {
                if ( item.Value == manager )
                {
                    return item.Key.ToString();
                }
            }
            return null;
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static IEnumerable<IHibernationManager> EnumHibernatorsFor(IItemBase item)
        {
            // Every manager that can edit the item is collected into a new list, so callers can
            // enumerate it while registrations change.
            var hibernatorsFor = new List<IHibernationManager>();
            foreach (var hibernator in Instance._hibernators.Values)
            {
                if (hibernator.IsEditorFor(item))
                    hibernatorsFor.Add(hibernator);
            }
            return hibernatorsFor;
        }

         //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
       public static IHibernatedContent CreateHibernation( IDocumentControl doc )
        {
            // A null document gives null without touching the registry; so does a document that no
            // manager claims.
            if ( doc == null )
            {
                return null; 
            }

            var hibernator = FindHibernatorOf( doc );
            if ( hibernator != null )
            {
                return hibernator.CreateHibernation( doc );
            }

            return null;
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static IHibernatedContent CreateHibernation( XElement xml )
        {
            // The XML element name must equal a registered key; otherwise the indexer throws
            // instead of returning null.
            return Instance._hibernators[xml.Name.ToString()].CreateHibernation( xml );
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static IHibernatedContent CreateDefaultEditorFor(IItemBase item, EditorOpenArgs args )
        {
            foreach ( var hibernator in Instance._hibernators.Values )
            {
                // The default text editor manager is skipped here, so any specialised manager that
                // accepts the item takes precedence over it.
                if ( hibernator != Instance._defaultTextEditorHibernator && hibernator.IsDefaultEditorFor( item, args ) )
                {
                    return hibernator.CreateHibernation( item, args );
                }
            }

            // The default is a fallback only, and it must still accept the item; if no manager
            // accepts it, the result is null.
            if ( Instance._defaultTextEditorHibernator != null && Instance._defaultTextEditorHibernator.IsDefaultEditorFor(item, args))
            {
                return Instance._defaultTextEditorHibernator.CreateHibernation( item, args );
            }
            
            return null;
        }

        //–––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
        public static IHibernatedContent CreateTextEditorFor(IItemBase item, EditorOpenArgs args )
        {
            foreach (var hibernator in Instance._hibernators.Values)
            {
                // This ignores IsDefaultEditorFor and picks the first text-capable manager that
                // can edit the item at all.
                if (hibernator.IsEditorFor(item) && hibernator.IsTextEditor)
                {
                    return hibernator.CreateHibernation(item, args);
                }
            }

            return null;
        }

        private IHibernationManager _defaultTextEditorHibernator;

        /// <summary>
        /// The key type is object, but Register and every lookup use string keys only.
        /// </summary>
        private Dictionary<object, IHibernationManager> _hibernators = new Dictionary<object, IHibernationManager>();
    }
}

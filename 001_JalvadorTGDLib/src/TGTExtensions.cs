/*
 * Walks the components recorded in a TGT and hands each browsable, used property or event that
 * also has a TypeDescriptor entry on the loaded .NET type to a caller-supplied callback. The
 * per-type methods find the component with FindComponent and look up each descriptor by member
 * name. A callback returning false stops the walk at once, and that false is passed back to the
 * caller. The object overloads go through the instance's runtime type. The "All" variants resolve
 * each component's assembly-qualified type name and skip types that cannot be loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Jalvador.TGDLib;

namespace Jalvador.TGDLib
{
    using EnumeratePropAction = Func<Component, Property, PropertyDescriptor, bool>;
    using EnumerateEventAction = Func<Component, Event, EventDescriptor, bool>;

    public static class TGTExtensions
    {
        public static bool EnumeratePropertiesOf(this TGT tgt, Type type, EnumeratePropAction enumerator)
        {
            // A null type, or a type with no recorded component, counts as a completed walk and
            // returns true.
            if (type == null) return true;

            Component c;
            if ((c = tgt.FindComponent(type)) == null) return true;

            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(type);
            HashSet<string> hshChecked = new HashSet<string>();
            foreach(Property p in c.Properties)
            {
                if (p.IsBrowsable && p.IsUsed)
                {
                    // Repeated member names are reported once. A name is marked only after its
                    // descriptor is found.
                    if (hshChecked.Contains(p.Name)) continue;

                    // The recorded member and the runtime descriptor are matched by name. A member
                    // with no descriptor on the type is skipped.
                    PropertyDescriptor pd = pdc[p.Name];
                    if (pd != null)
                    {
                        hshChecked.Add(p.Name);
                        if (!enumerator(c, p, pd)) return false;
                    }
                }
            }
            return true;
        }

        public static bool EnumeratePropertiesOf(this TGT tgt, object instance, EnumeratePropAction enumerator)
        {
            // A null instance is treated as nothing to enumerate, so the result is true.
            return instance == null || tgt.EnumeratePropertiesOf(instance.GetType(), enumerator);
        }

        public static bool EnumerateAllProperties(this TGT tgt, EnumeratePropAction enumerator)
        {
            foreach(var item in tgt.Components)
            {
                // Type.GetType returns null when the name cannot be resolved. That component is
                // skipped rather than ending the walk.
                Type type = Type.GetType(item.AssemblyQualifiedTypeName);
                if(type == null) continue;
                if (!tgt.EnumeratePropertiesOf(type, enumerator)) return false;
            }
            return true;
        }

        public static bool EnumerateEventsOf(this TGT tgt, Type type, EnumerateEventAction enumerator)
        {
            if(type == null) return true;
            
            Component c;
            if((c = tgt.FindComponent(type)) == null) return true;

            HashSet<string> hshChecked = new HashSet<string>();
            EventDescriptorCollection edc = TypeDescriptor.GetEvents(type);
            foreach(Event e in c.Events)
            {
                if (e.IsBrowsable && e.IsUsed)
                {
                    // Events follow the same name-deduplication rule as properties.
                    if (hshChecked.Contains(e.Name)) continue;

                    EventDescriptor ed = edc[e.Name];
                    if (ed != null)
                    {
                        hshChecked.Add(e.Name);
                        if (!enumerator(c, e, ed)) return false;
                    }
                }
            }
            return true;
        }

        public static bool EnumerateEventsOf(this TGT tgt, object instance, EnumerateEventAction enumerator)
        {
            return instance == null || tgt.EnumerateEventsOf(instance.GetType(), enumerator);
        }

        public static bool EnumerateAllEvents(this TGT tgt, EnumerateEventAction enumerator)
        {
            foreach (var item in tgt.Components)
            {
                Type type = Type.GetType(item.AssemblyQualifiedTypeName);
                if (type == null) continue;
                if (!tgt.EnumerateEventsOf(type, enumerator)) return false;
            }
            return true;
        }
    }
}

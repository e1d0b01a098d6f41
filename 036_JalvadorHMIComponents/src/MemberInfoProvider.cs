/*
 * Builds and caches tables of component property and event descriptors, gathered lazily from two
 * sources: the controls hosted in the editor and the components of the TGT filter's parent TGT.
 * ScanEditor runs again on every lookup miss and on each read of the All* properties, but it adds
 * only types not yet registered. ScanTGT runs its walk once, guarded by _tgtScanned. Name lookups
 * and per-type lookups check the caches first, then the editor, then the TGT. The flat name tables
 * keep the first descriptor seen for each name, so a name shared by several types resolves to
 * whichever type was scanned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Design;
using System.Windows;
using Jalvador.HMIComponents.Editor;
using ContentHost = Jalvador.HMIComponents.Editor.ContentHost;
using System.Diagnostics;
using Jalvador.TGDLib;
using System.ComponentModel;

namespace Jalvador.HMIComponents
{
    public class MemberInfoProvider
    {
        Editor.HMIEditor _editor;
        /// <summary>
        /// Flat map from member name to descriptor across all scanned types; an entry, once stored,
        /// is never replaced by a later type's descriptor of the same name.
        /// </summary>
        Dictionary<string, PropertyDescriptor> _properties = new Dictionary<string, PropertyDescriptor>();
        Dictionary<string, EventDescriptor> _events = new Dictionary<string, EventDescriptor>();
        /// <summary>
        /// Per-type property and event lists keyed by type name; a key present here is skipped by
        /// both scans, so a type's lists are built once and not refreshed.
        /// </summary>
        Dictionary<string, Tuple<List<PropertyDescriptor>, List<EventDescriptor>>> _registeredControls = new Dictionary<string, Tuple<List<PropertyDescriptor>, List<EventDescriptor>>>();
        /// <summary>
        /// Set at the end of ScanTGT and never reset, so TGT components whose type failed to
        /// resolve are not tried again.
        /// </summary>
        bool _tgtScanned = false;

        public MemberInfoProvider(HMIEditor editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// Walks every editor host that has content and registers each content type not seen
        /// before, taking its member lists from that host's property and event hosts; a host whose
        /// type is already registered, by either scan, adds nothing.
        /// </summary>
        void ScanEditor()
        {
            foreach (var h in _editor.Hosts)
            {
                if (h.Content == null) continue;

                var typeName = h.Content.GetType().FullName;
                if (!_registeredControls.ContainsKey(typeName))
                {
                    var pdl = new List<PropertyDescriptor>();

                    Debug.WriteLine($"MemberInfoProvider:ScanEditor(): Scanning {typeName}");
                    foreach (var p in h.PropertyHosts)
                    {
                        // Keyed by the TGT info name rather than the descriptor's own name; an
                        // entry already stored from another type is kept.
                        if(!_properties.ContainsKey(p.TGTInfo.Name))
                        {
                            _properties[p.TGTInfo.Name] = p.Descriptor;
                        }
                        pdl.Add(p.Descriptor);
                    }

                    var edl = new List<EventDescriptor>();
                    foreach (var e in h.EventHosts)
                    {
                        if (!_events.ContainsKey(e.TGTInfo.Name))
                        {
                            _events[e.TGTInfo.Name] = e.Descriptor;
                        }
                        edl.Add(e.Descriptor);
                    }
                    _registeredControls[typeName] = Tuple.Create(pdl, edl);
                    // Sorting after the tuple is created still reorders the stored list, because
                    // the tuple holds this same list instance.
                    SortByName(pdl);
                }
            }
        }

        /// <summary>
        /// Both scans run before the read, so the result covers all current editor hosts plus the
        /// TGT; the array follows dictionary order and is not sorted by name.
        /// </summary>
        public PropertyDescriptor[] AllProperties {
            get
            {
                ScanEditor();
                ScanTGT();
                return _properties.Values.ToArray();
            }
        }

        public EventDescriptor[] AllEvents {
            get
            {
                ScanEditor();
                ScanTGT();
                return _events.Values.ToArray();
            }
        }

        /// <summary>
        /// Sorts in place by ordinal, case-sensitive comparison of names, so "Zoom" comes before
        /// "alpha" because 'Z' (90) is less than 'a' (97).
        /// </summary>
        public static void SortByName<TDescriptor>(List<TDescriptor> list) where TDescriptor: MemberDescriptor
        {
            list.Sort((TDescriptor x, TDescriptor y) => string.CompareOrdinal(x.Name, y.Name));
        }

        /// <summary>
        /// Resolves a name in three widening steps: cached table, rescanned editor, then the TGT if
        /// it has not been scanned yet. Returns null when all three miss; a later call rescans the
        /// editor again but never the TGT.
        /// </summary>
        public PropertyDescriptor GetProperty(string name)
        {
            PropertyDescriptor r;
            if(!_properties.TryGetValue(name, out r))
            {
                ScanEditor();
                if (!_properties.TryGetValue(name, out r))
                {
                    if(!_tgtScanned)
                    {
                        ScanTGT();
                        _properties.TryGetValue(name, out r);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Same three-step lookup as GetProperty, run against the event table.
        /// </summary>
        public EventDescriptor GetEvent(string name)
        {
            EventDescriptor r;
            if(!_events.TryGetValue(name, out r))
            {
                ScanEditor();
                if(!_events.TryGetValue(name, out r))
                {
                    if (!_tgtScanned)
                    {
                        ScanTGT();
                        _events.TryGetValue(name, out r);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Returns the cached list itself rather than a copy, or null when neither scan registered
        /// the type. Lists built from the editor come from the host's property hosts; lists built
        /// from the TGT hold only used, non-hidden properties.
        /// </summary>
        public IEnumerable<PropertyDescriptor> GetPropertiesForType(string typeName)
        {
            Tuple<List<PropertyDescriptor>, List<EventDescriptor>> types = null;

            //first check editor to see if type has an instance in current page
            if (!_registeredControls.TryGetValue(typeName, out types))
            {
                ScanEditor();
                if (!_registeredControls.TryGetValue(typeName, out types))
                {
                    if (!_tgtScanned)
                    {
                        ScanTGT();
                        _registeredControls.TryGetValue(typeName, out types);
                    }
                }
            }

            if (types != null) return types.Item1;
            return null;
        }

        /// <summary>
        /// Same lookup as GetPropertiesForType, returning the event half of the cached pair, or
        /// null for an unknown type.
        /// </summary>
        public IEnumerable<EventDescriptor> GetEventsForType(string typeName)
        {
            Tuple<List<PropertyDescriptor>, List<EventDescriptor>> types = null;

            //first check editor to see if type has an instance in current page
            if (!_registeredControls.TryGetValue(typeName, out types))
            {
                ScanEditor();
                if (!_registeredControls.TryGetValue(typeName, out types))
                {
                    if (!_tgtScanned)
                    {
                        ScanTGT();
                        _registeredControls.TryGetValue(typeName, out types);
                    }
                }
            }

            if (types != null) return types.Item2;
            return null;
        }

        /// <summary>
        /// Registers each TGT component type not already registered, keeping only the members the
        /// TGT marks as used, then sets _tgtScanned so the walk is done only once.
        /// </summary>
        void ScanTGT()
        {
            if (!_tgtScanned)
            {
                foreach (var comp in _editor.TGTFilter.ParentTGT.Components)
                {
                    if (!_registeredControls.ContainsKey(comp.TypeName))
                    {
                        Debug.WriteLine($"MemberInfoProvider:ScanTGT(): Scanning {comp.TypeName}");
                        // A type that cannot be resolved is skipped without being registered, so
                        // per-type lookups for it return null.
                        var type = LoadedAssembly.ResolveType(comp.AssemblyName, comp.TypeName);
                        if (type!=null)
                        {
                            //get list of all the properties used in the TGT for the type in question
                            var ps = new HashSet<string>();
                            foreach (Property p in comp.Properties)
                            {
                                if (p.IsUsed && !p.IsHidden)
                                {
                                    ps.Add(p.Name);
                                }
                            }

                            var ps1 = new List<PropertyDescriptor>();
                            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(type))
                            {
                                if (ps.Contains(p.Name))
                                {
                                    if (!_properties.ContainsKey(p.Name))
                                    {
                                        _properties[p.Name] = p;
                                    }
                                    // Removing the matched name lets only the first descriptor
                                    // with that name into this type's list. For example, with A
                                    // used, B used but hidden, and C unused, the list ends up
                                    // holding only A's descriptor.
                                    ps.Remove(p.Name);
                                    ps1.Add(p);
                                }
                            }
                            SortByName(ps1);
                            
                            ps = new HashSet<string>();
                            foreach (Event e in comp.Events)
                            {
                                // Events are filtered on IsUsed alone; unlike properties, there is
                                // no hidden check.
                                if (e.IsUsed)
                                {
                                    ps.Add(e.Name);
                                }
                            }

                            var ps2 = new List<EventDescriptor>();
                            foreach (EventDescriptor e in TypeDescriptor.GetEvents(type))
                            {
                                if (ps.Contains(e.Name))
                                {
                                    if (!_events.ContainsKey(e.Name))
                                    {
                                        _events[e.Name] = e;
                                    }
                                    ps.Remove(e.Name);
                                    ps2.Add(e);
                                }
                            }
                            SortByName(ps1);

                            _registeredControls[comp.TypeName] = Tuple.Create(ps1, ps2);
                        }
                    }
                }
                // Set after the loop, so a walk that throws partway leaves the flag false and the
                // next lookup walks again.
                _tgtScanned = true;
            }
        }
    }
}

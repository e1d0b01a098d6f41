/*
 * Holds a per-component display order of properties and events and reads and writes it as XML. It
 * can also reconcile that order with a list of components. UILayout keeps one ComponentUILayout
 * per component type in list order. Each ComponentUILayout maps member names to OrderInfo, whose
 * Order values are expected to run 0..Count-1 with no gaps. Reading numbers entries by their XML
 * position. Writing emits them back in Order sequence. SychWith drops layouts for types no longer
 * present and appends layouts for new used components. It then rebuilds each layout so that it
 * holds exactly the used member names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;
using System.Xml;
using Jalvador.BaseLib;

namespace Jalvador.TGDLib
{
    public class UILayout
    {
        public const string s_keyUILayout = "UILayout";
        private const string s_keyComponentOrder = "ComponentOrder";
        private const string s_keyComponent = "Component";
        private const string s_keyEntry = "Entry";

        public List<ComponentUILayout> ComponentOrder { get; private set; }

        public UILayout()
        {
            ComponentOrder = new List<ComponentUILayout>();
        }

        public void Clear()
        {
            ComponentOrder.Clear();
        }

        public void ReadFromXml(XmlReader reader)
        {
            // Clearing first makes reading replace the current content instead of merging into it.
            Clear();

            reader.ReadXmlNode(null, r =>
                {
                    // Only ComponentOrder children are accepted. Any other child name is answered
                    // with ErrorUnknownAttributeOrElement.
                    if (r.Name != s_keyComponentOrder) return XmlNodeReadResult.ErrorUnknownAttributeOrElement;
                    ReadComponentOrderFromXml(r);
                    return XmlNodeReadResult.OK;
                });
        }

        private void ReadComponentOrderFromXml(XmlReader reader)
        {
            ComponentOrder.Clear();

            reader.ReadXmlNode(null, r =>
            {
                if (r.Name != s_keyComponent) return XmlNodeReadResult.ErrorUnknownAttributeOrElement;
                ComponentUILayout c_l = new ComponentUILayout();
                c_l.ReadFromXml(r);
                // Order becomes the component's position in the list, replacing the default of -1.
                c_l.Order = ComponentOrder.Count;
                ComponentOrder.Add(c_l);
                return XmlNodeReadResult.OK;
            });
        }
        
        private void ReadComponentUILayoutFromXml(XmlReader reader)
        {
            reader.ReadXmlNode(null, r =>
            {
                if (r.Name != s_keyComponent) return XmlNodeReadResult.ErrorUnknownAttributeOrElement;
                ReadComponentUILayoutFromXml(r);
                return XmlNodeReadResult.OK;
            });
        }

        public void WriteToXml(IXmlWriter x)
        {
            x.WriteStartElement(s_keyUILayout);
            // An empty list still writes an empty UILayout element, just without a ComponentOrder
            // child.
            if (ComponentOrder.Count > 0)
            {
                x.WriteStartElement(s_keyComponentOrder);
                foreach (ComponentUILayout c_ui in ComponentOrder) c_ui.WriteToXml(x);
                x.WriteEndElement();
            }
            x.WriteEndElement();
        }

        public static bool IsValidComponent(Component c)
        {
            return c.IsUsed;
        }

        public static bool IsValid(Member p)
        {
            return p.IsUsed;
        }

        /// <summary>
        /// Returns true if any layout was removed, added or had its member entries changed.
        /// </summary>
        public bool SychWith(IList<Component> components)
        {
            bool isModified = false;

            // Indicates that all valid components inside the UILayout are present.
            List<Component> lToCheck = new List<Component>(components);
            // i advances only on a match, because RemoveAt moves the next layout into slot i.
            for(int i=0; i<ComponentOrder.Count; )
            {
                // A matched component is removed from lToCheck, so each component pairs with at
                // most one layout. A second layout of the same type is dropped when only one such
                // component exists.
                int j = lToCheck.FindIndex(c => c.TypeName == ComponentOrder[i].TypeName);
                if (j >= 0)
                {
                    // Component found. Remove from the list to check.
                    lToCheck.RemoveAt(j);
                    ++i;
                    continue;
                }
                else
                {
                    // Invalid componen in UILayout. Remove.
                    ComponentOrder.RemoveAt(i);
                    isModified = true;
                }
            }

            // Add new components
            foreach (Component c in lToCheck)
            {
                // Only new components are filtered by validity. Layouts already matched above are
                // kept even if their component is not used.
                if (IsValidComponent(c))
                {
                    ComponentUILayout newCUI = new ComponentUILayout();
                    newCUI.TypeName = c.TypeName;
                    ComponentOrder.Add(newCUI);
                    isModified = true;
                }
            }
            
            // Now everything valid is in UILayout, but hhave to check valid properties and eventsd.
            HashSet<string> hshNames = new HashSet<string>();
            foreach (Component c in components)
            {
                if (IsValidComponent(c))
                {
                    // The set is rebuilt for each component, because SyncPropertiesWith consumes
                    // the names it finds.
                    hshNames.Clear();

                    foreach (Property p in c.Properties) if (IsValid(p)) hshNames.Add(p.Name);
                    // Properties and events share one name set, so a property and an event with
                    // the same name end up as one entry.
                    foreach (Event e in c.Events) if (IsValid(e)) hshNames.Add(e.Name);

                    ComponentUILayout c_l = ComponentOrder.FirstOrDefault(x => x.TypeName == c.TypeName);
                    if (c_l != null)
                    {
                        isModified |= ComponentUILayout.SyncPropertiesWith(hshNames, c_l.PropertyOrder);
                    }
                }
            }

            return isModified;
        }

        [DebuggerDisplay("{TypeName}")]
        public class ComponentUILayout
        {
            private const string s_keyType = "Type";
            private const string s_keyPropertyOrder = "PropertyOrder";
            
            public string TypeName { get; set; }
            /// <summary>
            /// Stays -1 for layouts created in SychWith. Only reading assigns a position.
            /// </summary>
            public int Order { get; set; } = -1;
            public Dictionary<string, OrderInfo> PropertyOrder { get; private set; }

            public ComponentUILayout()
            {
                PropertyOrder = new Dictionary<string, OrderInfo>();
            }

            public void Clear()
            {
                PropertyOrder.Clear();
            }

            public void ReadFromXml(XmlReader reader)
            {
                Clear();

                reader.ReadXmlNode(
                    (n, v) =>
                        {
                            // Only the Type attribute is used. Other attributes are accepted and
                            // ignored.
                            if (n == s_keyType) TypeName = v;
                            return XmlNodeReadResult.OK;
                        },
                    r =>
                        {
                            if (r.Name != s_keyPropertyOrder) return XmlNodeReadResult.ErrorUnknownAttributeOrElement;
                            ReadPropertyOrderFromXml(r);
                            return XmlNodeReadResult.OK;
                        });
            }

            private void ReadPropertyOrderFromXml(XmlReader reader)
            {
                PropertyOrder.Clear();

                // The counter is captured by the lambda and gives each entry its position.
                int order = 0;
                reader.ReadXmlNode(null,
                    r =>
                        {
                            if (r.Name != s_keyEntry) return XmlNodeReadResult.ErrorUnknownAttributeOrElement;
                            OrderInfo oi = OrderInfo.FromXml(r, order++);
                            // A repeated name gives back its number, which keeps the orders
                            // contiguous. For example, entries A, B, A, C give A=0, B=1, C=2.
                            if (PropertyOrder.ContainsKey(oi.Name))
                                --order;
                            else
                                PropertyOrder[oi.Name] = oi;
                            return XmlNodeReadResult.OK;
                        });
            }

            public void WriteToXml(IXmlWriter x)
            {
                x.WriteStartElement(s_keyComponent);
                x.WriteAttributeString(s_keyType, TypeName);
                
                WritePropertyOrderToXml(x);

                x.WriteEndElement();
            }

            private void WritePropertyOrderToXml(IXmlWriter x)
            {
                if (PropertyOrder.Count > 0)
                {
                    x.WriteStartElement(s_keyPropertyOrder);

                    OrderInfo[] orderInfos = new OrderInfo[PropertyOrder.Count];
                    // Each entry is placed at its Order index, so Order values must lie within
                    // 0..Count-1. Release builds skip any empty slots.
                    foreach (OrderInfo oi in PropertyOrder.Values) orderInfos[oi.Order] = oi;
                    // Ensure that there are no holes.
                    System.Diagnostics.Debug.Assert(!orderInfos.Contains(null));

                    for (int i = 0; i < orderInfos.Length; ++i)
                        if (orderInfos[i] != null)
                            orderInfos[i].WriteToXml(x);

                    x.WriteEndElement();
                }
            }

            /// <summary>
            /// Keeps the entries whose names are allowed and renumbers them from 0 in their old
            /// order. Allowed names without an entry are appended. allowedNames is emptied of the
            /// names that already had entries. Returns true if anything was dropped or added.
            /// </summary>
            public static bool SyncPropertiesWith(HashSet<string> allowedNames, Dictionary<string, OrderInfo> target)
            {
                bool isModifed = false;

                int filledItems = 0;
                OrderInfo[] sortedTarget = new OrderInfo[target.Count];
                List<OrderInfo> unspooledItems = new List<OrderInfo>();

                foreach (var kv in target)
                {
                    if (allowedNames.Contains(kv.Value.Name))
                    {
                        allowedNames.Remove(kv.Value.Name);
                        // Indexing by Order relies on every existing Order lying within
                        // 0..Count-1.
                        sortedTarget[kv.Value.Order] = kv.Value;
                        filledItems++;
                    }
                }

                // For example, target {A:0, B:1, C:2} with allowed {A, C, D} drops B, so 2 filled
                // is not 3, and D remains, so the result is true. The rebuilt target is A=0, C=1,
                // D=2.
                isModifed = filledItems != target.Count || allowedNames.Count > 0;

                target.Clear();
                int order = 0;
                for (int i = 0; i < sortedTarget.Length; ++i)
                {
                    if (sortedTarget[i] != null)
                    {
                        sortedTarget[i].Order = order++;
                        target[sortedTarget[i].Name] = sortedTarget[i];
                    }
                }

                // New names are numbered in HashSet enumeration order, which is not guaranteed to
                // match any input order.
                foreach (var item in allowedNames)
                {
                    target[item] = new OrderInfo(item, order++, null);
                }

                return isModifed;
            }
        }

        public class OrderInfo
        {
            public readonly string Name;
            public int Order { get; set; }
            public string Group { get; set; }

            private const string s_keyGroup = "Group";

            public OrderInfo(string name, int order, string group)
            {
                // An Entry element with no text reaches this check through FromXml and throws.
                if (string.IsNullOrEmpty(name)) 
                    throw new ArgumentException(Properties.Localizable.StrArgumentCannotBeNullOrEmpty, nameof(name));

                Name = name;
                Order = order;
                Group = group;
            }

            public static OrderInfo FromXml(XmlReader reader, int order)
            {
                string groupName = null;
                string name = null;
                reader.ReadXmlNode(
                    (n, v) =>
                        {
                            // Only a non-empty Group attribute is accepted, matched
                            // case-insensitively. An empty Group or any other attribute is
                            // reported as unknown.
                            if (string.Compare(n, s_keyGroup, StringComparison.OrdinalIgnoreCase) == 0 &&
                                !string.IsNullOrEmpty(v))
                            {
                                groupName = v;
                                return XmlNodeReadResult.OK;
                            }
                            return XmlNodeReadResult.ErrorUnknownAttributeOrElement;
                        },
                    n => XmlNodeReadResult.ErrorUnknownAttributeOrElement,
                    t => name = t);
                return new OrderInfo(name, order, groupName);
            }

            public void WriteToXml(IXmlWriter x)
            {
                x.WriteStartElement(s_keyEntry);
                // Group is omitted when empty, matching how FromXml ignores an absent group.
                if(!string.IsNullOrEmpty(Group)) x.WriteAttributeString(s_keyGroup, Group);
                x.WriteValue(Name);
                x.WriteEndElement();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Media;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Collects the control types, images, colours and global variables referenced by
    /// designs, pages, components and their styles, events and bindings.
    /// Only the collections that are not null are filled.
    /// </summary>
    public class ReferencedElementsQuery
    {
        public HashSet<string> TypesInUse;
        public HashSet<string> ImagesInUse;
        public ColorCollection ColorsInUse;
        public HashSet<string> GlobalVariablesInUse;

        /// <summary>
        /// Query the elements used by the TGD data, which is handled as a ComponentDescriptor.
        /// </summary>
        public void QueryElementsInUse(TGDData tgd)
        {
            // TGDData is walked as a ComponentDescriptor, so the whole design tree is covered from
            // its root.
            QueryElementsInUse((ComponentDescriptor)tgd);
        }

        /// <summary>
        /// Query the global variables referenced by the source of a TGD Binding object.
        /// </summary>
        public void QueryElementsInUse(TGDData.Binding b)
        {
            if (b == null || !b.HasValue) return;
            int start = 0;
            int len = b._mcSource.Length;
            // Add to variable names in use, if need
            if (GlobalVariablesInUse != null)
            {
                // Finds each UI reference in the source string in turn; the loop ends when none is
                // left or the end has moved to zero or below.
                while ((len > 0) && (start < len) && (start = Utilities.GetUIRefStart(b._mcSource, start, len - start)) >= 0)
                {
                    // The returned end position becomes the new limit and the next search starts
                    // one character past it.
                    len = Utilities.GetUIRefEnd(b._mcSource, start, len, 0, (str, s, e, d, border) =>
                    {
                        // The border is trimmed from both ends, so a reference spanning 10
                        // characters with a border of 1 gives an 8-character name.
                        if (Utilities.CanBeRefPart(str, s + border, e - s - 2 * border))
                            GlobalVariablesInUse.Add(str.Substring(s + border, e - s - 2 * border));
                    });
                    start = len + 1;
                }
            }
        }

        /// <summary>
        /// Query the elements used by a TGD value holder and all the value holders it contains.
        /// </summary>
        public void QueryElementsInUse(ITGDValueHolder val)
        {
            if (val != null)
            {
                val.ExecuteActionRecursive(valueHolder =>
                {
                    // Each callback checks one value holder; each collection is filled only when
                    // it is not null.
                    if (valueHolder == null) return;
                    if (TypesInUse != null)
                    {
                        if (valueHolder is ComponentValueHolder cvh)
                        {
                            TypesInUse.Add(cvh.Descriptor.ControlType);
                        }
                    }
                    if (ImagesInUse != null)
                    {
                        if (valueHolder.IsImageType())
                        {
                            // An image-type holder is taken to be a SimpleValueHolder, and its
                            // value is the image URL; empty URLs are skipped.
                            string url = (valueHolder as SimpleValueHolder).Value;
                            if (!string.IsNullOrEmpty(url))
                                ImagesInUse.Add(url);
                        }
                    }
                    if (ColorsInUse != null)
                    {
                        if (valueHolder.IsColorType())
                        {
                            // The value is built as a System.Drawing colour and converted to a WPF
                            // colour with the same alpha and RGB; other result types are ignored.
                            object c = valueHolder.ConstructValue(null);
                            if (c is System.Drawing.Color drCol)
                            {
                                ColorsInUse.Add(Color.FromArgb(drCol.A, drCol.R, drCol.G, drCol.B));
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Query the element used as a value or a binding in TGD Property object.
        /// </summary>
        public void QueryElementsInUse(ComponentDescriptor.Property prop)
        {
            if (prop.Value != null)
                QueryElementsInUse(prop.Value);
            if (prop.Binding != null)
                QueryElementsInUse(prop.Binding);
        }

        /// <summary>
        /// Query the element used as a EventData object, in an event setter, in TGD Style object
        /// </summary>
        public void QueryElementsInUse(TGDData.Style.EventSetter es)
        {
            QueryElementsInUse(es.EventData);
        }

        /// <summary>
        /// Query the element used as a value or binding object in an variable setter in TGD Style object
        /// </summary>
        public void QueryElementsInUse(TGDData.Style.VarSetter vs)
        {
            if (vs.Value != null)
                QueryElementsInUse(vs.Value);
            // Unlike for property bindings, only a valid binding is scanned here.
            if (vs.Binding != null && vs.Binding.IsValid)
                QueryElementsInUse(vs.Binding);
        }

        /// <summary>
        /// Query the element used in a TGD ComponentDescriptor.
        /// </summary>
        public void QueryElementsInUse(ComponentDescriptor cd)
        {
            if (TypesInUse != null)
            {
                TypesInUse.Add(cd.ControlType);
            }
            foreach (ComponentDescriptor.Property prop in cd.Properties)
            {
                // A property with a value or a binding is scanned; one with neither is skipped.
                if (prop.Value != null || prop.Binding.HasValue)
                    QueryElementsInUse(prop);
            }
            foreach (TGDData.Style style in cd.Styles)
            {
                foreach (TGDData.Style.ISetter setter in style.Setters)
                {
                    // Setter types other than these three are ignored.
                    if (setter is TGDData.Style.PropSetter ps)
                        QueryElementsInUse(ps);
                    else if (setter is TGDData.Style.EventSetter es)
                        QueryElementsInUse(es);
                    else if (setter is TGDData.Style.VarSetter vs)
                        QueryElementsInUse(vs);
                }
            }
            foreach (ComponentDescriptor.Event e in cd.Events)
            {
                QueryElementsInUse(e);
            }
            // Descendants are handled by recursion, so a very deep tree uses deep call nesting.
            if (cd.Children != null)
            {
                foreach (ComponentDescriptor child in cd.Children)
                    QueryElementsInUse(child);
            }
        }

        /// <summary>
        /// Query the element used as an action in TGD event action list.
        /// </summary>
        public void QueryElementsInUse(ComponentDescriptor.Event ev)
        {
            foreach (ComponentDescriptor.EventAction action in ev.Actions)
            {
                QueryElementsInUse(action);
            }
        }

        /// <summary>
        /// Query the element used in an action string.
        /// </summary>
        public void QueryElementsInUse(ComponentDescriptor.EventAction a)
        {
            int start = 0;
            int len = a.Action.Length;
            // Add to variable names in use, if need
            if (GlobalVariablesInUse != null)
            {
                // Same scan as for binding sources, applied to the action text.
                while ((len > 0) && (start < len) && (start = Utilities.GetUIRefStart(a.Action, start, len - start)) >= 0)
                {
                    len = Utilities.GetUIRefEnd(a.Action, start, len, 0, (str, s, e, d, border) =>
                    {
                        if (Utilities.CanBeRefPart(str, s + border, e - s - 2 * border))
                            GlobalVariablesInUse.Add(str.Substring(s + border, e - s - 2 * border));
                    });
                    start = len + 1;
                }
            }
        }

        /// <summary>
        /// Query the element used by the data of the page.
        /// </summary>
        public void QueryElementsInUse(PageItem page)
        {
            // The page data is looked up by name in its owning design; a page with no data adds
            // nothing.
            TGDData data = page.Design.Owner.GetPage(page.Page.Name);
            if (data != null)
                QueryElementsInUse(data);
        }
        /// <summary>
        /// Query the element used by an entire HMI Design (by querying each page).
        /// </summary>
        public void QueryElementsInUse(DesignItem design)
        {
            foreach (PageItem p in design.Pages)
                QueryElementsInUse(p);
        }
    }
}

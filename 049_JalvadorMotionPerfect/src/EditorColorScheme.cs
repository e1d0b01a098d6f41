/*
 * Holds the editor's user-adjustable colors as named groups of HighlightingColor objects, shared
 * through one process-wide instance. Each group starts from a default XSHD definition and is then
 * overlaid with a per-group XSHD file in the application data folder. The overlay changes the
 * existing color objects in place, so anyone holding them sees the new values. SaveScheme writes
 * each group back to its file, ReloadScheme reapplies those files and LoadDefaults reapplies the
 * defaults. None of these raise SchemeChanged; callers do that through RaiseSchemeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICSharpCode.AvalonEdit.Highlighting;
using System.IO;
using System.Xml;

namespace Jalvador.MotionPerfect
{
    public class EditorColorScheme
    {
        /// <summary>
        /// Group and color IDs used as dictionary keys; color IDs are matched against the name
        /// attributes of the colors loaded from XSHD.
        /// </summary>
        public static readonly string s_GroupID_Common = "Common";
        public static readonly string s_ColorID_Text = "Text";
        public static readonly string s_ColorID_Background = "Background";
        public static readonly string s_ColorID_Breakpoint = "Breakpoint";
        public static readonly string s_ColorID_CompileErrorLine = "CompileErrorLine";
        public static readonly string s_ColorID_RuntimeErrorLine = "RuntimeErrorLine";
        public static readonly string s_ColorID_DebugStep = "DebugStep";
        public static readonly string s_ColorID_UnappliedChanges = "UnappliedChanges";
        public static readonly string s_ColorID_TextMatch = "TextMatch";

        /// <summary>
        /// Created when the type is first used, which also reads the default resource and the
        /// user's Common file.
        /// </summary>
        private static EditorColorScheme _instance = new EditorColorScheme();

        public class ColorSet
        {
            public Uri Defaults { get; private set; }
            public Dictionary<string, HighlightingColor> Colors { get; private set; }
            public string UIName { get; private set; }
            public string ID { get; private set; }
            /// <summary>
            /// Colors passed in take precedence, and only when none are given are they read from
            /// Defaults. A later color with the same name replaces an earlier one. If loading fails
            /// the group stays empty, since Customize only updates names already present.
            /// </summary>
            public ColorSet(string uiName, string groupID, IEnumerable<HighlightingColor> colors, Uri defaults)
            {
                this.UIName = uiName;
                this.ID = groupID;
                this.Defaults = defaults;
                Colors = new Dictionary<string, HighlightingColor>();
                if (colors == null)
                {
                    if (this.Defaults != null)
                    {
                        colors = LoadXshdColors(this.Defaults);
                    }
                }
                if (colors != null)
                {
                    foreach (HighlightingColor c in colors)
                    {
                        Colors[c.Name] = c;
                    }
                }
            }

            /// <summary>
            /// Resets the existing color objects to the default values in place; the user's file
            /// stays as it is until SaveScheme.
            /// </summary>
            public void LoadDefaults()
            {
                if (Defaults != null)
                {
                    Customize(LoadXshdColors(Defaults));
                }
            }

            /// <summary>
            /// Null when the name is not in the group.
            /// </summary>
            public HighlightingColor GetColor(string name)
            {
                HighlightingColor c = null;
                Colors.TryGetValue(name, out c);
                return c;
            }


            /// <summary>
            /// Copies brushes and font settings onto the existing objects of the same name instead
            /// of replacing them, so references held elsewhere stay current. Names not already in
            /// the group are ignored, and null input, which is what LoadXshdColors returns on
            /// failure, changes nothing.
            /// </summary>
            internal void Customize(IEnumerable<HighlightingColor> customization)
            {
                if (customization == null)
                    return;
                foreach (HighlightingColor nc in customization)
                {
                    HighlightingColor oc;
                    if (Colors.TryGetValue(nc.Name, out oc))
                    {
                        oc.Background = nc.Background;
                        oc.Foreground = nc.Foreground;
                        oc.FontStyle = nc.FontStyle;
                        oc.FontWeight = nc.FontWeight;
                    }
                }
            }

            /// <summary>
            /// A missing or unreadable file yields null and leaves the colors as they are.
            /// </summary>
            public void Customize(string customizationFile)
            {
                var custom = LoadXshdColors(customizationFile);
                Customize(custom);
            }
        }

        public Dictionary<string, ColorSet> Groups { get; private set; }

        /// <summary>
        /// Group ID Common maps to Editor.Common.xshd inside the application data folder, joined
        /// with a backslash.
        /// </summary>
        private static string GetEditorColorSchemePathName(string name)
        {
            return string.Format("{0}\\Editor.{1}.xshd", SharedLibrary.AppFolders.s_AppDataAbsFolder, name);
            
        }

        public EditorColorScheme()
        {
            Groups = new Dictionary<string, ColorSet>();
            // Colors are null, so the group is filled from the embedded default resource, and the
            // user's saved file is then laid over it.
            ColorSet grp = new ColorSet(LocalResources.StringTable.StrCommon, s_GroupID_Common, null, new Uri("/MotionPerfect;component/ApplicationSettings/Editor.xshd", UriKind.RelativeOrAbsolute)); // default color groups is empty. We will load from file.

            grp.Customize(GetEditorColorSchemePathName(grp.ID));

            Groups[grp.ID] = grp;
        }

        /// <summary>
        /// Any exception, such as a missing file or malformed XML, becomes a null return instead of
        /// propagating; only the named colors of the loaded definition are returned.
        /// </summary>
        public static IEnumerable<HighlightingColor> LoadXshdColors(string xshdFile)
        {
            try
            {
                using (XmlTextReader reader = new XmlTextReader(xshdFile))
                {
                    // DTDs in the file are rejected before any parsing is done.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    IHighlightingDefinition def = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, null);
                    return def == null ? null : def.NamedHighlightingColors;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the same format from an application resource; any failure likewise returns null.
        /// </summary>
        public static IEnumerable<HighlightingColor> LoadXshdColors(Uri resourceUri)
        {
            try
            {
                using (Stream s = System.Windows.Application.GetResourceStream(resourceUri).Stream)
                {
                    using (XmlReader reader = new XmlTextReader(s))
                    {
                        IHighlightingDefinition def = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, null);
                        return def == null ? null : def.NamedHighlightingColors;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// An ID already present leaves the existing group untouched and ignores the arguments;
        /// otherwise the group is built as in the constructor and overlaid with its user file.
        /// </summary>
        public void AddGroup(string groupName, string groupID, IEnumerable<HighlightingColor> colors, Uri defaults)
        {
            if (Groups.ContainsKey(groupID))
                return;
            ColorSet grp = new ColorSet(groupName, groupID, colors, defaults);

            grp.Customize(GetEditorColorSchemePathName(grp.ID));

            Groups[grp.ID] = grp;
        }

        public void SaveScheme()
        {
            // Each group is written to its own file, which is recreated from scratch; an exception
            // for one group is swallowed and the remaining groups are still written.
            foreach (var kv in Groups)
            {
                try
                {
                    using (FileStream fs = new FileStream(GetEditorColorSchemePathName(kv.Key), FileMode.Create, FileAccess.Write))
                    {
                        using (XmlTextWriter sw = new XmlTextWriter(fs, Encoding.UTF8))
                        {
                    sw.Formatting = System.Xml.Formatting.Indented;
                            sw.Indentation = 4;

                    sw.WriteStartDocument();
                    // The root element and namespace are the ones the XSHD loader reads, so
                    // LoadXshdColors can load the file back.
                    sw.WriteStartElement("SyntaxDefinition");
                            sw.WriteAttributeString("name", "MotionPerfect");
                    sw.WriteAttributeString("xmlns", "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008");
                            foreach (var c in kv.Value.Colors.Values)
                        {
                            SaveAsXml(sw, c);
                        }

                    //rule set placeholder for valid definition file.

                    sw.WriteStartElement("RuleSet");
                    sw.WriteEndElement();
                    sw.WriteEndElement();
                    sw.WriteEndDocument();
                        }
                    }

                }
                catch (Exception)
                {
                }
            }
        }

        public void ReloadScheme()
        {
            foreach(var kv in Groups)
            {
                kv.Value.Customize(GetEditorColorSchemePathName(kv.Key));
            }
        }


        /// <summary>
        /// Writes only the name and the fixed foreground and background colors; font style and
        /// weight are not written, and a component without a fixed color is left out.
        /// </summary>
        private void SaveAsXml(XmlTextWriter sw, HighlightingColor c)
        {
            sw.WriteStartElement("Color");
            sw.WriteAttributeString("name", c.Name);

            if (c.Foreground != null && c.Foreground.GetColor(null).HasValue)
            {
                sw.WriteAttributeString("foreground", c.Foreground.GetColor(null).ToString());
            }
            if (c.Background != null && c.Background.GetColor(null).HasValue)
            {
                sw.WriteAttributeString("background", c.Background.GetColor(null).ToString());
            }

            sw.WriteEndElement();
        }

        /// <summary>
        /// Resets every group in place without notifying listeners.
        /// </summary>
        public void LoadDefaults()
        {
            foreach (var g in Groups.Values)
            {
                g.LoadDefaults();
            }
        }

        /// <summary>
        /// Null when either the group or the color name is unknown.
        /// </summary>
        public HighlightingColor GetColor(string groupName, string colorName)
        {
            ColorSet group = null;
            if (Groups.TryGetValue(groupName, out group))
            {
                return group.GetColor(colorName);
            }
            else
                return null;
        }

        public static EditorColorScheme Instance { get { return _instance; } }


        public event EventHandler SchemeChanged;

        /// <summary>
        /// Raises the event with empty EventArgs only if there is a subscriber.
        /// </summary>
        public void RaiseSchemeChanged(object sender)
        {
            if (SchemeChanged != null)
            {
                SchemeChanged(sender, new EventArgs());
            }
        }
    }
}

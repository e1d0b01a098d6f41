/*
 * Holds the editor's color settings and the tools for editing them. EditorColorScheme is a
 * process-wide singleton that keeps groups of named HighlightingColor objects. Each group is
 * loaded from an embedded XSHD resource for the current skin and then overlaid with a per-user
 * XSHD file in the application data folder. SaveScheme writes those files back, and LoadDefaults
 * deletes them. EditorColorSchemeCustomization wraps a scheme for a property editor: each color
 * becomes a mutable CustomizableHighlightingBrush that points back at its owning
 * HighlightingColor, and edits stay in those brushes until ApplyChanges writes frozen copies onto
 * the owners or Reload discards them. CustomizeableHighlightingDefinition copies an AvalonEdit
 * definition so that its named colors are backed by such brushes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System.Xml;
using System.Text;
using System.Windows;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalvador.BaseLib;
using System.Linq;
using Jalvador.Themes;
using System.ComponentModel;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;
using System.Diagnostics.CodeAnalysis;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// Copies an AvalonEdit definition's named colors, main rule set rules and spans into new
    /// objects whose named colors come from this instance's own dictionary, so those colors can
    /// change without touching the source's named HighlightingColor objects.
    /// </summary>
    public class CustomizeableHighlightingDefinition : IHighlightingDefinition
    {
        IHighlightingDefinition _source;

        public String Name { get; private set; }

        /// <summary>
        /// Consulted by GetNamedRuleSet for any non-empty name.
        /// </summary>
        Dictionary<String, HighlightingRuleSet> _ruleSetDict = new Dictionary<string, HighlightingRuleSet>();
        /// <summary>
        /// Keyed by HighlightingColor.Name and filled first in the constructor, so the rule and
        /// span copies that follow can resolve names through GetNamedColor.
        /// </summary>
        Dictionary<string, HighlightingColor> _colorDict = new Dictionary<string, HighlightingColor>();
        [OptionalField]
        Dictionary<string, string> _propDict = new Dictionary<string, string>();


        public CustomizeableHighlightingDefinition(IHighlightingDefinition source)
        {
            _source = source;
            Name = source.Name;

            // Each named color is rebuilt with CustomizableHighlightingBrush components owned by
            // the new copy; a component that is null or gives no fixed color from GetColor(null)
            // stays unset on the copy.
            foreach (var color in source.NamedHighlightingColors)
            {
                var copy = new HighlightingColor();
                if (color.Background != null)
                {
                    if (color.Background.GetColor(null).HasValue)
                    {
                        copy.Background = new CustomizableHighlightingBrush(color.Background.GetColor(null).Value, color.Name, copy, CustomizableHighlightingBrush.HCComponent.Background);
                    }
                }

                if (color.Foreground != null)
                {
                    if (color.Foreground.GetColor(null).HasValue)
                    {
                        copy.Foreground = new CustomizableHighlightingBrush(color.Foreground.GetColor(null).Value, color.Name, copy, CustomizableHighlightingBrush.HCComponent.Foreground);
                    }
                }

                copy.FontStyle = color.FontStyle;
                copy.FontWeight = color.FontWeight;
                copy.Name = color.Name;
                // Add throws ArgumentException if two source colors share a name.
                _colorDict.Add(copy.Name, copy);
            }
            // Rules are copied after the colors so GetNamedColor can find them. A named rule color
            // that is missing from the dictionary becomes null, and an unnamed color is reused
            // from the source object as it is. The Regex reference is shared with the source rule.
            MainRuleSet = new HighlightingRuleSet();
            MainRuleSet.Name = source.MainRuleSet.Name;
            foreach (var rule in source.MainRuleSet.Rules)
            {
                var copy = new HighlightingRule();
                if (rule.Color != null && !string.IsNullOrEmpty(rule.Color.Name))
                {
                    copy.Color = GetNamedColor(rule.Color.Name);
                }
                else
                {
                    copy.Color = rule.Color;
                }
                copy.Regex = rule.Regex;
                MainRuleSet.Rules.Add(copy);
            }

            // Spans follow the same name-or-reuse choice for their span, start and end colors; the
            // expressions and the nested RuleSet are the source's own objects, not copies.
            foreach (var span in source.MainRuleSet.Spans)
            {
                HighlightingSpan spanCopy = new HighlightingSpan();
                if (span.SpanColor != null && !string.IsNullOrEmpty(span.SpanColor.Name))
                {
                    spanCopy.SpanColor = GetNamedColor(span.SpanColor.Name);
                }
                else
                {
                    spanCopy.SpanColor = span.SpanColor;
                }

                if (span.StartColor != null && !string.IsNullOrEmpty(span.StartColor.Name))
                {
                    spanCopy.StartColor = GetNamedColor(span.StartColor.Name);
                }
                else
                {
                    spanCopy.StartColor = span.StartColor;
                }

                if (span.EndColor != null && !string.IsNullOrEmpty(span.EndColor.Name))
                {
                    spanCopy.EndColor = GetNamedColor(span.EndColor.Name);
                }
                else
                {
                    spanCopy.EndColor = span.EndColor;
                }

                spanCopy.StartExpression = span.StartExpression;
                spanCopy.EndExpression = span.EndExpression;
                spanCopy.RuleSet = span.RuleSet;
                MainRuleSet.Spans.Add(spanCopy);
            }

            // For labelled definitions, the source's own RuleLabelDeclaration is changed to use
            // this copy's color of the same name, which is null if no such name was copied.
            if (source is HighlightDefinitionWithLabels)
            {
                var hdl = source as HighlightDefinitionWithLabels;
                if (hdl.RuleLabelDeclaration != null)
                {
                    hdl.RuleLabelDeclaration.Color = GetNamedColor(hdl.RuleLabelDeclaration.Color.Name);
                }
            }
        }

        public HighlightingRuleSet MainRuleSet { get; private set; }

        /// <summary>
        /// A null or empty name means the main rule set; any other name is looked up and yields
        /// null when absent.
        /// </summary>
        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            if (string.IsNullOrEmpty(name)) return MainRuleSet;

            HighlightingRuleSet result;
            if (_ruleSetDict.TryGetValue(name, out result)) return result;
            return null;
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown name; a null name makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public HighlightingColor GetNamedColor(string name)
        {
            HighlightingColor result;
            if (_colorDict.TryGetValue(name, out result)) return result;
            return null;
        }

        public IEnumerable<HighlightingColor> NamedHighlightingColors
        {
            get { return _colorDict.Values; }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns the dictionary itself, so callers can add entries to this definition's property
        /// map.
        /// </summary>
        public IDictionary<string, string> Properties
        {
            get { return _propDict; }
        }
    }


    /// <summary>
    /// A HighlightingBrush backed by one SolidColorBrush that ignores the text-run context; it
    /// serializes as a single "color" string rather than the WPF brush itself.
    /// </summary>
    [Serializable]
    public class SolidColorHighlightingBrush : HighlightingBrush, ISerializable
    {
        public SolidColorHighlightingBrush(Color color)
        {
            Brush = new SolidColorBrush(color);
        }

        public override Brush GetBrush(ITextRunConstructionContext context)
        {
            return Brush;
        }

        public override string ToString()
        {
            return Brush.ToString();
        }

        /// <summary>
        /// Deserialization constructor: parses the string written by GetObjectData, e.g.
        /// "#FF0000FF" for opaque blue, back into a new brush.
        /// </summary>
        private SolidColorHighlightingBrush(SerializationInfo info, StreamingContext context)
        {
            Brush = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(info.GetString("color")));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The invariant culture keeps the stored text independent of the machine's locale, so
            // the constructor above can parse it on any machine.
            info.AddValue("color", Brush.Color.ToString(CultureInfo.InvariantCulture));
        }

        #region Properties

        /// <summary>
        /// Reads and writes the wrapped brush in place; setting it on a frozen brush, such as the
        /// ones BrushSet.ApplyChanges creates, throws InvalidOperationException.
        /// </summary>
        public Color Color
        {
            get { return Brush.Color; }
            set { Brush.Color = value; }
        }

        public SolidColorBrush Brush { get; set; }

        #endregion
    }

    /// <summary>
    /// A mutable solid brush tied to one component of an owning HighlightingColor and used as the
    /// editable value in color customization; UIName is the key it is stored under and the name it
    /// is shown with.
    /// </summary>
    [Serializable]
    public class CustomizableHighlightingBrush : SolidColorHighlightingBrush
	{
		/// <summary>
		/// Enumerates supported color components which can be edited.
		/// </summary>
		public enum HCComponent
		{
			Foreground,
			Background
		}

		public string UIName { get; private set; }

		public CustomizableHighlightingBrush(Color color, string uiName, HighlightingColor owner, HCComponent component)
			: base(color)
		{
			Owner = owner;
			Component = component;
			UIName = uiName;
		}

		public HCComponent Component { get; private set; }

		public HighlightingColor Owner { get; private set; }

		/// <summary>
		/// Copies the owner's current color for this component back into the brush, discarding
		/// edits that were not applied. With no owner, or when the owner's component is null or has
		/// no fixed color, the brush keeps its value.
		/// </summary>
		public void Reload()
		{
			if (Owner == null)
				return;

			switch (Component)
			{
				case HCComponent.Foreground:
					if (Owner.Foreground != null && Owner.Foreground.GetColor(null).HasValue)
						Color = Owner.Foreground.GetColor(null).Value;
					break;
				case HCComponent.Background:
					if (Owner.Background != null && Owner.Background.GetColor(null).HasValue)
						Color = Owner.Background.GetColor(null).Value;
					break;
				default:
					break;
			}
		}
	}

    /// <summary>
    /// Process-wide store of editor colors grouped by ID; the constants give the group ID and the
    /// color names used with GetColor.
    /// </summary>
    public class EditorColorScheme
    {
        public const string s_GroupID_Common = "Common";

        public const string s_ColorID_Text = "Text";
        public const string s_ColorID_Background = "Background";

        public const string s_ColorID_Breakpoint = "Breakpoint";
        public const string s_ColorID_CompileErrorLine = "CompileErrorLine";
        public const string s_ColorID_CompileWarningLine = "CompileWarningLine";
        public const string s_ColorID_RuntimeErrorLine = "RuntimeErrorLine";
        public const string s_ColorID_DebugStep = "DebugStep";
        public const string s_ColorID_UnappliedChanges = "UnappliedChanges";
        public const string s_ColorID_ForegroundTrueRuntimeValues = "ForegroundTrueRuntimeValues";
        public const string s_ColorID_ForegroundFalseRuntimeValues = "ForegroundFalseRuntimeValues";
        public const string s_ColorID_ForegroundDefaultRuntimeValues = "ForegroundDefaultRuntimeValues";
        public const string s_ColorID_BackgroundRuntimeValues = "BackgroundRuntimeValues";
        public const string s_ColorID_TextMatch = "TextMatch";
        public const string s_ColorID_HighlightedCode = "HighlightedCode";
        public const string s_ColorID_CurrentExecutionLine = "CurrentExecutionLine";
        public const string s_ColorID_FindScopeHighlight = "FindScopeHighlight";
        public const string s_ColorID_FoldingMarker = "FoldingMarker";
        public const string s_Color_ID_FoldingMarkerBackground = "FoldingMarkerBackground";
        public const string s_ColorID_SelectedFoldingMarker = "SelectedFoldingMarker";
        public const string s_ColorID_SelectedFoldingMarkerBackground = "SelectedFoldingMarkerBackground";
        /// <summary>
        /// Unlike the constants above, this is static readonly, so other assemblies read its value
        /// at run time instead of compiling it in.
        /// </summary>
        public static readonly string s_ColorID_ModifiedLine = "ModifiedLine";


        /// <summary>
        /// Created during type initialization, so the first use of the type builds the Common group
        /// from the skin that is active at that moment.
        /// </summary>
        private static EditorColorScheme _instance = new EditorColorScheme();

        /// <summary>
        /// Keyed by group ID, which is also the name part of the group's user file path.
        /// </summary>
        public Dictionary<string, ColorSet> Groups { get; private set; }

        /// <summary>
        /// One group of named colors with an optional default-resource URI. Its HighlightingColor
        /// objects are updated in place rather than replaced, so brushes that hold them as owners
        /// see later changes.
        /// </summary>
        public class ColorSet
        {
            public Uri Defaults { get; private set; }

            public Dictionary<string, HighlightingColor> Colors { get; private set; }

            public string UIName { get; private set; }

            public string ID { get; private set; }

            public ColorSet(string uiName, string groupID, IEnumerable<HighlightingColor> colors, Uri defaults)
            {
                UIName = uiName;
                ID = groupID;
                Defaults = defaults;
                Colors = new Dictionary<string, HighlightingColor>();
                // Explicit colors win; only when none are passed are they loaded from Defaults,
                // and a failed load leaves the set empty. A later color with a duplicate name
                // replaces the earlier one.
                if (colors == null && Defaults != null)
                    colors = LoadXshdColors(Defaults);
                if (colors != null)
                    foreach (var color in colors)
                        Colors[color.Name] = color;
            }

            /// <summary>
            /// Resets existing colors to the resource defaults in place; names in the resource that
            /// aren't already in the set are not added.
            /// </summary>
            public void LoadDefaults()
            {
                if (Defaults != null)
                    Customize(LoadXshdColors(Defaults));
            }

            public HighlightingColor GetColor(string name)
            {
                HighlightingColor result = null;
                Colors.TryGetValue(name, out result);
                return result;
            }

            /// <summary>
            /// Overlays matching colors in place, replacing all four properties with the
            /// customization's values, including nulls. Unknown names are ignored, and so is a null
            /// sequence, which is what a failed load returns.
            /// </summary>
            internal void Customize(IEnumerable<HighlightingColor> customization)
            {
                if (customization == null) return;

                foreach (var color in customization)
                {
                    HighlightingColor hc = null;
                    if (Colors.TryGetValue(color.Name, out hc))
                    {
                        hc.Background = color.Background;
                        hc.Foreground = color.Foreground;
                        hc.FontStyle = color.FontStyle;
                        hc.FontWeight = color.FontWeight;
                    }
                }
            }

            /// <summary>
            /// A missing or unreadable file makes LoadXshdColors return null, so nothing changes.
            /// </summary>
            public void Customize(string customizationFile)
            {
                var xshdColors = LoadXshdColors(customizationFile);
                Customize(xshdColors);
            }

        }


        /// <summary>
        /// Builds the per-user file path. The name "Common" gives
        /// s_AppDataAbsFolder\Editor.Common.xshd under the light skin and
        /// s_AppDataAbsFolder\Editor.Common.K.xshd under a skin whose id is K, so each skin keeps
        /// its own customizations.
        /// </summary>
        private static string GetEditorColorSchemePathName(string name)
        {
            string fileName = name;
            if (SkinService.Instance.SkinId != SkinService.LightID)
                fileName = fileName + "." + SkinService.Instance.SkinId;
            return string.Format("{0}\\Editor.{1}.xshd", AppFolders.s_AppDataAbsFolder, fileName);
        }

        #region Constructor

        /// <summary>
        /// Builds the Common group from the current skin's embedded TextEditor.xshd, using a WPF
        /// pack-style component URI in this assembly, then overlays the user's saved file for that
        /// group.
        /// </summary>
        public EditorColorScheme()
        {
            Groups = new Dictionary<string, ColorSet>();
            string defaultsFileName = string.Format("/JalvadorSharedLibrary;component/Themes/{0}/TextEditor.xshd", SkinService.Instance.SkinId);
            ColorSet group = new ColorSet(Jalvador.SharedLibrary.Properties.Localizable.StrCommon, s_GroupID_Common, null, new Uri(defaultsFileName, UriKind.RelativeOrAbsolute));
            group.Customize(GetEditorColorSchemePathName(group.ID));
            Groups[group.ID] = group;
        }
        #endregion

        #region XshdController methods

        /// <summary>
        /// Parses an XSHD file with AvalonEdit's HighlightingLoader and returns its named colors.
        /// Any exception, such as a missing file or bad XML, gives null instead. XmlResolver is
        /// cleared so external entities and DTDs are not fetched.
        /// </summary>
        public static IEnumerable<HighlightingColor> LoadXshdColors(string xshdFile)
        {
            try
            {
                using (var xshdReader = new XmlTextReader(xshdFile))
                {
                    xshdReader.XmlResolver = null;
                    var loadedXsh = HighlightingLoader.Load(xshdReader, null);
                    return loadedXsh == null ? null : loadedXsh.NamedHighlightingColors;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same as the file overload but reads a WPF application resource; an unknown resource
        /// makes GetResourceStream return null, and the resulting exception also ends in null
        /// through the catch.
        /// </summary>
        public static IEnumerable<HighlightingColor> LoadXshdColors(Uri resourceUri)
        {
            try
            {
                using (Stream defaultsStream = Application.GetResourceStream(resourceUri).Stream)
                {
                    using (var xshdReader = new XmlTextReader(defaultsStream))
                    {
                        xshdReader.XmlResolver = null;
                        var loadedXsh = HighlightingLoader.Load(xshdReader, null);
                        return loadedXsh == null ? null : loadedXsh.NamedHighlightingColors;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// The first registration of an ID wins; later calls with the same ID are ignored even if
        /// their colors differ. A new group is overlaid with its user file, just like Common.
        /// </summary>
        public void AddGroup(string groupName, string groupID, IEnumerable<HighlightingColor> colors, Uri defaults)
        {
            if (Groups.ContainsKey(groupID))
                return;

            ColorSet group = new ColorSet(groupName, groupID, colors, defaults);
            group.Customize(GetEditorColorSchemePathName(group.ID));
            Groups[groupID] = group;
        }

        #region IArchivable Members

        /// <summary>
        /// Writes each group to its per-user path, replacing any existing file. A failure on one
        /// group is swallowed, and the other groups are still written. The output is an XSHD
        /// SyntaxDefinition with one Color element per color, which LoadXshdColors can read back.
        /// </summary>
        public void SaveScheme()
        {
            foreach (var group in Groups)
            {
                try
                {
                    using (FileStream fs = new FileStream(GetEditorColorSchemePathName(group.Key), FileMode.Create, FileAccess.Write))
                    {
                        using (XmlTextWriter sw = new XmlTextWriter(fs, Encoding.UTF8))
                        {
                            sw.Formatting = Formatting.Indented;
                            sw.Indentation = 4;

                            sw.WriteStartDocument();
                            sw.WriteStartElement("SyntaxDefinition");
                            sw.WriteAttributeString("name", "MotionPerfect");
                            sw.WriteAttributeString("xmlns", "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008");
                            foreach (HighlightingColor c in group.Value.Colors.Values)
                                SaveAsXml(sw, c);

                            // These are unused, but could be saved here if I ever add colorization back in.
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

        /// <summary>
        /// Re-reads every group's user file onto the existing colors; groups without a readable
        /// file are left as they are.
        /// </summary>
        public void ReloadScheme()
        {
            foreach (var group in Groups)
                group.Value.Customize(GetEditorColorSchemePathName(group.Key));
        }

        /// <summary>
        /// Writes only the name and the fixed foreground and background values; font style and
        /// weight are not written, and components without a fixed color are omitted.
        /// </summary>
        private void SaveAsXml(XmlTextWriter sw, HighlightingColor c)
        {
            sw.WriteStartElement("Color");
            sw.WriteAttributeString("name", c.Name);
            if (c.Foreground != null)
                if (c.Foreground.GetColor(null).HasValue)
                    sw.WriteAttributeString("foreground", c.Foreground.GetColor(null).ToString());
            if (c.Background != null)
                if (c.Background.GetColor(null).HasValue)
                    sw.WriteAttributeString("background", c.Background.GetColor(null).ToString());

            sw.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Deletes each group's user file, logging failures at debug level instead of throwing,
        /// then resets the in-memory colors from the resource. When the deletion succeeded, a later
        /// ReloadScheme or a restart finds no override file.
        /// </summary>
        public void LoadDefaults()
        {
            foreach (var group in Groups)
            {
                try
                {
                    var file = GetEditorColorSchemePathName(group.Key);
                    if (File.Exists(file))
                        File.Delete(file);
                }
                catch (Exception ex) { Logger.LogMessage(LogMessageType.Debug, ex.Message, ex,LogMessageSystemInfo.None); }
                group.Value.LoadDefaults();
            }
        }

        /// <summary>
        /// Null when either the group ID or the color name is unknown.
        /// </summary>
        public HighlightingColor GetColor(string groupName, string colorName)
        {
            ColorSet set = null;
            if (Groups.TryGetValue(groupName, out set))
                return set.GetColor(colorName);
            return null;
        }

        public static EditorColorScheme Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Raised only through RaiseSchemeChanged; SaveScheme, ReloadScheme and LoadDefaults don't
        /// raise it, so listeners hear of a change only when a caller invokes that method.
        /// </summary>
        public event EventHandler SchemeChanged;

        public void RaiseSchemeChanged(object sender)
        {
            if (SchemeChanged != null)
                SchemeChanged.Invoke(sender, new EventArgs());
        }
    }

    /// <summary>
    /// The brush groups mirror the scheme's groups, under the same IDs, as they exist at
    /// construction; groups added to the scheme afterwards are not picked up.
    /// </summary>
    public class EditorColorSchemeCustomization
    {
        EditorColorScheme _target;

        public Dictionary<string, BrushSet> Groups { get; private set; }

        /// <summary>
        /// Flattens all groups into one sequence of property descriptors, with the group's UIName
        /// as the category and the brush's UIName as the display name. Each enumeration builds new
        /// descriptors, and each one subscribes to its brush's Color changes until it is disposed
        /// or finalized.
        /// </summary>
        public IEnumerable Descriptors
        {
            get { return Groups.Values.SelectMany(brushSet => brushSet.Colors.Values, (brushSet, brush) => new ColorPropertyDescriptor(brushSet.UIName, brush.UIName, brush.Brush)); }
        }


        public EditorColorSchemeCustomization(EditorColorScheme cs)
        {
            _target = cs;
            Groups = new Dictionary<string, BrushSet>();
            foreach (var color in cs.Groups.Values)
                Groups[color.ID] = new BrushSet(color);
        }

        /// <summary>
        /// Null when the group or the brush key is unknown; brush keys are the UI names built by
        /// BrushSet, e.g. "X (Foreground)" for a color X that has both components.
        /// </summary>
        public CustomizableHighlightingBrush GetBrush(string groupName, string brushName)
        {
            BrushSet set = null;
            if (Groups.TryGetValue(groupName, out set))
                return set.GetBrush(brushName);
            return null;
        }

        public void ApplyChanges()
        {
            foreach (BrushSet brushSet in Groups.Values)
                brushSet.ApplyChanges();
        }

        public void Reload()
        {
            foreach (BrushSet brushSet in Groups.Values)
                brushSet.Reload();
        }

        /// <summary>
        /// Exposes one brush's Color as an editable, non-resettable property and raises
        /// PropertyChanged for "Value" whenever the brush color changes, whether through this
        /// setter or from elsewhere, such as BrushSet.Reload.
        /// </summary>
        private class ColorPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
        {
            SolidColorBrush _brush;


            public string DisplayName { get; private set; }
            public DataTemplate DisplayNameTemplate { get { return null; } }
            public string Description { get { return null; } }
            public string Category { get; private set; }

            public bool IsReadOnly { get { return false; } }
            public object Value
            {
                get { return _brush.Color; }
                // Strings are parsed with ColorConverter first, e.g. "#FFFF0000" or "Red", and an
                // unparseable string throws. Values that are neither a string nor a Color are
                // ignored. The color is assigned only when it differs, so setting an equal value
                // raises no change notification.
                set
                {
                    string s = value as string;
                    if (s != null)
                        value = ColorConverter.ConvertFromString(s);

                    if (value is Color)
                    {
                        var c = (Color)value;
                        if (_brush.Color != c)
                            _brush.Color = c;
                    }
                }
            }
            public bool CanResetValue { get { return false; } }
            public void ResetValue() { return; }
            public Type Type { get { return typeof(Color); } }
            public DataTemplate EditorTemplate { get { return null; } }

            /// <summary>
            /// Shared value-changed hook for SolidColorBrush.ColorProperty, created once in the
            /// static constructor and used by every instance.
            /// </summary>
            static DependencyPropertyDescriptor _descriptor;

            /// <summary>
            /// Unsubscribes from the brush and drops it; the null check turns repeated calls,
            /// including the one from the finalizer, into no-ops.
            /// </summary>
            public void Dispose()
            {
                if (_brush != null)
                {
                    _descriptor.RemoveValueChanged(_brush, ColorChangedNotification);
                    _brush = null;
                }
            }

            static ColorPropertyDescriptor()
            {
                _descriptor = DependencyPropertyDescriptor.FromProperty(SolidColorBrush.ColorProperty, typeof(SolidColorBrush));
            }

            public ColorPropertyDescriptor(string category, string name, SolidColorBrush brush)
            {
                this.Category = category;
                this.DisplayName = name;
                _brush = brush;
                _descriptor.AddValueChanged(brush, ColorChangedNotification);
            }

            ~ColorPropertyDescriptor()
            {
                Dispose();
            }
            private void ColorChangedNotification(object o, EventArgs e)
            {
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Editable brushes for one ColorSet, keyed by UIName; each brush's Owner is the scheme's
        /// own HighlightingColor object, not a copy.
        /// </summary>
        public class BrushSet
        {
            public Dictionary<string, CustomizableHighlightingBrush> Colors { get; private set; }

            public string UIName { get; private set; }

            public string ID { get; private set; }

            public BrushSet(EditorColorScheme.ColorSet colors)
            {
                UIName = colors.UIName;
                ID = colors.ID;
                Colors = new Dictionary<string, CustomizableHighlightingBrush>();
                if (colors == null)
                    throw new ArgumentNullException("colors");

                // A colour with both foreground and background gets two brushes: the background one
                // under the colour's name, the foreground one under the name with " (Foreground)".
                foreach (var color in colors.Colors.Values)
                {
                    // A color with only a fixed foreground, or only a fixed background, gets one
                    // brush under its plain name. A color with neither gets no brush. When two
                    // colors produce the same key, the later one replaces the earlier.
                    if (color.Foreground != null)
                    {
                        if (color.Foreground.GetColor(null).HasValue)
                        {
                            if (color.Background != null)
                            {
                                if (color.Background.GetColor(null).HasValue)
                                {
                                    var cb = new CustomizableHighlightingBrush(color.Foreground.GetColor(null).Value, color.Name + " (Foreground)", color, CustomizableHighlightingBrush.HCComponent.Foreground);
                                    Colors[cb.UIName] = cb;
                                    cb = new CustomizableHighlightingBrush(color.Background.GetColor(null).Value, color.Name, color, CustomizableHighlightingBrush.HCComponent.Background);
                                    Colors[cb.UIName] = cb;
                                    continue;
                                }
                            }
                            var cc = new CustomizableHighlightingBrush(color.Foreground.GetColor(null).Value, color.Name, color, CustomizableHighlightingBrush.HCComponent.Foreground);
                            Colors[cc.UIName] = cc;
                            continue;
                        }
                    }
                    if (color.Background != null)
                    {
                        if (color.Background.GetColor(null).HasValue)
                        {
                            var cb = new CustomizableHighlightingBrush(color.Background.GetColor(null).Value, color.Name, color, CustomizableHighlightingBrush.HCComponent.Background);
                            Colors[cb.UIName] = cb;
                        }
                    }
                }
            }

            public CustomizableHighlightingBrush GetBrush(string name)
            {
                CustomizableHighlightingBrush result = null;
                Colors.TryGetValue(name, out result);
                return result;
            }

            /// <summary>
            /// Writes each brush's current color onto its owner as a new frozen
            /// SolidColorHighlightingBrush rather than the editing brush itself, so further edits
            /// do not reach the scheme until ApplyChanges runs again. Nothing is written to disk
            /// here; SaveScheme does that.
            /// </summary>
            public void ApplyChanges()
            {
                foreach (var brush in Colors.Values)
                {
                    if (null != brush.Owner)
                    {
                        SolidColorHighlightingBrush newSolidColorBrush = new SolidColorHighlightingBrush(brush.Color);
                        newSolidColorBrush.Brush.Freeze();

                        switch (brush.Component)
                        {
                            case CustomizableHighlightingBrush.HCComponent.Foreground:
                                brush.Owner.Foreground = newSolidColorBrush;
                                break;
                            case CustomizableHighlightingBrush.HCComponent.Background:
                                brush.Owner.Background = newSolidColorBrush;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// Discards the session's unapplied edits; see CustomizableHighlightingBrush.Reload for
            /// the per-brush cases.
            /// </summary>
            public void Reload()
            {
                foreach (CustomizableHighlightingBrush brush in Colors.Values)
                    brush.Reload();
            }
        }
    }
}

/*
 * Wraps an AvalonEdit highlighting definition so its colors can be changed at run time. The
 * constructor copies every named color into a new HighlightingColor whose fixed foreground and
 * background become CustomizableHighlightingBrush objects. It then rebuilds the main rule set's
 * rules and spans so that each named color reference points at the matching copy. Because
 * SolidColorHighlightingBrush hands out one mutable SolidColorBrush, setting a brush's Color
 * repaints every rule and span that uses that named color. Each customizable brush also records
 * its owning color and component, so Reload can copy whatever fixed color that component holds
 * back into the brush.
 */
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows.Media;
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Markup;
using System.Globalization;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Describes a re-mappable highlighting definition.
    /// Wrap a definition, so all brushes can be re-mapped.
    /// </summary>
    public class CustomizeableHighlightingDefinition : IHighlightingDefinition
    {
        public string Name { get; private set; }
        private IHighlightingDefinition _source;

        /// <summary>
        /// Looked up by GetNamedRuleSet for non-empty names; the constructor adds no entries, so
        /// such lookups find nothing unless entries are added.
        /// </summary>
        Dictionary<string, HighlightingRuleSet> _ruleSetDict = new Dictionary<string, HighlightingRuleSet>();
        /// <summary>
        /// Copies of the source's named colors, keyed by name; rules and spans point at these same
        /// instances, so changing one entry's brush changes every rule using it.
        /// </summary>
        Dictionary<string, HighlightingColor> _colorDict = new Dictionary<string, HighlightingColor>();

        public CustomizeableHighlightingDefinition(IHighlightingDefinition source)
        {
            _source = source;
            Name = source.Name;
            // A copy receives a customizable brush only where the source brush resolves to a fixed
            // color without a render context; otherwise that component stays null in the copy.
            foreach(var c in source.NamedHighlightingColors)
            {
                HighlightingColor customizedColor = new HighlightingColor();
                // The copy is passed as the brush's owner, so Reload later reads this same
                // component of this same copy.
                if(c.Background != null && c.Background.GetColor(null).HasValue)
                    customizedColor.Background = new CustomizableHighlightingBrush(c.Background.GetColor(null).Value, c.Name, customizedColor, CustomizableHighlightingBrush.HCComponent.Background);
                if(c.Foreground != null && c.Foreground.GetColor(null).HasValue)
                    customizedColor.Foreground = new CustomizableHighlightingBrush(c.Foreground.GetColor(null).Value, c.Name, customizedColor, CustomizableHighlightingBrush.HCComponent.Foreground);
                customizedColor.FontStyle = c.FontStyle;
                customizedColor.FontWeight = c.FontWeight;
                customizedColor.Name = c.Name;
                // Add throws if the source holds two named colors with the same name.
                _colorDict.Add(customizedColor.Name, customizedColor);
            }

            // The main rule set is rebuilt rather than shared so its rules can reference the
            // copies; colors must be copied first because GetNamedColor resolves against
            // _colorDict.
            MainRuleSet = new HighlightingRuleSet();
            MainRuleSet.Name = source.MainRuleSet.Name;

            foreach (HighlightingRule r in source.MainRuleSet.Rules)
            {
                HighlightingRule nr = new HighlightingRule();

                // A named color is swapped for the copy with the same name, and an unnamed color
                // keeps the source instance; a name missing from _colorDict yields null, leaving
                // the rule uncolored.
                if (r.Color != null && !string.IsNullOrEmpty(r.Color.Name))
                {
                    nr.Color = GetNamedColor(r.Color.Name);
                }
                else
                {
                    nr.Color = r.Color;
                }

                nr.Regex = r.Regex;
                MainRuleSet.Rules.Add(nr);
            }

            // Spans get the same name-based swap for their body, start and end colors; the nested
            // RuleSet is shared with the source, so colors inside it keep the source instances.
            foreach (HighlightingSpan r in source.MainRuleSet.Spans)
            {
                HighlightingSpan ns = new HighlightingSpan();
                if (r.SpanColor != null && !string.IsNullOrEmpty(r.SpanColor.Name))
                {
                    ns.SpanColor = GetNamedColor(r.SpanColor.Name);
                }
                else
                {
                    ns.SpanColor = r.SpanColor;
                }

                if (r.StartColor != null && !string.IsNullOrEmpty(r.StartColor.Name))
                {
                    ns.StartColor = GetNamedColor(r.StartColor.Name);
                }
                else
                {
                    ns.StartColor = r.StartColor;
                }

                if (r.EndColor != null && !string.IsNullOrEmpty(r.EndColor.Name))
                {
                    ns.EndColor = GetNamedColor(r.EndColor.Name);
                }
                else
                {
                    ns.EndColor = r.EndColor;
                }

                ns.StartExpression = r.StartExpression;
                ns.EndExpression = r.EndExpression;
                ns.RuleSet = r.RuleSet;

                MainRuleSet.Spans.Add(ns);
            }

            // For a definition with labels, the source object itself is modified: its label
            // declaration rule is pointed at the copy of the same name, so it follows later brush
            // changes too.
            if (source is Editor.HighlightDefinitionWithLabels)
            {
                Editor.HighlightDefinitionWithLabels d = source as Editor.HighlightDefinitionWithLabels;
                if (d.RuleLabelDeclaration != null)
                {
                    d.RuleLabelDeclaration.Color = GetNamedColor(d.RuleLabelDeclaration.Color.Name);
                }
            }

        }

        public HighlightingRuleSet MainRuleSet { get; private set; }

        /// <summary>
        /// A null or empty name returns the rebuilt main rule set; any other name returns the entry
        /// from _ruleSetDict or null.
        /// </summary>
        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            if (string.IsNullOrEmpty(name))
                return MainRuleSet;
            HighlightingRuleSet h;
            if (_ruleSetDict.TryGetValue(name, out h))
                return h;
            else
                return null;
        }

        /// <summary>
        /// Returns the shared copy, or null when the name is absent; a null name makes the
        /// dictionary throw.
        /// </summary>
        public HighlightingColor GetNamedColor(string name)
        {
            HighlightingColor col;
            if (_colorDict.TryGetValue(name, out col))
                return col;
            else
                return null;
        }

        public IEnumerable<HighlightingColor> NamedHighlightingColors
        {
            // Exposes the copies themselves, not clones, so callers that change them alter what
            // the rules draw.
            get { return _colorDict.Values; }
        }


        public override string ToString()
        {
            return Name;
        }
    }
    /// <summary>
    /// Wraps one mutable SolidColorBrush; GetBrush returns that same instance for every context, so
    /// setting Color changes every run already drawn with it.
    /// </summary>
    [Serializable]
    public class SolidColorHighlightingBrush : HighlightingBrush, ISerializable
    {
        public SolidColorHighlightingBrush(Color color)
        {
            this.Brush = new SolidColorBrush(color);
        }

        public override Brush GetBrush(ITextRunConstructionContext context)
        {
            return this.Brush;
        }

        public override string ToString()
        {
            return this.Brush.ToString();
        }

        public SolidColorBrush Brush { get; set; }
        /// <summary>
        /// Reads and writes through to Brush, so the brush object stays the same and only its color
        /// changes.
        /// </summary>
        public Color Color { get { return Brush.Color; } set { Brush.Color = value; } }

        #region Serialization

        /// <summary>
        /// Rebuilds the brush from the string that GetObjectData stored under the color key, which
        /// is written with the invariant culture so ColorConverter can parse it back.
        /// </summary>
        private SolidColorHighlightingBrush(SerializationInfo info, StreamingContext context)
        {
            this.Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString("color")));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("color", Brush.Color.ToString(CultureInfo.InvariantCulture));
        }

        #endregion
    }

    /// <summary>
    /// Adds the display name, the owning HighlightingColor and which of the owner's two components
    /// this brush was created for.
    /// </summary>
    [Serializable]
    public class CustomizableHighlightingBrush : SolidColorHighlightingBrush
    {
        public CustomizableHighlightingBrush(Color color, string uiName, HighlightingColor owner, HCComponent component)
            : base(color)
        {
            Owner = owner;
            Component = component;
            UIName = uiName;
        }

        public string UIName { get; private set; }
        public HCComponent Component { get; private set; }
        public HighlightingColor Owner { get; private set; }

        /// <summary>
        /// Uses the linked color to replace this brush's color.
        /// 
        /// </summary>
        public void Reload()
        {
            // Copies the fixed color now held by Owner's matching component into this brush. While
            // Owner still holds this brush the color is unchanged; if that component was replaced
            // by another brush, that brush's color is pulled in. A missing brush or one with no
            // fixed color leaves the color as it is.
            if (Owner != null)
            {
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
                }
            }
        }

        public enum HCComponent { Foreground, Background };
    }

}

using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Represents a style designed for the MinoLin highlighting scheme that allows 
    /// individual changes to the colors and a reload of the colors.
    /// </summary>
	public class EditorColorSchemeCustomization
	{
        /// <summary>
        /// The scheme being customized; its group table is read once in the constructor, so groups
        /// added to it later get no brush set here.
        /// </summary>
        private EditorColorScheme _target ;

        /// <summary>
        /// EditorColorSchemeCustomization constructor
        /// </summary>
        /// <param name="cs">The scheme to be cutomized.</param>
        public EditorColorSchemeCustomization(EditorColorScheme cs)
        {
            _target = cs;
            // Keyed by ColorSet.ID, so two color sets with the same ID leave only the last one's
            // brushes.
            Groups = new Dictionary<string, BrushSet>();
            foreach (EditorColorScheme.ColorSet colorSet in cs.Groups.Values)
            {
                Groups[colorSet.ID] = new BrushSet(colorSet);
            }
        }

        /// <summary>
        /// Gets the collections of colors.
        /// </summary>
        public Dictionary<string, BrushSet> Groups { get; private set; }

        /// <summary>
        /// Gets a sequence of property descriptors for the style properties.
        /// This collection is used as the item source for the property grid control.
        /// </summary>
        public System.Collections.IEnumerable Descriptors
        {
            get
            {
                // Each call builds new descriptors, and each new descriptor subscribes to its
                // brush's color changes until it is disposed or finalized.
                return
                    from ColorGroup in Groups.Values
                    from brush in ColorGroup.Colors.Values
                    select new ColorPropertyDescriptor(ColorGroup.UIName, brush.UIName, brush.Brush);
            }
        }

        /// <summary>
        /// A wrapper class that is used to handle individual colors that relate to an 
        /// instance of an IPropertyItemDescriptor.
        /// </summary>
        private class ColorPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor, IDisposable
        {
            private SolidColorBrush _brush;
            private static System.ComponentModel.DependencyPropertyDescriptor _descriptor;
            
            /// <summary>
            /// Static contructor.
            /// </summary>
            static ColorPropertyDescriptor()
            {
                // One shared descriptor for SolidColorBrush.Color serves every instance; per-brush
                // subscriptions are added and removed through it.
                _descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(SolidColorBrush.ColorProperty, typeof(SolidColorBrush));
            }

            /// <summary>
            /// ColorPropertyDescriptor constructor.
            /// </summary>
            /// <param name="category">The color category.</param>
            /// <param name="name">The color name.</param>
            /// <param name="brush">The SolidColorBrush to get the color from.</param>
            public ColorPropertyDescriptor(string category, string name, SolidColorBrush brush)
            {
                Category = category;
                DisplayName = name;
                _brush = brush;
                // Raises a "Value" change whenever the brush color changes from any source, so the
                // property grid stays in step with edits made elsewhere.
                _descriptor.AddValueChanged(brush, ColorChangedNotification);
            }

            /// <summary>
            /// Destructor (via garbage collector).
            /// </summary>
            ~ColorPropertyDescriptor()
            {
                // Runs the same unsubscribe as an explicit Dispose, in case the owner never
                // disposes the descriptor.
                Dispose();
            }

            /// <summary>
            /// Gets a string containing the color name.
            /// </summary>
            public string DisplayName { get; private set; }

            /// <summary>
            /// Gets a template used for name display. (Not used in color 
            /// customization, so always returns null.)
            /// </summary>
            public DataTemplate DisplayNameTemplate
            {
                get { return null; }
            }

            /// <summary>
            /// Gets a string describing the color. (Not used in color customization,
            /// so always returns null.)
            /// </summary>
            public string Description
            {
                get { return null; }
            }

            /// <summary>
            /// Gets a string containing the color category.
            /// </summary>
            public string Category { get; private set; }

            /// <summary>
            /// Gets a value that indicates whether the object is read only.
            /// </summary>
            public bool IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// Gets or sets the color value.
            /// </summary>
            public object Value
            {
                get { return _brush.Color; }
                set
                {
                    // The grid may hand back text; ColorConverter accepts forms such as "#FF0000"
                    // or named colors and throws on text it cannot parse.
                    if (value is string)
                    {
                        value = ColorConverter.ConvertFromString((string)value);
                    }

                    // Values that are neither strings nor colors are ignored without error.
                    if (value is System.Windows.Media.Color)
                    {
                        System.Windows.Media.Color nc = (System.Windows.Media.Color)value;
                        // Assigns only on a real change, so setting the same color raises no
                        // change notification.
                        if (this._brush.Color != nc)
                        {
                            this._brush.Color = nc;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the object Type.
            /// </summary>
            public Type Type
            {
                get { return typeof(System.Windows.Media.Color); }
            }

            /// <summary>
            /// Gets the editor template. (Not used in color customization,
            /// so always returns null.)
            /// </summary>
            public DataTemplate EditorTemplate
            {
                get { return null; }
            }

            /// <summary>
            /// Performs cleanup.
            /// </summary>
            public void Dispose()
            {
                // Nulling the brush makes a second Dispose call, for example from the finalizer,
                // do nothing.
                if (_brush != null)
                {
                    _descriptor.RemoveValueChanged(_brush, ColorChangedNotification);
                    _brush = null;
                }
            }

            private void ColorChangedNotification(object o, EventArgs e)
            {
                NotifyPropertyChanged("Value");
            }

        }

        /// <summary>
        /// Returns null when either the group ID or the brush name is unknown.
        /// </summary>
        public CustomizableHighlightingBrush GetBrush(string groupName, string brushName)
        {
            BrushSet brushSet = null;
            if (Groups.TryGetValue(groupName, out brushSet))
            {
                return brushSet.GetBrush(brushName);
            }
            return null;
        }

        /// <summary>
        /// Applies the current colors.
        /// </summary>
        public void ApplyChanges()
        {
            // Writes each group's edited colors back into the HighlightingColor objects of the
            // scheme.
            foreach (BrushSet brushSet in Groups.Values)
            {
                brushSet.ApplyChanges();
            }
        }

        /// <summary>
        /// Reload the predefined set of colors.
        /// </summary>
        public void Reload()
        {
            // Returns every brush to its reloaded color; the scheme is not changed until
            // ApplyChanges runs.
            foreach (BrushSet brushSet in Groups.Values)
            {
                brushSet.Reload();
            }
        }

        /// <summary>
        /// Holds the editable brushes of one color group, keyed by the brush's UIName.
        /// </summary>
        public class BrushSet
        {
            public BrushSet(EditorColorScheme.ColorSet colors)
            {   
                // The colors argument is used here before its null check, so null input fails with
                // a NullReferenceException and the ArgumentNullException below is never reached.
                UIName = colors.UIName;
                ID = colors.ID;
                Colors = new Dictionary<string, CustomizableHighlightingBrush>();
                if (colors == null)
                {
                    throw new System.ArgumentNullException("colors");
                }
                foreach (HighlightingColor c in colors.Colors.Values)
                {
                    // Only components with a resolvable color get a brush; a HighlightingColor
                    // with neither foreground nor background adds nothing.
                    if (c.Foreground != null && c.Foreground.GetColor(null) != null)
                    {
                        if (c.Background != null && c.Background.GetColor(null) != null)
                        {
                            // both foreground and background
                            CustomizableHighlightingBrush brush = new CustomizableHighlightingBrush((Color)c.Foreground.GetColor(null), c.Name + " (Foreground)", c, CustomizableHighlightingBrush.HCComponent.Foreground);
                            // Keyed by UIName: the foreground brush's name differs from the
                            // background one's, which keeps the colour's plain name.
                            Colors[brush.UIName] = brush;
                            // A color with both components yields two brushes that point at the
                            // same owner HighlightingColor, one per component.
                            brush = new CustomizableHighlightingBrush((Color)c.Background.GetColor(null), c.Name, c, CustomizableHighlightingBrush.HCComponent.Background);
                            Colors[brush.UIName] = brush;
                        }
                        else
                        {
                            // foreground only
                            CustomizableHighlightingBrush brush = new CustomizableHighlightingBrush((Color)c.Foreground.GetColor(null), c.Name, c, CustomizableHighlightingBrush.HCComponent.Foreground);
                            Colors[brush.UIName] = brush;
                        }

                    }
                    else if (c.Background != null && c.Background.GetColor(null) != null)
                    {
                        // background only
                        CustomizableHighlightingBrush brush = new CustomizableHighlightingBrush((Color)c.Background.GetColor(null), c.Name, c, CustomizableHighlightingBrush.HCComponent.Background);
                        Colors[brush.UIName] = brush;
                    }
                }
            }

            /// <summary>
            /// Gets the collection of colors in this instance.
            /// </summary>
            public Dictionary<string, CustomizableHighlightingBrush> Colors { get; private set; }
            /// <summary>
            /// Gets a string used for display of the colors.
            /// </summary>
            public string UIName { get; private set; }

            /// <summary>
            /// Gets a string that is the ID of the BrushSet.
            /// </summary>
            public string ID { get; private set; }

            /// <summary>
            /// Gets a brush by its name.
            /// </summary>
            /// <param name="name">Name of the required brush.</param>
            /// <returns>A CustomizableHighlightingBrush matching the name; null if not found.</returns>
            public CustomizableHighlightingBrush GetBrush(string name)
            {
                // Stays null when the name is not present.
                CustomizableHighlightingBrush result = null;
                Colors.TryGetValue(name, out result);
                return result;
            }

            /// <summary>
            /// Applies the new colors by replacing the background and/or foreground properties in
            /// the HighlightingColor used to create the brush.
            /// </summary>
            public void ApplyChanges()
            {
                SolidColorHighlightingBrush brush;
                foreach (CustomizableHighlightingBrush b in Colors.Values)
                {
                    // Brushes without an owner have nowhere to write to and are skipped.
                    if (b.Owner != null)
                    {
                        // A new highlighting brush is assigned instead of changing the old one, so
                        // anything holding the previous brush keeps its previous color.
                        brush = new SolidColorHighlightingBrush(b.Color);
                        // Freezing makes the brush read-only, which WPF needs before a brush can
                        // be shared across threads.
                        brush.Brush.Freeze();
                        switch (b.Component)
                        {
                        case CustomizableHighlightingBrush.HCComponent.Foreground:
                            b.Owner.Foreground = brush;
                            break;
                        case CustomizableHighlightingBrush.HCComponent.Background:
                            b.Owner.Background = brush;
                            break;
                        }

                    }
                }
            }

            public void Reload()
            {
                foreach (CustomizableHighlightingBrush b in Colors.Values)
                {
                    b.Reload();
                }
            }
        
        }
	}


    static class HiglightingColorExtensions
    {
        /// <summary>
        /// Returns null when no foreground is set; GetBrush is called with no render context.
        /// </summary>
        public static Brush ForegroundBrush(this HighlightingColor color)
        {
            if (color.Foreground != null)
            {
                return color.Foreground.GetBrush(null);
            }
            return null;
        }

        /// <summary>
        /// Returns null when no background is set; GetBrush is called with no render context.
        /// </summary>
        public static Brush BackgroundBrush(this HighlightingColor color)
        {
            if (color.Background != null)
            {
                return color.Background.GetBrush(null);
            }
            return null;
        }

    }
}

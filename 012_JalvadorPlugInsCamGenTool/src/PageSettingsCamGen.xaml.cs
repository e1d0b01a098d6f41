/*
 * Presents a fixed set of view colours as editable property items and keeps them in step with the
 * ViewSettings store. Each ColorDescriptor wraps one setting by name and turns string or colour
 * input into a System.Drawing.Color. The page reloads the settings before building its visuals, so
 * the bindings first read stored colours. SaveValues writes every descriptor back before saving.
 * ResetValues and ReloadValues refresh the store first and then reload every descriptor. Search
 * matches the colours' display names and appends them to the base page's results.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.CamGenTool.Properties;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;
using Localizable = Jalvador.PlugIns.CamGenTool.Properties.Localizable;

namespace Jalvador.PlugIns.CamGenTool
{
    public class ColorDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor, IDisposable
    {
        private readonly string _displayName;
        private readonly string _category;
        private readonly string _propertyName;
        private System.Drawing.Color _color;

        public ColorDescriptor(string displayName, string category, string propertyName)
        {
            _displayName = displayName;
            _category = category;
            _propertyName = propertyName;
        }

        /// <summary>
        /// The value goes through the Value setter, so a stored string or colour is accepted and
        /// any other type leaves the current colour unchanged.
        /// </summary>
        public void LoadFrom(ApplicationSettingsBase settings)
        {
            this.Value = settings[_propertyName];
        }

        public void SaveTo(ApplicationSettingsBase settings)
        {
            settings[_propertyName] = this.Value;
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public object Value
        {
            get { return _color; }
            set
            {
                {
                    // A string is turned into a colour by the WPF ColorConverter. That yields a
                    // WPF colour, which is then copied into a System.Drawing.Color.
                    var strValue = value as string;
                    if (strValue != null)
                    {
                        var wpfColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(strValue);
                        value = System.Drawing.Color.FromArgb(wpfColor.A, wpfColor.R, wpfColor.G, wpfColor.B);
                    }
                }
                // A change notification is raised only when the colour actually differs, so
                // loading the same colour twice notifies once.
                if (value is System.Drawing.Color)
                {
                    var col = (System.Drawing.Color)value;
                    if (_color != col)
                    {
                        _color = col;
                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }

        /// <summary>
        /// Per-item reset is not offered; resetting is done for the whole page through ResetValues.
        /// </summary>
        public bool CanResetValue
        {
            get { return false; }
        }

        public void ResetValue()
        {
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public System.Windows.DataTemplate DisplayNameTemplate
        {
            get { return null; }
        }

        public string Description
        {
            get { return null; }
        }

        public string Category
        {
            get { return _category; }
        }

        public Type Type
        {
            get { return typeof(System.Drawing.Color); }
        }

        public System.Windows.DataTemplate EditorTemplate
        {
            get { return null; }
        }

        public void Dispose()
        {
        }
    }

    public partial class PageSettingsCamGen : PageSettingsBase
    {

        /// <summary>
        /// The order of additions in the constructor is the order in which Colors yields the items.
        /// </summary>
        private readonly List<ColorDescriptor> _colors = new List<ColorDescriptor>();
        /// <summary>
        /// Every descriptor reads from and writes to this one settings object, by its property
        /// name.
        /// </summary>
        private readonly ViewSettings _settings = ViewSettings.Default;

        public PageSettingsCamGen()
        {
            TreePath = Localizable.TitleCamGen;

            _colors.Add(new ColorDescriptor(Localizable.StrDefaultBackground, "General", "DefaultBackgroundColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrPlotBackground, "General", "PlotBackgroundColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrBackground, "General", "CanvasBackgroundColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrPositionCurve, "General", "PositionCurveColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrSpeedCurve, "General", "SpeedCurveColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrJerkCurve, "General", "JerkCurveColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrAccelerationCurve, "General", "AccelerationCurveColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrDefaultForeground, "General", "DefaultForegroundColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrDefaultSelected, "General", "DefaultSelectedColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrGridLines, "General", "GridLinesForegroundColor"));
            _colors.Add(new ColorDescriptor(Localizable.StrSnapLine, "General", "SnapLineForegroundColor"));

            // Lets the XAML bind directly to the Colors property of the page.
            this.DataContext = this;

            // Runs before InitializeComponent so the descriptors already hold the stored colours
            // when the bindings first read them.
            ReloadValues();

            InitializeComponent();
        }

        public override void SaveValues()
        {
            foreach (var col in _colors)
            {
                col.SaveTo(_settings);
            }

            // Saved once, after every descriptor has written its value.
            _settings.Save();
        }

        public override void ReloadValues()
        {
            // Discards unsaved in-memory changes before the descriptors read the values again.
            _settings.Reload();

            foreach (var col in _colors)
            {
                col.LoadFrom(_settings);
            }
        }

        public override void ResetValues()
        {
            // Restores the default values, which the loop then pushes into the descriptors.
            _settings.Reset();

            foreach (var col in _colors)
            {
                col.LoadFrom(_settings);
            }
        }

        public override IEnumerable<SearchResult> Search(IFindReplaceTextParams p)
        {
            // A null parameter object or search string is treated as an empty search text.
            string searchText = p?.SearchString ?? String.Empty;

            // Colours whose display name contains the text are grouped by their full match name.
            // Each member gets its index within the group, so two names that map to the same full
            // name yield results with FoundMatchIndex 0 and 1.
            IEnumerable<SearchResult> res = from col in _colors
                                            where this.IsControlTextContainingSearchText(col.DisplayName, searchText)
                                            group col by this.GetFoundMatchFullName(col.DisplayName) into gr
                                            from col in gr.Count() >= 1
                                            ? gr.Select((col, i) => new SearchResult()
                                            {
                                                FoundedMatch = gr.Key,
                                                Location = this.GetType().FullName,
                                                FoundMatchIndex = i
                                            })
                                            : Enumerable.Repeat(new SearchResult()
                                            {
                                                FoundedMatch = gr.Key,
                                                Location = this.GetType().FullName,
                                            }, 1)
                                            select col;

            // Results from the base page come first, followed by the colour matches.
            return base.Search(p).Concat(res);
        }

        public IEnumerable<ColorDescriptor> Colors { get { return _colors; } }
    }
}

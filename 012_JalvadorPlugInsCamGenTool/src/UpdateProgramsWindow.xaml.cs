using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for UpdateProgramsWindow.xaml: lists the sections of the project's programs
    /// that CamGen generated for a profile (DataContext: the sections); the user ticks those to be
    /// replaced by the profile's new code and confirms with OK.
    /// </summary>
    public partial class UpdateProgramsWindow : TWindow
    {
        /// <summary>
        /// A program holding generated sections of the profile, and how its code is parsed,
        /// replaced and shown.
        /// </summary>
        public class ProgramEntry : IDisposable
        {
            private readonly List<Section> _sections = new List<Section>();
            private readonly IXmlTransform _xmlConverter;
            private readonly IItemViewFactory _previewFactory;
            private FrameworkElement _preview;

            public ProgramEntry(IItemBase program, IItemBase parent, IXmlTransform xmlConverter, IItemViewFactory previewFactory)
            {
                Program = program;
                Parent = parent;
                _xmlConverter = xmlConverter;
                _previewFactory = previewFactory;
            }

            public IItemBase Program { get; }
            /// <summary>
            /// The item holding the program, or null for a program of the project itself.
            /// </summary>
            public IItemBase Parent { get; }

            public string Name => Parent == null ? Program.DisplayName : Parent.DisplayName + " / " + Program.DisplayName;

            public IEnumerable<Section> Sections => _sections;

            public void AddSection(Section section)
            {
                _sections.Add(section);
            }

            /// <summary>
            /// The program's code view (from the language's preview factory) showing code; null
            /// when the language has none.
            /// </summary>
            internal FrameworkElement ShowInPreview(string code)
            {
                if (_preview == null && _previewFactory != null)
                {
                    _preview = _previewFactory.CreateView(null, null);
                }
                if (_preview != null)
                {
                    _preview.DataContext = code;
                }
                return _preview;
            }

            /// <summary>
            /// The code the converter writes for a section's XML.
            /// </summary>
            internal string ToCode(XElement section)
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(stream, Encoding.ASCII, 1024, true))
                    {
                        _xmlConverter.Transform(section, writer);
                    }
                    return Encoding.ASCII.GetString(stream.ToArray());
                }
            }

            /// <summary>
            /// Replaces the ticked sections of the program by the profile's new code; a program
            /// the converter cannot modify throws with the converter's reason.
            /// </summary>
            public void Replace()
            {
                var selected = _sections.Where(s => s.IsSelected).ToList();
                if (selected.Count == 0)
                {
                    return;
                }

                string reason;
                if (!_xmlConverter.CanReplace(Program, out reason))
                {
                    throw new ApplicationException(reason);
                }
                _xmlConverter.Replace(Program, selected.Select(s => s.Existing), selected.Select(s => s.Replacement));
            }

            public void Dispose()
            {
                (_preview as IDisposable)?.Dispose();
                _preview = null;
            }
        }

        /// <summary>
        /// One generated section of a program and the section that replaces it.
        /// </summary>
        public class Section : NotifyPropertyChangedBase
        {
            private bool _isSelected = true;

            public Section(ProgramEntry entry, XElement existing, XElement replacement)
            {
                Entry = entry;
                Existing = existing;
                Replacement = replacement;
            }

            public ProgramEntry Entry { get; }
            public XElement Existing { get; }
            public XElement Replacement { get; }

            public string ProgramName => Entry.Name;
            public string SectionName => Existing.GetAttributeValueOrDefault("start", string.Empty);

            public bool IsSelected
            {
                get { return _isSelected; }
                set { if (_isSelected != value) { _isSelected = value; NotifyPropertyChanged(nameof(IsSelected)); } }
            }
        }

        public UpdateProgramsWindow()
        {
            InitializeComponent();
        }

        private void Sections_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var section = __lvSections.SelectedItem as Section;
            __previewHost.Content = section?.Entry.ShowInPreview(section.Entry.ToCode(section.Replacement));
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

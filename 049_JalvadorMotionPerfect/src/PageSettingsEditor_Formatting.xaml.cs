/*
 * Settings page that previews the BASIC formatting options on a sample program in an embedded
 * editor. TabWidth and CodeStartColumn write straight through to SharedLib_SettingsProxy.Default.
 * The white-space flags live in FormatOptions: they are copied to the proxy as an integer on save
 * and copied back on reload or reset. The constructor captures the sample's raw lines, and each
 * change then calls FormatProgram, which queues at most one FormatProgramCore pass on the
 * dispatcher. That pass restores the raw lines before formatting, so options never compound on
 * already formatted text.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.Editor;
using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettingsEditor_Formatting.xaml
    /// </summary>
    public partial class PageSettingsEditor_Formatting : PageSettingsBase
    {
        #region Public Properties

        #region TabWidth

        public int TabWidth
        {
            get
            {
                return SharedLib_SettingsProxy.Default.TabWidth;
            }
            set
            {
                // Equal values are ignored, so setting the same number neither notifies nor
                // reformats the preview.
                if (value != TabWidth)
                {
                    SharedLib_SettingsProxy.Default.TabWidth = value;
                    NotifyPropertyChanged("TabWidth");
                    FormatProgram();
                }
            }
        }

        #endregion TabWidth

        #region CodeStartColumn

        public int CodeStartColumn
        {
            get
            {
                return SharedLib_SettingsProxy.Default.CodeStartColumn;
            }
            set
            {
                if (value != CodeStartColumn)
                {
                    SharedLib_SettingsProxy.Default.CodeStartColumn = value;
                    NotifyPropertyChanged("CodeStartColumn");
                    FormatProgram();
                }
            }
        }

        #endregion CodeStartColumn

        #endregion Public Properties

        #region Internal

        /// <summary>
        /// Formatting options for the preview context, built from the proxy, with the white-space
        /// flags decoded from the stored integer.
        /// </summary>
        public class PreviewFormatProgramOptions : IndentationStrategy_BAS_base.FormatProgramOptions
        {
            public PreviewFormatProgramOptions()
            {
                Indent = SharedLib_SettingsProxy.Default.AutoTabOnEnter;
                // White-space formatting is on in the preview if either automatic or on-demand
                // formatting is enabled.
                FormatWhiteSpaces = SharedLib_SettingsProxy.Default.AutoFormatWhiteSpaces || SharedLib_SettingsProxy.Default.FormatWhiteSpacesOnDemand;
                FormatWhiteSpaceOptions.FromInteger(SharedLib_SettingsProxy.Default.WhiteSpaceFormatOptions);
            }

            /// <summary>
            /// Refreshes only Indent and FormatWhiteSpaces; the white-space flag set changes
            /// through FromInteger in ReloadValues and ResetValues.
            /// </summary>
            public void Update()
            {
                Indent = SharedLib_SettingsProxy.Default.AutoTabOnEnter;
                FormatWhiteSpaces = SharedLib_SettingsProxy.Default.AutoFormatWhiteSpaces || SharedLib_SettingsProxy.Default.FormatWhiteSpacesOnDemand;
            }
        }

        #endregion Internal

        public PreviewFormatProgramOptions FormatOptions
        {
            get; private set;
        }

        #region Construction

        public PageSettingsEditor_Formatting()
        {
            // Must exist before the sample is loaded, because GetCustomContext hands it to the
            // editor context.
            FormatOptions = new PreviewFormatProgramOptions();

            TreePath = StringTable.TitleProgramEditorFormatting;

            InitializeComponent();

            CustomizedColors = new EditorColorSchemeCustomization(EditorColorScheme.Instance);

            ReloadValues();

            DataContext = SharedLib_SettingsProxy.Default;


            // load sample code
            __Editor.LoadBasicCode(new Uri("/MotionPerfect;component/ApplicationSettings/FormatOptionsProgram.bas", UriKind.RelativeOrAbsolute), GetCustomContext, CustomizedColors);

            // Keeps the unformatted text of each line; after the first pass, FormatProgramCore
            // rebuilds the document from this copy every time.
            _programCode = new string[__Editor.Document.LineCount];
            for (int i = 0; i < __Editor.Document.LineCount; ++i)
            {
                _programCode[i] = __Editor.Document.GetText(__Editor.Document.Lines[i].Offset, __Editor.Document.Lines[i].Length);
            }

            // Until this point FormatProgram ignores requests, so nothing is formatted before the
            // raw lines are captured.
            _programLoaded = true;

            FormatProgram();
        }

        private ProgramEditorContext GetCustomContext()
        {
            return new ProgramEditorContext_BAS_FormatOptions(__Editor, FormatOptions);
        }

        #endregion Construction

        #region Methods

        #region SaveValues

        public override void SaveValues()
        {
            // TabWidth and CodeStartColumn are already on the proxy; only the white-space flags
            // must be encoded before saving.
            SharedLib_SettingsProxy.Default.WhiteSpaceFormatOptions = FormatOptions.FormatWhiteSpaceOptions.ToInteger();

            SharedLib_SettingsProxy.Default.EditorSettings_Save();
        }

        #endregion SaveValues

        #region ReloadValues

        public override void ReloadValues()
        {
            CustomizedColors.Reload();

            SharedLib_SettingsProxy.Default.EditorSettings_Reload();

            // After the proxy reload the flags are decoded again. The two notifications refresh
            // bindings, since those getters read the proxy directly.
            FormatOptions.FormatWhiteSpaceOptions.FromInteger(SharedLib_SettingsProxy.Default.WhiteSpaceFormatOptions);

            NotifyPropertyChanged("TabWidth");
            NotifyPropertyChanged("CodeStartColumn");
        }

        #endregion ReloadValues

        #region ResetValues

        public override void ResetValues()
        {
            CustomizedColors.Reload();

            SharedLib_SettingsProxy.Default.EditorSettings_Reset();

            FormatOptions.FormatWhiteSpaceOptions.FromInteger(SharedLib_SettingsProxy.Default.WhiteSpaceFormatOptions);

            NotifyPropertyChanged("TabWidth");
            NotifyPropertyChanged("CodeStartColumn");
        }

        #endregion ResetValues

        public override void OnSettingsClosed()
        {
            __Editor.UnloadContent();
        }

        public EditorColorSchemeCustomization CustomizedColors
        {
            get; private set;
        }

        #endregion Methods

        #region UI-Eventhandlers

        #region CheckBox

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Re-reads the enable flags from the proxy before reformatting the preview.
            FormatOptions.Update();
            FormatProgram();
        }

        #endregion CheckBox

        #endregion UI-Eventhandlers


        #region format program

        private void FormatProgram()
        {
            // The flag collapses several changes made before the dispatcher runs into a single
            // format pass.
            if (!_formatDispatched && _programLoaded)
            {
                _formatDispatched = true;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Cleared before formatting, so a change made during or after this pass queues
                    // a new one.
                    _formatDispatched = false;
                    FormatProgramCore();


                }));
            }
        }

        private void FormatProgramCore()
        {
            using (__Editor.DisableTrackEditChanges(true))
            {
                // The first pass formats the document as loaded; later passes first restore the
                // raw lines. For lines "A" and "BC", inserts land at offsets 0, 1, 2 and 4, giving
                // "A\nBC\n".
                if (_programFormatted)
                {
                    __Editor.Clear();

                    int pos = 0;
                    foreach (string prgLine in _programCode)
                    {
                        __Editor.Document.Insert(pos, prgLine);
                        pos += prgLine.Length;

                        __Editor.Document.Insert(pos, "\n");
                        pos++;
                    }
                }

                // Formats every line; the folding sections are then recomputed and the editor
                // redrawn to match the new text.
                __Editor.FormatProgramText(0, __Editor.LineCount);

                _programFormatted = true;

                FoldingProvider foldingExtension = __Editor.FoldingProvider;
                if (foldingExtension != null)
                {
                    foldingExtension.UpdateSections();
                }

                __Editor.Redraw();
            }

        }

        private bool _programLoaded;
        private bool _programFormatted;
        private string[] _programCode;
        private bool _formatDispatched;
        #endregion
    }

}

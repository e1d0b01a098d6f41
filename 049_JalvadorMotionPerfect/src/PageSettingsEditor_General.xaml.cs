/*
 * A settings page for the program editor that keeps eight section-folding switches in step with
 * one shared bit mask and shows a live demo editor. Each switch has a bool field, read from
 * SharedLib_SettingsProxy.Default.EnableSectionsFolding when the page is created, and a property
 * whose setter sets or clears that switch's bit in the same mask. The constructor binds the page
 * to the settings proxy and loads demo code. It hands the editor a factory that lazily creates the
 * color customization the page keeps in CustomizedColors. SaveValues, ReloadValues and ResetValues
 * act on both the editor settings and that customization, and OnSettingsClosed releases the
 * editor.
 */
using System.Collections; // IEnumerable
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettingsEditor_General.xaml
    /// </summary>
    public partial class PageSettingsEditor_General : PageSettingsBase
    {

        /// <summary>
        /// Each flag starts from the stored mask, and the test is true only when every bit of that
        /// flag is set in EnableSectionsFolding. These initializers run once, before the
        /// constructor body, so the fields keep those values until a property setter changes them.
        /// </summary>
        bool _enableIfFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.IF) == (int)EnableFoldingFlags.IF;
        bool _enableForFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.FOR) == (int)EnableFoldingFlags.FOR;
        bool _enableWhileFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.WHILE) == (int)EnableFoldingFlags.WHILE;
        bool _enableRepeateFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.REPEAT) == (int)EnableFoldingFlags.REPEAT;
        bool _enableSelectCaseFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.SELECT_CASE) == (int)EnableFoldingFlags.SELECT_CASE;
        bool _enableFunctionFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.FUNCTION) == (int)EnableFoldingFlags.FUNCTION;
        bool _enableStartFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.START) == (int)EnableFoldingFlags.START;
        bool _enableCommentFolding = (SharedLib_SettingsProxy.Default.EnableSectionsFolding & (int)EnableFoldingFlags.COMMENT) == (int)EnableFoldingFlags.COMMENT;

        public override string HelpKeyword
        { get { return "MotionPerfect/Options_Program_Editor_General"; } }

        public PageSettingsEditor_General()
        {
            this.TreePath = StringTable.TitleProgramEditorGeneral;
            InitializeComponent();
            // Bindings in the XAML that name no other source resolve against the shared settings
            // proxy, not against this page.
            DataContext = SharedLib_SettingsProxy.Default;
            // The demo editor gets the factory as a callback rather than a ready object, and each
            // call returns the same customization, created on the first call.
            __Editor.LoadDemoCode(ProgramType_t.basic, CreateEditorColorSchemeCustomization);
        }

        /// <summary>
        /// Builds the color customization over the shared EditorColorScheme.Instance on first use
        /// and keeps it in CustomizedColors. Later calls return the stored instance, so the page
        /// and the demo editor share one object.
        /// </summary>
        EditorColorSchemeCustomization CreateEditorColorSchemeCustomization()
        {
            if (CustomizedColors == null)
            {
                CustomizedColors = new EditorColorSchemeCustomization(EditorColorScheme.Instance);
            }
            return CustomizedColors; 
        }


        /// <summary>
        /// Selected color scheme is saved to the application settings
        /// </summary>
        public override void SaveValues()
        {
            // The editor settings are written first, and only then is SchemeChanged raised with
            // this page as sender, so listeners are told after the values are stored.
            SharedLib_SettingsProxy.Default.EditorSettings_Save();
            EditorColorScheme.Instance.RaiseSchemeChanged(this);
        }

        public override void ReloadValues()
        {
            // CustomizedColors is assigned only by CreateEditorColorSchemeCustomization, so this
            // call relies on the demo editor having invoked that factory. The customization
            // reloads before the editor settings do.
            CustomizedColors.Reload();
            SharedLib_SettingsProxy.Default.EditorSettings_Reload();
        }

        public override void ResetValues()
        {
            //color
            EditorColorScheme.Instance.LoadDefaults();
            // Defaults are loaded into the shared scheme first, so the customization reload runs
            // after that scheme already holds its defaults. The editor settings are reset last.
            CustomizedColors.Reload();
            SharedLib_SettingsProxy.Default.EditorSettings_Reset();
        }

        /// <summary>
        /// Unloads the demo editor's content and then disposes it; the page's editor is not meant
        /// to be used after this.
        /// </summary>
        public override void OnSettingsClosed()
        {
            __Editor.UnloadContent();
            __Editor.Dispose();
        }
    
        /// <summary>
        /// Folding switch for IF sections. The getter returns the cached field, not a fresh read of
        /// the mask.
        /// </summary>
        public bool EnableIfFolding
        {
            get
            {
                return _enableIfFolding;
            }
            set
            {
                // Only a real change touches the mask, so assigning the current value leaves
                // EnableSectionsFolding as it was.
                if (value != _enableIfFolding)
                {
                    _enableIfFolding = value;
                    if (_enableIfFolding)
                    {
                        // OR adds the IF bit and keeps every other bit, so a mask holding only FOR
                        // becomes FOR plus IF.
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.IF;
                    }
                    else
                    {
                        // AND with the complement clears only the IF bit. A mask holding IF and
                        // FOR becomes FOR alone, and a mask without IF stays the same.
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.IF);
                    }
                }
                // The notification sits outside the change test, so it fires on every assignment,
                // including one with an unchanged value.
                NotifyPropertyChanged("EnableIfFolding");
            }
        }

        /// <summary>
        /// Same pattern as EnableIfFolding, for the FOR bit of the shared mask.
        /// </summary>
        public bool EnableForFolding
        {
            get
            {
                return _enableForFolding;
            }
            set
            {
                if (value != _enableForFolding)
                {
                    _enableForFolding = value;
                    if (_enableForFolding)
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.FOR;
                    }
                    else
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.FOR);
                    }
                    // Here the notification is inside the change test, so it fires only when the
                    // value actually changed.
                    NotifyPropertyChanged("EnableForFolding");
                }
            }
        }

        /// <summary>
        /// Toggles the WHILE bit of the shared mask and notifies on every assignment.
        /// </summary>
        public bool EnableWhileFolding
        {
            get
            {
                return _enableWhileFolding;
            }
            set
            {
                if (value != _enableWhileFolding)
                {
                    _enableWhileFolding = value;
                    if (_enableWhileFolding)
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.WHILE;
                    }
                    else
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.WHILE);
                    }
                }
                NotifyPropertyChanged("EnableWhileFolding");
            }
        }

        /// <summary>
        /// Exposed as EnableRepeatFolding but backed by _enableRepeateFolding. It toggles the
        /// REPEAT bit of the shared mask.
        /// </summary>
        public bool EnableRepeatFolding
        {
            get
            {
                return _enableRepeateFolding;
            }
            set
            {
                if (value != _enableRepeateFolding)
                {
                    _enableRepeateFolding = value;
                    if (_enableRepeateFolding)
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.REPEAT;
                    }
                    else
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.REPEAT);
                    }
                }
                NotifyPropertyChanged("EnableRepeatFolding");
            }
        }

        /// <summary>
        /// Toggles the SELECT_CASE bit. Like EnableForFolding, it notifies only when the value
        /// changed.
        /// </summary>
        public bool EnableSelectCaseFolding
        {
            get
            {
                return _enableSelectCaseFolding;
            }
            set
            {
                if (value != _enableSelectCaseFolding)
                {
                    _enableSelectCaseFolding = value;
                    if (_enableSelectCaseFolding)
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.SELECT_CASE;
                    }
                    else
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.SELECT_CASE);
                    }
                    NotifyPropertyChanged("EnableSelectCaseFolding");
                }
            }
        }
        /// <summary>
        /// Toggles the FUNCTION bit and notifies only on a real change.
        /// </summary>
        public bool EnableFunctionFolding
        {
            get
            {
                return _enableFunctionFolding;
            }
            set
            {
                if (value != _enableFunctionFolding)
                {
                    _enableFunctionFolding = value;
                    if (_enableFunctionFolding)
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.FUNCTION;
                    }
                    else
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.FUNCTION);
                    }
                    NotifyPropertyChanged("EnableFunctionFolding");
                }
            }
        }

        /// <summary>
        /// Toggles the START bit and notifies on every assignment.
        /// </summary>
        public bool EnableStartFolding
        {
            get
            {
                return _enableStartFolding;
            }
            set
            {
                if (value != _enableStartFolding)
                {
                    _enableStartFolding = value;
                    if (_enableStartFolding)
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.START;
                    }
                    else
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.START);
                    }
                }
                NotifyPropertyChanged("EnableStartFolding");
            }
        }

        /// <summary>
        /// Toggles the COMMENT bit and notifies on every assignment.
        /// </summary>
        public bool EnableCommentFolding
        {
            get
            {
                return _enableCommentFolding;
            }
            set
            {
                if (value != _enableCommentFolding)
                {
                    _enableCommentFolding = value;
                    if (_enableCommentFolding)
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding | (int)EnableFoldingFlags.COMMENT;
                    }
                    else
                    {
                        SharedLib_SettingsProxy.Default.EnableSectionsFolding = SharedLib_SettingsProxy.Default.EnableSectionsFolding & ~((int)EnableFoldingFlags.COMMENT);
                    }
                }
                NotifyPropertyChanged("EnableCommentFolding");
            }
        }


        /// <summary>
        /// Set only inside CreateEditorColorSchemeCustomization, and null until the demo editor
        /// calls that factory.
        /// </summary>
        public EditorColorSchemeCustomization CustomizedColors
        {
            get;
            private set;
        }
    }

}

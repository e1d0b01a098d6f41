/*
 * Exposes two application settings stores, an editor store and a shared-library store, through one
 * object that WPF views can bind to and be notified from. Each property getter reads straight from
 * the matching store's static Default instance, and each setter writes to it and then raises a
 * change notification named after the property. Nothing is cached here, so the stores hold the
 * only state. Writes stay in memory until the matching Save method runs. The Reload and Reset
 * methods act on whole stores and raise no notifications from this class.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Works as a notifying facade: a binding reads a property, and an assignment flows into the
    /// settings store and then out as a notification through the NotifyPropertyChanged helper of
    /// the base class. Each setter passes its own name as a literal string, so renaming a property
    /// also means changing that string, or listeners will be told about a name that no longer
    /// exists.
    /// </summary>
    public class SharedLib_SettingsProxy : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Created once during type initialization. The class still has an implicit public
        /// constructor, so other instances can be made. They read and write the same stores, but a
        /// change made through one instance only notifies the subscribers of that instance.
        /// </summary>
        static SharedLib_SettingsProxy defaultInstance = new SharedLib_SettingsProxy();

        /// <summary>
        /// Gives one shared instance to bind to, so every view that subscribes here hears about
        /// changes made through any other user of this instance.
        /// </summary>
        public static SharedLib_SettingsProxy Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Returns the editor store typed only as ApplicationSettingsBase, for callers that work
        /// with settings generically. Values assigned through this object skip the proxy setters,
        /// so this class raises no notification for them.
        /// </summary>
        public static System.Configuration.ApplicationSettingsBase EditorSettingsInstance
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default; }
        }

        /// <summary>
        /// Same as the editor accessor, but for the shared-library store. Writes made through it
        /// are not announced by this class.
        /// </summary>
        public static System.Configuration.ApplicationSettingsBase SharedLibSettingsInstance
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default; }
        }

        /// <summary>
        /// Character replacement Sets
        /// </summary>
        public string CharReplacementSet
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.CharReplacementSet; }
            // This value is held in the editor store, unlike its neighbours here, so only
            // EditorSettings_Save persists it; SharedLibSettings_Save leaves it unsaved.
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.CharReplacementSet = value;
                NotifyPropertyChanged("CharReplacementSet");
            }
        }

        /// <summary>
        /// Use ".1234" in stead of "0,1234"
        /// </summary>
        public bool FloatsInNeutralLocale
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.FloatsInNeutralLocale; }
            // The setter has no equality check, so assigning true when the value is already true
            // still stores it and raises a notification.
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.FloatsInNeutralLocale = value;
                NotifyPropertyChanged("FloatsInNeutralLocale");
            }
        }

        /// <summary>
        /// Remove trailing zeroes from floats/doubles
        /// </summary>
        public bool WithoutTrailingZeros
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.WithoutTrailingZeros; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.WithoutTrailingZeros = value;
                NotifyPropertyChanged("WithoutTrailingZeros");
            }
        }

        /// <summary>
        /// Cache the static data in controller, which will reduce the connection time. (Require reload the controller static data after changing zip file.)
        /// </summary>
        public bool CacheStaticControllerData
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.CacheStaticControllerData; }
            // Only the flag is stored here. This class does nothing with any cached controller
            // data when the value changes.
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.CacheStaticControllerData = value;
                NotifyPropertyChanged("CacheStaticControllerData");
            }
        }

        /// <summary>
        /// Specifies if integers should be represented in hex or decimal
        /// </summary>
        public bool DisplayIntsInHex
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayIntsInHex; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayIntsInHex = value;
                NotifyPropertyChanged("DisplayIntsInHex");
            }
        }

        /// <summary>
        /// Specifies if the update tool should display the help file in an external process (acrobat reader or similar tool)
        /// </summary>
        public bool DisplayHelpInExternalProcessT
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayHelpInExternalProcessT; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayHelpInExternalProcessT = value;
                NotifyPropertyChanged("DisplayHelpInExternalProcessT");
            }
        }

        /// <summary>
        /// Specifies if the update tool should display the help file in a foreground window
        /// </summary>
        public bool DisplayHelpOnTop
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayHelpOnTop; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayHelpOnTop = value;
                NotifyPropertyChanged("DisplayHelpOnTop");
            }
        }

        /// <summary>
        /// Stored in the shared-library store like the entries above, and announced on every
        /// assignment.
        /// </summary>
        public bool EnableAutoDPIScaling
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.EnableAutoDPIScaling; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.EnableAutoDPIScaling = value;
                NotifyPropertyChanged("EnableAutoDPIScaling");
            }
        }

        /// <summary>
        /// show not necessary to write details tab
        /// </summary>
        public bool ShowDetails
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ShowDetails; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ShowDetails = value;
                NotifyPropertyChanged("ShowDetails");
            }
        }

        /// <summary>
        /// Stored in and read from the shared-library store; the setter notifies after the write,
        /// so listeners already see the new value when they read it back.
        /// </summary>
        public bool ShowNeedRestartWarning
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ShowNeedRestartWarning; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ShowNeedRestartWarning = value;
                NotifyPropertyChanged("ShowNeedRestartWarning");
            }
        }

        /// <summary>
        /// Specifies if the update tool should show the localized help file
        /// </summary>
        public bool DisplayHelpLocalized
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayHelpLocalized; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.DisplayHelpLocalized = value;
                NotifyPropertyChanged("DisplayHelpLocalized");
            }
        }

        /// <summary>
        /// A FontFamily object from the shared-library store. It is separate from the string
        /// FontFamilyName further down, which belongs to the editor store, so changing one does not
        /// change the other.
        /// </summary>
        public FontFamily FixedWidthFont
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.FixedWidthFont; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.FixedWidthFont = value;
                NotifyPropertyChanged("FixedWidthFont");
            }
        }

        /// <summary>
        /// Read-only here and never notified, so a change made through SharedLibSettingsInstance or
        /// by a reload will not refresh views bound to this property.
        /// </summary>
        public string ProblemReportEmail
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ProblemReportEmail; }
        }

        /// <summary>
        /// Also read-only with no notification; it comes from the shared-library store exactly as
        /// stored.
        /// </summary>
        public string UserProblemReportEmail
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.UserProblemReportEmail; }
        }

        /// <summary>
        /// The string is stored and returned unchanged; no parsing or checking takes place in this
        /// class.
        /// </summary>
        public string ToolBoxContentSettings
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ToolBoxContentSettings; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ToolBoxContentSettings = value;
                NotifyPropertyChanged("ToolBoxContentSettings");
            }
        }

        public bool SynchronizeToolsSettingsForToolAndSyncMode
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.SynchronizeToolsSettingsForToolAndSyncMode; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.SynchronizeToolsSettingsForToolAndSyncMode = value;
                NotifyPropertyChanged("SynchronizeToolsSettingsForToolAndSyncMode");
            }
        }

        /// <summary>
        /// Any int is passed through without a range check. For example, -1 would be stored as -1
        /// and handed to every reader.
        /// </summary>
        public int NumDigitsMillimeters_d3
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.NumDigitsMillimeters_d3; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.NumDigitsMillimeters_d3 = value;
                NotifyPropertyChanged("NumDigitsMillimeters_d3");
            }
        }
        /// <summary>
        /// Same pass-through behaviour as the millimetre digit count, but as a separate entry, so
        /// the two counts can differ.
        /// </summary>
        public int NumDigitsDegrees_d2
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.NumDigitsDegrees_d2; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.NumDigitsDegrees_d2 = value;
                NotifyPropertyChanged("NumDigitsDegrees_d2");
            }
        }
        
        /// <summary>
        /// A third, independent digit count in the shared-library store. Neither of the
        /// unit-specific counts above is derived from it here.
        /// </summary>
        public int NumDigits
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.NumDigits; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.NumDigits = value;
                NotifyPropertyChanged("NumDigits");
            }
        }

        public bool EnableEditingWithoutRefsPresent
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.EnableEditingWithoutRefsPresent; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.EnableEditingWithoutRefsPresent = value;
                NotifyPropertyChanged("EnableEditingWithoutRefsPresent");
            }
        }

        /// <summary>
        /// From this property through EnableSectionsFolding, every value lives in the editor store,
        /// so persisting them needs EditorSettings_Save.
        /// </summary>
        public bool ShowSidebar
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowSidebar; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowSidebar = value;
                NotifyPropertyChanged("ShowSidebar");
            }
        }

        /// <summary>
        /// Like the other editor flags, the new value is written before the notification so
        /// listeners read the updated value.
        /// </summary>
        public bool ShowLineNumbers
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowLineNumbers; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowLineNumbers = value;
                NotifyPropertyChanged("ShowLineNumbers");
            }
        }

        public bool AutoTabOnEnter
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.AutoTabOnEnter; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.AutoTabOnEnter = value;
                NotifyPropertyChanged("AutoTabOnEnter");
            }
        }

        public bool PrintInColor
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.PrintInColor; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.PrintInColor = value;
                NotifyPropertyChanged("PrintInColor");
            }
        }

        public bool KeywordAssist
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.KeywordAssist; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.KeywordAssist = value;
                NotifyPropertyChanged("KeywordAssist");
            }
        }

        public bool CommandTemplate
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.CommandTemplate; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.CommandTemplate = value;
                NotifyPropertyChanged("CommandTemplate");
            }
        }

        public bool LongVariableWarning
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.LongVariableWarning; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.LongVariableWarning = value;
                NotifyPropertyChanged("LongVariableWarning");
            }
        }

        public bool AutoIndentWholeScope
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.AutoIndentWholeScope; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.AutoIndentWholeScope = value;
                NotifyPropertyChanged("AutoIndentWholeScope");
            }
        }

        public bool EnableFolding
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableFolding; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableFolding = value;
                NotifyPropertyChanged("EnableFolding");
            }
        }

        public bool EnableTextMatching
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableTextMatching; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableTextMatching = value;
                NotifyPropertyChanged("EnableTextMatching");
            }
        }

        public bool AutoFormatWhiteSpaces
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.AutoFormatWhiteSpaces; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.AutoFormatWhiteSpaces = value;
                NotifyPropertyChanged("AutoFormatWhiteSpaces");
            }
        }
        public bool FormatWhiteSpacesOnDemand
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.FormatWhiteSpacesOnDemand; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.FormatWhiteSpacesOnDemand = value;
                NotifyPropertyChanged("FormatWhiteSpacesOnDemand");
            }
        }
        public bool ShowValueInText
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowValueInText; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowValueInText = value;
                NotifyPropertyChanged("ShowValueInText");
            }
        }

        /// <summary>
        /// A plain int with no validation or enum mapping in this class; whatever number is
        /// assigned is stored as it is.
        /// </summary>
        public int PresentValueAs
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.PresentValueAs; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.PresentValueAs = value;
                NotifyPropertyChanged("PresentValueAs");
            }
        }

        /// <summary>
        /// A flag kept apart from ShowValueInText. Setting one does not touch the other.
        /// </summary>
        public bool ShowWarningShowValueInText
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowWarningShowValueInText; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowWarningShowValueInText = value;
                NotifyPropertyChanged("ShowWarningShowValueInText");
            }
        }
        public bool ShowMessageReformatWholeProgram
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowMessageReformatWholeProgram; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.ShowMessageReformatWholeProgram = value;
                NotifyPropertyChanged("ShowMessageReformatWholeProgram");
            }
        }
        public bool CollapseByDefault
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.CollapseByDefault; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.CollapseByDefault = value;
                NotifyPropertyChanged("CollapseByDefault");
            }
        }

        public bool EnableSnippets
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableSnippets; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableSnippets = value;
                NotifyPropertyChanged("EnableSnippets");
            }
        }

        public bool PrintLineNumbers
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.PrintLineNumbers; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.PrintLineNumbers = value;
                NotifyPropertyChanged("PrintLineNumbers");
            }
        }

        /// <summary>
        /// The store's type is nullable, so assigning null stores null and the getter returns null;
        /// callers must handle a missing size.
        /// </summary>
        public double? FontSize
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontSize; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontSize = value;
                NotifyPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// A WPF FontStyle struct held in the editor store. Together with FontWeight,
        /// FontFamilyName and FontSize it forms the editor font, but each one is stored and
        /// notified on its own.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontStyle; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontStyle = value;
                NotifyPropertyChanged("FontStyle");
            }
        }

        public FontWeight FontWeight
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontWeight; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontWeight = value;
                NotifyPropertyChanged("FontWeight");
            }
        }

        /// <summary>
        /// Holds a family name as a string, not a FontFamily object. Any string is accepted here,
        /// with no check that the font exists.
        /// </summary>
        public string FontFamilyName
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontFamilyName; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.FontFamilyName = value;
                NotifyPropertyChanged("FontFamilyName");
            }
        }

        /// <summary>
        /// Only stored and announced. This class does not check FontFamilyName against it.
        /// </summary>
        public bool AllowNonFixedPitchFonts
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.AllowNonFixedPitchFonts; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.AllowNonFixedPitchFonts = value;
                NotifyPropertyChanged("AllowNonFixedPitchFonts");
            }
        }

        /// <summary>
        /// No range check: 0 or a negative width is stored as given.
        /// </summary>
        public int TabWidth
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.TabWidth; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.TabWidth = value;
                NotifyPropertyChanged("TabWidth");
            }
        }
        /// <summary>
        /// Another unchecked int in the editor store, passed through as it is.
        /// </summary>
        public int CodeStartColumn
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.CodeStartColumn; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.CodeStartColumn = value;
                NotifyPropertyChanged("CodeStartColumn");
            }
        }
        /// <summary>
        /// A single int kept in the editor store. This class does not read any meaning from its
        /// value.
        /// </summary>
        public int WhiteSpaceFormatOptions
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.WhiteSpaceFormatOptions; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.WhiteSpaceFormatOptions = value;
                NotifyPropertyChanged("WhiteSpaceFormatOptions");
            }
        }
        public int XmlIndentSize
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.XmlIndentSize; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.XmlIndentSize = value;
                NotifyPropertyChanged("XmlIndentSize");
            }
        }

        /// <summary>
        /// Typed as int although most other switches here are bool, so bindings must treat it as a
        /// number, for example 0 or 1, not true or false.
        /// </summary>
        public int EnableSectionsFolding
        {
            get { return Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableSectionsFolding; }
            set
            {
                Jalvador.SharedLibrary.Properties.EditorSettings.Default.EnableSectionsFolding = value;
                NotifyPropertyChanged("EnableSectionsFolding");
            }
        }

        /// <summary>
        /// Enum value from the shared-library store. The property and its type have the same name,
        /// so inside this class the name points to the property.
        /// </summary>
        public SortEsiDevicesBy SortEsiDevicesBy
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.SortEsiDevicesBy; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.SortEsiDevicesBy = value;
                NotifyPropertyChanged("SortEsiDevicesBy");
            }
        }
        /// <summary>
        /// Stored as a plain string with no check that it matches any device.
        /// </summary>
        public string LastSelectedDevice
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.LastSelectedDevice; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.LastSelectedDevice = value;
                NotifyPropertyChanged("LastSelectedDevice");
            }
        }

        /// <summary>
        /// Writes the shared-library store to its persisted location through
        /// ApplicationSettingsBase.Save. Editor-store values, including CharReplacementSet, are not
        /// written by this call.
        /// </summary>
        public void SharedLibSettings_Save()
        {
            Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.Save();
        }

        /// <summary>
        /// Replaces the in-memory shared-library values with the persisted ones, throwing away
        /// assignments that were never saved. No notification is raised here, so bound views keep
        /// showing the old values until they read again.
        /// </summary>
        public void SharedLibSettings_Reload()
        {
            Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.Reload();
        }

        /// <summary>
        /// Calls ApplicationSettingsBase.Reset on the shared-library store to restore its defaults.
        /// As with Reload, this class tells no listeners, so a caller that needs views refreshed
        /// must do it separately.
        /// </summary>
        public void SharedLibSettings_Reset()
        {
            Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.Reset();
        }

        /// <summary>
        /// Persists only the editor store. Both Save methods must be called to keep every setting
        /// this class exposes.
        /// </summary>
        public void EditorSettings_Save()
        {
            Jalvador.SharedLibrary.Properties.EditorSettings.Default.Save();
        }

        /// <summary>
        /// Rereads only the editor store from its persisted values, with no notifications raised by
        /// this class.
        /// </summary>
        public void EditorSettings_Reload()
        {
            Jalvador.SharedLibrary.Properties.EditorSettings.Default.Reload();
        }

        /// <summary>
        /// Restores the editor-store defaults through ApplicationSettingsBase.Reset and leaves the
        /// shared-library store alone. This class announces no change.
        /// </summary>
        public void EditorSettings_Reset()
        {
            Jalvador.SharedLibrary.Properties.EditorSettings.Default.Reset();
        }

        /// <summary>
        /// Belongs to the shared-library store, so SharedLibSettings_Save persists it even though
        /// it sits after the store methods. Any int is accepted, zero and negatives included.
        /// </summary>
        public int MaxNumberOfBatchVars
        {
            get { return Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.MaxNumberOfBatchVars; }
            set
            {
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.MaxNumberOfBatchVars = value;
                NotifyPropertyChanged("MaxNumberOfBatchVars");
            }
        }
    }
}

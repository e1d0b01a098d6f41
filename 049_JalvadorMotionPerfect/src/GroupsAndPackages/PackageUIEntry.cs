/*
 * Wraps a package for a list view and works out which flags and user-facing messages apply to it,
 * checked against a controller and an optional open project. The constructor stores the package
 * and runs UpdateState at once, and UpdateState can be called again later to refresh State and
 * Issues. Messages are collected in a StringBuilder that is created only when the first message is
 * added, with CRLF between messages. The flag set is built locally and assigned once at the end,
 * so each property raises at most one change notification. The read-only properties at the end
 * forward straight to the wrapped package.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using System.Windows.Media;

namespace Jalvador.MotionPerfect.GroupsAndPackages
{
    /// <summary>
    /// Support model object to show package list in the UI. It wrap an <see cref="ItemPackage"/> adding
    /// some UI util properties and other constant ones for quick access.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DisplayName} v{VersionString}")]
    public class PackageUIEntry : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Values combine with bitwise OR. UpdateState can set ControllerIncompatible together with
        /// at most one of AddedToProject or IsProjectOffspring, because its project loop stops at
        /// the first deciding match.
        /// </summary>
        [Flags]
        public enum SpecialState : int
        {
            None = 0,
            ControllerIncompatible = 0x0001,
            AddedToProject = 0x0002,
            AddedToProjectVersionDiff = 0x0004,
            NotInstalled = 0x0008,
            IsProjectOffspring = 0x0010, // Indicates it was used to create the project.
            Error = 0x0020
        }

        private string _issues;
        private bool _showWarningIssues;
        private SpecialState _state;

        public PackageUIEntry(ItemPackage package,IController controller,IProject project)
        {
            Package = package;
            UpdateState(controller, project);
        }

        /// <summary>
        /// Holds the CRLF-separated messages from the latest UpdateState, or null when no check
        /// produced one. The setter notifies only when the text actually changes.
        /// </summary>
        public string Issues
        {
            get { return _issues; }
            set
            {
                if (_issues != value)
                {
                    _issues = value;
                    NotifyPropertyChanged("Issues");
                }
            }
        }

        public bool HasIssues
        {
            get { return !string.IsNullOrEmpty(Issues); ; }
        }

        /// <summary>
        /// UpdateState sets this to true when the project's copy of the package has a different
        /// version string.
        /// </summary>
        public bool ShowWarningIssues
        {
            get { return _showWarningIssues; }
            set
            {
                if (_showWarningIssues != value)
                {
                    _showWarningIssues = value;
                    NotifyPropertyChanged("ShowWarningIssues");
                }
            }
        }

        
        /// <summary>
        /// Creates the builder on first use, which is why it is passed by ref. It adds CRLF only
        /// when text already exists, so the first message has no leading break and two messages
        /// come out as "A\r\nB".
        /// </summary>
        private static void AppendCR_IfNotEmpty(ref StringBuilder sb)
        {
            if (sb == null)
                sb = new StringBuilder();
            if (sb.Length > 0)
                sb.Append("\r\n");
        }
        /// <summary>
        /// Recomputes the flags and issue text from scratch. The controller must be non-null
        /// whenever Package is, because SupportsPackage is called on it unguarded; a null project
        /// just skips the project checks.
        /// </summary>
        internal void UpdateState(IController controller, IProject project)
        {
            SpecialState specialState = SpecialState.None;
            StringBuilder sbIssues = null;

            if (Package != null)
            {
                if (!controller.SupportsPackage(Package))
                {
                    AppendCR_IfNotEmpty(ref sbIssues);
                    sbIssues.AppendFormat(
                        StringTable.
                        StrPackage_0_1_IsNotSupportedByController_2_AndFirmwareVersion_3_,
                        Package.DisplayName, Package.VersionString, controller.ProductName, controller.FirmwareVersion
                        );
                    specialState |= SpecialState.ControllerIncompatible;
                }

                // The first group whose Id equals the package Id, ignoring case, and whose Type is
                // exactly "Group" or "Package" decides the outcome and ends the loop. Matching
                // entries of any other type are passed over.
                if (project != null)
                {
                    foreach (IItemGroup pkg in project.Groups)
                    {
                        if (string.Compare(pkg.Id, Package.Id, true) == 0)
                        {
                            // A "Group" entry with the same Id gets the cannot-be-added message
                            // and the IsProjectOffspring flag.
                            if (pkg.Type == "Group")
                            {
                                AppendCR_IfNotEmpty(ref sbIssues);
                                sbIssues.AppendFormat(
                                    StringTable.
                                    StrPackage_0_1_CanNotBeAddedToTheProjectWhichHasBeenUsedToCreateThePackage_,
                                    Package.DisplayName, Package.VersionString
                                    );
                                specialState |= SpecialState.IsProjectOffspring;
                                break;
                            }
                            else if (pkg.Type == "Package")
                            {
                                // When the versions differ, the message names the project's
                                // version. For example, a package at 2.1 whose project copy is 2.0
                                // produces the part-of-the-project message with 2.0 and sets
                                // ShowWarningIssues. A matching entry that is not an
                                // ItemGroupPackage keeps the package's own version.
                                string version = Package.VersionString;
                                ItemGroupPackage pkg1 = pkg as ItemGroupPackage;
                                if (pkg1 != null &&
                                    !pkg1.VersionString.Equals(Package.VersionString, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ShowWarningIssues = true;
                                    version = pkg1.VersionString;
                                }

                                AppendCR_IfNotEmpty(ref sbIssues);
                                sbIssues.AppendFormat(
                                    StringTable.StrPackage_0_1_IsPartOfTheProject_,
                                    Package.DisplayName, version
                                    );
                                specialState |= SpecialState.AddedToProject;
                                break;
                            }
                        }
                    }
                }
            }
            // If no message was added, the builder is still null, so Issues becomes null and
            // HasIssues is false.
            Issues = sbIssues != null ? sbIssues.ToString() : null;
            State = specialState;
        }

        public SpecialState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Assigned only by the constructor. It may be null: UpdateState then yields no flags and
        /// no issues, but the forwarding properties below throw NullReferenceException.
        /// </summary>
        public ItemPackage Package
        {
            get;
            private set;
        }



        // For convenience
        public string Id { get { return Package.Id; } }
        public string DisplayName { get { return Package.DisplayName; } }
        public ImageSource Icon { get { return Package.Icon; } }
        public string LocalizedName { get { return Package.LocalizedName; } }
        public string LocalizedDescription { get { return Package.LocalizedDescription; } }
        public string LocalizedHelpFile { get { return Package.LocalizedHelpFile; } }
        public string VersionString { get { return Package.VersionString; } }
        public string Author { get { return Package.Author; } }
        public IEnumerable<int> SupportedProductIDs { get { return Package.SupportedProductIDs; } }
        public double? MinFwVersion { get { return Package.MinFwVersion; } }
        public IEnumerable<string> Tags { get { return Package.Tags; } }
        public int Order { get { return Package.Order; } }

    }
}

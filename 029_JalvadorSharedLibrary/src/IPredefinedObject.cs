/*
 * A library object with display text and localized text, icon, version, author, help file, minimum
 * firmware, supported product IDs, tags, location and sort order. IsUserObject separates user
 * objects from the others. CopyTo copies it into a target folder and returns a string.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public interface IPredefinedObject
    {
        string DisplayName { get; }
        ImageSource Icon { get; }
        string IconPath { get; }
        string VersionString { get; }
        string Author { get; }
        string Description { get; }
        /// <summary>
        /// Nullable, so an object may declare no minimum firmware.
        /// </summary>
        double? MinFwVersion { get; }
        IEnumerable<int> SupportedProductIDs { get; }
        IEnumerable<string> Tags { get; }
        string Location { get; }
        string HelpFile { get; }
        string CopyTo(string targetFolder);
        bool IsUserObject { get; }
        string LocalizedName { get; }
        string LocalizedDescription { get; }
        string LocalizedHelpFile { get; }
        int Order { get; }
    }
}

using System;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Utility class to check versions
    /// </summary>
    public class VersionCheck
    {
        /// <summary>
        /// Verifies whether a device update is advised
        /// </summary>
        /// <param name="updateVersion">Latest device version</param>
        /// <param name="currentVersion">Device current version</param>
        /// <param name="fieldCheck">Values above 2 also check the Build field, values above 3 also check the Revision field</param>
        /// <returns>TRUE if an update is advised</returns>
        static public bool IsDeviceUpdateAdvised(Version updateVersion, Version currentVersion, int fieldCheck)
        {
            // A missing version never asks for an update.
            if (updateVersion == null || currentVersion == null)
            {
                return false;
            }
            else
            {
                // Major version numbers are incompatible -> Update and eventual conversion will be done
                if (currentVersion.Major != updateVersion.Major)
                {
                    return true;
                }
                // Lower minor version numbers -> Device will be updated with new features without further action required
                if (currentVersion.Minor < updateVersion.Minor)
                {
                    return true;
                }
                // Build subversion: check if versions are defined (value > -1)
                else if (fieldCheck > 2 && currentVersion.Minor == updateVersion.Minor && currentVersion.Build >= 0 && updateVersion.Build >= 0 && currentVersion.Build < updateVersion.Build)
                {
                    return true;
                }
                // Revision subversion: check if versions are defined (value > -1)
                else if (fieldCheck > 3 && currentVersion.Minor == updateVersion.Minor && currentVersion.Build == updateVersion.Build && currentVersion.Revision >= 0 && updateVersion.Revision >= 0 && currentVersion.Revision < updateVersion.Revision)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Verifies whether a device version is compatible with a new firmware.
        /// </summary>
        /// <param name="updateVersion">Latest device version</param>
        /// <param name="currentVersion">Device current version</param>
        /// <returns>TRUE if device in its actual version is compatible with latest firmware</returns>
        static public bool IsDeviceCompatible(Version updateVersion, Version currentVersion)
        {
            // A missing version is treated as incompatible.
            if (updateVersion == null || currentVersion == null)
            {
                return false;
            }
            else
            {
                // Major version numbers are incompatible -> Update and eventual conversion will be done
                if (currentVersion.Major != updateVersion.Major)
                {
                    return false;
                }
                // Lower minor version numbers -> Device will be updated with new features without further action required
                if (currentVersion.Minor <= updateVersion.Minor)
                {
                    return true;
                }
                // Otherwise device version is newer, therefore presumably incompatible with the requested firmware
            }
            return false;
        }

        /// <summary>
        /// Verifies whether the HMI CONTENT can be loaded by the Device Runtime, using major / minor info
        /// </summary>
        /// <param name="contentVersion">HMI CONTENT version</param>
        /// <param name="deviceVersion">Device current version</param>
        /// <returns>TRUE if the major versions of content and device match</returns>
        static public bool IsHMIContentCompatible(Version contentVersion, Version deviceVersion)
        {
            if (contentVersion == null || deviceVersion == null)
            {
                return false;
            }

            // Only Major decides; any Minor difference is accepted.
            if ((contentVersion.Major != deviceVersion.Major))
            {
                return false;
            }
            else
            {
                var contentMinor = contentVersion.Minor;
                var deviceMinor = deviceVersion.Minor;

                // A different minor version is allowed: the content is loaded even if a later restore may fail.
            }
            return true;
        }

        #region Necessary logic could be done through more elegant techniques (Compare interface)

        public enum VersionCompare
        {
            Match = 0,
            Lesser = -1,
            Greater = 1
        }

        /// <summary>
        /// Neither argument may be null. fieldCount follows the same rule as IsDeviceUpdateAdvised,
        /// and when a field is left out or unset on either side, the two versions count as a match
        /// on that field.
        /// </summary>
        public static VersionCompare Compare(Version v1, Version v2, int fieldCheck)
        {
            if (v1.Major > v2.Major)
            {
                return VersionCompare.Greater;
            }
            else if (v1.Major < v2.Major)
            {
                return VersionCompare.Lesser;
            }
            else
            {
                if (v1.Minor > v2.Minor)
                {
                    return VersionCompare.Greater;
                }
                else if (v1.Minor < v2.Minor)
                {
                    return VersionCompare.Lesser;
                }
                else
                {
                    // Build subversion: check if versions are defined (value > -1)
                    if (fieldCheck > 2 && v1.Build >= 0 && v2.Build >= 0)
                    {
                        if (v1.Build > v2.Build)
                        {
                            return VersionCompare.Greater;
                        }
                        else if (v1.Build < v2.Build)
                        {
                            return VersionCompare.Lesser;
                        }
                    }
                    // Revision subversion: check if versions are defined (value > -1)
                    if (fieldCheck > 3 && v1.Revision >= 0 && v2.Revision >= 0)
                    {
                        if (v1.Revision > v2.Revision)
                        {
                            return VersionCompare.Greater;
                        }
                        else if (v1.Revision < v2.Revision)
                        {
                            return VersionCompare.Lesser;
                        }
                    }
                }
            }
            return VersionCompare.Match;
        }

        #endregion //Necessary logic could be done through more elegant techniques (Compare interface)

        /// <summary>
        /// Converts a Version with max 2 or 3 fields
        /// </summary>
        /// <param name="version"></param>
        /// <returns>String in the format Major.Minor.Build or Major.Minor </returns>
        public static string FormatSmart(Version version)
        {
            // version's fields are a sequence of fields forming a range: Major.Minor.Build.Revision. 
            // Leading fields CANNOT be left empty, while trailing fields can be omitted.
            // If a field is skipped, then ALL of the following fields must ALSO be skipped (eg. 3.~.5.~ version does not exist) 
            int fieldCount = 2; // > 2 for Build; > 3 for Revision
            // Build is shown only when it is above 0, so 1.2.0 is shown as 1.2 and an unset Build
            // of -1 is never passed to ToString, which would throw. Revision is never shown.
            if (version.Build > 0)
            {
                fieldCount = 3;
            }
            return version.ToString(fieldCount);
        }


        public static string FormatSmart(int major, int minor, int build)
        {
            // Same rule as the Version overload: a build of 0 or less is left out, so (1, 2, 0)
            // gives 1.2.
            if (build > 0)
            {
                return string.Format("{0}.{1}.{2}", major, minor, build);
            }
            else
            {
                return string.Format("{0}.{1}", major, minor);
            }
        }

        public static VersionCompare CompareVersion(int v1, int v2)
        {
            if (v1 == v2)
            {
                return VersionCompare.Match;

            }
            else
            {
                if (v1 > v2)
                {
                    return VersionCompare.Greater;
                }
                else
                {
                    return VersionCompare.Lesser;
                }
            }
        }
    }

    /// <summary>
    /// Version to string converter (across requesters and methods). <br />
    /// This class is NON-abstract, and provides a default implementation for valid converters.
    /// </summary>
    public class VersionToStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Essential method for custom FieldCount providers.
        /// </summary>
        public delegate int GetFiledCountHandler(VersionToStringConverter conv);

        private GetFiledCountHandler _getFieldCountHandler;
        private int _fieldCount = 4;

        #region Construction (externally supplied delegate is optional)

        /// <summary>
        /// Converter instance created with a custom FieldCount provider.
        /// </summary>
        public VersionToStringConverter(GetFiledCountHandler filedCountProvider)
        {
            _getFieldCountHandler = filedCountProvider;
        }

        /// <summary>
        /// Converter instance without a custom FieldCount provider.
        /// <para>
        /// The the FieldCount value provided through its custom instance Property will be used.
        /// </para>
        /// </summary>
        public VersionToStringConverter() : this(null) { }

        #endregion //Construction (externally supplied delegate is optional)

        /// <summary>
        /// Get or set the FieldCount of the converter. <br />
        /// The value is ignored by the conversion if a custom FieldCount provider is installed in the converter.
        /// </summary>
        public int FieldCount
        {
            get { return _fieldCount; }
            set
            {
                // Values outside 1 to 4 are ignored silently, because Version.ToString accepts at
                // most 4 fields.
                if (value > 0 && value < 5)
                {
                    _fieldCount = value;
                }
            }
        }

        #region IValueConverter members

        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Version version = value as Version;
            if (version == null) { return System.Windows.DependencyProperty.UnsetValue; }
            // The value from the provider is not range checked, unlike the FieldCount property.
            int fieldCount = (_getFieldCountHandler != null) ? _getFieldCountHandler(this) : _fieldCount;
            // Version.ToString throws when asked for fields that are unset, so the count is cut
            // down to the fields that exist. For example, 1.2 with a count of 4 becomes 2 and
            // shows as 1.2.
            if (version.Revision < 0 && fieldCount>3) { fieldCount = 3; }
            if (version.Build < 0 && fieldCount>2) { fieldCount = 2; }
            return version.ToString(fieldCount);
        }

        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a one-way converter; the target never writes a value back to the source.
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion //IValueConverter members

        #region Utility converters (for the Work area only, not the most refined practice..)

        // Version-to-String converter (Use this if setting is modified by the user..)        
        static private VersionToStringConverter _instance;
        public static VersionToStringConverter HMIVersionConverterInstance
        {
            get
            {
                // The instance is created lazily without locking, and is meant for use from the UI
                // thread.
                if (_instance == null)
                {
                    _instance =
                        new VersionToStringConverter(
                            (VersionToStringConverter conv) => { return Properties.Settings.Default.VersionFieldCheck; });
                }
                return _instance;
            }
        }
        #endregion //Utility converters (for the Work area only, not the most refined practice..)
    }
}

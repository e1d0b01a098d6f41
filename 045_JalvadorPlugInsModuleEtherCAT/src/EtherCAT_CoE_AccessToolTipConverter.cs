/*
 * Builds the multi-line tooltip text for the access flags of a CoE object, for a WPF binding. The
 * text lists the states in which the object can be read, then the states in which it can be
 * written, then its mapping, backup and settings flags. Convert accepts a null, an Access value or
 * an int. Any other input is rejected. The static ConvertToString can also be called directly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador_CoE = Jalvador.CommunicationsLibrary.ETHERCAT.CoE;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal class EtherCAT_CoE_AccessToolTipConverter : Singleton<EtherCAT_CoE_AccessToolTipConverter>, IValueConverter
    {
        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value still produces text: ConvertToString(null) takes its no-value branch
            // and returns the localized "undefined" string.
            if (value == null) return ConvertToString(null);
            // Both an Access value and an int are cast to Access. The binding treats the
            // DependencyProperty.UnsetValue returned for other types as a failed conversion.
            if (value is Jalvador_CoE.Access || value is int) return ConvertToString((Jalvador_CoE.Access)value);
            return DependencyProperty.UnsetValue;
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public static string ConvertToString(Jalvador_CoE.Access? _access)
        {
            if (_access.HasValue)
            {
                var access = _access.Value;
                var s = new StringBuilder();

                // The "readable in" header is written when any bit of ReadMask is set. The state
                // lines below are then tested flag by flag. For example, read-in-pre-operational
                // plus write-in-operational gives four lines: the readable header, the
                // pre-operational line, the writable header and the operational line.
                if ((access & Jalvador_CoE.Access.ReadMask) != 0)
                {
                    s.AppendLine(Properties.Localizable.StrReadableIn);
                    if (access.HasFlag(Jalvador_CoE.Access.RdInPreOperationalState)) s.AppendLine(Properties.Localizable.StrPreOperationalState);
                    if (access.HasFlag(Jalvador_CoE.Access.RdInSafeOperationalState)) s.AppendLine(Properties.Localizable.StrSafeOperationalState);
                    if (access.HasFlag(Jalvador_CoE.Access.RdInOperationalState)) s.AppendLine(Properties.Localizable.StrOperationalState);
                }

                if ((access & Jalvador_CoE.Access.WriteMask) != 0)
                {
                    s.AppendLine(Properties.Localizable.StrWritableIn);
                    if (access.HasFlag(Jalvador_CoE.Access.WriteInPreOperationalState)) s.AppendLine(Properties.Localizable.StrPreOperationalState);
                    if (access.HasFlag(Jalvador_CoE.Access.WriteInSafeOperationalState)) s.AppendLine(Properties.Localizable.StrSafeOperationalState);
                    if (access.HasFlag(Jalvador_CoE.Access.WriteInOperationalState)) s.AppendLine(Properties.Localizable.StrOperationalState);
                }

                // The mapping, backup and settings lines come after both state sections. They have
                // no header of their own.
                if (access.HasFlag(Jalvador_CoE.Access.MappableInRxPDOProfile)) s.AppendLine(Properties.Localizable.StrMappableInRxPDOProfile);
                if (access.HasFlag(Jalvador_CoE.Access.CanBeUsedForBackup)) s.AppendLine(Properties.Localizable.StrCanBeUsedForBackup);
                if (access.HasFlag(Jalvador_CoE.Access.CanBeUsedForSettings)) s.AppendLine(Properties.Localizable.StrCanBeUsedForSettings);
                if (access.HasFlag(Jalvador_CoE.Access.MappableInTxPDOProfile)) s.AppendLine(Properties.Localizable.StrMappableInTxPDOProfile);

                // TrimEnd drops the newline left by the last AppendLine. A value with none of the
                // tested flags set yields an empty string.
                return s.ToString().TrimEnd();
            }
            return Properties.Localizable.StrUndefined;
        }

        /// <summary>
        /// The tooltip is display-only, so a reverse conversion leaves the source untouched.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}

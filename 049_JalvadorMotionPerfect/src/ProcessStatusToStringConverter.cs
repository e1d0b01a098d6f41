/*
 * Maps a process status value to a localized display string for one-way WPF bindings. One shared
 * instance comes from the Singleton base, and anything that is not a listed status shows the
 * unknown text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Converts PROCESS_STATUS to string
    /// </summary>
    public class ProcessStatusToStringConverter : Jalvador.BaseLib.Singleton<ProcessStatusToStringConverter>, IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable cast yields no value for null or for any object that is not a boxed
            // ProcessStatus, and both cases show the unknown text.
            var processStatus = value as CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus?;
            if (!processStatus.HasValue)
                return Localizable.StrUnknown;

            // Each listed status has its own string-table entry; any other value of the enum falls
            // to the default branch and reads as unknown.
            switch (processStatus.Value)
            {
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.STOPPED:
                    return LocalResources.StringTable.StrProcessState_STOPPED;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.RUNNING:
                    return LocalResources.StringTable.StrProcessState_RUNNING;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.STEPPING:
                    return LocalResources.StringTable.StrProcessState_STEPPING;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.PAUSED:
                    return LocalResources.StringTable.StrProcessState_PAUSED;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.PAUSING:
                    return LocalResources.StringTable.StrProcessState_PAUSING;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.ABORT:
                    return LocalResources.StringTable.StrProcessState_ABORT;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.SUSPEND:
                    return LocalResources.StringTable.StrProcessState_SUSPEND;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.SUSPENDED:
                    return LocalResources.StringTable.StrProcessState_SUSPENDED;
                case CommunicationsLibrary.PROCESS.ProcessEntry.ProcessStatus.SLEEPING:
                    return LocalResources.StringTable.StrProcessState_SLEEPING;
                default:
                    return Localizable.StrUnknown;
            }
        }

        /// <summary>
        /// Returning Binding.DoNothing makes WPF skip the update, so the displayed text never
        /// writes back to the source status.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}

/*
 * Static lookups that map configuration ids to objects inside a Module's components, plus a
 * batched write-back of edited parameters. Encoders and monitors are matched on numeric id and
 * index. Parameters are matched on their DisplayNO string and then, when an index is given, on a
 * child's SubIndex. Looking up an advanced parameter can switch the drive into high authority as a
 * side effect. WriteParameters runs its write inside CancelableOperation.ExecuteInUIContext and
 * reports failures instead of throwing them.
 */
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    using Encoder = Jalvador.DrivesLib.Models.Encoder;
    using Monitor = Jalvador.DrivesLib.Models.Monitor;

    internal static class UIBuilderEncoderHelper
    {
        internal static Encoder GetEncoderInfo(uint id, uint idx, Module module)
        {
            var encoderComponent = module.GetComponent<Component_Encoder>();
            if (encoderComponent != null)
            {
                // A module without an encoder component gives null rather than an exception.
                return encoderComponent.GetEncoderInfos().FirstOrDefault(item => item.Id == id && item.Index == idx);
            }
            return null;
        }
    }

    internal static class UIBuilderMonitorHelper
    {
        internal static Monitor GetMonitor(uint id, uint idx, Module module)
        {
            return module.GetComponent<Component_Monitor>().MonitorsValues.FirstOrDefault(item => item.Info.number == id && item.Info.index == idx);
        }
    }

    internal static class UIBuilderParametersHelper
    {
        internal static Parameter GetParameter(string parameterId, int idx, Module module)
        {
            try
            {
                // DisplayNO is compared as an exact string, so "7" and "07" are different
                // parameters.
                Parameter parameter = module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(item => item.DisplayNO == parameterId);
                if (parameter != null)
                {
                    // Finding an advanced parameter while the drive is not in high authority asks
                    // the Advanced component, if there is one, to enter it.
                    if (parameter.Info.isAdvancedParameter && !module.Drive.State.IsHighAuthority)
                    {
                        module.Drive.GetComponent<Component_Advanced>()?.EnterHighAuthority();    
                    }
                    // An idx of 0 or more selects a child by SubIndex, e.g. idx 2 returns the
                    // child with SubIndex 2. If the parameter has no children, the result is null.
                    // A negative idx returns the parameter itself.
                    if (idx >= 0)
                    {
                        if (!parameter.HasChildren)
                        {
                            return null;
                        }
                        parameter = parameter.Children.FirstOrDefault(item => item.SubIndex == idx);
                    }
                }
                return parameter;
            }
            catch (System.Exception ex)
            {
                // Any failure, including a missing parameters component, is logged and treated as
                // "not found".
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                return null;
            }
        }

        internal static void WriteParameters(Module module, System.Collections.Generic.IEnumerable<Parameter> values)
        {
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                try
                {
                    // Children are replaced by their parent, so the parent object is what gets
                    // written. Entries with invalid values, and objects the data link does not
                    // support, are dropped.
                    var parameters = values
                        .Select(item => item.Parent ?? item)
                        .Where(item => item.Value.IsValid)
                        .Where(item => module.Drive.DataLink.IsObjectSupported(item))
                        .ToList();
                    module.Drive.DataLink.WriteMultipleValues(parameters, oc);

                    // Once the values are written, the drive's restart-needed state is refreshed
                    // through the same operation context.
                    module.Drive.GetComponent<Component_State>()?.UpdateNeedsRestart(oc);
                }
                catch (System.Exception exc)
                {
                    // Write errors are reported against the module and not rethrown to the caller.
                    MPErrorReport.ReportError(module, exc.Message, exc);
                }
            }, 500);
        }
    }
}

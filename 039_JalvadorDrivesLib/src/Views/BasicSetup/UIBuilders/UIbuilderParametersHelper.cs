/*
 * Helpers for basic setup parameter UI. GetParameter finds a Parameter by id and sub-index,
 * entering high authority first for advanced ones; AddParameterNameTextBlock adds a name label to
 * a panel; WriteParameters writes values to the drive in the UI context and then updates the
 * restart state. GetParameter logs exceptions and WriteParameters reports them, instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal static class UIBuilderParametersHelper
    {
        /// <summary>
        /// Gets a parameter by Index common method
        /// </summary>
        /// <param name="parameterId">Parameter identifier.</param>
        /// <param name="idx">Index.</param>
        /// <param name="module">Module model.</param>

        internal static Parameter GetParameter(string parameterId, int idx, Module module)
        {
            try
            {
                // This takes the first parameter whose DisplayNO equals parameterId. A missing
                // Component_Parameters throws here, and the catch logs it and returns null.
                var parameter = module.GetComponent<Component_Parameters>().Parameters
                    .FirstOrDefault(item => item.DisplayNO == parameterId);
                if (parameter != null)
                {
                    // Authority is raised as a side effect of the lookup, and only when the drive
                    // exposes Component_Advanced.
                    if (parameter.Info.isAdvancedParameter && !module.Drive.State.IsHighAuthority)
                    {
                        var advComp = module.Drive.GetComponent<Component_Advanced>();
                        if (advComp != null)
                        {
                            advComp.EnterHighAuthority(true);
                        }
                    }

                    // A negative idx keeps the top-level parameter, as does any idx on a parameter
                    // without children. Example: idx 2 picks the child with SubIndex 2, or null if
                    // there is none.
                    if (idx >= 0 && parameter.HasChildren)
                    {
                        parameter = parameter.Children.FirstOrDefault(item => (long)(ulong)item.SubIndex == idx);
                    }
                }
                return parameter;
            }
            catch (Exception ex)
            {                
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            return null;
        }
        /// <summary>
        /// Adds the name of the parameter to UI Element.
        /// </summary>
        /// <param name="panel">Panel.</param>
        /// <param name="bsParameter">Parameter's XML description.</param>
        /// <param name="pn">Parameter description model.</param>
        /// <returns>Created Element</returns>

        internal static FrameworkElement AddParameterNameTextBlock(IAddChild panel, BasicSetupParameter bsParameter,
            Parameter pn)
        {
            // The ?? operator replaces only null, so an empty Text still hides the drive's
            // DisplayName.
            var displayName = bsParameter.Text ?? pn.DisplayName;

            // Presentation must be non-null here. Example: the name Ramp with DisplayNO 12 becomes
            // "Ramp (12)".
            if (bsParameter.Presentation.ShowParameterNumber)                                                       //"PN"
            {
                displayName = $"{displayName} ({pn.DisplayNO})";
            }

            var textBlock = new TextBlock
            {
                Text = displayName,
                Visibility = Visibility.Visible
            };

            // Callers get the Label back, not the TextBlock.
            var label = new Label
            {
                Content = textBlock
            };
            panel.AddChild(label);
            return label;
        }

        /// <summary>
        /// Writes the parameter values.
        /// </summary>
        /// <param name="module">Module model.</param>
        /// <param name="values">Parameter values.</param>
        internal static void WriteParameters(Module module, System.Collections.Generic.IEnumerable<Parameter> values)
        {
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                try
                {
                    // Each child value is replaced by its parent, so the whole parent is written;
                    // two children of one parent add it twice, because nothing here removes
                    // duplicates. ToList runs the filters inside the try, so errors raised by them
                    // are reported.
                    var parameters = values
                        .Select(item => item.Parent ?? item)
                        .Where(item => ((IValue)item.Value).IsValid)
                        .Where(item => module.Drive.DataLink.IsObjectSupported(item))
                        .ToList();

                    module.Drive.DataLink.WriteMultipleValues(parameters, oc);
                    
                    // The restart check runs only after the write returns without throwing.
                    var compState = module.Drive.GetComponent<Component_State>();
                    compState?.UpdateNeedsRestart(oc);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(module, ex.Message, ex);
                }
            }, 500);
        }
    }
}

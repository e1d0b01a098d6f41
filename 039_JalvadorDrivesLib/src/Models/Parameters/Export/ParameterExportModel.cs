using System;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Export tree leaf for one drive parameter.
    /// </summary>
    public class ParameterExportModel : ItemExportModelBase
    {
        public ParameterExportModel(Parameter parameter, Module module)
        {
            Parameter = parameter;
            Module = module;
            AvailableForSelection = true;
        }

        public Parameter Parameter { get; }

        /// <summary>
        /// The module whose data link addresses the parameter.
        /// </summary>
        public Module Module { get; }

        public override string Title
        {
            get { return String.Format("{0} - {1}", Parameter.DisplayNO, Parameter.DisplayName); }
        }

        public override string Description
        {
            get
            {
                if (Parameter.Info.description == null || Parameter.Info.description.Item == null)
                    return String.Empty;

                return Parameter.Info.description.Item.ToString();
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Export tree node for a group of parameters; exported as the parameters it holds.
    /// </summary>
    public class ParameterGroupModel : ItemExportModelBase
    {
        public ParameterGroupModel(string title, IEnumerable<ParameterExportModel> parameters)
        {
            Title = title;
            Description = title;
            AvailableForSelection = true;
            Parameters = parameters.ToList();
            AddChildren(Parameters);
        }

        public IEnumerable<ParameterExportModel> Parameters { get; }
    }
}

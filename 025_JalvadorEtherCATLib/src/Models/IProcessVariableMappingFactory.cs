using Jalvador.EtherCATLib.Models.EniWrapper;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// Creates the process variable mapping of a PDO entry, by default or from a variable name.
    /// </summary>
    public interface IProcessVariableMappingFactory
    {
        ProcessVariableMapping CreateDefaultMapping(Pdo pdo, string target, bool isRx);

        ProcessVariableMapping CreateMapping(string variableName, bool isRx);
    }
}

/*
 * Basic-setup drive component: it keeps the setup configuration and program exporter passed to its
 * constructor, sends visitors to their Component_Setup overload, and answers parameter lookups by
 * matching a name against the configuration's parameter list.
 */
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using System.Linq;

namespace Jalvador.DrivesLib.Models
{
    public class Component_Setup : DriveComponent, IParameterManager
    {
        public override string HelpKeyword { get { return "MotionPerfect/EtherCAT_Drive_Basic_Setup"; } }

        public Component_Setup(Module module, 
            BasicSetupConfiguration configuration, 
            BasicProgramExport basicExporter)
            : base(Localizable.StrBasicSetup, module)
        {
            Configuration = configuration;
            BasicProgramExporter = basicExporter;
        }
        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
        public bool HasParameter(string pnName, Module module)
        {
            // A null module matches any module. A parameter with a negative Index matches on Id
            // alone. Any other parameter must match "Id.Index"; for example, Id "Gain" with Index
            // 2 matches "Gain.2".
            return (module == null || Module == module) &&
                Configuration.Parameters.FirstOrDefault(p => p.Index < 0 ? p.Id == pnName : string.Format("{0}.{1}", p.Id, p.Index) == pnName) != null;
        }
        public BasicSetupConfiguration Configuration { get; }
        public BasicProgramExport BasicProgramExporter { get; }
    }
}

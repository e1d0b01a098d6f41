using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// First step of the export, without a page: leaving it builds the tree of the drive's
    /// parameters that the next step shows.
    /// </summary>
    internal class State_Init : FunctionState<ExportParameters>
    {
        public State_Init(ExportParameters owner)
            : base(owner)
        {
        }

        public override void OnLeave(bool movingBack)
        {
            if (!movingBack && Owner.ModuleExport == null)
            {
                Owner.ModuleExport = new DriveExportModel(Owner.Module.Drive, Owner.SelectionFilter, new SimpleCommunicationsContext());
            }

            base.OnLeave(movingBack);
        }
    }
}

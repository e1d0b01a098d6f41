using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// The last step: entering it starts the export in the background; the page follows
    /// ExportCompleted and HasErrorOnExport.
    /// </summary>
    internal class State_Export : FunctionState<ExportParameters>
    {
        public State_Export(ExportParameters owner)
            : base(owner)
        {
        }

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);
            if (!movingBack && !Owner.WasAborted)
            {
                Owner.BeginOperation(Owner.Export);
            }
        }
    }
}

/*
 * Import wizard state that makes sure the drive's parameter values have been read. Moving back
 * passes straight through it. If the values were already read, it moves on at once; otherwise it
 * starts a read operation that advances when done.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using Models.Functions;
    using CommunicationsLibrary;

    internal class State_LoadDriveParameters
        : FunctionState<ImportParameters>
    {
        public State_LoadDriveParameters(ImportParameters importParameters)
            : base(importParameters, null)
        {

        }

        public override bool CanMoveNext
        {
            get
            {
                return base.CanMoveNext && Owner.ModuleImport.HaveBeenParametersValuesReaded;
            }
        }

        public override void OnEnter(bool movingBack)
        {
            if (movingBack)
                MoveBack();
            else
                if (Owner.ModuleImport.HaveBeenParametersValuesReaded)
                MoveNext();
            else
                    Owner.BeginOperation(ReadParameters);

            // The base entry logic runs after the move or after the read has been started.
            base.OnEnter(movingBack);
        }

        private void ReadParameters(ICommunicationsContext context)
        {
            Owner.ReadUnknownParameters(context);

            // CanMoveNext is re-announced after the read. If the read flag is now set the wizard
            // advances by itself; otherwise the user stays here.
            NotifyPropertyChanged("CanMoveNext");

            if (CanMoveNext)
                MoveNext();
        }
    }
}

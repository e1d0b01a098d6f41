/*
 * Builds the export wizard's state chain: Init, parameter selection, file selection and export,
 * each connected to its neighbours. Init is returned as the starting state.
 */
using System;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    class ExportParametersBuilder : FunctionBuilder
    {
        #region IFunctionBuilder Members

        public override IFunctionState Build(Function owner)
        {
            // Any owner that is not ExportParameters is rejected before the states are built.
            if (!(owner is ExportParameters))
                throw new ArgumentException("owner");

            var exportParemeters = owner as ExportParameters;

            var init = new State_Init(exportParemeters);
            var selectParameters = new State_SelectParameters(exportParemeters);
            var selectFile = new State_SelectFile(exportParemeters);
            var export = new State_Export(exportParemeters);

            // Each Connect call receives three states. Init has null in the first slot, Export has
            // null in the second, and every state names the export state as its third.
            init.Connect(null, selectParameters, export);
            selectParameters.Connect(init, selectFile, export);
            selectFile.Connect(selectParameters, export, export);
            export.Connect(selectFile, null, export);

            return init;
        }

        #endregion
    }
}

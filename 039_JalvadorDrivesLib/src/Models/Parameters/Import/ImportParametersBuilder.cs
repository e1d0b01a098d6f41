using System;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    /// <summary>
    /// The import wizard's steps, in the order of its pages: warning, file choice, reading the
    /// drive's values, choosing what to import, applying.
    /// </summary>
    class ImportParametersBuilder : FunctionBuilder
    {
        public override IFunctionState Build(Function owner)
        {
            if (!(owner is ImportParameters))
                throw new ArgumentException("owner");

            var importParameters = owner as ImportParameters;

            var warning = new State_Warning(importParameters);
            var selectFile = new State_SelectFile(importParameters);
            var loadDriveParameters = new State_LoadDriveParameters(importParameters);
            var import = new State_Import(importParameters);
            var done = new State_Done(importParameters);

            warning.Connect(null, selectFile, done);
            selectFile.Connect(warning, loadDriveParameters, done);
            loadDriveParameters.Connect(selectFile, import, done);
            import.Connect(loadDriveParameters, done, done);
            done.Connect(import, null, done);

            return warning;
        }
    }
}

/*
 * Import wizard state for choosing the file. A non-blank FileName starts an import of that file as
 * an operation, and a new ModuleImport refreshes the shown module info. Moving on needs a
 * non-blank file name, a loaded import and compatible data.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using Models.Functions;
    using System;
    using System.ComponentModel;
    using System.IO;
    using CommunicationsLibrary;

    internal class State_SelectFile : FunctionState<ImportParameters>
    {
        public State_SelectFile(ImportParameters importParameters)
            : base(importParameters, null)
        {
            
        }

        public override bool CanMoveNext
        {
            get
            {
                return base.CanMoveNext 
                    && !String.IsNullOrWhiteSpace(Owner.FileName)
                    && Owner.ModuleImport != null
                    && !Owner.ModuleImport.ImportDataNotCompatible;
            }
        }

        private void ImportParameters(ICommunicationsContext context)
        {
            // A missing file is ignored: nothing is imported and CanMoveNext is not re-announced.
            if (File.Exists(Owner.FileName))
            {
                Owner.Import();
                NotifyPropertyChanged("CanMoveNext");
            }
            
        }

        protected override void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName=="FileName")
            {
               if (!String.IsNullOrWhiteSpace(Owner.FileName))
                Owner.BeginOperation(ImportParameters);
            }
            else if (e.PropertyName=="ModuleImport")
            {
                // The info is wrapped in a one-element array; a null import clears it.
                Owner.ImportedModuleInfo = Owner.ModuleImport != null ?
                    new[] { Owner.ModuleImport.GetImportedModuleInfo() }
                    : null;
            }

            // The base handler runs after this state's own reactions.
            base.OnOwnerPropertyChanged(sender, e);
        }
    }
}

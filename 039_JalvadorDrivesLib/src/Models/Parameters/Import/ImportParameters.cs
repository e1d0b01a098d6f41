namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using System;
    using System.IO;
    using System.Linq;
    using CommunicationsLibrary;
    using Models.Functions;

    /// <summary>
    /// Import wizard function. It loads a parameters file exported for a drive, checks it against
    /// the connected drive, reads the drive's current values to compare with, and writes the
    /// chosen imported values to the drive.
    /// </summary>
    public class ImportParameters : Function
    {
        public delegate void ProgressHandler(string message, int percentage);

        private string _fileName;
        private ModuleImport _moduleImport;
        private ImportModuleInfo[] _importedModuleInfo;
        private bool _applyImportValuesCompleted = true;

        public event ProgressHandler Progress;

        public ImportParameters(Module module)
            : base(module, new ImportParametersBuilder())
        {
        }

        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect/EtherCAT_Drive_Import_Parameters";
            }
        }

        /// <summary>
        /// Extension (without the dot) of the files the export writes.
        /// </summary>
        public string FileExtension
        {
            get { return "mpdp"; }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// The tree of the connected drive with the values of the loaded file; a new file gives a
        /// new tree.
        /// </summary>
        public ModuleImport ModuleImport
        {
            get { return _moduleImport; }
            private set
            {
                if (_moduleImport != value)
                {
                    var previous = _moduleImport;
                    _moduleImport = value;
                    NotifyPropertyChanged("ModuleImport");
                    previous?.Dispose();
                }
            }
        }

        public ImportModuleInfo[] ImportedModuleInfo
        {
            get { return _importedModuleInfo; }
            set
            {
                if (_importedModuleInfo != value)
                {
                    _importedModuleInfo = value;
                    NotifyPropertyChanged("ImportedModuleInfo");
                }
            }
        }

        public bool ApplyImportValuesCompleted
        {
            get { return _applyImportValuesCompleted; }
            private set
            {
                if (_applyImportValuesCompleted != value)
                {
                    _applyImportValuesCompleted = value;
                    NotifyPropertyChanged("ApplyImportValuesCompleted");
                }
            }
        }

        /// <summary>
        /// Loads the file into a new tree of the drive. The tree is kept even when the file does
        /// not fit the drive (it then shows why); the error goes on to the caller.
        /// </summary>
        internal void Import()
        {
            var moduleImport = new ModuleImport(Module, new SimpleCommunicationsContext());
            try
            {
                moduleImport.Import(new XMLDataImport(File.ReadAllText(FileName)));
            }
            finally
            {
                ModuleImport = moduleImport;
            }
        }

        internal void ReadUnknownParameters(ICommunicationsContext context)
        {
            var moduleImport = ModuleImport;
            moduleImport.ProgressChange += OnProgress;
            try
            {
                moduleImport.ReadUknownParameters(context);
            }
            finally
            {
                moduleImport.ProgressChange -= OnProgress;
            }
        }

        /// <summary>
        /// Puts the selected imported values into the drive's parameters and writes them; the
        /// parameters the drive refused are named in LastError.
        /// </summary>
        internal void ApplyImportedValies(ICommunicationsContext context)
        {
            var moduleImport = ModuleImport;
            ApplyImportValuesCompleted = false;
            LastError = null;
            moduleImport.ProgressChange += OnProgress;
            try
            {
                moduleImport.Apply();
                var parametersWithErrors = moduleImport.WriteImportedParametersToDrive(context).ToList();
                if (parametersWithErrors.Any())
                {
                    LastError = string.Join(Environment.NewLine, parametersWithErrors.Select(p => string.Format("{0} - {1}", p.DisplayNO, p.DisplayName)));
                }
                else
                {
                    OnProgress(Properties.Localizable.StrImportParameters, 100);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            finally
            {
                moduleImport.ProgressChange -= OnProgress;
                ApplyImportValuesCompleted = true;
            }
        }

        private void OnProgress(string message, int percentage)
        {
            Progress?.Invoke(message, percentage);
        }

        public override void Dispose()
        {
            ModuleImport = null;
            base.Dispose();
        }
    }
}

/*
 * Runs the parameter export for one module. The controller's synchronization state decides whether
 * the user may pick an export type. Export reads the still-unknown selected parameters from the
 * drive, then writes either a BASIC program or an XML file. Progress goes out through
 * ExportParametersProgress: the read maps to 0–80 percent, 90 marks the start of writing and 100
 * marks success. Export does not rethrow; failures land in HasErrorOnExport and ExportException,
 * while ExportCompleted is false during the run and true afterwards. ModuleExport must be set
 * before Export runs, and Dispose releases it and detaches from the controller.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using CommunicationsLibrary;
    using Models.Functions;
    using Models.Parameters.Export.Basic;
    using Models.Parameters.Export.XML;
    using SharedLibrary;

    /// <summary>
    /// Holds the user's export choices as notifying properties. ExportParametersBuilder supplies
    /// the wizard states that step through them.
    /// </summary>
    public class ExportParameters : Function
    {

        string _exportDescription;
        String _fileName;
        IController _controller;
        
        ModuleExportModel _moduleExport;

        uint _vrEtherCATStateAddress;
        int _maxVR;
        ExportTypes _exportType;
        bool _canChooseExportType;

        bool _hasError;
        Exception _exportException;

        //progress

        internal event ExportProgressHandler ExportParametersProgress;

        #region Construction
	 
    	/// <summary>
    	/// Without a main window or controller, MaxVR stays 0, no controller subscription is made
    	/// and CanChooseExportType keeps its default false.
    	/// </summary>
    	public ExportParameters(Module module,IMainWindow mainWindow,Predicate<object> selectionFilter) 
            : base(module,new ExportParametersBuilder()) 
        {
            _controller = mainWindow?.Controller;

            if (_controller != null)
            {
                // MaxVR falls back to 0 when any link in the controller's static data chain is
                // null.
                MaxVR = _controller?.StaticData?.Memory?.MaxVRs ?? 0;
                
                // The handler keeps CanChooseExportType in step with synchronization; Dispose
                // removes it.
                _controller.PropertyChanged += Controller_PropertyChanged;
                CanChooseExportType = _controller.IsSynchronized;
             }
            
            SelectionFilter = selectionFilter;
	    }

        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect/EtherCAT_Drive_Export_Parameters";
            }
        }
 
        void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSynchronized")
            {
                // If the controller has already been released, choosing the export type is turned
                // off.
                CanChooseExportType = _controller?.IsSynchronized ?? false;
            }
        }

        public Predicate<object> SelectionFilter { get; }

        internal ModuleExportModel ModuleExport
        {
            get { return _moduleExport; }
            set
            {
                if (_moduleExport != value)
                {
                    _moduleExport = value;
                    NotifyPropertyChanged("ModuleExport");                    
                }
            }
        }

        public String ExportDescription
        {
            get { return _exportDescription; }
            set
            {
                if(_exportDescription != value)
                {
                    _exportDescription = value;
                    NotifyPropertyChanged("ExportDescription");
                }
            }
        }

        public String FileName
        {
            get { return _fileName; }
            set
            {
                if(_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");

                    // ShowBasicProgramSettings depends on the file extension, so it is
                    // re-announced whenever the name changes.
                    NotifyPropertyChanged("ShowBasicProgramSettings");
                }
            }
        }

        public String[] FileExtension
        {
            get
            {
                // In Export, a ".bas" name selects the BASIC program export; any other name,
                // including ".mpdp", gets XML.
                return new[] { "mpdp", "bas" };
            }
        }

        public String DefaultFileExtension
        {
            get 
            {
                return "mpdp";
            }
        }

        public ExportTypes ExportType
        {
            get { return _exportType; }
            set
            {
                if(_exportType != value)
                {
                    _exportType = value;
                    NotifyPropertyChanged("ExportType");

                    // ShowBasicProgramSettings also depends on the export type, so it is
                    // re-announced here.
                    NotifyPropertyChanged("ShowBasicProgramSettings");
                }
            }
        }

        public Boolean CanChooseExportType
        {
            get { return _canChooseExportType; }
            set
            {
                if (_canChooseExportType != value)
                {
                    _canChooseExportType = value;
                    NotifyPropertyChanged("CanChooseExportType");
                    
                    // Turning this off forces ExportType back to File, so an unsynchronized
                    // controller can only export to a file.
                    if (!_canChooseExportType)                    
                        ExportType = ExportTypes.File;
                }
            }
        }

        void ReadSelectedUnknownParameters(ICommunicationsContext context)
        {   
            try
            {
                // The handler is attached only for this read and removed in finally, so it is
                // detached even when the read throws.
                ModuleExport.ExportParametersProgress+=ModuleExport_ExportParametersProgress;

                ModuleExport.ReadSelectedParameters(context);
            }
            finally
            {
                ModuleExport.ExportParametersProgress -= ModuleExport_ExportParametersProgress;    
            }
            
        }

        internal void Export(ICommunicationsContext context)
        {
            try
            {
                // These are reset first, so listeners see ExportCompleted go false and then true,
                // and errors from an earlier run are cleared.
                ExportCompleted = false;
                HasErrorOnExport = false;
                ExportException = null;

                ReadSelectedUnknownParameters(context);

                OnExportParametersProgressChanged(Jalvador.DrivesLib.Properties.Localizable.StrExportParameters, 90);

                // For example, ExportType File with FileName "params.BAS" lowercases the extension
                // to ".bas" and takes the BASIC path. A startup program export takes it without
                // looking at the file name.
                var exportToBasic= (ExportType == ExportTypes.StartupProgram ||
                    Path.GetExtension(FileName).ToLower() == ".bas");

                if (exportToBasic)
                {
                    var basicExport = new BasicProgramExportDrive();

                    // A startup program gets an empty file name. The line width is the
                    // controller's MaxCharsPerLine when that value is specified, otherwise 80.
                    basicExport.Export(ModuleExport, ExportDescription,
                        ExportType == ExportTypes.StartupProgram ? String.Empty : FileName,
                        VREtherCATStateAddress, 
                        ErrorPrintChannel,
                        _controller.StaticData.Programs.MaxCharsPerLineSpecified?
                        (UInt16)_controller.StaticData.Programs.MaxCharsPerLine:(UInt16)80,
                        this.Module.Drive.DriveData.vendorID,
                        this.Module.Drive.DriveData.productID,
                        context);
                }
                else
                {
                    // The export text is collected first and written to FileName in one call after
                    // the module export returns.
                    var export = XMLExportBuilder.BuildExporter(ExportDescription);

                    export.Export(ModuleExport, null, context);

                    File.WriteAllText(FileName, export.GetExportedData());
                }

                OnExportParametersProgressChanged(Properties.Localizable.StrExportParametersCompletedSuccessfully, 100);
            }
            catch (Exception ex)
            {
                HasErrorOnExport = true;
                ExportException = ex;
            }
            finally
            {
                // This is set on both success and failure, so observers can always tell the run
                // has ended.
                ExportCompleted = true;
            }
        }
        
        /// <summary>
        /// Starts true, so no export appears to be running before the first Export call.
        /// </summary>
        private Boolean _exportCompleted = true;
        
        public Boolean ExportCompleted
        {
            get { return _exportCompleted; }
            set
            {
                if (_exportCompleted != value)
                {
                    _exportCompleted = value;
                    NotifyPropertyChanged("ExportCompleted");
                }
            }
        }

        public Boolean HasErrorOnExport
        {
            get { return _hasError; }
            set
            {
                if(_hasError != value)
                {
                    _hasError = value;
                    NotifyPropertyChanged("HasErrorOnExport");
                }
            }
        }
        
        public Exception ExportException
        {
            get { return _exportException; }
            set
            {
                if(_exportException != value)
                {
                    _exportException = value;
                    NotifyPropertyChanged("ExportException");
                }
            }
        }

        private void ModuleExport_ExportParametersProgress(string message, int percentage)
        {
            // Scales read progress into 0–80 percent, which leaves room for the 90 and 100 steps
            // of writing. For example, 50 becomes 40 and 100 becomes 80.
            OnExportParametersProgressChanged(message, (Int32)(percentage * 0.8));
        }

        /// <summary>
        /// The default is 5; the value is handed to the BASIC export.
        /// </summary>
        private ushort _errorPrintChannel = 5;

        private void OnExportParametersProgressChanged(string msg, int p)
        {
           if (ExportParametersProgress!=null)
            {
                ExportParametersProgress(msg, p);
            }
        }

        public UInt32 VREtherCATStateAddress
        {
            get { return _vrEtherCATStateAddress; }
            set
            {
                if(_vrEtherCATStateAddress != value)
                {
                    _vrEtherCATStateAddress = value;
                    NotifyPropertyChanged("VREtherCATStateAddress");
                }
            }
        }

        public Int32 MaxVR
        {
            get { return _maxVR; }
            set
            {
                if (_maxVR != value)
                {
                    _maxVR = value;
                    NotifyPropertyChanged("MaxVR");
                }
            }
        }

        public ushort ErrorPrintChannel
        {
            get { return _errorPrintChannel; }
            set
            {
                if (_errorPrintChannel != value)
                {
                    _errorPrintChannel = value;
                    NotifyPropertyChanged("ErrorPrintChannel");
                }
            }
        }

        /// <summary>
        /// True for a startup program, or for a file export whose name ends in ".bas" in any letter
        /// case.
        /// </summary>
        public Boolean ShowBasicProgramSettings
        {
            get
            {
                return ExportType==ExportTypes.StartupProgram ||
                (ExportType == ExportTypes.File && String.Equals(Path.GetExtension(FileName), ".bas", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Disposes the module export model and unsubscribes from the controller, so the controller
        /// no longer references this instance.
        /// </summary>
        public override void Dispose()
        {
            if(_moduleExport != null)
            {
                _moduleExport.Dispose();
                _moduleExport = null;
            }

            if(_controller != null)
            {
                _controller.PropertyChanged -= Controller_PropertyChanged;
                _controller = null;
            }

            base.Dispose();
        }

        #endregion

        /// <summary>
        /// A progress report: a message plus a percentage in the 0–100 range that Export uses.
        /// </summary>
        internal delegate void ExportProgressHandler(string message, int percentage);

        
    }
}

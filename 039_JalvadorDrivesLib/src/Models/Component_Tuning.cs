/*
 * Base for tuning components: subclasses report which tuning features the drive supports and how
 * to read and switch its tuning mode. The class holds panel layout preferences as change-notifying
 * properties and saves and restores the move panel's two flags as a small XML element. It caches
 * the tuning mode, reading it from the drive the first time TuningMode is read while still null.
 */
using System.Xml.Linq;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using SharedLibrary = Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Models
{
    public abstract class Component_Tuning : DriveComponent
    {
        public abstract bool NeedsResetToChangeMode { get; }
        public abstract bool IsOnlineVibrationSuppressionSupported { get; }
        public abstract bool IsOneParameterAutoTuningResponseTypeSupported { get; }
        public abstract bool IsManualTuningSupported { get; }
        public abstract string ReadTuningMode();
        public abstract bool SwitchTuningMode(string newMode);
        public override string HelpKeyword { get { return "MotionPerfect/EtherCAT_Drive_Tuning"; } }

        public Component_Tuning(Module module) : base(Localizable.StrTuning, module)
        {}
        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
        /// <summary>
        /// The default is expanded, and LoadTuningSettings also falls back to true when no
        /// MovePanel element exists.
        /// </summary>
        private bool _isMovePanelExapnded = true;
        public virtual bool IsMovePanelExapnded
        {
            get
            {
                return _isMovePanelExapnded;
            }
            set
            {
                // Setting the same value again raises no PropertyChanged.
                if (_isMovePanelExapnded != value)
                {
                    _isMovePanelExapnded = value;
                    NotifyPropertyChanged("IsMovePanelExapnded");
                }
            }
        }
        private bool _isMovePanelAutoHidden;
        public virtual bool IsMovePanelAutoHidden
        {
            get
            {
                return _isMovePanelAutoHidden;
            }
            set
            {
                if (_isMovePanelAutoHidden != value)
                {
                    _isMovePanelAutoHidden = value;
                    NotifyPropertyChanged("IsMovePanelAutoHidden");
                }
            }
        }
        /// <summary>
        /// GetTuningSettings and LoadTuningSettings leave this flag out, so it lasts only as long
        /// as the object.
        /// </summary>
        private bool _autoShrinkDiagramsInManualTuningg = true;
        public virtual bool AutoShrinkDiagramsInManualTuning
        {
            get
            {
                return _autoShrinkDiagramsInManualTuningg;
            }
            set
            {
                if (_autoShrinkDiagramsInManualTuningg != value)
                {
                    _autoShrinkDiagramsInManualTuningg = value;
                    NotifyPropertyChanged("AutoShrinkDiagramsInManualTuning");
                }
            }
        }

        private string _tuningMode;
        public string TuningMode
        {
            get
            {
                // The first read queries the drive. If ReadTuningMode throws, the field becomes
                // "UnknownMode" and the exception reaches the caller; later reads return
                // "UnknownMode" without querying again.
                if (_tuningMode == null)
                {
                    ReadDriveSettings();
                }
                return _tuningMode;
            }
            protected set
            {
                if (_tuningMode != value)
                {
                    _tuningMode = value;
                    NotifyPropertyChanged("TuningMode");
                }
            }
        }

        public XElement GetTuningSettings()
        {
            // LoadTuningSettings looks for PanelsSettings as a child of the element it receives,
            // so this element must be wrapped in a parent before it is passed back.
            return new XElement("PanelsSettings",
                new XElement("MovePanel", 
                    new XAttribute("IsExpanded", IsMovePanelExapnded), 
                    new XAttribute("AutoHide", IsMovePanelAutoHidden))
                );
        }

        public void LoadTuningSettings(XElement settings)
        {
            var ps = settings.Element("PanelsSettings");
            // With no PanelsSettings child, both flags keep their current values. With
            // PanelsSettings but no MovePanel, they reset to expanded and not auto-hidden.
            if (ps != null)
            {
                var movePanel = ps.Element("MovePanel");
                IsMovePanelExapnded = movePanel == null ? true : movePanel.GetAttributeValueOrDefault("IsExpanded", true);
                IsMovePanelAutoHidden = movePanel == null ? false : movePanel.GetAttributeValueOrDefault("AutoHide", false);
            }
        }

        protected internal void ReadDriveSettings()
        {
            try
            {
                TuningMode = ReadTuningMode();
            }
            catch
            {
                // The mode is set before rethrowing, so the cached mode is no longer null and the
                // lazy getter does not query the drive again.
                TuningMode = "UnknownMode";
                throw;
            }
        }
        /// <summary>
        /// The base returns false; subclasses override this to report automatic tuning.
        /// </summary>
        public virtual bool IsAutoTuning { get { return false; } }
    }
}

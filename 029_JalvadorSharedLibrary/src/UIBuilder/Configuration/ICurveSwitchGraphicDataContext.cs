namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
    /// <summary>
    /// UISetupGraphic data context interface.
    /// </summary>
    public interface ICurveSwitchGraphicDataContext : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The first position on graphic.
        /// </summary>
        int GraphicStart { get; set; }

        /// <summary>
        /// The last position on graphic.
        /// </summary>
        int GraphicEnd { get; set; }

        /// <summary>
        /// The first switching position.
        /// </summary>
        int SwitchStartPosition { get; set; }

        /// <summary>
        /// Selected switching position.
        /// </summary>
        int SwitchPosition { get; set; }

        /// <summary>
        /// Last switching position.
        /// </summary>
        int SwitchEndPosition { get; set; }

        /// <summary>
        /// Curve level before first switching position.
        /// </summary>
        int InitialLevel { get; set; }

        /// <summary>
        /// Curve level after all switches are finished.
        /// </summary>
        int EndLevel { get; set; }

        /// <summary>
        /// Shows gridlines until axes if true. Otherwise - hides axes.
        /// </summary>
        bool ShowAxes { get; set; }

        /// <summary>
        /// Gets of sets axis orientation.
        /// </summary>
        UISetupGraphic.GraphicOrientation Orientation { get; set; }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
  /// <summary>
  /// Driver data to be used with the Curve/Switch Graphics Building
  /// </summary>
  public class CurveSwitchGraphicData : SwitchGraphicDataBase
  {
    private int _switchStartPosition;
    /// <summary>
    /// The start of the switch graphic
    /// </summary>
    public int SwitchStartPosition
    {
      get
      {
        return _switchStartPosition;
      }
      set
      {
        if (_switchStartPosition != value)
        {
          _switchStartPosition = value;
          NotifyPropertyChanged("SwitchStartPosition");
        }
      }
    }

    private int _switchEndPosition;
    /// <summary>
    /// The end of the switch graphic
    /// </summary>
    public int SwitchEndPosition
    {
      get
      {
        return _switchEndPosition;
      }
      set
      {
        if (_switchEndPosition != value)
        {
          _switchEndPosition = value;
          NotifyPropertyChanged("SwitchEndPosition");
        }
      }
    }

    /// <summary>
    /// Initializes the CurveSwitchGraphicData structure
    /// </summary>
    /// <param name="configuration">Graphic configuration</param>
    /// <param name="parameter">Parameter value
    /// Note that the switch start and end will not be set if either the configuration is null or the parameter value is null</param>
    public CurveSwitchGraphicData(BasicSetupGraphic configuration, Parameter parameter) : base (configuration, parameter)
    {
      // The base constructor has already thrown for a null configuration, so this check is never
      // reached with null.
      if (configuration == null)
      {
        throw new ArgumentNullException("configuration");
      }

      if (parameter != null)
      {
        // Only integer value info sets the switch span; other value kinds leave both positions at
        // zero.
        if (parameter.Value.Info.Item is valueInfo_i i)
        {
          if (int.TryParse(i.minAsString, out var min))
          {
            // The span always includes the configured switch value, e.g. min 5, max 20,
            // SwitchValue 0 gives start 0, end 20.
            SwitchStartPosition = Math.Min(min, configuration.SwitchValue);
          }
          // Each bound is set independently, so an unparsable min or max leaves that end at zero.
          if (int.TryParse(i.maxAsString, out var max))
          {
            SwitchEndPosition = Math.Max(max, configuration.SwitchValue);
          }
        }
      }
    }
  }
}

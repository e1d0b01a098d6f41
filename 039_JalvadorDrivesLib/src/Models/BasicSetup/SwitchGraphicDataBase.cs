/*
 * Abstract base that turns a graphic configuration and an optional parameter into bindable drawing
 * values for a switch-style graphic. The constructor copies the levels, text, orientation and axes
 * flag from the configuration. When a parameter is given, it also derives a padded start and end
 * range from the parameter's integer minimum and maximum, and then either fixes the switch
 * position or tracks the value's DisplayValue through a PropertyChanged subscription. Call Dispose
 * when an instance is discarded, because it removes that subscription.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
  /// <summary>
  /// Driver data to be used with the Switch like Graphic building
  /// </summary>
  public abstract class SwitchGraphicDataBase : NotifyPropertyChangedBase, IDisposable
  {
    /// <summary>
    /// The configuration
    /// </summary>
    protected BasicSetupGraphic Configuration { get; }

    private int _graphicStart;
    /// <summary>
    /// The start of the graphic
    /// </summary>
    public int GraphicStart
    {
      get
      {
        return _graphicStart;
      }
      set
      {
        // Each setter in this class raises PropertyChanged only when the new value differs from
        // the stored one, so assigning the same value again notifies nothing.
        if (_graphicStart != value)
        {
          _graphicStart = value;
          NotifyPropertyChanged("GraphicStart");
        }
      }
    }

    private int _graphicEnd;
    /// <summary>
    /// The end of the graphic
    /// </summary>
    public int GraphicEnd
    {
      get
      {
        return _graphicEnd;
      }
      set
      {
        if (_graphicEnd != value)
        {
          _graphicEnd = value;
          NotifyPropertyChanged("GraphicEnd");
        }
      }
    }

    private int _initialLevel;
    /// <summary>
    /// The inital level of the graphic
    /// </summary>
    public int InitialLevel
    {
      get
      {
        return _initialLevel;
      }
      set
      {
        if (_initialLevel != value)
        {
          _initialLevel = value;
          NotifyPropertyChanged("InitialLevel");
        }
      }
    }

    private int _endLevel;
    /// <summary>
    /// The end level of the graphic
    /// </summary>
    public int EndLevel
    {
      get
      {
        return _endLevel;
      }
      set
      {
        if (_endLevel != value)
        {
          _endLevel = value;
          NotifyPropertyChanged("EndLevel");
        }
      }
    }
    
    private int _switchPosition;
    /// <summary>
    /// The switch position
    /// </summary>
    public int SwitchPosition
    {
      get
      {
        return _switchPosition;
      }
      set
      {
        if (_switchPosition != value)
        {
          _switchPosition = value;
          NotifyPropertyChanged("SwitchPosition");
        }
      }
    }

    /// <summary>
    /// The graphic parameter value
    /// </summary>
    public IValue Value { get; }

    private string _text;
    /// <summary>
    /// The optional additional graphic text
    /// </summary>
    public string Text
    {
      get
      {
        return _text;
      }
      set
      {
        if (_text != value)
        {
          _text = value;
          NotifyPropertyChanged("Text");
        }
      }
    }

    private BasicSetupGraphic.GraphicOrientation _orientation;
    /// <summary>
    /// The graphic orientation
    /// </summary>
    public BasicSetupGraphic.GraphicOrientation Orientation
    {
      get
      {
        return _orientation;
      }
      set
      {
        if (_orientation != value)
        {
          _orientation = value;
          NotifyPropertyChanged("Orientation");
        }
      }
    }

    private bool _showAxes;
    /// <summary>
    /// Show the axes
    /// </summary>
    public bool ShowAxes
    {
      get
      {
        return _showAxes;
      }
      set
      {
        if (_showAxes != value)
        {
          _showAxes = value;
          NotifyPropertyChanged("ShowAxes");
        }
      }
    }
    
    private Brush _curveBrush;
    /// <summary>
    /// The graphic curve colour
    /// </summary>
    public Brush CurveBrush
    {
      get
      {
        return _curveBrush;
      }
      set
      {
        if (_curveBrush != value)
        {
          _curveBrush = value;
          NotifyPropertyChanged("CurveBrush");
        }
      }
    }

    private Brush _axesBrush;
    /// <summary>
    /// The graphic axes colour
    /// </summary>
    public Brush AxesBrush
    {
      get
      {
        return _axesBrush;
      }
      set
      {
        if (_axesBrush != value)
        {
          _axesBrush = value;
          NotifyPropertyChanged("AxesBrush");
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the SwitchGraphicData structure
    /// </summary>
    /// <param name="configuration">Graphic configuration</param>
    /// <param name="parameter">Parameter value</param>
    protected SwitchGraphicDataBase(BasicSetupGraphic configuration, Parameter parameter)
    {
      // Configuration is kept because UpdateSwitchPosition reads its Change and SwitchValue again
      // after construction.
      Configuration = configuration ?? throw new ArgumentNullException("configuration");
      
      InitialLevel = configuration.InitialLevel;
      EndLevel = configuration.EndLevel;
      Text = configuration.Text;
      Orientation = configuration.Orientation;
      ShowAxes = configuration.ShowAxes;
      
      if (parameter != null)
      {
        // Value is set only here, so without a parameter it stays null, and GraphicStart,
        // GraphicEnd and SwitchPosition keep their default of 0.
        Value = parameter.Value;
        // If the value info is not a valueInfo_i, or its min or max text does not parse as an int,
        // the matching bound keeps its prior value of 0. The Math.Min and Math.Max calls widen the
        // range so it always contains SwitchValue: with min 10, max 100 and SwitchValue 5, the
        // start becomes 5.
        if (parameter.Value.Info.Item is valueInfo_i i)
        {
          if (int.TryParse(i.minAsString, out var min))
          {
            GraphicStart = Math.Min(min, configuration.SwitchValue);
          }
          if (int.TryParse(i.maxAsString, out var max))
          {
            GraphicEnd = Math.Max(max, configuration.SwitchValue);
          }
        }

        // Pad the graphic start and end out by 10%
        var range = GraphicEnd - GraphicStart;
        // The padding is 10% of the range, truncated toward zero by the int cast. With start 0 and
        // end 100 the range is 100, so the result is -10 to 110. A range of 15 pads by only 1 on
        // each side, and a range of 0 adds no padding.
        GraphicStart -= (int)(range * 0.1);
        GraphicEnd += (int)(range * 0.1);
        
        // The handler is attached only when the position can change. The immediate
        // UpdateSwitchPosition call sets the starting position from the current DisplayValue
        // instead of waiting for the first change event.
        if (configuration.Change != BasicSetupGraphic.ChangeType.No)
        {
          //Subscribe to value changes
          Value.PropertyChanged += Value_PropertyChanged;
          
          UpdateSwitchPosition();
        }
        else
        {
          SwitchPosition = configuration.SwitchValue;
        }
      }
      
      // Any colour other than Trigger, including values added to the enum later, falls through to
      // the standard line brush.
      switch (configuration.Colour)
      {
        case BasicSetupGraphic.GraphicColours.Standard:
          // The cast with "as" leaves CurveBrush null when the resource exists but is not a Brush.
          CurveBrush = Application.Current.Resources["brushBasicSetupGraphicsLine"] as Brush;
          break;
        case BasicSetupGraphic.GraphicColours.Trigger:
          CurveBrush = Application.Current.Resources["brushBasicSetupGraphicsLineTrigger"] as Brush;
          break;
        default:
          CurveBrush = Application.Current.Resources["brushBasicSetupGraphicsLine"] as Brush;
          break;
      }
      
      AxesBrush = Application.Current.Resources["brushBasicSetupGraphicsAxes"] as Brush;
    }

    private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only DisplayValue changes are handled. A change that leaves the value invalid is ignored,
      // so the switch keeps its last position.
      if (e.PropertyName == "DisplayValue")
      {
        if (sender is IValue { IsValid: true })
        {
          UpdateSwitchPosition();
        }
      }
    }

    /// <summary>
    /// Update the switch position based on the current parameter value
    /// </summary>
    protected void UpdateSwitchPosition()
    {
      // If DisplayValue does not parse as an int, SwitchPosition is left unchanged.
      if (Int32.TryParse(Value.DisplayValue, out var value))
      {
        switch (Configuration.Change)
        {
          case BasicSetupGraphic.ChangeType.No:
            SwitchPosition = Configuration.SwitchValue;
            break;
          
          case BasicSetupGraphic.ChangeType.WhenPositive:
            // Zero counts as positive here. For example, 0 and 7 become the position directly,
            // while -3 falls back to SwitchValue.
            SwitchPosition = value >= 0 ? value : Configuration.SwitchValue;
            break;
          
          case BasicSetupGraphic.ChangeType.WhenNegative:
            // This is the mirror rule: -3 becomes the position, while 0 or 7 fall back to
            // SwitchValue.
            SwitchPosition = value < 0 ? value : Configuration.SwitchValue;
            break;
        }
      }
    }

    /// <summary>
    /// Unsubscribe from the value change events
    /// </summary>
    public void Dispose()
    {
      if (Value != null)
      {
        // Removing the handler stops Value from holding a reference to this instance through the
        // event and from calling UpdateSwitchPosition after disposal.
        Value.PropertyChanged -= Value_PropertyChanged;
      }
    }
  }
}

/*
 * Exposes an encoder reading as both a drive value and an info field. It shows the wrapped value's
 * display string and re-raises that value's DisplayValue changes as Value changes. EncoderValue is
 * a value that carries only a descriptor and a formatter. EncoderValue_Formatter formats raw drive
 * text by handing it, together with its descriptor, to a supplied function.
 */
namespace Jalvador.DrivesLib.Models
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using SharedLibrary.XSD;
  using CommunicationsLibrary;

  #endregion

  public class Encoder : DriveValue, IInfoField
  {
    #region Constructors

    /// <summary>
    /// The localized name replaces DisplayName only when it is non-empty. The handler attached
    /// below is detached again in Dispose.
    /// </summary>
    public Encoder(deviceParameter_t info, IValue value, string localizedName)
      : base(info, value)
    {
      if (!string.IsNullOrEmpty(localizedName))
      {
        DisplayName = localizedName;
      }

      value.PropertyChanged += OnValuePropertyChanged;
    }

    #endregion

    #region Methods

    #region IDriveValue Members

    /// <summary>
    /// Detaches the handler first, so the value's event no longer references this instance.
    /// </summary>
    public override void Dispose()
    {
      if (Value != null)
      {
        Value.PropertyChanged -= OnValuePropertyChanged;
      }

      base.Dispose();
    }

    /// <summary>
    /// Maps a DisplayValue change on the wrapped value to a Value change on this object.
    /// </summary>
    private void OnValuePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "DisplayValue")
      {
        NotifyPropertyChanged("Value");
      }
    }

    #endregion

    #region IInfoField Members

    public string Name
    {
      get { return DisplayName; }
    }

    public uint Id
    {
      get { return Info.number; }
    }

    public IParameterValueFormatter Formatter
    {
      get { return Value.Formatter; }
    }

    public int AdvancedMask
    {
      get { return 0; }
    }

    /// <summary>
    /// Explicit member that returns the formatted display string rather than the IValue, or null
    /// when no value is attached.
    /// </summary>
    string IInfoField.Value
    {
      get { return Value == null ? null : Value.DisplayValue; }
    }

    public virtual void AddToMonitorList(IList<DriveValue> list)
    {
      list.Add(this);
    }

    /// <summary>
    /// Returns the current display string; the context is not used for a device read.
    /// </summary>
    public virtual string ReadValue(ICommunicationsContext context)
    {
      return Value.DisplayValue;
    }

    #endregion

    #endregion
  }

  public class EncoderValue : DriveValue_Base
  {
    public EncoderValue(deviceParameter_t info, IParameterValueFormatter formatter)
      : base(info, null)
    {
      Formatter = formatter;
    }
  }

  #region Value Formatter

  public class EncoderValue_Formatter : IParameterValueFormatter
  {
    #region Fields

    private readonly Func<string, deviceParameter_t, string> _formatFunction;
    private readonly deviceParameter_t _info;

    #endregion

    #region Constructors

    public EncoderValue_Formatter(deviceParameter_t info, Func<string, deviceParameter_t, string> formatFunction)
    {
      _info = info;
      _formatFunction = formatFunction;
    }

    public string FormatValue(string driveValue)
    {
      return _formatFunction(driveValue, _info);
    }

    /// <summary>
    /// Formatting is one-way: parsing always throws NotSupportedException.
    /// </summary>
    public string ParseValue(string displayValue)
    {
      throw new NotSupportedException();
    }

    public int MaximumSymbols { get; }
    #endregion
  }

  #endregion
}

/*
 * Base for validated objects that refer to a UI control and a member of it. It keeps both names
 * and a validity flag for each, and raises property-change notifications so bound views refresh.
 * ValidationBase.ValidateAgainst clears the error list and then calls ValidateCore here.
 */
namespace Jalvador.HMIComponents
{
  public abstract class ControlValidationBase : ValidationBase, IControlAndMemberValidation
  {
    #region IControlAndMemberValidation Members

    string _uiControl;
    public string UIControl
    {
      get 
      {
        return _uiControl;
      }
      set 
      {
        // Assigning the value already held does nothing, so no change notification fires.
        if(_uiControl != value)
        {
          _uiControl = value;
          NotifyPropertyChanged("UIControl");
        }
      }
    }

    bool _hasValidUIControl;
    public bool HasValidUIControl
    {
      get 
      { 
        return _hasValidUIControl; 
      }
      set 
      {
        if(_hasValidUIControl != value)
        {
          _hasValidUIControl = value;
          NotifyPropertyChanged("HasValidUIControl");
        }
      }
    }

    string _uiMember;
    public string UIMember
    {
      get 
      { 
        return _uiMember; 
      }
      set 
      {
        if(_uiMember != value)
        {
          _uiMember = value;
          NotifyPropertyChanged("UIMember");
        }
      }
    }

    bool _hasValidUIMember;
    public bool HasValidUIMember
    {
      get 
      { 
        return _hasValidUIMember; 
      }
      set 
      {
        if(_hasValidUIMember != value)
        {
          _hasValidUIMember = value;
          NotifyPropertyChanged("HasValidUIMember");
        }
      }
    }

    /// <summary>
    /// Stores the validator's verdict on UIControl in HasValidUIControl, and passes _error so the
    /// lookup can add its messages to the run's error list.
    /// </summary>
    protected override void ValidateCore(IBindingAndEventActionValidator validator, string contextControlName)
    {
      HasValidUIControl = validator.HasControl(UIControl, _error);
    }

    /// <summary>
    /// True only when both the control flag and the member flag are set.
    /// </summary>
    public override bool IsValid
    {
      get { return HasValidUIControl && HasValidUIMember; }
    } 

    #endregion
  }

}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.HMIComponents
{
  /// <summary>
  /// An object that can be validated via ValidateAgainst(...)
  /// </summary>
  public abstract class ValidationBase : Jalvador.BaseLib.NotifyPropertyChangedBase
  {
    /// <summary>
    /// Derivations can instantiate a more appropriate type.
    /// </summary>
    protected ErrorList _error = new ErrorList();

    public class Error
    {
      public Error(string errorMsg)
      {
        // An error always carries a message; null or empty text throws.
        if (string.IsNullOrEmpty(errorMsg)) throw new ArgumentException("errorMsg cannot be null or empty");
        
        ErrorMsg = errorMsg;
      }
      public string ErrorMsg { get; private set; }
    }

    public class ErrorList : List<Error>
    {
      public ErrorList()
      {
      }
    }

    protected abstract void ValidateCore(IBindingAndEventActionValidator validator, string contextControlName);    
    public abstract bool IsValid { get; }
    public virtual IEnumerable<Error> ValidationError { get { return _error; } }

    /// <summary>
    /// This appends the new message to the current list, so earlier errors of the same
    /// validation run are kept.
    /// </summary>
    public void AddError(string errorMsg) 
    { 
      if (_error == null) _error = new ErrorList(); 
      ValidationErrorExtensions.AddError(_error, errorMsg); 
    }

    public event EventHandler<ValidatedEventArgs> Validated;
    void RemoveAllValidatedHandlers()
    {
      if (Validated != null)
      {
        var eventHanders = this.Validated.GetInvocationList();

        // The invocation list is copied before unsubscribing so removal does not change the
        // sequence being walked.
        foreach (var eh in eventHanders.ToList())
          Validated -= (EventHandler<ValidatedEventArgs>)eh;
      }
    }

    /// <summary>
    /// Errors are cleared first so each run reports only its own findings; Validated fires after
    /// ValidateCore, so handlers see the finished result.
    /// </summary>
    public void ValidateAgainst(IBindingAndEventActionValidator validator, string contextControlName)
    {
      _error.Clear();
      
      ValidateCore(validator, contextControlName);

      if (Validated != null)
        Validated(this, new ValidatedEventArgs(validator, contextControlName));
    }

    public event EventHandler ValidationEvent;
    void RemoveAllValidationEventHandlers()
    {
      if (ValidationEvent != null)
      {
        var eventHanders = this.ValidationEvent.GetInvocationList();

        foreach (var eh in eventHanders.ToList())
          ValidationEvent -= (EventHandler)eh;
      }
    }

    bool _validationEventEnabled = true;
    
    /// <summary>
    /// This property is to be set by hosts, to ensure, that the ValidationEvent is
    /// fired only in those objects, which are in the current view.
    /// </summary>
    public bool ValidationEventEnabled
    {
      get { return _validationEventEnabled; }
      set 
      { 
        if(_validationEventEnabled != value) 
        { 
          _validationEventEnabled = value; 
          this.NotifyPropertyChanged("ValidationEventEnabled");
        } 
      }
    }

    /// <summary>
    /// Raises ValidationEvent only while ValidationEventEnabled is set.
    /// </summary>
    public void FireValidationEvent()
    {
      if (_validationEventEnabled && ValidationEvent != null)
        ValidationEvent(this, EventArgs.Empty);
    }
    /// <summary>
    /// A member-wise clone shares the original's delegates, so the clone drops all Validated and
    /// ValidationEvent handlers to avoid notifying the source's subscribers.
    /// </summary>
    protected override object MemberwiseCloneNoEvents()
    {
      var clone = base.MemberwiseCloneNoEvents() as ValidationBase;
      clone._error = new ErrorList();
      clone._error.AddRange(_error);
      clone.RemoveAllValidatedHandlers();
      clone.RemoveAllValidationEventHandlers();
      return clone;
    }
  }  
}

/*
 * Event data for a function state transition, holding the new and the previous state; both are set
 * in the constructor and cannot be changed from outside the class.
 */
namespace Jalvador.DrivesLib.Models
{
  #region Using Directives

  using System;

  #endregion

  #region Public Classes

  public class FunctionStateChangeArgs : EventArgs
  {
    #region Constructors

    public FunctionStateChangeArgs(IFunctionState newState, IFunctionState oldState)
    {
      NewState = newState;
      OldState = oldState;
    }

    #endregion

    public IFunctionState NewState { get; private set; }
    public IFunctionState OldState { get; private set; }
  }

  #endregion
}

using Jalvador.SharedLibrary;

namespace Jalvador.LadderEditorCore.Interfaces
{
  #region "IItemDebugView"

  /// <summary>
  /// Debug-time operations for an editor view; networks are identified by id.
  /// </summary>
  public interface IItemDebugView
  {
    /// <summary>
    /// Setting this flag for behaviour that only in the debug environment e.g. Breakpoints.
    /// </summary>
    bool IsDebugMode { get; set; }

    /// <summary>
    /// Clears the step position marker set by SetStepPos.
    /// </summary>
    void ResetStepPos();

    /// <summary>
    /// Marks the network with this id, for the given instance, as the current step position.
    /// </summary>
    void SetStepPos( int networkId, string instance );
    
    /// <summary>
    /// Removes all the breakpoints.
    /// </summary>
    void RemoveAllBreakpoints();

    /// <summary>
    /// Set breakpoint on a network with a certain ID.
    /// </summary>
    /// <param name="networkId"> The id of the network the need to enable or disable the breakpoint.</param>
    /// <param name="enabled"> Enable or disable breakpoint.</param>
    void SetBreakpoint( int networkId, bool enabled );

    /// <summary>
    /// True if the network with a certain ID has a breakpoint.
    /// </summary>
    /// <param name="networkId"> The id of the network.</param>
    bool HasBreakpoint( int networkId );

    /// <summary>
    /// Returns true if value is shown in text
    /// </summary>
    bool GetValueInText();

    /// <summary>
    /// Sets whether values are shown in text; rememberValue controls whether the choice is kept.
    /// </summary>
    void SetValueInText( bool enable, bool rememberValue );

    /// <summary>
    /// Called before a debug command runs; the returned flag is the view's answer to the start.
    /// </summary>
    bool StartingCommandExecution(DebugProgramCommandID command);
  }
  #endregion
}

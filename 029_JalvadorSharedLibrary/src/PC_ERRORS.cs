namespace Jalvador.SystemLibrary.DebugTrace
{
    /// <summary>
    /// Error numbers of program state events that the program editor tests for. Success is 0.
    /// The number a stop at the cursor ("continue to cursor") is reported with is not known from
    /// the callers; until it is, Continue_to_a_cursor lies outside the controller's error numbers
    /// (CommonErrorCodes), so no real controller error is taken for it.
    /// </summary>
    public enum PC_ERRORS
    {
        Success = 0,
        Continue_to_a_cursor = 1000,
    }
}

using System;

namespace Jalvador.SharedLibrary
{
/// <summary>
/// Event parameter for COMPILE state
/// </summary>
public class COMPILEStateEventArgs : EventArgs
  {
  /// <summary>
  /// Gets the program name.
  /// </summary>
  /// <value>The name of the program.</value>
  public string ProgramName { get; private set; }

  /// <summary>
  /// Gets the compiled size.
  /// </summary>
  /// <value>The size.</value>
  public int CompiledSize { get; private set; }

  /// <summary>
  /// Gets the compiling error code
  /// </summary>
  /// <value>The error.</value>
  public int ErrorCode { get; private set; }

  /// <summary>
  /// Gets the compiling error line number
  /// </summary>
  /// <value>The error line.</value>
  public int ErrorLine { get; private set; }

  /// <summary>
  /// Gets the compiling error description
  /// </summary>
  /// <value>The error description.</value>
  public string ErrorDescription { get; private set; }

  /// <summary>
  /// Initializes a new instance of the <see cref="COMPILEStateEventArgs"/> class.
  /// </summary>
  /// <param name="programName">Name of the program.</param>
  /// <param name="size">Size.</param>
  public COMPILEStateEventArgs(string programName, int size)
    {
    // Only the success path uses this constructor. The error fields keep their defaults, zero and
    // null, so a zero ErrorCode marks success.
    ProgramName = programName;
    // This is the compiled size reported for the program, and it is zero on the error path.
    CompiledSize = size;
    }

  /// <summary>
  /// Initializes a new instance of the <see cref="COMPILEStateEventArgs"/> class.
  /// </summary>
  /// <param name="programName">Name of the program.</param>
  /// <param name="code">The compiling error code.</param>
  /// <param name="line">The compiling error line number.</param>
  /// <param name="description">Description of compiling error.</param>
  public COMPILEStateEventArgs(string programName, int code, int line, string description)
    : this(programName, 0) // In case of error the size will always be zero
    {
    // The chained constructor has already fixed CompiledSize at zero, so an error result never
    // carries a size.
    ErrorCode = code;
    ErrorLine = line;
    // The description is stored as given and may be null.
    ErrorDescription = description;
    }
  }
}

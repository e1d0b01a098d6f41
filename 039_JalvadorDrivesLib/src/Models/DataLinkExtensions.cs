/*
 * Adds a retrying read to IDataLink: ReadObjectValue is tried up to retryCount times, and the
 * first attempt that does not throw ends the call.
 */
namespace Jalvador.DrivesLib.Models
{
  #region Using Directives

  using System;
  using SharedLibrary;
  using CommunicationsLibrary;

  #endregion

  public static class DataLinkExtensions
  {
    #region Public Methods

    public static void TryReadObjectValue(this IDataLink connection, DriveValue value, ICommunicationsContext oc, uint retryCount = 3u)
    {
      var i = 0;

      Exception exception = null;
      while (i < retryCount)
      {
        try
        {
          connection.ReadObjectValue(value, oc);
        }
        catch (Exception e)
        {
          i++;
          exception = e;
          continue;
        }
        return;
      }
      // Reached when no attempt succeeded; the last caught exception goes out through
      // PreserveStack.
      throw exception.PreserveStack();
    }
  }

  #endregion
}

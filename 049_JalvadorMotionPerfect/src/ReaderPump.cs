using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Pumps what the controller sends in channel mode: a background thread keeps asking the
  /// connection to dispatch the received data to the channels' handlers, until it is stopped or
  /// the connection fails.
  /// </summary>
  public class ReaderPump
  {
    /// <summary>
    /// Pause between two reads when the controller has sent nothing more.
    /// </summary>
    private const int _pollIntervalMilliSeconds = 20;

    private readonly object _lock = new object();
    private Thread _thread;
    private ManualResetEvent _stop;

    public bool IsReading
    {
      get
      {
        lock (_lock)
          return _thread != null && _thread.IsAlive;
      }
    }

    /// <summary>
    /// Starts the pump for the connection; false when it is already pumping.
    /// </summary>
    public bool StartReading(Connection connection)
    {
      if (connection == null)
        throw new ArgumentNullException("connection");
      lock (_lock)
      {
        if (_thread != null && _thread.IsAlive)
          return false;
        var stop = new ManualResetEvent(false);
        _stop = stop;
        _thread = new Thread(() => Pump(connection, stop)) { IsBackground = true, Name = "ReaderPump" };
        _thread.Start();
        return true;
      }
    }

    /// <summary>
    /// Stops the pump and waits for its thread to end (unless called from that thread).
    /// </summary>
    public void StopReading()
    {
      Thread thread;
      ManualResetEvent stop;
      lock (_lock)
      {
        thread = _thread;
        stop = _stop;
        _thread = null;
        _stop = null;
      }
      if (stop == null)
        return;
      stop.Set();
      if (thread != Thread.CurrentThread)
      {
        thread.Join();
        stop.Dispose();
      }
    }

    private static void Pump(Connection connection, ManualResetEvent stop)
    {
      var context = new SimpleCommunicationsContext();
      while (!stop.WaitOne(_pollIntervalMilliSeconds))
      {
        if (!connection.MpeDispatchControllerToPC(context))
          break;
      }
    }
  }
}

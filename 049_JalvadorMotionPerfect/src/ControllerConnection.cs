/*
 * Routes data received on controller channels 0, 5, 6, 7 and 9 to handlers stored in
 * OnDataInChannel, indexed by channel number. Enabling starts the reader pump first, then, under
 * _commLock, points each of those channels at MpeReceiveChannelHandler. Disabling clears the
 * dispatchers before it stops the pump.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
  public class ControllerConnection : Connection
  {
    #region Public methods

    public void EnableMpeReceiveDispatch()
    {
     

      // If the pump fails to start, an exception is thrown before any dispatcher is set.
      if (!_reader.StartReading(this))
        throw new ApplicationException(StringTable.ErrStartPortReader);

      lock(_commLock)
      {
        // When _comm is null, no dispatcher is set even though the pump has been started.
        if (_comm != null)
        {
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel0, MpeReceiveChannelHandler);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel5, MpeReceiveChannelHandler);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel6, MpeReceiveChannelHandler);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel7, MpeReceiveChannelHandler);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel9, MpeReceiveChannelHandler);
        }
      }
    }

    public void DisableMpeReceiveDispatch()
    {
      lock (_commLock)
      {
        if (_comm != null)
        {
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel0, null);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel5, null);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel6, null);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel7, null);
          _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel9, null);
        }
      }

      _reader.StopReading();
    }

    #endregion

    #region Private code

    #region Receive Event Dispatching

    /// <summary>
    /// Looks up the handler by the channel's integer value and returns length in both branches, so
    /// the full chunk is reported whether or not a handler exists.
    /// </summary>
    private int MpeReceiveChannelHandler(Channel_t channel, char[] buffer, int offset, int length)
    {
      
      int chanIdx = ((int) channel);
      if (OnDataInChannel[chanIdx] != null)
      {
        OnDataInChannel[chanIdx](buffer, offset, length);
        return length;
      }
      else
      {
        return length;
      }
    }

    #endregion

    #endregion

    #region Codata

    private ReaderPump _reader = new ReaderPump();
    /// <summary>
    /// Ten slots indexed by (int)channel; a channel value of 10 or more would throw
    /// IndexOutOfRangeException.
    /// </summary>
    public DataEventHandler[] OnDataInChannel = new DataEventHandler[10];

    #endregion
  }
}

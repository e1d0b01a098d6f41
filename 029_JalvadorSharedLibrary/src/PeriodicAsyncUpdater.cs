using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Calls an update with its own communications context, periodically, on a worker thread.
    /// Each StartUpdate asks for a period and returns a token; the shortest period asked for by the
    /// tokens alive is used, and updating stops when the last token is disposed. A tick that
    /// comes while the previous update still runs is skipped.
    /// </summary>
    public class PeriodicAsyncUpdater
    {
        private readonly Action<ICommunicationsContext> _update;
        private readonly object _lock = new object();
        private readonly List<UpdateRequest> _requests = new List<UpdateRequest>();
        private Timer _timer;
        private int _period;
        private int _isUpdating;
        private ICommunicationsContext _context;

        public PeriodicAsyncUpdater(Action<ICommunicationsContext> update)
        {
            if (update == null)
                throw new ArgumentNullException(nameof(update));
            _update = update;
        }

        /// <summary>
        /// Gives the updater a fresh communications context for the next updates.
        /// </summary>
        public void Initialize()
        {
            lock (_lock)
            {
                _context = new SimpleCommunicationsContext();
            }
        }

        public IDisposable StartUpdate(int periodMilliseconds)
        {
            if (periodMilliseconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(periodMilliseconds));
            var request = new UpdateRequest(this, periodMilliseconds);
            lock (_lock)
            {
                if (_context == null)
                    _context = new SimpleCommunicationsContext();
                _requests.Add(request);
                UpdateTimer();
            }
            return request;
        }

        /// <summary>
        /// Stops updating for every token and cancels the update that may be running.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _requests.Clear();
                UpdateTimer();
                if (_context != null)
                    _context.Cancel = true;
                _context = null;
            }
        }

        private void Remove(UpdateRequest request)
        {
            lock (_lock)
            {
                if (_requests.Remove(request))
                    UpdateTimer();
            }
        }

        private void UpdateTimer()
        {
            int period = _requests.Count == 0 ? 0 : _requests.Min(r => r.Period);
            if (period == _period)
                return;
            _period = period;
            if (period == 0)
            {
                _timer?.Dispose();
                _timer = null;
            }
            else if (_timer == null)
                _timer = new Timer(OnTimer, null, 0, period);
            else
                _timer.Change(period, period);
        }

        private void OnTimer(object state)
        {
            ICommunicationsContext context;
            lock (_lock)
            {
                if (_period == 0)
                    return;
                context = _context;
            }
            if (context == null || Interlocked.Exchange(ref _isUpdating, 1) == 1)
                return;
            try
            {
                _update(context);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            finally
            {
                Interlocked.Exchange(ref _isUpdating, 0);
            }
        }

        private sealed class UpdateRequest : IDisposable
        {
            private PeriodicAsyncUpdater _owner;

            public UpdateRequest(PeriodicAsyncUpdater owner, int period)
            {
                _owner = owner;
                Period = period;
            }

            public int Period { get; private set; }

            public void Dispose()
            {
                var owner = Interlocked.Exchange(ref _owner, null);
                owner?.Remove(this);
            }
        }
    }
}

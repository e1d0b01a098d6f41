using System;
using System.Threading;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Functions
{
    /// <summary>
    /// A state that, once entered moving forward, runs BackgroundProcedure on a background thread and
    /// then moves on by itself (the last state finishes the function); a failure goes to the abort
    /// state with the error in LastError.
    /// Entered moving back, it moves back further.
    /// </summary>
    public abstract class AutoBackgroundFunctionState<T> : FunctionState<T>
        where T : Function
    {
        private volatile bool _isRunning;
        private ICommunicationsContext _context;

        protected AutoBackgroundFunctionState(T owner)
            : base(owner)
        {
        }

        protected AutoBackgroundFunctionState(T owner, string description)
            : base(owner, description)
        {
        }

        protected abstract void BackgroundProcedure(ICommunicationsContext context);

        public override bool IsBusy
        {
            get { return _isRunning; }
        }

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);

            if (movingBack)
            {
                if (Previous != null)
                {
                    GoTo(Previous, true);
                }
                return;
            }

            var context = new SimpleCommunicationsContext();
            _context = context;
            _isRunning = true;
            NotifyPropertyChanged("IsBusy");
            NotifyPropertyChanged("CanMoveNext");

            var thread = new Thread(() => Run(context));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Run(ICommunicationsContext context)
        {
            Exception error = null;
            try
            {
                BackgroundProcedure(context);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                _isRunning = false;
                NotifyPropertyChanged("IsBusy");
                NotifyPropertyChanged("CanMoveNext");
            }

            // An abort has already moved the function on.
            if (WasAborted || context.Cancel || Owner.CurrentState != this)
            {
                return;
            }

            try
            {
                if (error == null)
                {
                    MoveNext();
                }
                else
                {
                    if (!error.IsCancel())
                    {
                        Logger.LogMessage(LogMessageType.Error, error.Message, error);
                        Owner.LastError = error.Message;
                    }
                    Owner.Abort();
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                Owner.LastError = ex.Message;
            }
        }

        public override void Abort()
        {
            if (_context != null)
            {
                _context.Cancel = true;
            }
            base.Abort();
        }
    }
}

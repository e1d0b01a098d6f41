using System;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The log the IEC compiler writes to while a project builds. Each line goes to
    /// LogLineCallback, and, while output is allowed, to the program's log as information.
    /// </summary>
    internal class LogInterface : IDisposable
    {
        private readonly IECContainer _container;
        private readonly CmpLog _log = new CmpLog();

        public LogInterface(IECContainer container)
        {
            _container = container;
            OutputAllowed = true;
            _log.LineLogged += OnLineLogged;
        }

        /// <summary>
        /// Whether the lines are also written to the program's log.
        /// </summary>
        public bool OutputAllowed { get; set; }

        public event LogLineCallback LogLineCallback;

        /// <summary>
        /// The log to hand to the compiler.
        /// </summary>
        public CmpLog LogWindow
        {
            get { return _log; }
        }

        private void OnLineLogged(string line)
        {
            LogLineCallback?.Invoke(line);
            if (OutputAllowed)
                Logger.LogMessage(LogMessageType.Info, string.Format("{0}: {1}", _container?.DisplayName, line));
        }

        public void Dispose()
        {
            _log.LineLogged -= OnLineLogged;
        }
    }
}

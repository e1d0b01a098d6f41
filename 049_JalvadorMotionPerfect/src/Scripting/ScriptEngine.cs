/*
 * Runs scripts one at a time on a background worker. The constructor starts that worker and fills
 * a parser registry with built-in functions and the command classes, ExecuteScript queues a
 * script, and ExecuteScriptCore parses and runs it on the worker. While a script runs, its Context
 * is handed out through a callback and withdrawn afterwards, and results or errors go to the
 * output handler. Dispose removes the same registrations and stops the worker.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Scripting.Models;
using Jalvador.SharedLibrary.Scripting.Models.Functions;
using Jalvador.SharedLibrary.Scripting.Models.Parsers;
using Jalvador.MotionPerfect.Scripting.Commands;
using VR = Jalvador.MotionPerfect.Scripting.Commands.VR;
using TABLE = Jalvador.MotionPerfect.Scripting.Commands.TABLE;

namespace Jalvador.MotionPerfect.Scripting
{
    class ScriptEngine : IDisposable
    {
        private TermParserRegistry _registry;
        private AsyncActionHelper _scriptThread;
        private Action<Context> _setCurrentContext;
        private Action<string> _scriptOutputHandler;

        public ScriptEngine(Action<Context> setCurrentContext, Action<string> scriptOutputHandler)
        {
            _setCurrentContext = setCurrentContext;
            _scriptOutputHandler = scriptOutputHandler;

            _scriptThread = new AsyncActionHelper();
            _scriptThread.Start();

            _registry = new TermParserRegistry();

            Sum.Register(_registry);
            Diff.Register(_registry);
            // Fully qualified because a bare Equals inside a class binds to the inherited
            // object.Equals method.
            Jalvador.SharedLibrary.Scripting.Models.Functions.Equals.Register(_registry);
            Assert.Register(_registry);

            // Each command is registered under its class name, which is how scripts call it;
            // Dispose must list the same classes.
            CommandBase.Register<Connect>(_registry);
            CommandBase.Register<Disconnect>(_registry);
            CommandBase.Register<Shutdown>(_registry);
            CommandBase.Register<VR>(_registry);
            CommandBase.Register<TABLE>(_registry);
            CommandBase.Register<LoadProject>(_registry);
            CommandBase.Register<RunProgram>(_registry);
            CommandBase.Register<Wait>(_registry);
            CommandBase.Register<Download>(_registry);
        }

        public void Dispose()
        {
            Sum.Unregister(_registry);
            Diff.Unregister(_registry);
            Jalvador.SharedLibrary.Scripting.Models.Functions.Equals.Unregister(_registry);
            Assert.Unregister(_registry);

            CommandBase.Unregister<Connect>(_registry);
            CommandBase.Unregister<Disconnect>(_registry);
            CommandBase.Unregister<Shutdown>(_registry);
            CommandBase.Unregister<VR>(_registry);
            CommandBase.Unregister<TABLE>(_registry);
            CommandBase.Unregister<LoadProject>(_registry);
            CommandBase.Unregister<RunProgram>(_registry);
            CommandBase.Unregister<Wait>(_registry);
            CommandBase.Unregister<Download>(_registry);

            // Queued and running operations are cancelled before the worker stops; the null check
            // keeps a second Dispose from touching the worker again.
            if (_scriptThread != null)
            {
                _scriptThread.CancelAllOperations();
                _scriptThread.Stop();
                _scriptThread = null;
            }
            _setCurrentContext = null;
            _scriptOutputHandler = null;
        }

        public void ExecuteScript(string script, bool shutdownOnError)
        {
            // Returns at once; the helper later calls ExecuteScriptCore on its worker, supplying
            // the ICommunicationsContext as the first argument.
            _scriptThread.AddAction<string, bool>(ExecuteScriptCore, script, shutdownOnError);
        }

        private void ExecuteScriptCore(ICommunicationsContext feedback, string script, bool shutdownOnError)
        {
            try
            {
                var scriptTerm = ScriptParser.ParseText(script, _registry);

                var context = new Context(feedback, null);

                if (_setCurrentContext != null)
                {
                    // Published before execution so that code outside the worker can reach the
                    // running script's context.
                    _setCurrentContext(context);
                }

                var result = scriptTerm.Execute(context);

                if (_scriptOutputHandler != null)
                {
                    _scriptOutputHandler(result);
                }
            }
            catch (Exception e)
            {
                if (_scriptOutputHandler != null)
                {
                    // Parse errors and exceptions thrown by any command, such as a program that is
                    // not found or a failed VR read, are reported with their stack trace.
                    _scriptOutputHandler(e.Message + "\r\n" + e.StackTrace);
                }

                if (shutdownOnError)
                {
                    // Exit goes through the UI context, as the Shutdown command does, because this
                    // code runs on the worker.
                    CancelableOperation.ExecuteInUIContext(oc =>
                    {
                        Solution.Instance.ExitApp();
                    },
                    0);
                }
            }
            finally
            {
                if (_setCurrentContext != null)
                {
                    // Cleared in finally so that a failed script does not leave its context
                    // published.
                    _setCurrentContext(null);
                }
            }
        }
    }
}

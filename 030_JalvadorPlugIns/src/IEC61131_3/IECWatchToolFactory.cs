/*
 * Registers itself as a watch tool factory, recognises names of the form "context\base", and
 * builds an IECWatchToolContext for the task named in the context. ExtractIECTask, also used by
 * IECWatchToolContext.IsMatch, parses "task[,process]". It then confirms the task exists either
 * among the open project's items or among the controller's remote task states. In the remote case
 * no task object is found, so the resulting context is read-only.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3
{
    class IECWatchToolFactory : FactoryBase, IWatchVariableFactory
    {
        /// <summary>
        /// Example: "Main\a.b" gives context "Main" and base "a.b". The context part allows only
        /// word characters, digits, dots and underscores, so a comma there makes the match fail.
        /// </summary>
        private static Regex _nameMatch = new Regex(@"^\s*(?'context'[\w_][\w_.\d]*)\s*\\\s*(?'base'[\w_][\w_.\-,\d\\\[\]]*)\s*\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// Unanchored, so the first word found is the task name. Example: "Main,2" gives "Main" and
        /// 2, and "Main,-1" gives -1.
        /// </summary>
        private static Regex _regexTaskAndProcess = new Regex(@"(\w+)(,(-?\d+))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        #region Base class overloads

        protected override void OnRegister()
        {
            MPSingletons.App.InstallComponent("App.WatchToolFactories", this, this);
        }

        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent("App.WatchToolFactories", this);
        }

        public bool RecogniseCompositeName(ITool tool, ref string compositeName, out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
        {
            // contextName is overwritten only when recognition succeeds. contextError is always
            // null.
            baseName = contextError = null;
            contextErrorCanBeCleared = true;

            Match match = _nameMatch.Match(compositeName);
            if (!match.Success)
                return false;

            if (match.Groups["base"].Success && match.Groups["context"].Success)
            {
                baseName = match.Groups["base"].Value.Trim();
                contextName = match.Groups["context"].Value;
                return true;
            }

            return false;
        }

        public IWatchVariableContext ConstructContext(IController controller, IToolControl toolControl, string contextName)
        {
            string taskName = string.Empty;
            ContainerTask task = null;
            int process = -1;

            if (!ExtractIECTask(controller, contextName, out taskName, out task, out process))
                return null;

            return new IECWatchToolContext(toolControl, taskName, task, process);
        }

        /// <summary>
        /// Returns false for an empty string, a process number that does not fit an int, or an
        /// unknown task. With an open project, the matching ContainerTask is returned through task.
        /// Otherwise true is returned with task still null. Task names are compared ignoring case.
        /// </summary>
        public static bool ExtractIECTask(IController controller, string contextString, out string taskName, out ContainerTask task, out int process)
        {
            task = null;
            taskName = string.Empty;
            process = -1;

            if (string.IsNullOrEmpty(contextString))
                return false;

            Match match = _regexTaskAndProcess.Match(contextString);
            if (!match.Success || match.Groups.Count < 2 || !match.Groups[1].Success)
                return false;
            taskName = match.Groups[1].Value;
            if (match.Groups.Count == 4 && match.Groups[3].Success)
            {
                if (!int.TryParse(match.Groups[3].Value, out process))
                    return false;
            }

            IProject project = MPSingletons.MainWindow.Project;
            if (project != null && project.IsProject) 
            {
                foreach (IProjectItem p in project.Items)
                {
                    if (string.Compare(p.DisplayName, taskName, true) == 0 && p is ContainerTask)
                    {
                        task = p as ContainerTask;
                        return true;
                    }
                }
            }
            else
            {
                foreach (var remote_state in controller.RemoteStates) 
                {
                    if (string.Compare(remote_state.DisplayName, taskName, true) == 0 && remote_state.Type == CommunicationsLibrary.ProgramType_t.Task)
                        return true;
                }
            }
            return false;
        }
        #endregion
    }
}

/*
 * Holds the encryption tasks in a dictionary and answers two queries over its values. GetTasks
 * lists the tasks that are visible and can run in a given context. FindTask looks a task up by Id,
 * with an optional check that it can run.
 */
using System.Collections.Generic;
using System.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Localizable_MotionPerfect = Jalvador.MotionPerfect.LocalResources.StringTable;

namespace Jalvador.MotionPerfect
{
    public class ProjectEncryptorTaskRegistry : Dictionary<object, IEncryptionTask>
    {
        public IEnumerable<IEncryptionTask> GetTasks(IEncryptionContext context)
        {
            List<IEncryptionTask> tasks = new List<IEncryptionTask>();

            // A task is listed only if CanRun is true for this context and IsVisible is true. The
            // result is a new list built in the dictionary's enumeration order.
            foreach (IEncryptionTask task in this.Values)
            {
                if (task.CanRun(context) && task.IsVisible)
                    tasks.Add(task);
            }
            return tasks;
        }

        public IEncryptionTask FindTask(string id, IEncryptionContext context)
        {
            IEncryptionTask task = null;
            foreach (IEncryptionTask t in this.Values)
            {
                // The first task, in enumeration order, whose Id compares equal wins. IsVisible is
                // not checked, so hidden tasks can still be found by Id.
                if (string.Compare(t.Id, id) == 0)
                {
                    task = t;
                    break;
                }
            }

            // With a null context the match is returned unchecked. With a context, a task that
            // cannot run gives null.
            if (task != null && context != null)
            {
                if (task.CanRun(context))
                    return task;
                else
                    return null;
            }

            return task;
        }
    }
}

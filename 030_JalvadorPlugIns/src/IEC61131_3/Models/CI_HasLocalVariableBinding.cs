/*
 * Compatibility issue for bound variables declared locally in a task; it may be skipped, adds no
 * errors-list entry, and resolving it moves those variables into the task's task-variable group.
 */
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Stores list of variables with bindings which were declared as task variables
    /// </summary>
    internal class CI_HasLocalVariableBinding : CompatibilityIssue
    {
        IEnumerable<IECObjectVariable> _variables;
        ContainerTask _task;

        public override bool CanBeOmitted
        {
            get
            {
                return true;
            }
        }

        public override string Description
        {
            get { return Localizable.StrBindingsOnLocalVariablesAreNotRecommended_; }
        }

        public override string ResolveAction
        {
            get { return Localizable.StrMoveVariablesToTaskVariables_; }
        }

        public CI_HasLocalVariableBinding(ContainerTask task, IEnumerable<IECObjectVariable> variables)
        {
            _variables = variables;
            _task = task;
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return null;
        }

        /// <summary>
        /// Moves variables to task variables - the issue cannot be reverted
        /// </summary>
        public override void Resolve()
        {
            // Each variable is recreated in the task variables with its type, length, direction
            // flags, name, index, binding, comment, read-only flag, array dimensions and initial
            // value, and only then removed from the project; the task's compatibility check then
            // runs again against its controller so its issues are recomputed.
            var taskVariables = _task.TaskVariables;
            foreach(var variable in _variables)
            {
                taskVariables.CreateVariable(variable.VariableType, variable.StringLength, variable.IsInput, variable.IsOutput, variable.DisplayName, 
                    variable.IndexInGroup, variable.Binding, variable.Comment, variable.IsReadOnly, variable.ArrayMultyDimension, variable.InitialValue, false);
                variable.RemoveFromProject();
            }
            _task.CompatibilityCheck(_task.Controller);
        }
    }
}

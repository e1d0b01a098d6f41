/*
 * Holds the runtime state shared by every term while a script runs: the feedback channel handed to
 * function handlers, the stack of terms currently executing, the defined variables, and the last
 * result. Term.Execute calls BeginExecution before its work and EndExecution after it, so the two
 * calls must pair up. Each EndExecution pops the finished term, records its result, and reports
 * the term to the step handler when one was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class Context
    {
        private ICommunicationsContext _feedback;
        private Stack<Term> _executionStack = new Stack<Term>();
        private List<Variable> _variables = new List<Variable>();

        public Context(ICommunicationsContext feedback, EventHandler<Term> stepHandler)
        {
            _feedback = feedback;
            _stepHandler = stepHandler;
            _executionStack = new Stack<Term>();
        }

        public ICommunicationsContext Feedback
        {
            get { return _feedback; }
        }
        public IEnumerable<Term> ExecutionStack
        {
            get { return _executionStack; }
        }
        public IEnumerable<Variable> Variables
        {
            get { return _variables; }
        }
        public string LastResult
        {
            get; private set;
        }

        public void BeginExecution(Term currentTerm)
        {
            _executionStack.Push(currentTerm);
        }
        public void EndExecution(string result)
        {
            Term term = _executionStack.Pop();
            LastResult = result;
            if (_stepHandler != null)
            {
                _stepHandler(this, term);
            }
        }

        private EventHandler<Term> _stepHandler;

        public Variable FindVariable(string name)
        {
            // Names match case-insensitively, so x and X are one variable. The first match in
            // definition order is returned, or null when there is none.
            return _variables.FirstOrDefault(v => string.Compare(v.Name, name, true) == 0);
        }
        /// <summary>
        /// Redefining a name keeps the existing entry and its original spelling and only replaces
        /// the value.
        /// </summary>
        public Variable DefineVariable(string name, string value)
        {
            Variable variable = FindVariable(name);
            if (variable == null)
            {
                variable = new Variable(name, value);
                _variables.Add(variable);
            }
            else
            {
                variable.Value = value;
            }
            return variable;
        }
    }
}

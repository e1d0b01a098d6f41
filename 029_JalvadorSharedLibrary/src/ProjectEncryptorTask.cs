/*
 * Implements an encryption task as an immutable bundle of display data and two delegates: Run
 * invokes the task procedure and CanRun invokes the optional check. The constructors fix all
 * state, and the two shorter ones chain into the full one with defaults.
 */
using System;
using System.Windows;
using IEncryptionTaskUID = System.String;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    public class ProjectEncryptorTask : IEncryptionTask
    {
        public delegate bool EncryptionTaskDelegate(IEncryptionContext context);
        
        IEncryptionTaskUID _id;
        bool _isVisible;
        string _title;
        string _description;
        ResourceKey _iconKey;
        EncryptionTaskDelegate _taskProc;
        EncryptionTaskDelegate _taskCanRunProc;
        bool _taskCanStartActions;

        /// <summary>
        /// Passes no check delegate.
        /// </summary>
        public ProjectEncryptorTask(string title, string description, ResourceKey iconKey, EncryptionTaskDelegate taskProc)
            : this(title, description, iconKey, taskProc, null)
        {
            
        }

        /// <summary>
        /// Defaults: the title doubles as the id, the task is visible, and CanStartActions is
        /// false.
        /// </summary>
        public ProjectEncryptorTask(string title, string description, ResourceKey iconKey, EncryptionTaskDelegate taskProc, EncryptionTaskDelegate taskCanRunProc)
            : this(title, true, title, description, iconKey, taskProc, taskCanRunProc, false)
        {
          
        }

        public ProjectEncryptorTask(
            IEncryptionTaskUID id,
            bool isVisible,
            string title,
            string description,
            ResourceKey iconKey,
            EncryptionTaskDelegate taskProc,
            EncryptionTaskDelegate taskCanRunProc,
            bool taskCanStartActions)
        {
            _id = id;
            _isVisible = isVisible;
            _title = title;
            _description = description;
            _iconKey = iconKey;
            _taskProc = taskProc;
            _taskCanRunProc = taskCanRunProc;
            _taskCanStartActions = taskCanStartActions;
        }


        #region IEncryptionTask Members

        public IEncryptionTaskUID Id
        {
            get { return _id; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public ResourceKey IconKey
        {
            get { return _iconKey; }
        }

        public bool CanStartActions
        {
            get { return _taskCanStartActions; }
        }

        /// <summary>
        /// Called by the execution environment to check if the task can run.
        /// </summary>
        public bool CanRun(IEncryptionContext context)
        {
            // With no check delegate, the task counts as runnable for every context.
            return (_taskCanRunProc == null) ? true : _taskCanRunProc(context);
        }

        /// <summary>
        /// Called by the execution environment to start the task.
        /// </summary>
        public bool Run(IEncryptionContext context)
        {
            // With no task procedure, Run reports failure instead of throwing.
            return (_taskProc != null) ? _taskProc(context) : false;
        }

        #endregion
    }
}

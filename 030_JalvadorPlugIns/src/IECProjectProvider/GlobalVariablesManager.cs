using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Will help to maintain unique global variables and avoid issues with
    /// duplicate indexes. It will keep track of the variables at project level (1 per project)
    /// and be notified for the other events (modification of properties, deletion, ...).
    /// </summary>
    public class GlobalVariablesManager
    {
        private const string GLOBAL_IEC61131_VARIABLES_MANAGER = "{D996FA71-14F1-4BDA-99B9-605229564A54}";

        /// <summary>
        /// Return the current manager managing the global variables for the specified project.
        /// It will create it if it doesn't exists yet.
        /// </summary>
        public static GlobalVariablesManager ManagerForProject(IProject project)
        {
            // Try to retrieve the manager from the cache of the project
            GlobalVariablesManager manager = project.GetAttachedObject(GLOBAL_IEC61131_VARIABLES_MANAGER) as GlobalVariablesManager;

            // It doesn't exists create a manager and cache it to be returned for any further requests.
            if (manager == null)
            {
                manager = new GlobalVariablesManager(project);
                // Cached on the project under a fixed key, so later calls return this same
                // instance and its index map.
                project.SetAttachedObject(GLOBAL_IEC61131_VARIABLES_MANAGER, manager);
            }

            return manager;
        }

        private IProject _project;

        /// <summary>
        /// Keep track of the locking from the events triggered by IECProject while 
        /// updating a global variable (so no infinite loop being triggered).
        /// </summary>
        private bool _variableBindingHandlerLock;

        private Collection<GlobalEntry> _globalVariablesMap = new Collection<GlobalEntry>();

        private List<GlobalLock> _lockChain = new List<GlobalLock>();

        /// <summary>
        /// Initialize a new instance of a GlobalVariablesManager for the specified Project.
        /// </summary>
        public GlobalVariablesManager(IProject project)
        {
            _project = project;
            // The map is still empty here, so this always starts at 1; entries are added later
            // through RequestGlobalIndex.
            UpdateNextFreeGlobalIndex();
        }

        /// <summary>
        /// Next free index that can be used by another new global variable.
        /// </summary>
        public int NextFreeGlobalIndex { get; private set; }

        /// <summary>
        /// Has the current manager lock due to an IECProject= (for example here editing a global
        /// variable from a IECProject will cause a trigger of the same event on the other IECProjects
        /// of the solution).
        /// </summary>
        /// <param name="source">Specified IECProject to test against</param>
        /// <returns>True if the IECProject has the lock, false otherwise</returns>
        private bool IsLockedBy(IECProject source)
        {
            // A project is locked while any GlobalLock for it is still in the chain, so nested
            // locks for the same project all have to be disposed before its events count again.
            return _lockChain.FirstOrDefault(l => l.Source == source) != null;
        }

        /// <summary>
        /// Compare two GlobalEntry by their index value.
        /// Useful to be used in a sorting method call.
        /// </summary>
        /// <param name="a">First GlobalEntry to use in the compare</param>
        /// <param name="b">Second GlobalEntry to use in the compare</param>
        /// <returns>1 if a is higher than b, -1 if b is higher than a or 0 if they have the same index value.</returns>
        static int CompareTwoEntries(GlobalEntry a, GlobalEntry b)
        {
            return a.Index.CompareTo(b.Index);
        }

        private void UpdateNextFreeGlobalIndex()
        {
            NextFreeGlobalIndex = 1;

            var sIt = _globalVariablesMap.GetEnumerator();
            // Entries are kept sorted by Index, so this walks them in ascending order and stops at
            // the first gap. Indices 1,2,4 give 3; 2,3 give 1; an empty map gives 1. Duplicate
            // indices never occur because a matching index joins the existing entry.
            while (sIt.MoveNext() && NextFreeGlobalIndex == sIt.Current.Index)
                ++NextFreeGlobalIndex;
        }

        public class GlobalVariableInfo
        {
            public string DisplayName { get; protected set; }
            public int Index { get; protected set; }
            public string VariableType { get; protected set; }
            public string Comment { get; protected set; }

            public GlobalVariableInfo(string displayName, int index, string type, string comment)
            {
                DisplayName = displayName;
                Index = index;
                VariableType = type;
                Comment = comment;
            }
        }
        /// <summary>
        /// Contains all the info for a global variable across the project
        /// - DisplayName
        /// - Index
        /// - Reference(s) to the variables (1 per IECProject)
        /// </summary>
        private class GlobalEntry : GlobalVariableInfo
        {
            public IEnumerable<ProjectItemVar> Variables
            {
                get { return _variables; }
            }

            public void AddVariable(ProjectItemVar variable)
            {
                if (_variables.Contains(variable) == false)
                    _variables.Add(variable);
            }

            public bool RemoveVariable(ProjectItemVar variable)
            {
                return _variables.Remove(variable);
            }

            public bool IsEmpty
            {
                get { return _variables.Count == 0; }
            }

            readonly List<ProjectItemVar> _variables = new List<ProjectItemVar>();

            public GlobalEntry(ProjectItemVar variable, int index)
                : base(variable.DisplayName, index, variable.VariableType, variable.Comment)
            {
                AddVariable(variable);
            }

            public void ChangeProperties(ProjectItemVar source)
            {
                foreach (ProjectItemVar variable in Variables)
                {
                    // The source already holds the new values; skipping it avoids writing back to
                    // the variable that raised the change.
                    if (variable == source)
                        continue;
                    
                    variable.DisplayName = source.DisplayName;
                    variable.VariableType = source.VariableType;
                    variable.Comment = source.Comment;
                }

                // The entry's own values are updated last so that AddGlobalVariables and the name
                // lookups see the new name, type and comment.
                DisplayName = source.DisplayName;
                VariableType = source.VariableType;
                Comment = source.Comment;
            }
        }

        public IProject Project
        {
            get
            {
                return _project;
            }
        }

        public bool IsMultiProject
        {
            get
            {
                // More than one IECProject in the solution means global variables have to be kept
                // in step between them.
                return _project.Items.OfType<IECProject>().Count() > 1;
            }
        }

        private GlobalEntry FindEntryByIndex(int index)
        {
            return _globalVariablesMap.FirstOrDefault(e => e.Index == index);
        }

        /// <summary>
        /// Returns a list information (DisplayName + Index) of the current global variables.
        /// </summary>
        public IEnumerable<GlobalVariableInfo> GetListOfGlobalVariables()
        {
            return _globalVariablesMap;
        }

        /// <summary>
        /// Request a Global index for the specified variable. If it doesn't exists yet, it will automatically
        /// create a unique entry (1 per variable DisplayName). Otherwise the same global entry is re-used with the
        /// new variable reference added.
        /// </summary>
        public void RequestGlobalIndex(ProjectItemVar variable, int index)
        {
            // If we sould ignore events -> exit
            if (IsLockedBy(variable.IECProject))
                return;

            // Not a task or global variable -> exit
            if (variable.HasBinding == false || variable.Binding.VariableBindingClass != BindingClass.Global)
                return;

            
            // Binding already exists with specified previous index
            bool found = false;
            // Entries are matched by index, not by name, so variables with different names but the
            // same index share one entry and its name.
            foreach (var entry in _globalVariablesMap)
            {
                if(entry.Index == index)
                {
                    entry.AddVariable(variable);
                    found = true;
                    break;
                }
            }

            // Not found -> create one
            if(found == false)
            {
                // Insertion must keep the ascending order that UpdateNextFreeGlobalIndex relies on
                // to find the first gap.
                _globalVariablesMap.InsertSorted(
                    new GlobalEntry(variable, index),
                    CompareTwoEntries);

                // Recomputed only when a new entry is added; joining an existing entry leaves the
                // set of used indices unchanged.
                UpdateNextFreeGlobalIndex();
            }
        }

        /// <summary>
        /// Release the global index previously taking by the specified variable.
        /// The entry is automatically removed if that variable is the last one referencing it.
        /// </summary>
        public void ReleaseGlobalIndex(ProjectItemVar variable)
        {
            // If we sould ignore events -> exit
            if (IsLockedBy(variable.IECProject))
                return;

            bool update = false;

            // Release entry only if that variable is listed in it.
            foreach(GlobalEntry entry in _globalVariablesMap)
            {
                if(entry.RemoveVariable(variable))
                {
                    // Entry has no ownership -> remove it.
                    if(entry.IsEmpty)
                    {
                        // An entry without any variable would keep its index reserved, so it is
                        // dropped and the index becomes free again.
                        _globalVariablesMap.Remove(entry);
                        update = true;
                    }

                    // A variable sits in at most one entry, so the search stops at the first
                    // removal; this break also leaves the loop before the collection changed by
                    // Remove is enumerated again.
                    break;
                }
            }

            // Only a removed entry can open a gap; removing one variable from a shared entry
            // leaves the used indices unchanged.
            if (update)
                UpdateNextFreeGlobalIndex();
        }

        /// <summary>
        /// Called when a variable is modified (any properties except setting/removing/modifying the binding).
        /// </summary>
        public void OnVariablePropertyChanged(ProjectItemVar variable)
        {
            // If we sould ignore events -> exit
            if (IsLockedBy(variable.IECProject))
                return;

            // Variable should be global
            if (variable.IsTask == false || variable.HasBinding == false || variable.Binding.VariableBindingClass != BindingClass.Global)
                return;


            // Avoid loop events
            if (_variableBindingHandlerLock)
                return;

            try
            {
                // Setting the properties on the other variables raises this event again; the flag
                // makes those nested calls return at once.
                _variableBindingHandlerLock = true;

                GlobalEntry entry = FindEntryByIndex(variable.Binding.Index);
                if (entry != null)
                    entry.ChangeProperties(variable);
            }
            finally
            {
                // Reset in finally so that an exception while copying does not leave every later
                // event ignored.
                _variableBindingHandlerLock = false;
            }
        }

        public void OnVariableDeleted(ProjectItemVar variable)
        {
            // If we sould ignore events -> exit
            if (IsLockedBy(variable.IECProject))
                return;

            // Variable should be global
            if (variable.IsTask == false || variable.HasBinding == false || variable.Binding.VariableBindingClass != BindingClass.Global)
                return;


            // Avoid loop events
            if (_variableBindingHandlerLock)
                return;

            try
            {
                // Removing and unbinding the copies in other projects raises OnVariableDeleted and
                // OnVariableBindingChanged again; the flag stops those nested calls from syncing
                // once more.
                _variableBindingHandlerLock = true;

                // Released before the copies are removed, so the loop below only has to release
                // the copies' own references.
                ReleaseGlobalIndex(variable);

                // Delete all variables from the other IECProjects
                foreach(var project in _project.Items.OfType<IECProject>())
                {
                    if (project != variable.IECProject)
                    {
                        // The copies in other projects are found by the deleted variable's name,
                        // so a renamed copy that did not take the new name would be skipped.
                        var projectVar = project.TaskVariables.FindVariable(variable.DisplayName);
                        if (projectVar != null && projectVar.HasBinding &&
                            projectVar.Binding.VariableBindingClass == BindingClass.Global)
                        {
                            // Will recursively call this method, that's why we check again for the
                            // index before releasing it.
                            projectVar.RemoveFromProject();

                            // Nested handlers return early while the flag is set, so the copy's
                            // reference is released here directly; ReleaseGlobalIndex does nothing
                            // if it is already gone.
                            ReleaseGlobalIndex(projectVar);
                        }
                    }
                }
            }
            finally
            {
                _variableBindingHandlerLock = false;
            }
        }

        /// <summary>
        /// Called when the underlying binding has changed.
        /// Check for who to release/request a new global index if the variable is already bound
        /// to a global variable in other IECProjects (if in MultiProjectMode).
        /// </summary>
        public void OnVariableBindingChanged(ProjectItemVar variable, VariableBinding oldBinding, VariableBinding currentBinding)
        {
            // If we sould ignore events -> exit
            if (IsLockedBy(variable.IECProject))
               return;
            
            // Variable should still be global
            if (variable.IsTask == false)
                return;


            // Avoid loop events
            if (_variableBindingHandlerLock)
                return;

            try
            {
                _variableBindingHandlerLock = true;

                // var deleted or to none
                if (oldBinding != null && oldBinding.VariableBindingClass == BindingClass.Global)
                {
                    // An old global binding is released first, so a change from one global index
                    // to another frees the old entry before the new one is requested.
                    ReleaseGlobalIndex(variable);

                    // Sync to other projects
                    foreach (var project in _project.Items.OfType<IECProject>())
                    {
                        // Skip ourself
                        if (project != variable.IECProject)
                        {
                            var projectVar = project.TaskVariables.FindVariable(variable.DisplayName);
                            if (projectVar != null && projectVar.HasBinding == true &&
                                projectVar.Binding.VariableBindingClass == BindingClass.Global)
                            {
                                // Setting the binding to none removes the global binding from each
                                // copy, matching the unbinding in this project.
                                VariableBindingNone.Instance.ApplyTo(projectVar);
                                ReleaseGlobalIndex(projectVar);
                            }
                        }
                    }
                }

                // var created
                if (currentBinding != null && currentBinding.VariableBindingClass == BindingClass.Global)
                {
                    RequestGlobalIndex(variable, currentBinding.Index);

                    // Sync to other projects
                    foreach (IECProject project in _project.Items.OfType<IECProject>())
                    {
                        // Skip ourself
                        if (project != variable.IECProject)
                        {
                            ProjectItemVar projectVar = project.TaskVariables.FindVariable(variable.DisplayName);

                            // Create a new one with same name and type.
                            if (projectVar == null)
                            {
                                // A project that lacks the variable gets a new one with the same
                                // name and type, so every project holds each global.
                                projectVar = new ProjectItemVar(project, project.TaskVariables, variable.DisplayName, variable.VariableType);
                                project.TaskVariables.AddVariable(projectVar);
                            }

                            // Assign the same binding + request a new global index over if will return the same (in theory).
                            if (projectVar != null)
                            {
                                currentBinding.ApplyTo(projectVar);
                                // Uses the same index as the source, so the copy joins the entry
                                // created just above instead of creating a new one.
                                RequestGlobalIndex(projectVar, currentBinding.Index);
                            }
                        }
                    }
                }
            }
            finally
            {
                _variableBindingHandlerLock = false;
            }
        }

        /// <summary>
        /// Check for differences with the current global variables list.
        /// Inform the user of any new variables, missing variables or renamed ones, possibly affecting
        /// other parts of the IECProject (RSI in use, CamBoss in use, ...).
        /// </summary>
        public IEnumerable<CompatibilityIssue> CheckGlobalVariables(IECProject project)
        {
            // Controller is defined - it doesn't support
            if (project.Controller != null && VariableBindingFactory.FactoryGlobal.IsSupportedBy(project.Controller) == false)
                return null;

            ProjectCheckGlobalVariables projectCheck = new ProjectCheckGlobalVariables();
            if (projectCheck.Build(project))
            {
                // A difference is only reported when at least one item asks for an action other
                // than Ignore; otherwise null is returned, the same as for no difference.
                if(projectCheck.Items.Any(
                    (ProjectCheckItem pci) => {
                        return pci.Action != ProjectCheck.Action.Ignore;
                    }))
                return new CompatibilityIssue[] { new CI_GlobalVariablesDifference(project, projectCheck) };
            }

            return null;
        }

        /// <summary>
        /// Add all the stored global variables to the specified IECProject (when it enters in
        /// a Multi-Projects solution).
        /// </summary>
        public void AddGlobalVariables(IECProject project)
        {
            // Controller is defined - it doesn't support global variables
            if (project.Controller != null && VariableBindingFactory.FactoryGlobal.IsSupportedBy(project.Controller) == false)
                return;

            foreach (GlobalEntry entry in _globalVariablesMap)
            {
                var variable = new ProjectItemVar(project, project.TaskVariables, entry.DisplayName, entry.VariableType);
                variable.Comment = entry.Comment;
                project.TaskVariables.AddVariable(variable);

                // The binding is created for the solution-level project while being applied to a
                // variable of the given IECProject.
                var binding = VariableBindingFactory.FactoryGlobal.CreateBinding(Project);
                // The stored index is reused, so the new project shares the existing entries
                // instead of taking new indices.
                binding.Index = entry.Index;
                binding.ApplyTo(variable);
            }
        }

        /// <summary>
        /// Delete a global variable by its DisplayName (across all the IECProjects of the current Project).
        /// </summary>
        public void DeleteGlobalVariable(string displayName)
        {
            foreach(var entry in _globalVariablesMap)
            {
                if(entry.DisplayName == displayName)
                {
                    // Remove variable from IECProject, event will be triggered and all the
                    // occurences of the variable will be removed. Release index will then be automatically called.
                    entry.Variables.First().RemoveFromProject();
                    // The delete event changes the map during this loop, so enumeration must stop
                    // right after the call.
                    break; // can't be inside the foreach
                }
            }
        }

        /// <summary>
        /// Dispose the returned object to lift the lock; until then every Request/Release and every
        /// On... handler ignores variables of that project.
        /// </summary>
        public IDisposable DisableEventsFrom(IECProject source)
        {
            return new GlobalLock(_lockChain, source);
        }

        /// <summary>
        /// Check if the specified Name exists for the current IECProject being edited.
        /// It returns true when valid (not used) and false otherwise.
        /// </summary>
        /// <param name="variable">The variable that will receive the new name.</param>
        /// <param name="name">The new name.</param>
        /// <returns>True if the name is valid, false otherwise.</returns>
        public bool IsValidGlobalVariableName(ProjectItemVar variable, string name, bool checkOnlyIfGlobal, Func<IECItem, bool> exceptFilter)
        {
            // There is no variable or the checking on global type is ignored OR
            // the variable is global
            if (variable == null || checkOnlyIfGlobal == false ||
                (variable.HasBinding == true && variable.Binding.VariableBindingClass == BindingClass.Global))
            {
                // It's a global variable -> check names across all the projects.
                foreach (IECProject project in Project.Items.OfType<IECProject>())
                {
                    // Make sure to not compare (old) name against itself.
                    if (variable == null ||
                        string.Compare(variable.DisplayName, name, true) != 0 || variable.IECProject != project)
                    {
                        // Check if the name is valid against the IECProject
                        if (project.IsProjectSymbol(name, true, exceptFilter))
                            return false; // One check failed, end of story.
                    }
                }
                // All Check Passed
                return true;
            }
            // A non-global variable checked with checkOnlyIfGlobal set is not tested across
            // projects and is always accepted.
            return true;
        }

        public bool HasGlobalVariables
        {
            get { return _globalVariablesMap.Count > 0; }
        }

        /// <summary>
        /// Will exist only during the update of global variable
        /// Events generated by IECProject will be ignored.
        /// </summary>
        class GlobalLock : IDisposable
        {
            List<GlobalLock> _lockChain;

            public GlobalLock(List<GlobalLock> lockChain, IECProject source)
            {
                _lockChain = lockChain;
                Source = source;
                // The lock takes effect as soon as it is created, before the caller receives it.
                _lockChain.Add(this);
            }

            public IECProject Source { get; private set;}

            public void Dispose()
            {
                // Removes this instance only, so other locks for the same project stay in effect.
                _lockChain.Remove(this);
            }
        }
    }
}

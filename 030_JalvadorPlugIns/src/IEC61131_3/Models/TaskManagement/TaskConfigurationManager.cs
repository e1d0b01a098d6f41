/*
 * Keeps a project's named task configurations and stores them as XML in the main window's
 * registry. One instance is attached to each project and is found again through the same key.
 * Configurations are read lazily on first access, and loading keeps only Release and Debug. Every
 * mutating method rewrites the whole XML through Serialize, which refuses to run before that first
 * read. Task renames, deletions and creations are mirrored into every project configuration, and
 * applying a configuration is refused while any task is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Services;

namespace Jalvador.PlugIns.IEC61131_3.Models.TaskManagement
{
    /// <summary>
    /// Manages task configurations for the IEC project
    /// </summary>
    public class TaskConfigurationManager
    {
        private IProject _project;
        private XmlRegistry _xmlRegistry;
        /// <summary>
        /// Changed only by DeserializeOnce, StoreConfiguration and DeleteConfiguration; outside
        /// readers see it through Configurations, which loads it first.
        /// </summary>
        private ObservableCollection<ProjectConfiguration> _configurations = new ObservableCollection<ProjectConfiguration>();
        
        private const string s_keyTaskManager = "taskManager";
        private const string s_keyConfigurations = "configurations";
        private const string s_keyConfig = "config";
        private const string s_keySelectedConfig = "selected";
        
        /// <summary>
        /// Serves both as the project's attached-object key and as the XML registry key, so
        /// GetInstance and the stored data share one identifier.
        /// </summary>
        public const string TASK_CONFIGURATION_MANAGER = "3D4C358F-2E17-42E5-8EEC-1B6F477C5AA5";
        
        private TaskConfigurationManager(XmlRegistry xmlRegistry, IProject project)
        {
            _project = project;
            _xmlRegistry = xmlRegistry;
            // Registering itself makes later GetInstance calls return this instance.
            _project.SetAttachedObject(TASK_CONFIGURATION_MANAGER, this);
        }
        
        /// <summary>
        /// Gets or creates the TaskConfigurationManager instance for a project
        /// </summary>
        public static TaskConfigurationManager GetInstance(IProject project)
        {
            var mgr = project.GetAttachedObject(TASK_CONFIGURATION_MANAGER) as TaskConfigurationManager;
            if (mgr != null) return mgr;
            
            // Without a main window there is no XML registry, so null is returned and callers must
            // handle that.
            if (project.MainWindow != null)
            {
                mgr = new TaskConfigurationManager(project.MainWindow.XmlRegistry, project);
            }
            return mgr;
        }
        
        /// <summary>
        /// Renames task configurations when a task is renamed
        /// </summary>
        public void RenameTaskConfigurations(string oldName, string newName)
        {
            // Reading Configurations loads stored data first. The getter returns the initialized
            // collection, so the body always runs.
            if (Configurations != null)
            {
                foreach (ProjectConfiguration pConfiguration in Configurations)
                {
                    foreach (TaskConfiguration tConfiguration in pConfiguration.TaskConfigurations)
                    {
                        // Exact, case-sensitive match: every task configuration with the old name,
                        // in every project configuration, is renamed.
                        if (tConfiguration.TaskName == oldName)
                        {
                            tConfiguration.TaskName = newName;
                        }
                    }
                }
                
                Serialize();
            }
        }
        
        /// <summary>
        /// Removes task configurations when a task is deleted
        /// </summary>
        public void RemoveTaskConfigurations(string taskName)
        {
            if (Configurations != null)
            {
                foreach (ProjectConfiguration configuration in Configurations)
                {
                    TaskConfiguration taskConfiguration = null;
                    // Searches again after each removal instead of removing while enumerating, so
                    // all entries with that name are removed and none is removed inside an
                    // enumeration of TaskConfigurations.
                    do
                    {
                        taskConfiguration = configuration.TaskConfigurations.FirstOrDefault(t => t.TaskName == taskName);
                        if (taskConfiguration != null)
                        {
                            configuration.RemoveTask(taskConfiguration);
                        }
                    } while (taskConfiguration != null);
                }

                Serialize();
            }
        }
        
        /// <summary>
        /// Creates task configurations for a new task
        /// </summary>
        public void CreateTaskConfigurations(string taskName)
        {
            if (Configurations != null)
            {
                foreach (ProjectConfiguration pConfiguration in Configurations)
                {
                    // Each project configuration gets an entry for the new task, and the whole set
                    // is serialized once afterwards.
                    pConfiguration.CreateTaskConfiguration(taskName);
                }
                
                Serialize();
            }
        }
        
        /// <summary>
        /// Applies a project configuration
        /// </summary>
        public void ApplyConfiguration(string name)
        {
            // Refused while any task runs. An unknown name raises ArgumentException, and the
            // lookup is case-sensitive.
            if (IsReadOnly)
                throw new InvalidOperationException("Can not change configurations while tasks are running.");
            if (Configurations == null)
                throw new InvalidOperationException();
                
            ProjectConfiguration projectConfiguration = Configurations.FirstOrDefault(c => c.Name == name);
            if (projectConfiguration == null)
                throw new ArgumentException("Configuration not found.");
                
            projectConfiguration.ApplyTo(_project);
        }
        
        /// <summary>
        /// Stores the current configuration
        /// </summary>
        public ProjectConfiguration StoreConfiguration(string name)
        {
            // An existing configuration with the same name is deleted first, which serializes
            // once. The new one is then appended at the end, built from the project's current
            // state.
            if (Configurations.FirstOrDefault(c => c.Name == name) != null)
            {
                DeleteConfiguration(name);
            }

            ProjectConfiguration projectConfiguration = new ProjectConfiguration() { Name = name };
            projectConfiguration.LoadFrom(_project);
            _configurations.Add(projectConfiguration);

            Serialize();
            return projectConfiguration;
        }
        
        /// <summary>
        /// Renames a project configuration
        /// </summary>
        public ProjectConfiguration RenameConfiguration(string oldName, string newName)
        {
            // Renames in place, keeping its position in the list; an unknown old name throws
            // ArgumentException.
            ProjectConfiguration projectConfiguration = Configurations.FirstOrDefault(c => c.Name == oldName);
            if (projectConfiguration == null)
                throw new ArgumentException("Configuration not found.");

            projectConfiguration.Name = newName;
            Serialize();
            return projectConfiguration;
        }
        
        /// <summary>
        /// Deletes a project configuration
        /// </summary>
        public void DeleteConfiguration(string name)
        {
            ProjectConfiguration projectConfiguration = Configurations.FirstOrDefault(c => c.Name == name);
            if (projectConfiguration == null)
                throw new ArgumentException("Configuration not found.");

            _configurations.Remove(projectConfiguration);
            Serialize();
        }
        
        /// <summary>
        /// Builds the active configuration for a controller
        /// </summary>
        public ProjectActiveConfiguration BuildProjectActiveConfiguration(IController controller)
        {
            // Each call builds a new active configuration; no instance is cached here.
            return new ProjectActiveConfiguration(_project, controller, this);
        }
        
        /// <summary>
        /// Deserializes the task configurations if not done so yet
        /// </summary>
        private bool _deserializing = false;
        private bool _deserializedOnce = false;
        /// <summary>
        /// _deserializedOnce is set before reading, so if reading throws, later calls do not retry
        /// and Serialize is still allowed.
        /// </summary>
        private void DeserializeOnce()
        {
            if (_deserializedOnce) return;

            _deserializedOnce = true;
            try
            {
                _deserializing = true;
                _configurations.Clear();

                XElement xml = _xmlRegistry.FindXmlContent(TASK_CONFIGURATION_MANAGER);
                // With no stored XML, Debug and Release are created from the project. Stored XML
                // without the taskManager or configurations element leaves the list empty.
                if (xml != null)
                {
                    XElement manager = xml.Element(s_keyTaskManager);
                    if (manager != null)
                    {
                        XElement configurations = manager.Element(s_keyConfigurations);
                        if (configurations != null)
                        {
                            foreach (XElement configuration in configurations.Elements(s_keyConfig))
                            {
                                ProjectConfiguration c = new ProjectConfiguration();
                                c.FromXml(configuration);

                                // Only configurations named release or debug, in any letter case,
                                // are kept. Each has IsDebug forced to match its name, and any
                                // other stored name is dropped.
                                if (string.Compare(c.Name, "release", true) == 0)
                                {
                                    foreach (TaskConfiguration t in c.TaskConfigurations)
                                        t.IsDebug = false;
                                    _configurations.Add(c);
                                }

                                if (string.Compare(c.Name, "debug", true) == 0)
                                {
                                    foreach (TaskConfiguration t in c.TaskConfigurations)
                                        t.IsDebug = true;
                                    _configurations.Add(c);
                                }
                            }
                            
                            // Fills in whichever of the two names is missing, built from the
                            // current project. For example, a store holding only Release yields
                            // Release followed by a new Debug. The check is on the count, so two
                            // stored entries skip this step.
                            if (_configurations.Count < 2)
                            {
                                if (!_configurations.Any(c => string.Compare(c.Name, "release", true) == 0))
                                {
                                    ProjectConfiguration pconf = new ProjectConfiguration() { Name = "Release" };
                                    // New entries copy the project's current task state before
                                    // IsDebug is forced.
                                    pconf.LoadFrom(_project);
                                    _configurations.Add(pconf);
                                    foreach (TaskConfiguration t in pconf.TaskConfigurations)
                                        t.IsDebug = false;
                                }
                                if (!_configurations.Any(c => string.Compare(c.Name, "debug", true) == 0))
                                {
                                    ProjectConfiguration pconf = new ProjectConfiguration() { Name = "Debug" };
                                    pconf.LoadFrom(_project);
                                    _configurations.Add(pconf);
                                    foreach (TaskConfiguration t in pconf.TaskConfigurations)
                                        t.IsDebug = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // create default configurations
                    ProjectConfiguration pconf = new ProjectConfiguration() { Name = "Debug" };
                    pconf.LoadFrom(_project);
                    _configurations.Add(pconf);

                    foreach (TaskConfiguration t in pconf.TaskConfigurations)
                        t.IsDebug = true;

                    // overwrite to add "isDebug=false" attributes to release configurations
                    pconf = new ProjectConfiguration() { Name = "Release" };
                    pconf.LoadFrom(_project);
                    _configurations.Add(pconf);

                    foreach (TaskConfiguration t in pconf.TaskConfigurations)
                        t.IsDebug = false;
                }
            }
            finally
            {
                _deserializing = false;
            }
        }
        
        /// <summary>
        /// Serializes the configurations to XML
        /// </summary>
        public void Serialize()
        {
            // Stops an empty or partial list from being written over stored XML that has not yet
            // been read.
            if (!_deserializedOnce)
                throw new InvalidOperationException("Task manager configuration will be overwritten.");
                
            // Replaces the whole stored content with one taskManager element holding a config
            // element for each configuration, in list order.
            _xmlRegistry.SetXmlContent(TASK_CONFIGURATION_MANAGER, new XElement(s_keyTaskManager,
                new XElement(s_keyConfigurations,
                    from config in _configurations
                    select config.ToXml(s_keyConfig))));
        }
        
        /// <summary>
        /// Gets the project configurations
        /// </summary>
        public IEnumerable<ProjectConfiguration> Configurations
        {
            get
            {
                // Every read goes through here, so the first access of any kind loads the stored
                // configurations.
                DeserializeOnce();
                return _configurations;
            }
        }

        /// <summary>
        /// Indicates whether configurations may not be changed because tasks are running
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // True when any ContainerTask among the project's items is running; evaluated
                // fresh on each read.
                return _project.Items.OfType<ContainerTask>().FirstOrDefault(t => t.IsRunning) != null;
            }
        }
    }
}

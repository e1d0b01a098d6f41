using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A simple registry that stores a collection of tools.
    /// </summary>
    public class ToolsRegistry : ObjectRegistryT<ITool>
    {
        /// <summary>
        /// Carries the tool whose registration changed.
        /// </summary>
        public class ToolRegistryEventArgs : EventArgs
        {
            /// <summary>
            /// The tool that's regsitered or unregistered
            /// </summary>
            public ITool Tool { get; private set; }

            public ToolRegistryEventArgs(ITool tool)
            {
                Tool = tool;
            }
        }

        /// <summary>
        /// Called when a tool is registered
        /// </summary>
        public event EventHandler<ToolRegistryEventArgs> ToolRegistered;

        /// <summary>
        /// Called when a tool is unregistered
        /// </summary>
        public event EventHandler<ToolRegistryEventArgs> ToolUnregistered;

        public override void Register(ITool tool)
        {
            // The event is raised only after the base registry accepts the tool, so a throwing
            // base call raises no event.
            base.Register(tool);
            if (ToolRegistered != null)
                ToolRegistered(this, new ToolRegistryEventArgs(tool));
        }

        public override bool Unregister(ITool tool)
        {
            bool unregistered = base.Unregister(tool);
            // No event is raised when the tool was not registered.
            if (unregistered && ToolUnregistered != null)
                ToolUnregistered(this, new ToolRegistryEventArgs(tool));
            return unregistered;
        }
    }
}

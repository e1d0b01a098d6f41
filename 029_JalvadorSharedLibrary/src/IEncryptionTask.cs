using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Single step in the encryption workflow. Run should only be called when CanRun returns true
    /// for the same context.
    /// </summary>
    public interface IEncryptionTask
    {
        /// <summary>
        /// Gets a name of a task
        /// </summary>
        string Id { get;}

        /// <summary>
        /// Gets a value whether or not the task is visible on the UI
        /// </summary>
        bool IsVisible { get;}

        /// <summary>
        /// Gets a title of the task
        /// </summary>
        string Title { get;}

        /// <summary>
        /// Gets a description of the task
        /// </summary>
        string Description { get;}

        /// <summary>
        /// Gets the resource key to the icon
        /// </summary>
        ResourceKey IconKey { get;}

        /// <summary>
        /// Gets a value on whether the task can start action on the project
        /// </summary>
        bool CanStartActions { get; }

        /// <summary>
        /// Gets a value whether the task can be executed in the current global context
        /// </summary>
        bool CanRun(IEncryptionContext context);

        /// <summary>
        /// Runs the encryption task
        /// </summary>
        /// <param name="context">Context of the task</param>
        /// <returns>Whether the task succeeded</returns>
        bool Run(IEncryptionContext context);
    }
}

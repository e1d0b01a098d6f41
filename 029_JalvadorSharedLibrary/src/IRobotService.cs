namespace Jalvador.SharedLibrary
{
    using System;

    /// <summary>
    /// Keeps the robot definitions in the project and on the controller in step.
    /// </summary>
    public interface IRobotService : IDisposable
    {
        /// <summary>
        /// Indicates if robot definitions are synchronized on the project
        /// and the controller.
        /// </summary>
        bool IsSynchronized
        {
            get;
        }

        /// <summary>
        /// Synchronize project robot definitions with the controller.
        /// <note>A synchronization is only performed if the IsSynchronized flag is false.</note>
        /// </summary>
        void Synchronize();

        /// <summary>
        /// Ensure that robot definitions are synchronized on the project
        /// and the controller. Called before project download.
        /// </summary>
        /// <returns>True if project can be download. False if the downloaded is refused by user.</returns>
        bool EnsureSynchronized();

        /// <summary>
        /// Get the number of robots.
        /// </summary>
        int RobotCount
        {
            get;
        }

        /// <summary>
        /// Get the number of axes of the given robot.
        /// </summary>
        /// <param name="robot">The robot identifier. Must be less than <see cref="RobotCount" />.</param>
        /// <returns>The number of axes associated with the robot.</returns>
        int[] GetRobotAxes(int robot);

        /// <summary>
        /// Get the robot definitions.
        /// </summary>
        /// <returns>The robot definitions.</returns>
        RobotDefinitionData[] GetRobots();

        /// <summary>
        /// Returns the name of the robots definitions in the current project.
        /// </summary>
        string RobotDefinitionsProjectItemName
        {
            get;
        }
    }
}

namespace Jalvador.SharedLibrary
{
    using System;

    /// <summary>
    /// One robot definition as <see cref="IRobotService.GetRobots"/> returns it: its index, kinematic
    /// number, controller axes, model reference and name.
    /// </summary>
    public class RobotDefinitionData
    {
        public RobotDefinitionData(int index, int kinematicNumber, int[] mcAxes, string modelRef, string name)
        {
            Index = index;
            KinematicNumber = kinematicNumber;
            MCAxes = mcAxes ?? new int[0];
            ModelRef = modelRef;
            Name = name;
        }

        /// <summary>
        /// The robot index on the controller.
        /// </summary>
        public int Index
        {
            get;
            private set;
        }

        public int KinematicNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// The controller axes of the robot's joints, in joint order.
        /// </summary>
        public int[] MCAxes
        {
            get;
            private set;
        }

        /// <summary>
        /// The name of the robot model the definition refers to.
        /// </summary>
        public string ModelRef
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }
    }
}

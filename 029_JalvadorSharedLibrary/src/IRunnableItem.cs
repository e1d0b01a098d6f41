namespace Jalvador.SharedLibrary
{
    using System.ComponentModel;

    /// <summary>
    /// For all project items that are runnable
    /// </summary>
    public interface IRunnableItem : INamedItem, INamedItemBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Run, stop and step operations take a process number because one item can run in several
        /// processes.
        /// </summary>
        bool IsCompiled
        {
            get;
        }


        /// <summary>
        /// Indicates whether program is running on controller.
        /// </summary>
        bool IsRunning
        {
            get;
        }

        bool CanBeRunMoreThanOnce
        {
            get;
        }

        /// <summary>
        /// Indicates whether program should be run on controller startup. A human readable message must
        /// be logged on the output program when this property is set to true and the program is
        /// not intended for multi-process execution.
        /// </summary>
        bool IsAutorun
        {
            get;
            set;
        }

        /// <summary>
        /// Process the item prefers to run in; AutorunProcess chooses the process used at
        /// controller startup.
        /// </summary>
        int ProcessAffinity
        {
            get;
            set;
        }

        int AutorunProcess
        {
            get;
            set;
        }

        IProjectItemRemoteState RemoteState
        {
            get;
        }

        void Run(int processNumber);

        bool CanRun
        {
            get;
        }


        /// <summary>
        /// Step state is kept per process, so the same item can be in step mode in one process and
        /// not in another.
        /// </summary>
        bool CanStepRun(int processNumber);

        void Stop(int processNumber);

        bool CanStop
        {
            get;
        }

        bool Compile();

        bool CanCompile
        {
            get;
        }

        void Resume(int processNumber);

        void StepRun(int processNumber);

        /// <summary>
        /// programName selects the module within the running program, since the line can lie in an
        /// included module.
        /// </summary>
        void SetLine(string programName, int processNumber, int line);

        void StartFromLine(string programName, int line);

        bool IsInStepMode(int processNumber);

        void StepIn(int processNumber);

        void ClearCompileError();
    }
}

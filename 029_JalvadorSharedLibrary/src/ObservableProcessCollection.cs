using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    ///<summary>
    ///A observable collection of a project items running specific methods. The project item may be a subroutine, or
    ///a functional block program, or maybe something else.
    ///One way of monitoring the processes of Jalvador controllers (called Tasks in Jalvador) is to create a CollectionView on the
    ///controller running tasks in the follow mode (that it BACKGROUND), and one CollectionView running tasks in the 
    ///current mode (that is all other than BACKGROUND). Thus combining those two collection views covers all tasks, and
    ///we can then affiliate each task with a sub controller.
    ///</summary>
    public class ObservableProcessCollection : ObservableCollection<IRunningProcess>
    {
        /// <summary>
        /// Remote state whose controller supplies the process list; it is fixed at construction.
        /// </summary>
        private IProjectItemRemoteState _rs;

        public ObservableProcessCollection(IProjectItemRemoteState rs, UpdateMode updateMode)
        {
            _rs = rs;
            _updateMode = updateMode;
        }

        public enum UpdateMode
        {
            ProcessList,
            /// <summary>
            /// RegisterOnly keeps the collection empty and only counts stepping processes.
            /// </summary>
            RegisterOnly
        }

        /// <summary>
        /// Polling period for Update callers, in milliseconds; nothing in this class uses it
        /// directly.
        /// </summary>
        public const long CONTROLLER_TREE_UPDATE_MS = 250;
        private readonly UpdateMode _updateMode;
        private int _inStepMode;

        /// <summary>
        /// Must run on the thread that owns any bound view, since Add and Remove raise
        /// CollectionChanged.
        /// </summary>
        public void Update()
        {
            int stepCounter = 0;

            // list ops update thing
            if (_updateMode == UpdateMode.ProcessList)
            {
                // remove old, we need to have a copy of the list since we cannot modify a collection while iterating through it
                foreach (var old in this.ToList())
                {
                    // Removal runs before adding so a dead process is not counted in the step
                    // total below.
                    if (old.IsDead)
                        // this will imply that it is no longer 'CheckInStepMode' and no longer a candidate for breakpoints
                        this.Remove(old);
                }

                // add new
                foreach (var item in _rs.Controller.EnumerateProcessesFor(_rs))
                {
                    if (!item.IsDead)
                    {
                        // Contains uses the item's equality, so a process re-enumerated as a new
                        // object that compares equal is kept once.
                        if (!this.Contains(item))
                            this.Add(item);   
                    }
                }

                // step counter
                for (int i = 0; i < this.Count; i++ )
                {
                    // Counted after the list update, so the total matches exactly what the
                    // collection now holds.
                    if ( this[i].InStepMode)
                        stepCounter++;
                }
            }
            else
            {
                // enumerate and compute step-mode status counter
                foreach (var input in _rs.Controller.EnumerateProcessesFor(_rs))
                {
                    // Dead processes are skipped here too, keeping the count consistent with the
                    // ProcessList mode.
                    if (!input.IsDead)
                    {
                        if (input.InStepMode)
                            stepCounter++;   
                    }
                }
            }

            // export step counter
            InStepMode = stepCounter;
        }

        /// <summary>
        /// Number of live processes in step mode, not a flag; zero means none are stepping.
        /// </summary>
        public int InStepMode
        {
            get
            {
                return _inStepMode;
            }
            set
            {
                // Notifies only on change, so polling at the fixed period does not spam bindings.
                if (_inStepMode != value)
                {
                    _inStepMode = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("InStepMode"));
                }
            }
        }

        /// <summary>
        /// Recursively update any <see cref="ObservableProcessCollection"/> instances within any ItemsControl
        /// </summary>
        /// <param name="tvi">ItemsControl to update</param>
        public static void UpdateRunningPrograms(ItemsControl tvi)
        {
            if (tvi != null)
            {
                // Containers exist only for realized items; collapsed or virtualized nodes return
                // null and are skipped.
                foreach (var item in tvi.Items)
                {
                    // find UI items
                    var ig = tvi.ItemContainerGenerator.ContainerFromItem(item)
                        as ItemsControl;

                    // find the associated collection view
                    if (ig != null)
                    {
                        var cv = ig.ItemsSource as ObservableProcessCollection;
                        if (cv != null)
                            cv.Update();
                        else
                        {
                            // recurse
                            if ( item is System.Windows.Data.CollectionViewGroup || item is Jalvador.SharedLibrary.ItemGroupBase)
                                UpdateRunningPrograms(ig);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Presents the slave list as a tree walk. Starting from each slave that has no previous device,
 * the enumerator follows the PortB, PortC and PortD links depth first and lists each slave before
 * its branches. ToDictionary numbers the slaves in that walk order, and Config uses those numbers
 * to sort and save its slave list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class Topology : IEnumerable<Slave>
    {
        /// <summary>
        /// Depth-first pre-order walk that uses an explicit stack instead of recursion.
        /// </summary>
        private class Enumerator : IEnumerator<Slave>
        {
            #region Properties

            Slave current;
            public object Current { 
                get 
                { 
                    return current; 
                } 
            }

            Slave IEnumerator<Slave>.Current
            { 
                get 
                { 
                    return current; 
                } 
            }

            #endregion

            #region Fields

            List<Slave> rootNodes = new List<Slave>();
            /// <summary>
            /// Slaves waiting to be visited; the top of the stack comes next.
            /// </summary>
            Stack<Slave> next = new Stack<Slave>();

            #endregion

            #region Constructor

            public Enumerator(IEnumerable<Slave> rootNodes)
            {
                // The roots are copied when the enumerator is created, while links to further
                // slaves are read as the walk goes on.
                this.rootNodes.AddRange(rootNodes);
            }

            #endregion

            #region Public Methods

            public void Dispose()
            {
                rootNodes.Clear();
                current = null;
                next.Clear();
            }

            public bool MoveNext()
            {
                bool traversed = false;

                // current is null only before the first step or after Reset, so this branch sets
                // up the walk.
                if (current == null)
                {
                    current = rootNodes.FirstOrDefault();

                    // push all further root nodes onto the next stack
                    for (int i = rootNodes.Count - 1; i > 0; --i)
                    {
                        next.Push(rootNodes[i]);
                    }

                    // Pushing D, then C, then B makes B pop first. For example, a root with B
                    // linked to X and C linked to Y yields the root, then X and X's branches, then
                    // Y.
                    if (current?.PortDLink != null && !IsRootNode(current.PortDLink))
                    {
                        next.Push(current.PortDLink);
                    }

                    if (current?.PortCLink != null && !IsRootNode(current.PortCLink))
                    {
                        next.Push(current.PortCLink);
                    }

                    if (current?.PortBLink != null && !IsRootNode(current.PortBLink))
                    {
                        next.Push(current.PortBLink);
                    }

                    // With no roots the walk is empty, and MoveNext returns false.
                    traversed = current != null;
                }
                else if (next.Count > 0)
                {
                    current = next.Pop();

                    if (current.PortDLink != null && !IsRootNode(current.PortDLink))
                    {
                        next.Push(current.PortDLink);
                    }

                    if (current.PortCLink != null && !IsRootNode(current.PortCLink))
                    {
                        next.Push(current.PortCLink);
                    }

                    if (current.PortBLink != null && !IsRootNode(current.PortBLink))
                    {
                        next.Push(current.PortBLink);
                    }
                    traversed = true;
                }

                // After the last slave the stack is empty and neither branch runs, so this returns
                // false while current still holds the last slave.
                return next.Count > 0 | traversed;
            }

            private bool IsRootNode(Slave device)
            {
                // Link targets that have no previous device are skipped, so a root is never
                // reached a second time.
                return device.PreviousDevice == null;
            }

            /// <summary>
            /// The root snapshot is kept, so a reset walk starts again from the same roots.
            /// </summary>
            public void Reset()
            {
                current = null;
                next.Clear();
            }
            
            #endregion
        }

        #region Fields

        private IEnumerable<Slave> _aggregated;

        #endregion

        #region Constructor

        public Topology(IEnumerable<Slave> aggregated)
        {
            _aggregated = aggregated;
        }

        #endregion

        #region Public Methods

        public IEnumerator<Slave> GetEnumerator()
        {
            // The roots are chosen at the moment the enumerator is created.
            return new Topology.Enumerator(_aggregated.Where(n => n.PreviousDevice == null));
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new Topology.Enumerator(_aggregated.Where(n => n.PreviousDevice == null));
        }

        public Dictionary<Slave, int> ToDictionary()
        {
            Dictionary<Slave, int> result = new Dictionary<Slave, int>();
            using (var iter = GetEnumerator())
            {
                int count = 0;
                while (iter.MoveNext())
                {
                    // Only slaves reached by the walk get an entry.
                    result[iter.Current] = count++;
                }
            }
            return result;
        }

        #endregion
    }
}

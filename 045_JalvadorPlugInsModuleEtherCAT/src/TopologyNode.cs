/*
 * Tree node for an EtherCAT topology. Each node holds a device, a fixed parent link and up to
 * three child ports, and computes the depth and a branch count of its subtree recursively through
 * those ports.
 */
using System;
using System.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class TopologyNode<T>
    {
        public T device
        { get; private set; }

        public readonly TopologyNode<T> parent;
        public TopologyNode<T> branchPort1;
        public TopologyNode<T> branchPort2;
        public TopologyNode<T> branchPort3;

        public TopologyNode(T device, TopologyNode<T> parent)
        {
            this.device = device;
            this.parent = parent;
        }

        /// <summary>
        /// A leaf gives 1, and each level adds one to the deepest port. For example, a node whose
        /// port-2 child has its own port-1 child gives 3.
        /// </summary>
        public int MaxDepth
        {
            get
            {
                int depth = 1;

                int p1Depth = (branchPort1 != null ? branchPort1.MaxDepth : 0);
                int p2Depth = (branchPort2 != null ? branchPort2.MaxDepth : 0);
                int p3Depth = (branchPort3 != null ? branchPort3.MaxDepth : 0);

                return depth + Math.Max(p1Depth, Math.Max(p2Depth, p3Depth));
            }
        }

        /// <summary>
        /// A root counts 1. Ports 2 and 3 each add one plus their own subtree's count. Port 1 adds
        /// its subtree's count, plus one more when exactly one of ports 2 and 3 is set. For
        /// example, a root with leaf children on ports 1 and 2 gives 1 + (1 + 0) + 0 + 1 = 3.
        /// </summary>
        public int Branches
        {
            get
            {
                int branches = (parent == null) ? 1 : 0;

                if (branchPort2 != null)
                {
                    branches += 1 + branchPort2.Branches;
                }

                if (branchPort1 != null)
                {
                    branches += branchPort1.Branches;
                    if ((branchPort2 != null) && (branchPort3 == null))
                        ++branches;

                    if ((branchPort3 != null) && (branchPort2 == null))
                        ++branches;
                }

                if(branchPort3 != null)
                {
                    branches += 1 + branchPort3.Branches;
                }

                return branches;
            }
        }
    }
}

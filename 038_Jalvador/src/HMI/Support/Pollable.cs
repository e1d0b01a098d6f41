/*
 * Lazily collects the pollable sources that a data point expression depends on, walking nested
 * operations, function calls, dynamic indexes and control references; MCSource and
 * MCSourceWithDynamicIndex are themselves Pollable and are yielded directly.
 */
using System.Collections.Generic;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
    internal class Pollable
    {
        public PollEntry m_PollData;

        /// <summary>
        /// Each type test is independent, so an object matching several casts yields from every
        /// matching branch; a null data point matches none and gives an empty sequence.
        /// </summary>
        public static IEnumerable<Pollable> EnumPollObjects(IDataPoint dataPoint)
        {
            MCSource mcSource = dataPoint as MCSource;
            if (mcSource != null)
            {
                yield return mcSource;
            }
            Operation operation = dataPoint as Operation;
            if (operation != null)
            {
                // Operations and function calls supply their own pollables; this method forwards
                // them unchanged.
                foreach (Pollable pollObject in operation.EnumPollObjects())
                {
                    yield return pollObject;
                } // foreach pollable
            }
            MCSourceWithDynamicIndex mcSourceWithDynamicIndex = dataPoint as MCSourceWithDynamicIndex;
            if (mcSourceWithDynamicIndex != null)
            {
                // The indexed source comes before the sources its index expression needs.
                yield return mcSourceWithDynamicIndex;
                foreach (Pollable pollable in Pollable.EnumPollObjects(mcSourceWithDynamicIndex.IndexExpression))
                {
                    yield return pollable;
                } // foreach
            }
            FuncCall1 funcCall1 = dataPoint as FuncCall1;
            if (funcCall1 != null)
            {
                foreach (Pollable pollObject in funcCall1.EnumPollObjects())
                {
                    yield return pollObject;
                } // foreach pollObject
            }
            ControlReference controlReference = dataPoint as ControlReference;
            if (controlReference != null)
            {
                IDataPoint dynamicValue = controlReference.DynamicValue;
                // A reference without a dynamic value contributes nothing.
                if (dynamicValue != null)
                {
                    foreach (Pollable pollObject in EnumPollObjects(dynamicValue))
                    {
                        yield return pollObject;
                    }
                }
            }
        } // EnumPollObjects


        public Pollable()
        {
        } // ctor
    } // class Pollable
} // ns Jalvador.HMI.Support

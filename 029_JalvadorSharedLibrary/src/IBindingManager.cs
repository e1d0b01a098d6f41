/*
 * Contract for allocating binding space within an index window that Reinitialize sets from a start
 * index and a count. It allocates, frees and resizes targets, and checks for free space, range
 * availability and duplicate addresses. It persists to XML and exposes the VirtualMemoryManager.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using static Jalvador.CommunicationsLibrary.PROCESS;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.SharedLibrary
{
    public interface IBindingManager
    {
        int StartIndex { get; }
        int Count { get; }
        int MaxIndex { get; }
        event EventHandler<string> BindingInvalidated;
        IProject Project { get; }
        VirtualMemoryManager VirtualMemoryManager { get; }
        bool HasFreeAutoSpace { get; }
        void Reinitialize(int startIndex, int count);
        void AllocateBinding(IBindingTarget bindingTarget);
        void DeallocateBinding(IBindingTarget bindingTarget);
        void ReallocateBinding(IBindingTarget bindingTarget, int oldSize, int newSize);
        /// <summary>
        /// Besides the bool result, this returns an error string through out, and it skips the
        /// bindings listed in excludeBindings.
        /// </summary>
        bool HasFreeBindingSpace(VariableBinding binding, int newSize, int oldSize, AutoBindingMode autoBindingMode, IEnumerable<Global.Binding.BindingIndexes> excludeBindings, out string error);
        /// <summary>
        /// Each range is passed as a named (StartIndex, Count) tuple, the new range alongside the
        /// old one.
        /// </summary>
        bool IsRangeAvailable((int StartIndex, int Count) newRange, (int StartIndex, int Count) oldRange);
        bool IsInRange(VariableBinding binding, int size, AutoBindingMode autoBindingMode);
        void ToXml(XmlWriter writer);
        void FromXml(XmlElement xml);
        /// <summary>
        /// The result is IDisposable, so callers can scope the procedure with a using block.
        /// </summary>
        IDisposable StartVirtualMemoryProcedure();
        bool CheckForDuplicateAddresses(VariableBinding binding, int size, IEnumerable<Global.Binding.BindingIndexes> excludeBindings);
    }
}

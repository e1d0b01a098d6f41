/*
 * Tracks which numeric binding addresses of one binding type are occupied, keeping for each used
 * index a 64-slot counter array in which a bit binding counts in one slot and a whole-index
 * binding counts in every slot. Allocate, Deallocate and Reallocate update these counters for
 * fixed-index bindings and pass auto bindings to a VirtualMemoryManager; allocate and deallocate
 * skip that step while a scope from StartVirtualMemoryProcedure is open. HasFreeBindingSpace,
 * CheckForDuplicateAddresses and IsRangeAvailable read the counters to reject overlapping
 * addresses, and IsInRange tests overlap with the auto binding range StartIndex..EndIndex. That
 * range is saved to and loaded from XML, and changing it through the setters marks the project
 * dirty and invalidates the virtual memory manager's global bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Global.Binding
{
    /// <summary>
    /// Class holding some information about the binding.
    /// </summary>
    public class BindingManager : NotifyPropertyChangedBase, IBindingManager
    {
        /// <summary>
        /// Holds the number of bit counters per binding index.
        /// </summary>
        private const int _countBindingsLength = 64;

        /// <summary>
        /// Holds the project.
        /// </summary>
        private readonly IProject _project;

        /// <summary>
        /// Holds the function delegated to determine the maximum value.
        /// </summary>
        private readonly Func<int> _maxIndex;
        /// <summary>
        /// Holds if it currentlty executes the virtual memory procedure.
        /// </summary>
        private bool _inVirtualMemoryProcedure;

        /// <summary>
        /// Holds the virtual memory manager.
        /// </summary>
        private VirtualMemoryManager _virtualMemoryManager;

        /// <summary>
        /// Create instance of <see cref="BindingManager"/>.
        /// </summary>
        /// <param name="bindingType"></param>
        /// <param name="project"></param>
        /// <param name="maxIndex"></param>
        public BindingManager(BindingType bindingType, IProject project, Func<int> maxIndex) : base() 
        {
            // ManagerBindingType is assigned only here, because its setter is private, so a
            // manager serves one binding type for its whole life.
            this.ManagerBindingType = bindingType;
            _project = project;
            _maxIndex = maxIndex;
            // Each manager owns its own VirtualMemoryManager, built with a reference back to this
            // instance.
            _virtualMemoryManager = new VirtualMemoryManager(this);
        }

        #region Properties.-----------------------------------------------------.

        /// <summary>
        /// Gets the <see cref="VirtualMemoryManager"/> instance. 
        /// </summary>
        public VirtualMemoryManager VirtualMemoryManager => _virtualMemoryManager;

        /// <summary>
        /// Gets the <see cref="IProject"/>.
        /// </summary>
        public IProject Project => _project;

        /// <inheritdoc/>
        public BindingType ManagerBindingType { get; private set; }

        /// <inheritdoc/>
        public int StartIndex
        {
            get => this._startIndex;
            set
            {
                // Assigning the same value does nothing, so there are no notifications, no dirty
                // marking and no invalidation; a real change also re-announces HasFreeAutoSpace so
                // bound views query the virtual memory manager again.
                if (this._startIndex != value)
                {
                    this._startIndex = value;
                    this.NotifyPropertyChanged("StartIndex");
                    this.NotifyPropertyChanged("HasFreeAutoSpace");
                    // The project is marked dirty so the new range gets saved, and global bindings
                    // are invalidated only after the new value is stored.
                    _project.SetDirty();
                    _virtualMemoryManager.InvalidateGlobalBindings();
                }
            }
        }

        /// <inheritdoc/>
        public int Count
        {
            get => this._count;
            set
            {
                if (this._count != value)
                {
                    this._count = value;
                    this.NotifyPropertyChanged("Count");
                    // EndIndex is computed from Count, so it must be announced whenever Count
                    // changes.
                    this.NotifyPropertyChanged("EndIndex");
                    this.NotifyPropertyChanged("HasFreeAutoSpace");
                    _project.SetDirty();
                    _virtualMemoryManager.InvalidateGlobalBindings();
                }
            }
        }

        /// <inheritdoc/>
        public int EndIndex => this._startIndex + this._count - 1;

        /// <inheritdoc/>
        public int MaxIndex => this._maxIndex == null ? int.MaxValue : this._maxIndex() - 1;

        /// <inheritdoc/>
        public bool HasFreeAutoSpace => this.VirtualMemoryManager.HasEnoughAutoSpace(1, 0);
        #endregion Properties.--------------------------------------------------.

        /// <inheritdoc/>
        public void AllocateBinding(IBindingTarget bindingTarget)
        {
            // Auto bindings only reserve space in the virtual memory manager, counted by group
            // name and size; this is skipped while a StartVirtualMemoryProcedure scope is open.
            if (bindingTarget.Binding.IsAuto && !_inVirtualMemoryProcedure)
            {
                _virtualMemoryManager.Register(bindingTarget.GroupName, bindingTarget.Size);
            }

            // Only bindings with a non-negative index whose factory maps to a known binding type
            // occupy counters; each of the Size consecutive indexes is counted, so a size-4
            // binding at 100 touches 100 to 103.
            if (bindingTarget.Binding.Index >= 0 &&
               (VariableBindingCheck.VariableFactoryToBindingType(bindingTarget.Binding.Factory) != BindingType.Unknown))
            {
                if (bindingTarget.Binding.Index > -1)
                {
                    this.AllocateBindingCore(bindingTarget.Binding, 0, bindingTarget.Size);
                }
            }
        }

        /// <summary>
        /// Allocates the binding.
        /// </summary>
        /// <param name="binding">Binding that should be allocated.</param>
        /// <param name="start">Start index.</param>
        /// <param name="end">End index.</param>
        private void AllocateBindingCore(VariableBinding binding, int start, int end)
        {
            // Counts one use for each index from Binding.Index + start to Binding.Index + end - 1;
            // the bit index is the same on every step because it depends on the binding alone.
            for (int index=start;index<end;index++)
            {
                int[] oldValue;
                int bindingIndex = binding.Index + index;
                int bitIndex = BindingManager.GetBitIndex(binding);

                if (!_bindingMapping.TryGetValue(bindingIndex, out oldValue))
                {
                    // An index seen for the first time gets a fresh 64-slot array, which is stored
                    // into the map below.
                    oldValue = new int[64];
                }

                if (bitIndex > -1)
                {
                    // Bits are stored in reverse order: bit 0 uses slot 63 and bit 5 uses slot 58.
                    oldValue[BindingManager._countBindingsLength- bitIndex-1]++;
                }
                else
                {
                    // A whole-index binding (bit index -1) takes every bit, so all 64 counters
                    // rise together and any later bit binding on this index finds a non-zero slot.
                    for (int i = 0; i < oldValue.Length; i++)
                    {
                        oldValue[i]++;
                    }
                }

                // Storing the array is required when it is new; for an existing array it stores
                // the same reference again.
                _bindingMapping[bindingIndex] = oldValue;
            }
        }

        /// <inheritdoc/>
        public void DeallocateBinding(IBindingTarget bindingTarget)
        {
            // Mirrors AllocateBinding: auto bindings give their size back to the virtual memory
            // manager unless a virtual memory procedure scope is open, and indexed bindings of a
            // known type drop one count on each index they covered.
            if (bindingTarget.Binding.IsAuto  && !_inVirtualMemoryProcedure)
            {
                _virtualMemoryManager.Deregister(bindingTarget.GroupName, bindingTarget.Size);
            }

            if (bindingTarget.Binding.Index >= 0 &&
                (VariableBindingCheck.VariableFactoryToBindingType(bindingTarget.Binding.Factory) != BindingType.Unknown))
            {
                if (bindingTarget.Binding.Index > -1)
                {
                    this.DeallocateBindingCore(bindingTarget.Binding, 0, bindingTarget.Size);
                }
            }
        }

        /// <summary>
        /// Adjusts reservations after a target changes size: auto bindings register or deregister
        /// only the difference, so 4 to 6 registers 2, 6 to 4 deregisters 2, and equal sizes
        /// deregister 0.
        /// </summary>
        public void ReallocateBinding(IBindingTarget bindingTarget, int oldSize, int newSize)
        {
            var bindingType = VariableBindingCheck.VariableFactoryToBindingType(bindingTarget.Binding.Factory);
            if (bindingTarget.Binding.IsAuto)
            {
                if (newSize > oldSize)
                {
                    var toAdd = newSize - oldSize;
                    _virtualMemoryManager.Register(bindingTarget.GroupName, toAdd);
                }
                else
                {
                    var toRemove = oldSize - newSize;
                    _virtualMemoryManager.Deregister(bindingTarget.GroupName, toRemove);
                }
            }
            else if (bindingType != BindingType.Unknown && bindingTarget.Binding.Index > -1)
            {
                // Fixed-index bindings are released over the old size and counted again over the
                // new one, both from the current Binding.Index, so that index must be unchanged
                // since the old allocation.
                DeallocateBindingCore(bindingTarget.Binding, 0,  oldSize);
                AllocateBindingCore(bindingTarget.Binding, 0, newSize);
            }
        }


        /// <summary>
        /// Deallocates the binding.
        /// </summary>
        /// <param name="binding">Binding that should be deallocated.</param>
        /// <param name="start">Start index.</param>
        /// <param name="end">End index.</param>
        private void DeallocateBindingCore(VariableBinding binding, int start, int end)
        {
            // Walks the same indexes as AllocateBindingCore; indexes with no entry are skipped, so
            // releasing something never counted leaves the map as it is.
            for (int index = start;index<end;index++)
            {
                int bindingIndex = binding.Index + index;
                // TryGetValue replaces this array in every case, and only an array found in the
                // map is changed.
                int[] oldValue = new int[BindingManager._countBindingsLength];
                if (_bindingMapping.TryGetValue(bindingIndex, out oldValue))
                {
                    int bitIndex = BindingManager.GetBitIndex(binding);

                    if (bitIndex > -1)
                    {
                        // A bit binding decrements its reversed slot, and the index entry is
                        // removed only when all 64 counters are zero, so a whole-index binding
                        // still on the index keeps the entry.
                        oldValue[BindingManager._countBindingsLength - bitIndex-1]--;

                        if (!oldValue.Any(c => c != 0))
                        {
                            _bindingMapping.Remove(bindingIndex);
                        }
                    }
                    else
                    {
                        // A whole-index release lowers all 64 counters and removes the entry when
                        // their total reaches zero; one whole binding plus a bit-3 binding leaves
                        // slot 60 at 1 once the whole binding goes, so the entry stays.
                        int sum = 0;
                        for (int i = 0; i < oldValue.Length; i++)
                        {
                            oldValue[i]--;
                            sum += oldValue[i];
                        }

                        if (sum == 0)
                        {
                            _bindingMapping.Remove(bindingIndex);
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        public bool HasFreeBindingSpace(VariableBinding binding, int newSize, int oldSize, AutoBindingMode autoBindingMode, IEnumerable<BindingIndexes> excludeBindings, out string error)
        {
            // Checks run in this order: global bindings pass, auto bindings only need the growth
            // to fit in auto memory, negative indexes pass, unknown types fail, fixed VR or Table
            // bindings must avoid the auto range, and the remaining bindings are checked for
            // duplicate addresses.
            error = String.Empty;
            var currentIndex = binding.Index;
            if (binding.VariableBindingType == BindingType.Global)
            {
                return true;
            }
            
            if (binding.IsAuto)
            {
                // The request is the size change, so growing from 4 to 6 asks the virtual memory
                // manager for 2 entries.
                var hasSpace = VirtualMemoryManager.HasEnoughAutoSpace(newSize - oldSize, 0);
                if (!hasSpace)
                    error = Localizable.StrOutOfFreeAutoMemory_;
                return hasSpace;
            }
            
            // A negative index occupies no counters, so it cannot collide and is accepted.
            if (currentIndex < 0)
            {
                return true;
            }

            if (binding.VariableBindingType == BindingType.Unknown)
            {
                error = Localizable.StrUnknownBindingType;
                return false;
            }

            // if AutoBindingMode is enabled, check if current binding is not in auto binding range.
            if (autoBindingMode != AutoBindingMode.AutoOff)
            {
                // Only VR and Table class bindings are kept out of the auto range; the message
                // gives the range as StartIndex to StartIndex + Count - 1, which is 1000 to 1999
                // with the default values.
                if (binding.VariableBindingClass == BindingClass.VR||binding.VariableBindingClass == BindingClass.Table)
                {
                    if (this.IsInRange(binding, newSize, autoBindingMode))
                    {
                        error = string.Format(Localizable.StrBindingIndexIsInAutoBindingsRange_0_1_, this.StartIndex, this.StartIndex + this.Count - 1);
                        return false;
                    }
                }
            }

            int bitIndex = BindingManager.GetBitIndex(binding);

            var sb = new StringBuilder();
            // Each of the newSize indexes is checked one at a time with size 1, so every colliding
            // address is listed rather than only the first; counts covered by excludeBindings are
            // discounted.
            for (int i = 0; i < newSize; i++)
            {
                if (this.CheckForDuplicateAddressesCore(currentIndex, bitIndex, 1, excludeBindings))
                {
                    // Addresses are labelled with this manager's type, and bit managers add the
                    // bit number, as in VR_BIT(12).3.
                    if (this.ManagerBindingType == BindingType.VR_BIT || this.ManagerBindingType == BindingType.TABLE_BIT)
                    {
                        sb.Append($"{this.ManagerBindingType}({currentIndex}).{bitIndex}");
                    }
                    else
                    {
                        sb.Append($"{this.ManagerBindingType}({currentIndex})");
                    }

                    sb.Append(", ");
                }

                currentIndex++;
            }

            if (sb.Length > 0)
            {
                // The last separator becomes a full stop, so duplicates at 10 and 11 in a VR
                // manager read VR(10), VR(11).
                sb.Replace(", ", ".", sb.Length - 2, 2);
                error = $"{Localizable.StrDuplicateBindingAddresses_}{sb.ToString()}";
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public void Reinitialize(int startIndex, int count)
        {
            // Goes through the property setters, so each changed value raises notifications, marks
            // the project dirty and invalidates global bindings; the start is set before the
            // count.
            this.StartIndex = startIndex;
            this.Count = count;
        }

        /// <summary>
        /// Checks if the part of the new range outside the old range is free of bindings.
        /// </summary>
        public bool IsRangeAvailable((int, int) newRange, (int, int) oldRange)
        {
            // Only indexes of the new range that the old range did not cover are tested, with both
            // tuples read as inclusive (start, end) pairs: new (5,20) and old (10,15) check 5 to 9
            // and 16 to 20, while disjoint ranges check the whole new range.
            var rangesToCheck = new List<(int start, int end)>();
            var areRangesOverlapping = true;

            // if not overlapping, check whole new range
            if (newRange.Item2 < oldRange.Item1 || newRange.Item1 > oldRange.Item2)
            {
                rangesToCheck.Add(newRange);
                areRangesOverlapping = false;
            }

            // lower bounds
            if (areRangesOverlapping && newRange.Item1 < oldRange.Item1)
            {
                rangesToCheck.Add((newRange.Item1, oldRange.Item1 - 1));
            }

            // upper bounds
            if (areRangesOverlapping && newRange.Item2 > oldRange.Item2)
            {
                rangesToCheck.Add((oldRange.Item2 + 1, newRange.Item2));
            }

            foreach (var range in rangesToCheck)
            {
                var (start, end) = range;

                for (int i = start; i <= end; ++i)
                {
                    // Any index that has a counter entry counts as taken, whatever its bit counts,
                    // and ends the search at once.
                    if (this._bindingMapping.ContainsKey(i))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the specified binding overlaps the auto binding range.
        /// </summary>
        public bool IsInRange(VariableBinding binding, int size, AutoBindingMode autoBindingMode)
        {
            // Auto bindings and AutoOff mode are never reported; for VR and Table classes the
            // half-open ranges [Index, Index + size) and [StartIndex, StartIndex + Count) are
            // tested for overlap.
            if (autoBindingMode != AutoBindingMode.AutoOff && !binding.IsAuto)
            {
                if( binding.VariableBindingClass == BindingClass.VR ||
                    binding.VariableBindingClass == BindingClass.Table
                    )
                {
                    // Either the auto range starts inside the binding or the binding starts inside
                    // the auto range; with defaults 1000 and 1000, a binding at 990 of size 20
                    // meets the first case and a binding at 1999 of size 1 the second.
                    if (this.StartIndex >= binding.Index &&
                       this.StartIndex < (binding.Index + size)
                       ? true
                       : binding.Index >= this.StartIndex &&
                         binding.Index < (this.StartIndex + this.Count))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc/>
        public void ToXml(XmlWriter writer)
        {
            // Writes one element named after the binding type with StartIndex and Count
            // attributes; FromXml looks for this element among the children of the element it is
            // given.
            writer.WriteStartElement(this.ManagerBindingType.ToString());
            writer.WriteAttributeString(this._keyStartIndex, this.StartIndex.ToString());
            writer.WriteAttributeString(this._keyCount, this.Count.ToString());
            writer.WriteEndElement();
        }

        /// <inheritdoc/>
        public void FromXml(XmlElement xml)
        {
            // Expects the parent element; when no child is named after this manager's type, the
            // fields keep their values, but StartIndex and Count are still announced.
            foreach (var child in xml.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == this.ManagerBindingType.ToString())
                {
                    try
                    {
                        // The fields are set directly rather than through the setters, so loading
                        // neither marks the project dirty nor invalidates global bindings; a
                        // missing attribute yields an empty string, which int.Parse rejects.
                        this._startIndex = int.Parse(child.GetAttribute(this._keyStartIndex));
                        this._count = int.Parse(child.GetAttribute(this._keyCount));
                    }
                    catch (Exception)
                    {
                        // Any parse failure falls back to start 0 and count 65535, even when the
                        // start had already been read.
                        this._startIndex = 0;
                        this._count = 65535;                       
                    }
                    // Leaving the loop once the element is found still raises the change
                    // notifications below.
                    break;
                }
            }

            this.NotifyPropertyChanged("StartIndex");
            this.NotifyPropertyChanged("Count");
        }

        /// <summary>
        /// Marks the binding manager as being inside a virtual memory procedure while it is alive.
        /// <see cref="AllocateBinding(IBindingTarget)"/>.
        /// <see cref="DeallocateBinding(IBindingTarget)"/>.
        /// </summary>
        private class VirtualMemoryProcedure : IDisposable
        {
            private bool _oldValue;
            private BindingManager _bindingManager;

            public VirtualMemoryProcedure(BindingManager bindingManager)
            {
                this._bindingManager = bindingManager;
                // Keeps the flag as it was when the scope opened, so nested scopes restore true
                // and only the outermost one clears it.
                this._oldValue = this._bindingManager._inVirtualMemoryProcedure;
                this._bindingManager._inVirtualMemoryProcedure = true;
            }

            public void Dispose()
            {
                if (this._bindingManager != null)
                {
                    this._bindingManager._inVirtualMemoryProcedure = this._oldValue;
                    // Dropping the manager reference makes any later Dispose a no-op, so the flag
                    // is restored only once.
                    this._bindingManager = null;
                }
            }
        }

        /// <summary>
        /// BindingInvalidated is raised only through this method, with the name passed as the event
        /// data.
        /// </summary>
        internal void OnBindingInvalidated(string name) => BindingInvalidated?.Invoke(this, name);

        /// <summary>
        /// Meant for a using block: AllocateBinding and DeallocateBinding skip the virtual memory
        /// manager until the returned object is disposed.
        /// </summary>
        public IDisposable StartVirtualMemoryProcedure() => new VirtualMemoryProcedure(this);

        public bool CheckForDuplicateAddresses(VariableBinding binding,int size, IEnumerable<BindingIndexes> excludeBindings)
        {
            // Unknown types and negative indexes occupy nothing, so they report no duplicate;
            // otherwise size indexes from Binding.Index are checked with the binding's bit index.
            if (binding.VariableBindingType == BindingType.Unknown ||
                binding.Index < 0)
                    return false;
            return CheckForDuplicateAddressesCore(binding.Index, GetBitIndex(binding), size, excludeBindings);
        }

        #region Private
        /// <summary>
        /// Holds the current binding mapping.
        /// </summary>
        private Dictionary<int, int[]> _bindingMapping = new Dictionary<int, int[]>();

        /// <summary>
        /// Checks for the addresses if they are already in use.
        /// </summary>
        /// <param name="index">First index that should be checked.</param>
        /// <param name="bitIndex">Bit index, or -1 for the whole index.</param>
        /// <param name="size">Number of indexes to check.</param>
        /// <param name="excludeBindings">Bindings that should not be counted.</param>
        /// <returns><c>true</c> if the addresses are in use; otherwise <c>false</c>.</returns>
        private bool CheckForDuplicateAddressesCore(int index, int bitIndex, int size, IEnumerable<BindingIndexes> excludeBindings)
        {
            // Returns true at the first index where a count is higher than what excludeBindings
            // account for; indexes missing from the map are free.
            for (int i = 0; i < size; i++)
            {
                // value is replaced by TryGetValue, while excludeValue collects, per slot, how
                // many excluded bindings cover this index.
                int[] value = new int[_countBindingsLength], excludeValue = new int[_countBindingsLength];
                if (this._bindingMapping.TryGetValue(index, out value))
                {
                    if (excludeBindings != null)
                    {
                        foreach (var excludeBinding in excludeBindings)
                        {
                            // An excluded entry applies when index lies in [Index, Index + Size);
                            // a bit entry adds to its reversed slot and a whole entry adds to all
                            // 64.
                            if (excludeBinding.Index <= index && index < excludeBinding.Index + excludeBinding.Size)
                            {
                                if (excludeBinding.BitIndex > -1)
                                {
                                    excludeValue[excludeValue.Length - excludeBinding.BitIndex - 1]++;
                                }
                                else
                                {
                                    for (int j = 0; j < excludeValue.Length; j++)
                                    {
                                        excludeValue[j]++;
                                    }
                                }
                            }
                        }
                    }

                    // A whole-index request collides if any slot holds more than is excluded,
                    // while a bit request compares only its own slot; slot 60 at 2 with one
                    // excluded bit-3 binding gives 2 > 1, which is a duplicate.
                    if (bitIndex < 0)
                    {
                        for (int j = 0; j < value.Length; j++)
                        {
                            if (value[j] > excludeValue[j])
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (value[_countBindingsLength - bitIndex - 1] > excludeValue[_countBindingsLength - bitIndex - 1])
                        {
                            return true;
                        }
                    }
                }

                index++;
            }

            return false;
        }

        public static List<BindingIndexes> CreateBindingIndexesCollection(IEnumerable<IBindingTarget> variables)
        {
            var result = new List<BindingIndexes>();
            foreach (var variable in variables)
            {
                // One entry per target, taken from its binding's index, its size and its bit
                // index.
                result.Add(new BindingIndexes(variable.Binding.Index, variable.Size, BindingManager.GetBitIndex(variable.Binding)));
            }
            // An empty input gives null instead of an empty list, and
            // CheckForDuplicateAddressesCore treats null as nothing to exclude.
            return result.Any() ? result : null;
        }

        private static int GetBitIndex(VariableBinding binding)
        {
            // Stays -1, meaning the whole index, unless the type is VR_BIT or TABLE_BIT and the
            // object is the matching bit binding class.
            var bitIndex = -1;
            if (binding.VariableBindingType == BindingType.VR_BIT)
            {
                if (binding as VariableBindingVRBit is VariableBindingVRBit vrBinding)
                {
                    bitIndex = vrBinding.BitIndex;
                }
            }
            else if (binding.VariableBindingType == BindingType.TABLE_BIT)
            {
                if (binding as VariableBindingTableBit is VariableBindingTableBit tableBinding)
                {
                    bitIndex = tableBinding.BitIndex;
                }
            }

            return bitIndex;
        }

        /// <summary>
        /// Holds the startindex key.
        /// </summary>
        private readonly string _keyStartIndex = "StartIndex";

        /// <summary>
        /// Holds the count key.
        /// </summary>
        private readonly string _keyCount = "Count";

        /// <summary>
        /// Holds the start index.
        /// </summary>
        private int _startIndex = 1000;

        /// <summary>
        /// Holds the count.
        /// </summary>
        private int _count = 1000;

        public event EventHandler<string> BindingInvalidated;

        /// <summary>
        /// The dependency question is answered entirely by the virtual memory manager.
        /// </summary>
        public bool DependOn(string taskName, string runningTask) => _virtualMemoryManager.DependOn(taskName, runningTask);

        #endregion Private
    }
}

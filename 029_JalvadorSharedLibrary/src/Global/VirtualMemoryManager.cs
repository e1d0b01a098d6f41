using Jalvador.SharedLibrary.Global.Binding;
using System.Linq;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// This class manages all the virtual memory allocation/deallocation and calculates all the offsets
	/// used for variable binding. This code is controller independent. Everything is created virtually
	/// and later (at the time of project compilation) it is mapped to controller memory.
	/// </summary>
	public class VirtualMemoryManager
	{
		#region Static API
        /// <summary>
        /// Global data memory item name.
        /// </summary>
        internal static string GLOBAL_MEMORY_ITEM_ID = "Global";
		#endregion // Static API
		#region Fields
		/// <summary>
		/// The binding manager that needs to get events about index assigned to its bindings.
		/// </summary>
		BindingManager _bindingManager;
		/// <summary>
		/// Registered segments, asked for memory, and did not discard them yet.
		/// </summary>
		List<MemorySegment> _segments = new List<MemorySegment>();
		/// <summary>
		/// Registered and compiled segments, asked for memory, and did not discard them yet. The segments 
		/// are placed in order that they should appear in loaded project. While memory is allocated for 
		/// variables it compiled cache is invalidated.
		/// </summary>
		Stack<MemorySegment> _compiledSegments = new Stack<MemorySegment>();
		#endregion // Fields
		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="bindingManager">The binding manager that needs to get events about index assigned to its bindings.</param>
		public VirtualMemoryManager(BindingManager bindingManager)
		{
			_bindingManager = bindingManager;
		}
		#endregion // Constructor
		#region API
        /// <summary>
        /// Registers for a named memory segment with a given size. If given segment does not exist memory allocates
        /// given amount. If it already exists it adds new memory amount to the existing size.
        /// </summary>
        /// <param name="name">The name of the segment.</param>
        /// <param name="size">The size of the segment.</param>
        public void Register(string name, int size)
        {
            // Segments are matched by exact name; a second Register with the same name grows the
            // existing segment rather than adding another, so 10 then 4 gives one segment of size
            // 14.
            var item = _segments.FirstOrDefault(s => s.Name == name);
            if (item == null)
            {
                // A new segment starts with CompiledOffest -1, so it stays uncompiled until
                // GenerateBindings or OnLoad places it.
                item = new MemorySegment(this, name);
                _segments.Add(item);
            }
            // A negative size shrinks the segment, and MemorySegment clamps the result at zero.
            item.AllocateMemory(size);
        }
        /// <summary>
        /// ATTENTION: Call this only if you make sure that there are no more variables that exist
        /// in given memory segment, otherwise you will create unnecessary hole in memory and
        /// NEVER USE this memory memmory again. When memory deallocated the compiled cache is invalidated.
        /// </summary>
        /// <param name="name">The name of the segment.</param>
        /// <param name="size">The size of the segment.</param>
        public void Deregister(string name, int size)
        {
            var item = _segments.FirstOrDefault(s => s.Name == name);
            if (item == null)
                return;
            // The release is clamped at zero inside the segment, so releasing more than was
            // registered leaves 0, not a negative size.
            var remaining = item.ReleaseMemory(size);
            // Invalidation runs before the segment may be removed, because InvalidateBindings
            // looks the segment up by name and would find nothing afterwards.
            InvalidateBindings(name);
            // The segment is dropped only when its size reaches exactly zero; a partial release
            // keeps it registered with its old name.
            if (remaining == 0)
            {
                _segments.Remove(item);
                item.Dispose();
            }
        }
        /// <summary>
        /// The global bindings getets loaded from controller. This function indicates the index where global
        /// binds start.
        /// </summary>
        /// <param name="offset">The index where global binds start.</param>
        public void OnGlobalLoad(int offset)
        {
            OnLoad(GLOBAL_MEMORY_ITEM_ID, offset);
        }
        /// <summary>
        /// The segment was loaded from saved project file. This project can be different from
        /// currently compiled one. We need to compile it virtually. Staring with the point where
        /// segment appears from saves file.
        /// </summary>
        /// <param name="name">The segment name.</param>
        /// <param name="offset">THe offset where segment was saved.</param>
        public void OnLoad(string name, int offset)
        {
            // A name that was never registered is ignored, and so is a negative offset, so a
            // segment saved without a position stays uncompiled.
            var item = _segments.FirstOrDefault(s => s.Name == name);
            if (item != null)
            {
				if (offset >= 0)
				{
					item.CompiledOffest = offset;
					if (_compiledSegments.Contains(item))
					{
						_compiledSegments = new Stack<MemorySegment>(_compiledSegments.Where(s => s != item).Reverse());
					}
					// The stack keeps the highest offset on top. Segments above the loaded offset
					// are lifted off, the loaded one is pushed, and they go back on. Loading
					// offsets 0, 50 and then 20 leaves the order 0, 20, 50 from bottom to top.
					var others = new Stack<MemorySegment>();
					// Only strictly greater offsets are lifted, so a segment loaded at the same
					// offset as an existing one goes above it.
					while (_compiledSegments.Count > 0 && _compiledSegments.Peek().CompiledOffest > item.CompiledOffest)
					{
						others.Push(_compiledSegments.Pop());
					}
					_compiledSegments.Push(item);
					while (others.Count > 0)
					{
						_compiledSegments.Push(others.Pop());
					}
				}
            }
        }
        /// <summary>
        /// Virtually allocate binding for global segment. This is the first one (it can design be anywhere else, but
        /// forst will have lower memory address than others).
        /// </summary>
        /// <returns>Virtual address where global memory starts.</returns>
        public int GenerateGlobalBindings()
        {
            // Global is placed at the binding manager's StartIndex and never after another
            // segment. That is why GenerateGlobalBindings has to run before GenerateBindings for
            // any task segment.
            var global = _segments.FirstOrDefault(s => s.Name == VirtualMemoryManager.GLOBAL_MEMORY_ITEM_ID);
            if (global != null)
            {
                // An offset that was already compiled or loaded is kept as it is; only an
                // uncompiled global segment is placed again.
                if (global.CompiledOffest < 0)
                {
                    global.CompiledOffest = _bindingManager.StartIndex;
                    if (!_compiledSegments.Contains(global))
                    {
                        _compiledSegments.Push(global);
                    }
                }
                return global.CompiledOffest;
            }
            // -1 means no global segment is registered, and callers get the same value they would
            // see for an uncompiled segment.
            return -1;
        }
        /// <summary>
        /// Virtually allocates address for given segment.
        /// </summary>
        /// <param name="name">The name of the binding.</param>
        /// <returns>Virtual binding index for this binding.</returns>
        public int GenerateBindings(string name)
        {
            var item = _segments.FirstOrDefault(s => s.Name == name);
            if (item != null)
            {
                if (item.CompiledOffest < 0)
                {
                    // A new segment goes directly after the top of the stack, which holds the
                    // highest offset. With the top at offset 100 and size 20, the new segment gets
                    // 120. With an empty stack it starts at StartIndex.
                    item.CompiledOffest = _compiledSegments.Count > 0 ? _compiledSegments.Peek().CompiledOffest + _compiledSegments.Peek().Size : _bindingManager.StartIndex;
                    // Contains guards against pushing the same segment twice. A segment with a
                    // negative offset can still be on the stack if its offset was reset without
                    // popping it.
                    if (!_compiledSegments.Contains(item))
                    {
                        _compiledSegments.Push(item);
                    }
                }
                return item.CompiledOffest;
            }
            return -1;
        }
        /// <summary>
        /// All variable allocated memory for global variables. Invalidate global variables cache as all code bindings
        /// are now virtual. All bindings depend on global ones.
        /// </summary>
        public void InvalidateGlobalBindings()
        {
            // Every compiled segment is popped and reset, because every other segment is laid out
            // after the global one and its offset depends on the global size.
            while (_compiledSegments.Count > 0)
            {
                var segment = _compiledSegments.Pop();
                segment.CompiledOffest = -1;
                _bindingManager.OnBindingInvalidated(segment.Name);
            }
            // Segments that were registered but never pushed are reset here too, so no stale
            // offset survives.
            foreach (var segment in _segments)
            {
                segment.CompiledOffest = -1;
            }
            // Passing null to OnBindingInvalidated comes after the per-segment events and marks
            // the whole layout as invalid.
            _bindingManager.OnBindingInvalidated(null);
        }
        /// <summary>
        /// The new variable allocated memory for segment with a given name. If segment does not exist it simply returns.
        /// </summary>
        /// <param name="name">Segment name.</param>
        public void InvalidateBindings(string name)
        {
            // A change in the global segment moves every other segment, so it is passed on to the
            // full invalidation.
            if (name == GLOBAL_MEMORY_ITEM_ID)
            {
                InvalidateGlobalBindings();
                return;
            }
            var item = _segments.FirstOrDefault(s => s.Name == name);
            // The segment and every segment compiled after it are uncompiled, because the later
            // offsets were computed from this segment's end. Segments placed before it keep their
            // offsets.
            if (_compiledSegments.Count > 0 && item != null && item.CompiledOffest >= 0)
            {
                // This loop expects the segment to be on the stack whenever its offset is
                // non-negative, since it pops until it reaches that segment.
                while (_compiledSegments.Peek() != item)
                {
                    var compiled = _compiledSegments.Pop();
                    compiled.CompiledOffest = -1;
                    _bindingManager.OnBindingInvalidated(compiled.Name);
                }
                _compiledSegments.Pop();
                item.CompiledOffest = -1;
                _bindingManager.OnBindingInvalidated(item.Name);
            }
            else if (item != null && item.CompiledOffest >= 0)
            {
                item.CompiledOffest = -1;
                _bindingManager.OnBindingInvalidated(item.Name);
            }
        }
        /// <summary>
        /// Reserved for displaying the allocated segments sizes; currently does nothing.
        /// </summary>
        public void DisplaySegments()
        {
        }
        /// <summary>
        /// Indicates that given task depends on specified running one. Depending means that one
        /// of the foollowing conditions is met:
        /// - Task that should be checked is later in the list of allocated segments.
        /// - Or running task is later in the list of allocated segments.
        /// </summary>
        /// <param name="taskName">The task name that should be checked if it waits for running task.</param>
        /// <param name="runningTask">The task name that is running.</param>
        /// <returns>True if these conditions are met.</returns>
        public bool DependOn(string taskName, string runningTask)
        {
            // The stack enumerates from the top, so from the highest offset down. bRun is set only
            // if runningTask is met before taskName, which means runningTask sits at a higher
            // offset.
            bool bTask = false;
            bool bRun = false;
            foreach (var item in _compiledSegments)
            {
                if (taskName == item.Name)
                {
                    bTask = true;
                }
                if (runningTask == item.Name && !bTask)
                {
                    bRun = true;
                }
            }
            // Both segments must be compiled and on the stack; if either name is missing, the
            // result is false.
            if (bTask && bRun)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the allocated global data segment size. If global data segment were not allocated returns zero.
        /// </summary>
        /// <returns>Global segment size.</returns>
        public int GetGlobalSegmentSize()
        {
            var global = _segments.FirstOrDefault(x => x.Name == GLOBAL_MEMORY_ITEM_ID);
            if (global != null)
            {
                return global.Size;
            }
            return 0;
        }
        /// <summary>
        /// Checks if we have enough space for automatic BindingManager to handle given variable. Remaining space is amount total number of binding minus allocated
        /// variable segment size.
        /// </summary>
        /// <param name="newSize">New variable size.</param>
        /// <param name="oldSize">Old variable size.</param>
        /// <returns>True if automatic binding manager has enough space to handle variable with auto-binding.</returns>
        public bool HasEnoughAutoSpace(int newSize, int oldSize)
        {
            // The variable's old size is swapped for its new size in the total over all segments.
            // With segments summing to 90, oldSize 10 and newSize 30, the total is 110, which must
            // not exceed the binding manager's Count.
            var allocated = _segments.Sum(x => x.Size) - oldSize + newSize;
            if (_bindingManager.Count < allocated)
            {
                return false;
            }
			return true;
		}
        /// <summary>
        /// Checks if we have enough space for binding manager to handle given variable. Remaining space is amount total number of binding minus allocated
        /// variable segment size.
        /// </summary>
        /// <param name="count">Required variable size.</param>
        /// <returns>True if binding manager has enough space to handle variable bindings.</returns>
        public bool DoesRangeHasEnoughSpace(int count)
        {
            // The total of all segment sizes is compared with the given count, and equal values
            // count as enough.
            return _segments.Sum(x => x.Size) <= count;
        }
		#endregion // API
	}
}

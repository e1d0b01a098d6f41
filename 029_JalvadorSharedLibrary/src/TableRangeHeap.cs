/*
 * Tracks which index ranges of a controller table of _totalSize entries are in use, as two sorted
 * lists of inclusive start-to-end ranges: ranges the controller reports as protected, and locally
 * excluded ranges. Init loads the protected ranges from the controller and sets the size. The
 * search methods look for a free block of a given size from the top of the table downward,
 * skipping both lists. Protecting a range only sends a request to the controller; _protectedRanges
 * changes when OnTableProtectChanged receives the controller's notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public class TableRangeHeap : Singleton<TableRangeHeap>, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region Properties
        /// <summary>
        /// Returns the live list, not a copy; keys are range starts and values are inclusive range
        /// ends.
        /// </summary>
        public SortedList<int,int> ProtectedRanges
        {
            get { return _protectedRanges; }
        }
        #endregion

        #region Public methods
        public void Init(int totalSize)
        {
            lock (_lock)
            {
                _excludeList.Clear();
                _protectedRanges.Clear();

                // The controller's protected ranges are read into _protectedRanges, passed as out,
                // so the call replaces the list object.
                CancelableOperation.ExecuteInThread(context => TABLE_PROTECT.ExecuteGet(MPSingletons.CommandQueue, out _protectedRanges, context),
                                                    new SimpleCommunicationsContext(),
                                                    500);

                _totalSize = totalSize;
            }
        }
        /// <summary>
        /// With _totalSize at -1, every range check fails: start checks against -1 reject any
        /// index, and searches compute a negative start.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _protectedRanges.Clear();
                _excludeList.Clear();
                _totalSize = -1;
            }
        }
        /// <summary>
        /// Searches from the top. For totalSize 100 and size 10 it tries 90..99; if a listed range
        /// 85..95 overlaps, the next try ends just below it, at 75..84, and so on until a free
        /// block is found or the start goes negative. Returns -1 for a negative size or when there
        /// is no room, and _totalSize for size 0. With protect set, the block is requested from the
        /// controller, and -1 is returned if the request fails.
        /// </summary>
        public int ProtectOrGetStartIndexOfRange(int size, bool protect)
        {
            if (size < 0)
            {
                return -1;
            }

            if (size == 0)
            {
                return _totalSize;
            }

            lock (_lock)
            {
                int start = _totalSize - size;
                int end = start + size - 1;

                // A size larger than the table gives a negative start here.
                if (start < 0 || start > _totalSize)
                {
                    return -1;
                }

                while (true)
                {
                    if(start < 0) return -1;

                    // A listed range overlaps the candidate when it starts at or before the
                    // candidate's end and ends at or after its start.
                    bool contains = _protectedRanges.Any(k => k.Key <= end && k.Value >= start);
                    bool excluded = _excludeList.Any(k => k.Key <= end && k.Value >= start);
                    
                    // If it's free => Protect it and return
                    if (!contains && !excluded)
                    {
                        if (protect)
                        {
                            // This only sends the protection to the controller. _protectedRanges
                            // is updated by the controller's notice (OnTableProtectChanged).
                            if (!CheckIfAvailable(start, size, protect))
                            {
                                return -1;
                            }
                            return start;
                        }

                        return start;
                    }

                    // If it's in protected or excluded list => compute next range to test and iterate again
                    if (contains)
                    {
                        // First takes the lowest-keyed overlapping range; the next candidate ends
                        // one index before that range starts.
                        start = _protectedRanges.First(k => k.Key <= end && k.Value >= start).Key;
                        start -= size;
                        end = start + size - 1;
                    }
                    else if(excluded)
                    {
                        start = _excludeList.First(k => k.Key <= end && k.Value >= start).Key;
                        start -= size;
                        end = start + size - 1;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Same downward search as ProtectOrGetStartIndexOfRange, but it only reports whether any
        /// free block of this size exists. Zero or negative sizes give false.
        /// </summary>
        public bool CheckIfAvailable(int size)
        {
            if (size < 0)
            {
                return false;
            }

            if (size == 0)
            {
                return false;
            }

            lock (_lock)
            {
                int start = _totalSize - size;
                int end = start + size - 1;

                if (start < 0 || start > _totalSize)
                {
                    return false;
                }

                while (true)
                {
                    if(start < 0)
                    {
                        return false;
                    }

                    if (_protectedRanges.Any(k => k.Key <= end && k.Value >= start))
                    {
                        start = _protectedRanges.First(k => k.Key <= end && k.Value >= start).Key;
                        start -= size;
                        end = start + size - 1;
                        continue;
                    }

                    if(_excludeList.Any(k => k.Key <= end && k.Value >= start))
                    {
                        start = _excludeList.First(k => k.Key <= end && k.Value >= start).Key;
                        start -= size;
                        end = start + size - 1;
                        continue;
                    }
                    break;
                }

                return true;
            }
        }

        /// <summary>
        /// Checks one fixed block, start..start+size-1, against the table bounds and both lists. A
        /// size of 0 or less makes end smaller than start and gives false. With protect set, the
        /// result is the controller's answer to the protection request, and the local list is not
        /// changed.
        /// </summary>
        public bool CheckIfAvailable(int start, int size, bool protect = false)
        {
            if (start < 0 || start >= _totalSize)
            {
                return false;
            }

            int end = start + size - 1;

            if (end < start || end >= _totalSize)
            {
                return false;
            }

            lock (_lock)
            {
                if (_protectedRanges.Any(k => k.Key <= end && k.Value >= start))
                {
                    return false;
                }

                if (_excludeList.Any(k => k.Key <= end && k.Value >= start))
                {
                    return false;
                }

                if (protect)
                {
                    bool isProtected = false;

                    CancelableOperation.ExecuteInThread(context => isProtected = TABLE_PROTECT.ExecuteSet(MPSingletons.CommandQueue, start, end, true, context),
                                                        new SimpleCommunicationsContext(),
                                                        500);

                    return isProtected;
                }

                return true;
            }
        }

        /// <summary>
        /// Ranges out of bounds give false, and a range no protected entry overlaps gives true.
        /// With unprotect set and an overlap, it sends an unprotect request for the range to the
        /// controller; the local list changes only through OnTableProtectChanged.
        /// </summary>
        public bool CheckShouldBeRemoved(int start, int end, bool unprotect)
        {
            if (start < 0 || start >= _totalSize)
            {
                return false;
            }

            if (end < start || end >= _totalSize)
            {
                return false;
            }

            lock (_lock)
            {
                if (!_protectedRanges.Any(k => k.Key <= end && k.Value >= start))
                {
                    return true;
                }

                if (unprotect)
                {
                    bool isRemoved = false;

                    CancelableOperation.ExecuteInThread(context => isRemoved = TABLE_PROTECT.ExecuteSet(MPSingletons.CommandQueue, start, end, false, context),
                                                        new SimpleCommunicationsContext(),
                                                        500);

                    return !isRemoved;
                }

                return true;
            }
        }
        
        /// <summary>
        /// Adds start..end to the protected list, merging it with overlapping or adjacent ranges.
        /// </summary>
        public void AllocateRange(int start, int end)
        {
            lock (_lock)
            {
                AlocateRange(_protectedRanges, start, end);
            }
        }

        /// <summary>
        /// Out-of-bounds ranges are ignored, and a range already inside one entry changes nothing.
        /// Otherwise the first entry that overlaps or touches it (its start minus one up to its end
        /// plus one) is widened to cover both: with entry 10..20, adding 21..25 gives 10..25. The
        /// loop then joins consecutive entries where the first ends at or just before the next
        /// one's start.
        /// </summary>
        private void AlocateRange(SortedList<int, int> alocateList, int start, int end)
        {
            if (start < 0 || start >= _totalSize)
            {
                return;
            }

            if (end < start || end >= _totalSize)
            {
                return;
            }

            // Check if Range contains
            if (alocateList.Any(k => k.Key-1 <= end && k.Value+1 >= start))
            {
                // check if range is already contained
                if (alocateList.Any(k => k.Key <= start && k.Value >= end))
                {
                    return;
                }

                var kvp = alocateList.First(k => k.Key - 1 <= end && k.Value + 1 >= start);

                int startIdx = kvp.Key;
                int idxEnd = kvp.Value;

                if (startIdx > start)
                {
                    startIdx = start;
                }
                if (idxEnd < end)
                {
                    idxEnd = end;
                }

                alocateList.Remove(kvp.Key);
                alocateList.Add(startIdx, idxEnd);

                // check if next index is within this range
                for (int i = 0; i < alocateList.Count - 1; i++)
                {
                    if (alocateList.ElementAt(i).Value + 1 >= alocateList.ElementAt(i + 1).Key)
                    {
                        startIdx = alocateList.ElementAt(i).Key;
                        idxEnd = alocateList.ElementAt(i + 1).Value;

                        if (idxEnd < end)
                        {
                            idxEnd = end;
                        }

                        // RemoveAt twice at i drops both joined entries; the new entry sorts back
                        // to index i, and i-- makes the loop recheck it against its next
                        // neighbour.
                        alocateList.RemoveAt(i);
                        alocateList.RemoveAt(i);

                        alocateList.Add(startIdx, idxEnd);
                        i--;
                    }
                }
            }
            else
            {
                // No entry overlaps or touches the range, so it is stored as is.
                alocateList.Add(start, end);
            }
        }

        public void RemoveRange(int start, int end)
        {
            lock (_lock)
            {
                RemoveRange(_protectedRanges, start, end);
            }
        }

        /// <summary>
        /// Cuts start..end out of every overlapping entry. An entry inside the range is dropped,
        /// one overhanging an end is trimmed, and one covering the range on both sides is split:
        /// removing 15..17 from 10..20 leaves 10..14 and 18..20. Out-of-bounds ranges are ignored.
        /// </summary>
        private void RemoveRange(SortedList<int,int> alocateList, int start, int end)
        {
            if (start < 0 || start >= _totalSize)
            {
                return;
            }

            if (end < start || end >= _totalSize)
            {
                return;
            }

            // Overlaps are copied into a list first, since the loop changes the sorted list it
            // would otherwise be enumerating.
            var kvpsToRemove = alocateList.Where(k => k.Key <= end && k.Value >= start).ToList();

            foreach (var kvp in kvpsToRemove)
            {
                int idxStart = kvp.Key;
                int idxEnd = kvp.Value;

                if (idxStart >= start && idxEnd <= end)
                {
                    alocateList.Remove(kvp.Key);
                }
                else if (idxStart >= start && idxEnd > end)
                {
                    alocateList.Remove(kvp.Key);
                    alocateList.Add(end + 1, idxEnd);
                }
                else if (idxStart < start && idxEnd <= end)
                {
                    alocateList.Remove(kvp.Key);
                    alocateList.Add(idxStart, start - 1);
                }
                if (idxStart < start && idxEnd > end)
                {
                    alocateList.Remove(kvp.Key);
                    alocateList.Add(idxStart, start - 1);
                    alocateList.Add(end + 1, idxEnd);
                }
            }
        }

        /// <summary>
        /// The controller's TABLE protection notice: a protected range is recorded, an unprotected one dropped.
        /// </summary>
        public void OnTableProtectChanged(object sender, TableProtectEventArgs e)
        {
            // AllocateRange and RemoveRange take the same lock again; a C# lock is reentrant on
            // the same thread, so this does not block.
            lock(_lock)
            {
                if (e.Protect)
                {
                    AllocateRange(e.Start, e.End);
                }
                else
                {
                    RemoveRange(e.Start, e.End);
                }
            }
        }

        /// <summary>
        /// Exclusions use the same merge and split rules as protected ranges but are never sent to
        /// the controller; both searches skip them as well.
        /// </summary>
        public void AddExclusion(int start, int end)
        {
            lock(_lock)
            {
                AlocateRange(_excludeList, start, end);
            }
        }

        public void RemoveExclusion(int start, int end)
        {
            lock(_lock)
            {
                RemoveRange(_excludeList, start, end);
            }
        }
        #endregion

        #region private attributes
        /// <summary>
        /// Replaced as a whole by Init's controller request.
        /// </summary>
        SortedList<int, int> _protectedRanges = new SortedList<int,int>();
        /// <summary>
        /// Stays -1 until Init; Reset returns it to -1.
        /// </summary>
        int _totalSize = -1;
        object _lock = new Object();
        SortedList<int, int> _excludeList = new SortedList<int, int>();
        #endregion

    }
}

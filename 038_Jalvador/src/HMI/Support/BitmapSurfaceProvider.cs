using System;


namespace Jalvador.HMI.Support {

    /// <summary>
    /// Class that provides a store of allocated bitmap buffers, avoiding 
    /// the need to keep allocating new buffers all the time.
    /// </summary>
    /// <remarks>
    /// The store of buffers should be bounded in size to minimize memory
    /// requirements.  The bound is on the number of buffers, 'c_MaxBitmaps'
    /// (currently set to 16).  If the store is full and a new buffer is
    /// required, the smallest buffer whose size less-than-or-equal to the
    /// requested size will be removed and disposed.  3D rendering should never
    /// have to dispose of buffers as only one resized-buffer is likely to
    /// ever be required and this is likely to be the largest buffer
    /// required.
    /// </remarks>
    public class BitmapSurfaceProvider : IBitmapSurfaceProvider, IDisposable {
        /// <summary>
        /// Bounds the cache to 16 buffers; AddItem refuses a slot once this many are held, and the
        /// returned bitmap is then disposed instead of stored.
        /// </summary>
        private const int c_MaxBitmaps = 16;

        public BitmapSurfaceProvider() {
        }


        public CanvasBitmap GetBitmap(int w, int h) {
            if (_isDisposed) { throw new ObjectDisposedException("BitmapSurfaceProvider"); }

            if (_count == 0) {
                // No bitmaps stored, create a new one.
                return new CanvasBitmap(w, h);
            }

            // Search for the stored bitmap that fits the target image best.
            int index = FindBestFit(w, h);

            // No suitable bitmap stored, create a new one.
            if (index < 0) {
                return new CanvasBitmap(w, h);
            }

            CanvasBitmap v = _cache[index];

            // The chosen bitmap may only be a stretch candidate; it is reused only when it already
            // covers w x h.
            if (v.Width >= w && v.Height >= h) {
                // Remove from _bitmaps.  No need to dispose as being reused.
                RemoveItem(index, false);

                return v;
            }

            // If not big enough, then we have to resize.
            // so remove any now smaller bitmaps.
            int newW = Math.Max(v.Width, w);
            int newH = Math.Max(v.Height, h);
            RemoveSmallerOrEqual(newW, newH);

            return new CanvasBitmap(newW, newH);
        }

        /// <summary>
        /// Stores the bitmap only when no cached one is a reasonable fit for its size; otherwise it
        /// is disposed, so ownership always passes to the provider.
        /// </summary>
        public void ReturnBitmap(CanvasBitmap bmp) {
            if (_isDisposed) { throw new ObjectDisposedException("BitmapSurfaceProvider"); }

            // Best fit matching search.
            int bfIndex = FindBestFit(bmp.Width, bmp.Height);

            // Depending on search results, decide what to do with bitmap.
            if (bfIndex < 0) {
                // No cached bitmaps, so probably surplas to requirements.

                // Remove and dispose any cached smaller.
                RemoveSmallerOrEqual(bmp.Width, bmp.Height);

                bfIndex = AddItem();
                if (bfIndex < 0) {
                    bmp.Dispose();
                    return;
                }
                _cache[bfIndex] = bmp;

            } else {
                // Best fit suitable so just dispose the bitmap - keep the cache.
                bmp.Dispose();
            }
        }

        #region IDisposable  Members

        public void Dispose() {
            Clear();
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes all cached bitmaps; the provider stays usable afterwards, unlike after Dispose.
        /// </summary>
        public void Clear() {
            for (int i = 0; i < _count; ++i) {
                _cache[i].Dispose();
                _cache[i] = null;
            }
            _count = 0;
        }
        #endregion

        #region Private Methods

        private int AddItem() {
            if (_count >= _cache.Length) { return -1; }
            return _count++;
        }

        /// <summary>
        /// Swaps the item with the last one so the live entries stay packed in the first _count
        /// slots; order is not kept. When not disposing, the slot keeps its reference.
        /// </summary>
        private CanvasBitmap RemoveItem(int index, bool dispose) {
            if (index != _count - 1) {
                CanvasBitmap b = _cache[index];
                _cache[index] = _cache[_count - 1];
                _cache[_count - 1] = b;
            }

            --_count;

            if (dispose) {
                _cache[_count].Dispose();
                _cache[_count] = null;
            }

            return _cache[_count];
        }

        private void RemoveSmallerOrEqual(int w, int h) {
            // The index only advances when nothing was removed, because removal moves the last
            // item into slot i.
            for (int i = 0; i < _count; ) {
                if (_cache[i].Width <= w && _cache[i].Height <= h) {
                    RemoveItem(i, true);
                } else {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Prefers the smallest stored bitmap already at least w x h; failing that, the candidate
        /// whose enlarged box grows by no more than the requested area. Example: request 100x100
        /// against stored 80x120 gives box 100x120, growth 2400 &lt;= 10000, so it is a stretch
        /// candidate.
        /// </summary>
        private int FindBestFit(int w, int h) {
            int bestFitMatch = Int32.MaxValue;
            // Areas are products of int sizes and can overflow for very large dimensions.
            int area = w * h;
            int allFit = -1, fit = -1, leastExcess = Int32.MaxValue;

            for (int i = 0; i < _count; ++i) {

                // Calculate new area if this bitmap is used (stretched)
                int newW = Math.Max(_cache[i].Width, w);
                int newH = Math.Max(_cache[i].Height, h);
                int newBoxArea = newW * newH;

                // Save actual area here for later tests.
                int thisW = _cache[i].Width;
                int thisH = _cache[i].Height;
                int thisBitmapArea = thisW * thisH;

                // Not sensitive if this bitmap is bigger/smaller than we want
                // dependant on how much wastage is introdued.

                if (newBoxArea - thisBitmapArea <= area && newBoxArea < bestFitMatch) {
                    // This gives the smallest resulting area considered so far
                    // and wastes less than the amount in the area we require.

                    allFit = i;
                    bestFitMatch = newBoxArea;

                    if (thisW >= w && thisH >= h && leastExcess > thisBitmapArea) {
                        // This is also big enough, so make this the
                        // optimal choice.
                        fit = i;
                        leastExcess = thisBitmapArea;
                    }
                }
            }

            if (fit >= 0) {
                // A smaller bitmap that's bigger than we want was
                // found so choose that one.
                return fit;
            }
            // If nothing fits, a larger bitmap means this function
            // has to be called again to to remove smaller
            // bitmaps.
            // Return allFit to use this bitmap for stretching:
            if (allFit >= 0) {
                return allFit;
            }

            // No best fit.
            return -1;
        }
        #endregion


        private CanvasBitmap[] _cache = new CanvasBitmap[c_MaxBitmaps];
        private int _count = 0;
        private bool _isDisposed = false;
    }
}

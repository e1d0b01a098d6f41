/*
 * Fixed-size first-in, first-out ring: Put writes at _head and, once full, overwrites the oldest
 * item by also advancing _tail; Get reads and removes from _tail; Peek copies items oldest-first
 * without removing them.
 */
using System;

namespace Jalvador.BaseLib {
    public class CircularBuffer<T>
    {
        private T[] _buffer;
        private int _capacity;
        private int _count;
        private int _head; //dodaj
        private int _tail; //usun

        public CircularBuffer(int size)
        {
            _buffer = new T[_capacity = size];
        }

        public void Clear()
        {
            _count = _head = _tail = 0;
        }

        public void Put(T value)
        {
            // When full, _head equals _tail, so this write replaces the oldest item; e.g. capacity
            // 3 holding 1,2,3 with head 0: Put(4) stores at 0, head and tail both become 1, and
            // Get then returns 2.
            _buffer[_head] = value;
            _head++;
            if (_count == _capacity)
            {
                _tail++;
            } else
            {
                _count++;
            }
            if (_head == _capacity)
            {
                _head = 0;
            }
             if (_tail == _capacity)
            {
                _tail = 0;
            }
        }

        public bool Get(out T value)
        {
            value = default(T);
            if (_count > 0)
            {
                value = _buffer[_tail];
                _count--;
                _tail++;
                if (_tail == _capacity)
                {
                    _tail = 0;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads part of the buffer without removing anything.
        /// </summary>
        /// <param name="buffer">Read buffer</param>
        /// <param name="count">Maximum number of items to read, oldest first</param>
        /// <returns>Number of read items</returns>
        public int Peek(T[] buffer, int count)
        {
            int n = Math.Min(count, _count);
            if (n > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    // Offsets from _tail wrap modulo capacity, so items stored past the array end
                    // are read from its start.
                    int j = (i + _tail + _capacity)% _capacity;
                    buffer[i] = _buffer[j];
                }
            }
            return n;
        }
    }
}

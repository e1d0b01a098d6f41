/*
 * Keeps a fixed number of slots, each holding an optional error message. It tracks how many slots
 * are filled and remembers the slot set most recently. Calling SetError with a null error and a
 * negative slot clears every slot. FirstError returns the remembered slot's message, or rescans
 * from the lowest index if that slot has since been cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.AlarmSupport
{
    internal class ErrorRegistry
    {
        //---------------------------------------------------------------

        public ErrorRegistry(int capacity)
        {
            // Capacity is fixed for the object's lifetime, and a negative capacity makes the array
            // allocation throw.
            _errors = new string[capacity];
        }

        //---------------------------------------------------------------
        public void SetError(
            string error,
            int slot)
        {
            // Because && binds tighter than ||, a negative slot is accepted only with a null
            // error, which means clear all. SetError("x", -1) throws, while SetError(null, -1)
            // clears.
            if (slot < 0 && error != null ||
                slot >= _errors.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(slot));
            }

            if (error != null)
            {
                // The count goes up only when an empty slot is filled. Replacing an existing
                // message keeps the count.
                if (_errors[slot] == null)
                {
                    ++_errorCount;
                }

                _errors[slot] = error;
                // This records the most recently set slot, not the lowest-indexed one.
                _firstError = slot;
            }
            else if (slot < 0)
            {
                // Clears every slot, leaving the count at zero.
                for (int c = 0; c < _errors.Length; ++c)
                {
                    _errors[c] = null;
                    _errorCount = 0;
                }
            }
            else
            {
                // Clearing a filled slot lowers the count. Clearing an empty slot changes nothing.
                if (_errors[slot] != null)
                {
                    --_errorCount;
                }

                _errors[slot] = error;
            }
        }

        //---------------------------------------------------------------

        public int ErrorCount => _errorCount;

        public string FirstError
        {
            get
            {
                if (_errorCount == 0)
                {
                    return null;
                }

                // just to make sure nothing goes wrong...
                if (_errors[_firstError] == null)
                {
                    // Example: errors are set in slots 2 and then 5, so the remembered slot is 5.
                    // After slot 5 is cleared, the scan finds slot 2 and remembers it.
                    for (int c = 0; c < _errors.Length; ++c)
                    {
                        if (_errors[c] != null)
                        {
                            _firstError = c;
                            break;
                        }
                    }
                }

                return _errors[_firstError];
            }
        }

        /// <summary>
        /// Lazily yields the non-null messages in slot order, reading the array each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<string> Errors => _errors.Where(x => x != null);

        //---------------------------------------------------------------

        public string Error(
            int slot)
        {
            // Reading, unlike clearing, accepts no negative slot.
            if (slot < 0 || slot >= _errors.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(slot));
            }

            return _errors[slot];
        }
        //---------------------------------------------------------------

        private readonly string[] _errors;
        private int _errorCount;
        private int _firstError;
    }
}

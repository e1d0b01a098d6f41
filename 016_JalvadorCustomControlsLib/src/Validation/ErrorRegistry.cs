/*
 * Keeps up to a fixed number of error messages in numbered slots, where an empty slot is null.
 * SetError fills, replaces or clears one slot, or clears every slot when given a null error with a
 * negative slot, and keeps ErrorCount equal to the number of filled slots. FirstError prefers the
 * slot set most recently and falls back to the lowest filled slot once that one is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.CustomControlsLib.Validation {
    class ErrorRegistry {
        #region Private Fields

        string[] _errors;
        /// <summary>
        /// Slot of the last non-null SetError; it may point at a cleared slot until FirstError
        /// rescans.
        /// </summary>
        int _firstError;

        #endregion

        #region Public Properties

        public int ErrorCount { get; private set; }

        public string FirstError
        {
            get {
                if (ErrorCount == 0)
                    return null;

                if (_errors[_firstError] == null) {
                    for (int i = 0; i < _errors.Length; i++) {
                        if (_errors[i] != null) {
                            _firstError = i;
                            break;
                        }
                    }
                }

                return _errors[_firstError];
            }
        }

        public IEnumerable<string> Errors {
            get { return _errors.Where(x => x != null); }
        }

        #endregion

        #region Constructor

        public ErrorRegistry(int capacity){
            _errors = new string[capacity];
        }

        #endregion

        #region Public Methods

        public void SetError(string error, int slot) {
            // A negative slot is accepted only with a null error, which means clear all; for
            // example, with capacity 4, slot 4 always throws.
            if (slot < 0 && error != null || slot >= _errors.Length)
                throw new ArgumentOutOfRangeException("slot");

            if (error != null) {
                // Replacing the text of a filled slot keeps the count; only a change from null to
                // text adds one.
                if (_errors[slot] == null)
                    ErrorCount++;
                _errors[slot] = error;
                _firstError = slot;
            }
            else if (slot < 0) {
                for (int i = 0; i < _errors.Length; i++)
                {
                    _errors[i] = null;
                    ErrorCount = 0;
                }
            }
            else {
                if (_errors[slot] != null)
                    ErrorCount--;
                _errors[slot] = error;
            }
        }

        public string Error(int slot) {
            if (slot < 0 || slot >= _errors.Length)
                throw new ArgumentOutOfRangeException("slot");

            return _errors[slot];
        }

        #endregion
    }
}

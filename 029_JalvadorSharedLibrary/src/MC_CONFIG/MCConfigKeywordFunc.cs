/*
 * Models one keyword-function line of an MC config, written as funcName("keyword") or, when it
 * takes parameters, funcName("keyword", "func", min, max). Up to three parameter slots live in a
 * string list that the constructor pads to the declared count. The Value string and the typed
 * ValueFuncName, ValueMinParams and ValueMaxParams properties all read and write that same list,
 * so setting one of them also raises a change notification for the combined Value. ToString gives
 * each comment line an apostrophe and then writes the call, and Clone copies the slots into a
 * fresh instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.MC_CONFIG
{
    /// <summary>
    /// Class to hold MC config path parameters. These parameters start with REGISTER_KEYWORD("V2CAxisPathSpeedBlockDelay")
    /// </summary>
    internal class MCConfigKeywordFunc : BaseLib.NotifyPropertyChangedBase, IMCConfigParameter, INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Private fields
        /// <summary>
        /// Function part of the line, which Name and ToString place before the opening parenthesis.
        /// </summary>
        private string _funcName = string.Empty;
        /// <summary>
        /// Full name of REGISTER_KEYWORD("V2Cxx") or similar.
        /// </summary>
        private string _name = string.Empty;
        /// <summary>
        /// Raw parameter slots: index 0 holds the function name, with or without quotes, index 1
        /// the minimum and index 2 the maximum, all as text.
        /// </summary>
        private List<string> _values = new List<string>();
        /// <summary>
        /// Declared parameter count; setters write only to slots below it, and the constructor
        /// makes sure those slots exist.
        /// </summary>
        private int _numParams = 0;
        private string _comment = string.Empty;
        #endregion

        #region Constructor
        public MCConfigKeywordFunc(string funcName, string name, int numParams, string comment)
        {
            _funcName = funcName;
            _name = name;
            _numParams = numParams;
            _comment = comment;

            // Pads the list with empty strings so the setters can assign every index below
            // numParams directly; for example, numParams 3 gives three empty slots.
            while (_values.Count < numParams)
            {
                _values.Add(string.Empty);
            }
        }
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return string.Format("{0}(\"{1}\")", _funcName, _name);
            }
        }

        /// <summary>
        /// Builds the display name for the REGISTER_KEYWORD function without an instance; for
        /// example, "V2Cxx" becomes REGISTER_KEYWORD("V2Cxx").
        /// </summary>
        public static string REGISTER_KEYWORD(string keyWord)
        {
            return string.Format("REGISTER_KEYWORD(\"{0}\")", keyWord);
        }

        public IMCConfigModifier Modifier
        {
            //This is not used for keyword functions
            get { return null; }
            set { }
        }

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                if (_comment != value)
                {
                    _comment = value;
                    NotifyPropertyChanged("Comment");
                }
            }
        }

        public string Value
        {
            get
            {
                // With no parameter slots the value is empty, and ToString then writes only
                // funcName("keyword").
                if (_numParams <= 0)
                {
                    return string.Empty;
                }

                // Always three fields, even when fewer slots exist, because the typed getters fall
                // back to -1; with one slot holding Foo the result is "Foo", -1, -1.
                return string.Format("\"{0}\", {1}, {2}", ValueFuncName, ValueMinParams, ValueMaxParams);
            }
            set
            {
                // Compares against the formatted getter, so assigning the same text the getter
                // produced changes nothing and raises no events.
                if (Value != value)
                {
                    // A null or empty value gives no parts, which leaves slot 0 empty and sets
                    // slots 1 and 2 to "-1".
                    string[] values = string.IsNullOrEmpty(value) ? Enumerable.Empty<string>().ToArray() : value.Split(',');

                    if (_numParams > 0)
                    {
                        // Only the function name has its spaces and quotes removed; the other
                        // parts keep their leading space, which int.TryParse in the typed getters
                        // accepts. For example, "Foo", 2, 5 stores Foo, " 2" and " 5".
                        _values[0] = values.Length > 0 ? values[0].Trim().Trim('"') : string.Empty;
                    }

                    if (_numParams > 1)
                    {
                        _values[1] = values.Length > 1 ? values[1] : "-1";
                    }

                    if (_numParams > 2)
                    {
                        _values[2] = values.Length > 2 ? values[2] : "-1";
                    }

                    // Raises all four names because every typed property reads the same slots.
                    NotifyPropertyChanged("Value");
                    NotifyPropertyChanged("ValueFuncName");
                    NotifyPropertyChanged("ValueMinParams");
                    NotifyPropertyChanged("ValueMaxParams");
                }
            }
        }

        public string ValueKeywordName
        {
            get
            {
                return this._name;
            }
            set
            {
                if (value != ValueKeywordName)
                {
                    this._name = value;

                    NotifyPropertyChanged("ValueKeywordName");
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string ValueFuncName
        {
            get
            {
                // Guards against an empty list, which happens when numParams is zero.
                if (this._values.Count <= 0)
                {
                    return string.Empty;
                }

                // Stripping quotes gives the same result whether the slot was filled unquoted by
                // the Value setter or quoted by this setter.
                return this._values[0].Trim('"');
            }
            set
            {
                if (value != this.ValueFuncName)
                {
                    // Dropped when no slot is declared; otherwise the name is stored wrapped in
                    // quotes.
                    if (this._numParams > 0)
                    {
                        this._values[0] = string.Format("\"{0}\"", value);
                        NotifyPropertyChanged("ValueFuncName");
                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }

        public int ValueMinParams
        {
            get
            {
                if (_values.Count > 1)
                {
                    int values = -1;

                    // Non-numeric text in the slot reads as -1, the same as a missing slot.
                    if (int.TryParse(this._values[1], out values))
                    {
                        return values;
                    }
                }

                return -1;
            }
            set
            {
                if (value != this.ValueMinParams)
                {
                    // Writes only when a second slot was declared; otherwise the assignment is
                    // dropped without notice.
                    if (this._numParams > 1)
                    {
                        this._values[1] = value.ToString();

                        NotifyPropertyChanged("ValueMinParams");
                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }

        public int ValueMaxParams
        {
            get
            {
                if (_values.Count > 2)
                {
                    int values = -1;

                    if (int.TryParse(this._values[2], out values))
                    {
                        return values;
                    }
                }

                return -1;
            }
            set
            {
                if (value != this.ValueMaxParams)
                {
                    // Follows the same rule as ValueMinParams, here for the third slot.
                    if (this._numParams > 2)
                    {
                        this._values[2] = value.ToString();
                        NotifyPropertyChanged("ValueMaxParams");
                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }

        #endregion

        #region IMCConfigParameter methods

        public IMCConfigParameter Clone()
        {
            // The constructor fills the clone with empty strings, so those are cleared and
            // replaced with this instance's slot strings.
            MCConfigKeywordFunc clone = new MCConfigKeywordFunc(this._funcName, this._name, this._numParams, this._comment);
            clone._values.Clear();
            clone._values.AddRange(this._values);
            return clone;
        }

        public bool IsComplete(IMCConfigParameterValidator validator)
        {
            // The validator is not consulted; the instance counts as complete when the keyword
            // name is non-empty and exactly numParams slots are stored.
            return !string.IsNullOrEmpty(_name) && _values.Count == _numParams;
        }

        public bool IsCommentSection { get { return false; } }

        #endregion

        #region Methods
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Each comment line is trimmed, given a leading apostrophe unless it already has one,
            // and ended with \n, so a multi-line comment comes out as separate comment lines.
            if (!string.IsNullOrWhiteSpace(this.Comment))
            {
                string[] comment = this.Comment.Split('\n');
                foreach (var item in comment)
                {
                    string line = item.Trim();
                    if (!line.StartsWith("'"))
                    {
                        line = "'" + line;
                    }

                    sb.Append(line);
                    sb.Append("\n");
                }
            }

            // Example: funcName REGISTER_KEYWORD, keyword V2Cxx and slots Foo, 2, 5 give
            // REGISTER_KEYWORD("V2Cxx", "Foo", 2, 5).
            if (this._numParams > 0)
            {
                sb.Append(string.Format("{0}(\"{1}\", {2})", _funcName, _name, this.Value));
            }
            else
            {
                sb.Append(string.Format("{0}(\"{1}\")", _funcName, _name));
            }

            return sb.ToString();
        }

        #endregion

        #region Implementation of INotifyPropertyChanging

        /// <summary>
        /// Occurs when a property value is changing.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Notifies listeners that a property value is changing.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers
        /// that support <see cref="CallerMemberNameAttribute"/>.</param>
        private void NotifyPropertyChanging([CallerMemberName] string propertyName = null)
        {
            var eh = PropertyChanging;
            if (eh != null)
                eh(this, new PropertyChangingEventArgs(propertyName));
        }

        #endregion
    }
}

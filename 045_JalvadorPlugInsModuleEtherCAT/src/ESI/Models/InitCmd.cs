using System;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    /// <summary> Defines a single Init command </summary>
    public class InitCmd : BaseLib.NotifyPropertyChangedBase
    {

        /// <summary> Constructs base init command </summary>
        protected InitCmd(string index, string data, string length, string flags, string transition, string comment, InitCmdOrigin origin)
        {
            // Every property setter below checks IsReadOnly, so only commands built with the User
            // origin can be edited after construction.
            _index = index;
            _data = data;
            _length = length;
            _flags = flags;
            _transition = transition;
            _origin = origin;
            _comment = comment;
        }

        /// <summary> Tool for whether Init command is set by the device or by the user </summary>
        public InitCmdOrigin Origin { get { return _origin; } }

        // Members
        private string _index;
        private string _data;
        private string _length;
        private string _transition;
        private string _comment;

        // Display the origin of this InitCmd and provide any information as to why this could be read-only
        public string Comment { get { return _comment; } }

        // Tool for value is fixed (info contained in xml file) and should not be modified
        public bool IsReadOnly { get { return _origin != InitCmdOrigin.User; } }
        /// <summary>
        /// Setters raise PropertyChanged only when the value actually differs, so assigning the
        /// same string is silent.
        /// </summary>
        public string Index
        {
            get { return _index; }
            set
            {
                // Imported and PDO commands throw InvalidOperationException here instead of
                // ignoring the edit.
                if (IsReadOnly)
                    throw new InvalidOperationException();
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }
        // This is used to optimise the call of PDO.Data so that other checks are not required
        public virtual string Data
        {
            get { return _data; }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException();
                if (_data !=  value)
                {
                    _data = value;
                    NotifyPropertyChanged("Data");
                }
            }
        }
        /// <summary>
        /// Flags starts as "NONE", and every constructor shown here passes "NONE" as well.
        /// </summary>
        private string _flags = "NONE";
        /// <summary>
        /// Origin starts as User, but the constructor always overwrites it, so the value that
        /// counts is the one passed in.
        /// </summary>
        private InitCmdOrigin _origin = InitCmdOrigin.User;

        public virtual string Length
        {
            get { return _length; }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException();
                if (_length != value)
                {
                    _length = value;
                    NotifyPropertyChanged("Length");
                }
            }
        }

        public string Flags
        {
            get { return _flags; }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException();
                if (_flags != value)
                {
                    _flags = value;
                    NotifyPropertyChanged("Flags");
                }
            }
        }

        // Describes when the init command should be run (state machine transition)
        public string Transition
        {
            get { return _transition; }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException();
                if (_transition != value)
                {
                    _transition = value;
                    NotifyPropertyChanged("Transition");
                }
            }
        }
    }

    /// <summary>
    /// PDO marks commands generated from the channel mapping, Imported marks commands read from the
    /// device description, and User marks commands typed in by the user. Only User commands are
    /// writable.
    /// </summary>
    public enum InitCmdOrigin
    {
        PDO,
        Imported,
        User
    }
}

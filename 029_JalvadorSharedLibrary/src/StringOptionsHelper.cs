using System.Collections.Generic;
using System.Linq;
using System;
using Jalvador.BaseLib;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Keeps a comma-separated option string and a list of checkable options in step, in both
    /// directions, through the setter.
    /// </summary>
    public class StringOptionsHelper
    {
        public class StringOption : NotifyPropertyChangedBase
        {
            public string Name { get; }
            public int Level { get; }

            private bool _isChecked;

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        NotifyPropertyChanged(nameof(IsChecked));
                    }
                }
            }

            private bool _isEnabled = true;

            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    if (_isEnabled != value)
                    {
                        _isEnabled = value;
                        NotifyPropertyChanged(nameof(IsEnabled));
                    }
                }
            }

            public StringOption(string name, int level)
            {
                Name = name;
                Level = level;
            }
        }

        /// <summary>
        /// Option level follows the order of the fixed options: 0, 1, 2 and so on. Options found
        /// only in the string get -1 and are never linked by level.
        /// </summary>
        static char[] comma = new char[] { ',' };

        /// <summary>
        /// These two flags stop recursion: writing the string must not re-parse it, and applying a
        /// parsed string must not cascade levels or write it back.
        /// </summary>
        private bool _stringUpdatedFromOptions;
        private bool _optionsUpdatedFromString;
        private bool _useLevels;

        public ObservableCollectionEx<StringOption> Options { get; } = new ObservableCollectionEx<StringOption>();

        private System.Action<string> _setter;

        /// <param name="useLevels">Whether checking an option checks the ones after it (and unchecking
        /// unchecks the ones before), as with states that follow one another; so by default.</param>
        public StringOptionsHelper(IEnumerable<string>? fixedOptions, System.Action<string> setter, bool useLevels = true)
        {
            _setter = setter ?? throw new ArgumentNullException(nameof(setter));
            _useLevels = useLevels;

            int level = 0;
            if (fixedOptions != null)
            {
                foreach (var opt in fixedOptions)
                    AddOption(opt, level++);
            }
        }

        /// <summary>
        /// Checking an option also checks every option with a higher level, and unchecking it
        /// unchecks every lower non-negative level. Each cascaded change fires this handler again.
        /// </summary>
        private void UpdateLevels(StringOption? opt)
        {
            if (_useLevels)
                if (!_optionsUpdatedFromString)
                {
                    if (opt?.Level >= 0)
                    {
                        if (opt.IsChecked)
                        {   // if this one is selected then also all higher options
                            foreach (var o in Options)
                            {
                                if (o != opt && o.Level > opt.Level)
                                    o.IsChecked = true;
                            }
                        }
                        else
                        {   // if this one is deselected then also all lower options
                            foreach (var o in Options)
                            {
                                if (o != opt && o.Level >= 0)
                                {
                                    if (o.Level < opt.Level)
                                        o.IsChecked = false;
                                }
                            }
                        }
                    }
                }
        }

        private void AddOption(string optName, int optLevel)
        {
            var so = new StringOption(optName, optLevel);
            so.PropertyChanged += (object? o, PropertyChangedEventArgs p) => { if (p.PropertyName == nameof(StringOption.IsChecked)) { UpdateLevels((StringOption)o!); UpdateStringFromOptions(); } };
            Options.Add(so);
        }

        private void UpdateStringFromOptions()
        {
            if (_optionsUpdatedFromString)
                return;
            try
            {
                _stringUpdatedFromOptions = true;
                // Joined with ", " in list order, not the string's order; e.g. checked A and C
                // give "A, C".
                _setter(String.Join(", ", Options.Where(so => so.IsChecked).Select(so => so.Name)));
            }
            finally
            {
                _stringUpdatedFromOptions = false;
            }
        }

        /// <summary>
        /// How an option string reads: its options (trimmed, each once) in the order of this
        /// helper's options, those it does not know after them, joined with ", "; e.g. "OP,PREOP"
        /// with the options PREOP, SAFEOP, OP gives "PREOP, OP". Empty for none.
        /// </summary>
        public string GetDescription(string sOptions)
        {
            var selected = (sOptions ?? string.Empty)
                .Split(comma)
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .ToList();
            var known = Options.Select(o => o.Name).Where(selected.Contains).ToList();
            return String.Join(", ", known.Concat(selected.Where(s => !known.Contains(s))));
        }

        public void UpdateOptions(string sOptions)
        {
            if (_stringUpdatedFromOptions)
                return;

            // Splits on commas, trims, drops empty entries and removes duplicates; null is treated
            // as empty, which clears every option.
            var selected = new System.Collections.Generic.HashSet<string>(
                (sOptions ?? string.Empty)
                .Split(comma)
                .Select(s => new ab<string, string>(s, s.Trim()))
                .Where(a => !string.IsNullOrEmpty(a.s1))
                .Select(a => a.s1));

            // new options are ok, missign option will be lost
            foreach (var opt in selected)
                if (!Options.Any(o => o.Name == opt))
                    AddOption(opt, -1);
            try
            {   // we are going to update it so that it can be seralized to pSet
                _optionsUpdatedFromString = true;
                foreach (var so in Options)
                    so.IsChecked = selected.Contains(so.Name);
            }
            finally
            {
                _optionsUpdatedFromString = false;
            }
        }
    }
}

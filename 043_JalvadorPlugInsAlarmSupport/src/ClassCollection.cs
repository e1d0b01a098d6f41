/*
 * Keeps the list of alarm classes together with the ordered field names that every class row
 * follows, the positions of the built-in fields, and one undo stack. Construction makes sure the
 * eight built-in field names exist, appending any that are missing, and stores their positions in
 * readonly idx fields that AlarmClass reads. Value edits in any class come back through
 * ValueChanged, and changes to the class list come through OnCollectionChanged; both mark the
 * optional IModified target. WriteTo serializes the names and rows with control-character
 * separators. AddDefaultClasses adds the error, warning and info classes when no class of that
 * name exists yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.IO;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

using Jalvador.PlugIns.AlarmSupport.Undo;


namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// This collection defines a set of field names that apply on all alarm items
    /// and a defined list of alarm classes with values
    /// 
    /// </summary>
    public class ClassCollection : ObservableCollectionEx<AlarmClass>
    {
        /// <summary>
        /// One undo stack for all classes; ValueChanged registers every value edit on it.
        /// </summary>
        public UndoStack UndoStack { get; } = new UndoStack();

        IModified _notifyModified;

        /// <summary>
        /// Gets the index for a given field if it exists. If it does not exist a new dataField will be added if the addIfMissing flag is set.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="addIfMissing"></param>
        /// <returns>the index of the given fieldName. new added fields are added at the end.</returns>
        public int GetFieldIndex(string fieldName, bool addIfMissing)
        {
            // Lookup is by exact string, and a missing name is appended, so its index is the old
            // count. Only the name list grows: AlarmClass rows already built keep their length.
            int idx = _fieldNames.IndexOf(fieldName ?? throw new ArgumentNullException(nameof(fieldName)));
            if ((idx < 0) & addIfMissing)
            {
                _fieldNames.Add(fieldName);
                idx = _fieldNames.Count - 1;
            }
            return idx;
        }
        public int FieldCount  => _fieldNames.Count;

       
        ObservableCollectionEx<string> _fieldNames;

        public ClassCollection(IModified notifyModified, IEnumerable<string> fieldNames)
        {
            _notifyModified = notifyModified;
            _fieldNames = (fieldNames != null) ? 
                new ObservableCollectionEx<string>(fieldNames) : 
                new ObservableCollectionEx<string>();
            // The handler is attached only when a modified target exists, so FieldCount
            // notifications depend on it too. It is attached before the built-in names are
            // ensured, so a name list lacking them marks the target modified during construction.
            if (_notifyModified != null)
            {
                // register a modified if the dateField was changed (add or remove)
                _fieldNames.CollectionChanged += (s, e) =>
                {
                    _notifyModified.IsModified = true;
                    NotifyPropertyChanged(nameof(this.FieldCount));
                };
            }

            #region Data Field Names
            // With no given names all eight are appended in this order, giving idxName 0, idxFlags
            // 1, the raised pair 2 and 3, the cleared pair 4 and 5, and the acknowledged pair 6
            // and 7, foreground before background.
            idxName = GetFieldIndex(s_keyName, true);
            idxFlags = GetFieldIndex(s_keyFlags, true);
            idxColorRaised_Frg = GetFieldIndex(s_keyColorRaised_Frg, true);
            idxColorRaised_Bkg = GetFieldIndex(s_keyColorRaised_Bkg, true);
            idxColorCleared_Frg = GetFieldIndex(s_keyColorCleared_Frg, true);
            idxColorCleared_Bkg = GetFieldIndex(s_keyColorCleared_Bkg, true);
            idxColorAcked_Frg = GetFieldIndex(s_keyColorAcked_Frg, true);
            idxColorAcked_Bkg = GetFieldIndex(s_keyColorAcked_Bkg, true);
            #endregion
        }


        /// <summary>
        /// Built-in field names; GetFieldIndex matches them exactly, and s_defaultClasses uses them
        /// as keys.
        /// </summary>
        const string s_keyName = "@name";
        /// <summary>
        /// helper for classNameKeyFormatter within *.de.lng files
        /// </summary>
        public static string classNameKeyFormatter = "StrFixedClassName_{0}";
        static string s_nameError = "@error";
        const string s_keyFlags = "@flags";
        const string s_keyColorRaised_Frg = "@colRaised_Frg";
        const string s_keyColorRaised_Bkg = "@colRaised_Bkg";
        const string s_keyColorCleared_Frg = "@colCleared_Frg";
        const string s_keyColorCleared_Bkg = "@colCleared_Bkg";
        const string s_keyColorAcked_Frg = "@colAcked_Frg";
        const string s_keyColorAcked_Bkg = "@colAcked_Bkg";

        /// <summary>
        /// the predefined class names defined with invariant strings. The names must be translated by using the helpers within VC_String.de.lng resource file.
        /// </summary>
        static string s_nameWarning = "@warning";
        static string s_nameInfo = "@info";
        /// <summary>
        /// Static fields initialize in text order, so this array and s_defaultClasses must stay
        /// below the names they read, or they would capture null.
        /// </summary>
        static string[] s_fixedNames = { s_nameError, s_nameInfo, s_nameWarning };


        /// <summary>
        /// Set once in the constructor; AlarmClass reads them to find its name, flags and color
        /// values.
        /// </summary>
        public readonly int idxName, idxFlags;
        public readonly int idxColorRaised_Frg, idxColorRaised_Bkg;
        public readonly int idxColorCleared_Frg, idxColorCleared_Bkg;
        public readonly int idxColorAcked_Frg, idxColorAcked_Bkg;


        /// <summary>
        /// Called from DataValue.RawValue after the new value is stored, so target.RawValue is the
        /// new value and oldValue the one before it.
        /// </summary>
        internal void ValueChanged(AlarmClass.DataValue target, string oldValue)
        {
            SetModified();
            ValueChangedUndoAction.Register(UndoStack, target, oldValue, target.RawValue);
        }

        public void SetModified()
        {
            if (_notifyModified != null)
                _notifyModified.IsModified = true;
        }

        /// <summary>
        /// Marking modified before the base raises the event means handlers already see the
        /// modified state for any change to the class list.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            SetModified();
            base.OnCollectionChanged(e);
        }

        #region Data definition bits

        internal void WriteTo(StreamWriter writer)
        {
            writer.Write((char)4);
            for (int fi = 0; fi < _fieldNames.Count; fi++)
            {
                if (fi != 0)
                    writer.Write((char)3);
                writer.Write(_fieldNames[fi]);
            }
            foreach (AlarmClass item in this)
            {
                writer.Write((char)5);
                for (int i = 0; i < item.Values.Count; i++)
                {
                    if (i != 0)
                        writer.Write((char)3);
                    writer.Write(item.Values[i].RawValue);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the three built-in class names.
        /// </summary>
        internal static bool IsFixedName(string className)
        {
            return s_fixedNames.Contains(className);
        }

        /// <summary>
        /// defines the default class values
        /// </summary>
        static List<KeyValuePair<string, string>>[]  s_defaultClasses =
        {
            new List<KeyValuePair<string, string>> {
             // The error class is the only default with the acknowledge flag, so only it starts
             // with NeedsAck true; the other two store empty flags text.
             new KeyValuePair<string, string>(s_keyName , s_nameError),
             new KeyValuePair<string, string>(s_keyColorRaised_Frg , "#FFFFFFFF"),
             new KeyValuePair<string, string>(s_keyColorRaised_Bkg , "#FFFF1414"),
             new KeyValuePair<string, string>(s_keyColorCleared_Frg , "#FFBA0000"),
             new KeyValuePair<string, string>(s_keyColorCleared_Bkg , "#00000000"),
             new KeyValuePair<string, string>(s_keyColorAcked_Frg , "#FFD82929"),
             new KeyValuePair<string, string>(s_keyColorAcked_Bkg , "#00000000"),
             new KeyValuePair<string, string>(s_keyFlags , "A"),
            },
            new List<KeyValuePair<string, string>> {
             new KeyValuePair<string, string>(s_keyName , s_nameWarning),
             new KeyValuePair<string, string>(s_keyColorRaised_Frg , "#FFFFFFFF"),
             new KeyValuePair<string, string>(s_keyColorRaised_Bkg , "#FFFF6A00"),
             new KeyValuePair<string, string>(s_keyColorCleared_Frg , "#FFCC5100"),
             new KeyValuePair<string, string>(s_keyColorCleared_Bkg , "#00000000"),
             new KeyValuePair<string, string>(s_keyColorAcked_Frg , "#FFFF6A00"),
             new KeyValuePair<string, string>(s_keyColorAcked_Bkg , "#00000000"),
             new KeyValuePair<string, string>(s_keyFlags , ""),
            },
            new List<KeyValuePair<string, string>> {
             new KeyValuePair<string, string>(s_keyName , s_nameInfo),
             new KeyValuePair<string, string>(s_keyColorRaised_Frg , "#FFFFFFFF"),
             new KeyValuePair<string, string>(s_keyColorRaised_Bkg , "#FF005BCC"),
             new KeyValuePair<string, string>(s_keyColorCleared_Frg , "#FF0057C1"),
             new KeyValuePair<string, string>(s_keyColorCleared_Bkg , "#00000000"),
             new KeyValuePair<string, string>(s_keyColorAcked_Frg , "#FF4783CC"),
             new KeyValuePair<string, string>(s_keyColorAcked_Bkg , "#00000000"),
             new KeyValuePair<string, string>(s_keyFlags , ""),
            },
        };

        /// <summary>
        /// A default is added only when no class has its name value, so a second call adds nothing.
        /// Each new class starts as a fixed row of nulls sized to FieldCount, and each key is
        /// placed by its field index.
        /// </summary>
        public void AddDefaultClasses()
        {
            // test for fixed classes that are missing
            foreach (var item in s_defaultClasses)
            {
                var nameItem = item.FirstOrDefault(x => x.Key == s_keyName);
                if (nameItem.Key != null)
                {
                    if (!this.Any(x => x.Name.RawValue == nameItem.Value))
                    {
                        var newClass = new AlarmClass(null, this, true);
                        foreach (var valueSet in item)
                        {
                            int idx = this.GetFieldIndex(valueSet.Key, true);
                            // Goes through RawValue, so each default value marks the collection
                            // modified and registers an undo entry, even though the class is not
                            // in the list yet.
                            newClass.SetValue(idx, valueSet.Value);
                        }
                        // Adding through the base triggers OnCollectionChanged, which marks the
                        // collection modified.
                        base.Add(newClass);

                    }
                }
            }
        }

        #endregion

    }

}

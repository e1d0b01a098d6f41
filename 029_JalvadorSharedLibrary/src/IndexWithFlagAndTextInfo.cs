using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Class used to add custom inforamtions to each list elements
    /// </summary>
    public class IndexWithFlagAndTextInfo : Jalvador.BaseLib.NotifyPropertyChangedBase
    {
        private int _index;
        private bool _flag;
        private string _text1;
        private string _text2;

        public int Index
        {
            get { return _index; }
            // Notification fires only on an actual change, so setting the same value raises no
            // event.
            set { if (_index != value) { _index = value; NotifyPropertyChanged("Index"); } }
        }
        public bool Flag
        {
            get { return _flag; }
            set { if (_flag != value) { _flag = value; NotifyPropertyChanged("Flag"); } }
        }
        /// <summary>
        /// Text 1 is generally used to disply the initial index in the list
        /// </summary>
        public string Text1
        {
            get { return _text1; }
            set { if (_text1 != value) { _text1 = value; NotifyPropertyChanged("Text1"); } }
        }
        /// <summary>
        /// Text 2 is used to to display the new index in the list
        /// </summary>
        public string Text2
        {
            get { return _text2; }
            set { if (_text2 != value) { _text2 = value; NotifyPropertyChanged("Text2"); } }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public IndexWithFlagAndTextInfo(int index, bool  flag)
        {
            _index = index;
            _flag = flag;
            // Both labels start as the initial index, so index 3 gives "3" for Text1 and "3" for
            // Text2 until Text2 is reassigned.
            var temp = index.ToString();
            _text1 = temp;
            _text2 = temp;
        }
    }
}

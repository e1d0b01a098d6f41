/*
 * Builds the find-and-replace resources through InitializeComponent and hands them out through
 * Instance.
 */
using System;
using System.Windows;
namespace Jalvador.MotionPerfect
{
    public partial class FindReplaceResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, created lazily the first time that thread
        /// reads Instance.
        /// </summary>
        [ThreadStatic]
        private static FindReplaceResourceDictionary _instance;
        public FindReplaceResourceDictionary()
        {
            InitializeComponent();
        }

        public static FindReplaceResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FindReplaceResourceDictionary();
                }
                return _instance;
            }
        }
    }
}

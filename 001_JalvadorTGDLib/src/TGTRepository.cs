/*
 * Finds the TGT file whose compatibility version best covers a requested version, from a list
 * built once and cached in _items. On the first GetItem call it scans a "TGT" folder beside this
 * assembly for files whose names carry a four-part version. If Initialize supplied a greatest
 * version and folder, it also adds one extra file tagged with that version. The list is then
 * sorted ascending. Each TGT is loaded only when first read and is cached afterwards.
 * GetVersionsBetween reuses the same sorted list.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Repository of TGT instances for each Jalvador.TGDLib compatibility version.
    /// </summary>
    public static class TGTRepository
    {
        public static readonly string tgtFileExtension = "TGT";

        private static Version _greatestCompatibility;
        private static string _greatestCompatibilityTGTPath;

        public static Version GreatestCompatibility { get { return _greatestCompatibility; } }

        /// <summary>
        /// Has effect only if called before the first GetItem, because the file list is built once
        /// and never rebuilt.
        /// </summary>
        public static void Initialize(Version greatestCompatibility, string greatestCompatibilityTGTPath)
        {
            _greatestCompatibility = greatestCompatibility;
            _greatestCompatibilityTGTPath = greatestCompatibilityTGTPath;
        }

        private class TGTFile
        {
            public readonly Version Compatibility;
            private readonly string _file;
            private TGT _tgt;
            public TGT TGTData
            {
                get
                {
                    // Loads on first access, using LoadMode.OnlyUsed. Later reads return the same
                    // instance, and GetVersionsBetween depends on that identity.
                    if(_tgt == null) _tgt = TGT.Load(_file, TGT.LoadMode.OnlyUsed);
                    return _tgt;
                }
            }

            public TGTFile(string file, Version compatibility)
            {
                _file = file;
                Compatibility = compatibility;
            }
        }

        private static TGTFile[] _items = null;

        public static TGT GetItem(Version compatibility, out Version selectedCompatibility)
        {
            if (_items == null)
            {
                // Takes the version from the file name. Files that match the wildcard but lack a
                // four-part version, such as a three-part one, are skipped.
                Regex reTGTFilenName = new Regex(@"Uniplay-(\d+\.\d+\.\d+\.\d+)\.tgt$", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                // List TGT firectories
                string tgtPath = Path.Combine(Path.GetDirectoryName(typeof(TGTRepository).Assembly.Location), "TGT");
                string[] files = Directory.GetFiles(tgtPath, "Uniplay-*."+ tgtFileExtension, SearchOption.TopDirectoryOnly);
                List<TGTFile> lItems = new List<TGTFile>(files.Length + 1);

                for (int i = 0; i < files.Length; ++i)
                {
                    var x = reTGTFilenName.Match(files[i]);
                    if (x.Success)
                    {
                        lItems.Add(new TGTFile(files[i], new Version(x.Groups[1].Value)));
                    }
                }

                // GreatestCompatibility;
                if (_greatestCompatibility != null && !string.IsNullOrEmpty(_greatestCompatibilityTGTPath))
                {
                    tgtPath = Path.Combine(_greatestCompatibilityTGTPath, string.Format("Uniplay{0}.{1}", _greatestCompatibility.Major, tgtFileExtension));
                    if (File.Exists(tgtPath))
                    {
                        lItems.Add(new TGTFile(tgtPath, _greatestCompatibility));
                    }
                }

                _items = lItems.ToArray();
                // Ascending order lets the search below stop at the smallest version that covers
                // the request.
                SortItems(_items);
            }

            TGTFile f = null;
            if (compatibility != null)
            {
                for (int i = 0; i < _items.Length; ++i)
                {
                    if (compatibility <= _items[i].Compatibility)
                    {
                        f = _items[i];
                        break;
                    }
                }
            }

         // If  compatibility == null  o  no se encontro  el compatibility menor que la solicitud,
         // usar el ultimo o el mayor.
            if (f == null)
            {
                // A null request, or one above every file, falls back to the greatest version.
                // Last() throws InvalidOperationException if no file was found.
                f = _items.Last();
                selectedCompatibility = f.Compatibility;
            }

            selectedCompatibility = f.Compatibility;

            return f.TGTData;
        }

        private static void SortItems(TGTFile[] array)
        {
            Array.Sort(array,
                (TGTFile x, TGTFile y) =>
                    {
                        return x.Compatibility.CompareTo(y.Compatibility);
                    });
        }

        public static Version[] GetVersionsBetween(Version startVersion, Version endVersion)
        {
            Version startVersion_in;
            TGT tgt_start = GetItem(startVersion, out startVersion_in); if(tgt_start == null) return null;

            int iStart = 0;
            // Finds the start index by reference identity of the loaded TGT. This works because
            // TGTData returns its cached instance.
            for (; iStart < _items.Length; ++iStart) if (ReferenceEquals(_items[iStart].TGTData, tgt_start)) break;
            if (iStart >= _items.Length) return null;

            // The end index is exclusive, and the start item is always included. For example, with
            // items 1.0, 1.5, 2.0 and 3.0, start 1.2 and end 2.5 give iStart 1 and iEnd 3, so the
            // result is [1.5, 2.0].
            int iEnd = iStart + 1;
            for (; iEnd < _items.Length && _items[iEnd].Compatibility <= endVersion; ++iEnd) ;

            Version[] resultVersion = new Version[iEnd - iStart];
            for (int i = 0; i < resultVersion.Length; ++i)
            {
                resultVersion[i] = _items[iStart + i].Compatibility;
            }

            return resultVersion;
        }
    }
}

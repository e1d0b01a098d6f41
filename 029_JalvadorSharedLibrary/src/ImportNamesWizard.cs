/*
 * Builds a three-page wizard that imports descriptions from tabular data and writes them as
 * friendly names onto analogue or digital I/O lines. A context holds the parsed rows and the
 * chosen column indexes. Its GeneratePreview turns each row into an entry holding a line index, a
 * description and the bank expected to own that line, and each entry's Apply copies the
 * description onto the matching line. Rows map to lines either through a column of line indexes
 * or, when no such column is chosen, by walking the banks' lines in order. The analogue variant
 * scans every bank and can pick among matches by a bank-type column, while the digital variant
 * binary-searches sorted banks and skips hidden banks when walking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class ImportNamesWizard
    {
        /// <summary>
        /// Wraps the banks in an analogue context set as the dialog's DataContext. Pages are added
        /// in file, select, preview order, and each is constructed with the wizard.
        /// </summary>
        public static WizardDialog CreateWizard(AnalogueIOBankInfo[] banks)
        {
            ImportNamesContext_AnalogueIO context = new ImportNamesContext_AnalogueIO(banks);

            WizardDialog wizard = new WizardDialog(null)
            {
                Title = Properties.Localizable.TitleImportDescriptions,
                DataContext = context,
            };

            ImportNamesPage_File pgFile = new ImportNamesPage_File(wizard);
            wizard.AddPage(pgFile);

            ImportNamesPage_Select pgSelect = new ImportNamesPage_Select(wizard);
            wizard.AddPage(pgSelect);

            ImportNamesPage_Preview pgPreview = new ImportNamesPage_Preview(wizard);
            wizard.AddPage(pgPreview);

            return wizard;
        }

        /// <summary>
        /// Adds the same pages as the analogue overload. Only the context type differs, and that
        /// type decides how previews are generated and applied.
        /// </summary>
        public static WizardDialog CreateWizard(DigitalIOBank[] banks)
        {
            ImportNamesContext_DigitalIO context = new ImportNamesContext_DigitalIO(banks);

            WizardDialog wizard = new WizardDialog(null)
            {
                Title = Properties.Localizable.TitleImportDescriptions,
                DataContext = context,
            };

            ImportNamesPage_File pgFile = new ImportNamesPage_File(wizard);
            wizard.AddPage(pgFile);

            ImportNamesPage_Select pgSelect = new ImportNamesPage_Select(wizard);
            wizard.AddPage(pgSelect);

            ImportNamesPage_Preview pgPreview = new ImportNamesPage_Preview(wizard);
            wizard.AddPage(pgPreview);

            return wizard;
        }

        /// <summary>
        /// Bank can hold null when GeneratePreview found no bank covering the index; Apply then
        /// does nothing.
        /// </summary>
        public class ImportedEntry_AnalogueIO : ImportedEntry
        {
            public AnalogueIOBankInfo Bank { get; private set; }

            public ImportedEntry_AnalogueIO(int lineIndex, string description, AnalogueIOBankInfo bank)
                : base(lineIndex, description)
            {
                Bank = bank;
            }

            /// <summary>
            /// Matches a line by its Index value, not by its position in Lines. A null bank, or an
            /// index absent from the bank, leaves every line unchanged.
            /// </summary>
            public override void Apply()
            {
                AnalogueIOLine? line = Bank?.Lines.FirstOrDefault(line => line.Index == LineIndex);
                if (line is not null) line.IOLine.FriendlyName = Description;
            }
        }

        public class ImportNamesContext_AnalogueIO : ImportNamesContext
        {
            public AnalogueIOBankInfo[] Banks { get; private set; }

            public ImportNamesContext_AnalogueIO(AnalogueIOBankInfo[] banks)
            {
                Banks = banks;
            }

            /// <summary>
            /// Data and DescriptionColumn must be set before this is called; with the default -1,
            /// Data[i][-1] throws.
            /// </summary>
            public override List<ImportedEntry> GeneratePreview()
            {
                List<ImportedEntry> result = new List<ImportedEntry>();
                // With a line-index column, each row uses its own index when that cell parses, and
                // otherwise uses a running counter.
                if (LineIndexColumn >= 0)
                {
                    // Derives the index implied for row 0: the first parsable value minus its row
                    // number. For cells x, 5, 6, the first parsable value is 5 at row 1, so the
                    // counter starts at 4 and row 0 gets 4.
                    int lineIndex = -1;
                    int pos = 0; // Find first valid
                    for (int i = 0; i < Data.Length; ++i)
                    {
                        if (int.TryParse(Data[i][LineIndexColumn].Trim(), out lineIndex))
                        {
                            pos = i;
                            break;
                        }
                    }
                    lineIndex -= pos;
                    // If no cell parses, the last failed TryParse has left 0, giving 0. With no
                    // rows, -1 is clamped to 0, and so is any negative start such as 1 at row 3.
                    lineIndex = Math.Max(lineIndex, 0);

                    for (int i = 0; i < Data.Length; ++i)
                    {
                        // The counter advances once per row and never resyncs to a parsed value.
                        // Cells 3, x, 9, y therefore give 3, 4, 9, 6.
                        int currentLineIndex = lineIndex;
                        if (!int.TryParse(Data[i][LineIndexColumn].Trim(), out currentLineIndex))
                        {
                            currentLineIndex = lineIndex;
                        }
                        ++lineIndex;

                        // The bank-type cell is passed untrimmed and compared by exact equality
                        // with HwDescription.
                        string? typeColumn = BankIndexColumn >= 0 ? Data[i][BankIndexColumn] : null;

                        result.Add(new ImportedEntry_AnalogueIO(currentLineIndex, Data[i][DescriptionColumn].Trim(), BankFromLineIndex(Banks, currentLineIndex, typeColumn)));
                    }
                }
                else
                {
                    // Without an index column, rows are paired with the banks' lines in order,
                    // bank by bank. Rows beyond the last line are dropped by the break.
                    int currentBank = 0;
                    int currentLineIndex = -1;
                    for (int i = 0; i < Data.Length; ++i)
                    {
                        AnalogueIOLine? line1 = NextLine(Banks, ref currentBank, ref currentLineIndex);
                        if (line1 is null)
                        {
                            break;
                        }
                        string? typeColumn = BankIndexColumn >= 0 ? Data[i][BankIndexColumn] : null;

                        // After NextLine returns, currentBank points at the bank holding line1, so
                        // that bank is stored directly.
                        result.Add(new ImportedEntry_AnalogueIO(line1.Index, Data[i][DescriptionColumn].Trim(), Banks[currentBank]));
                    }
                }
                return result;
            }

            /// <summary>
            /// Treats each bank's first and last line Index as an inclusive range, so every bank
            /// needs at least one line or First and Last throw. When several ranges contain the
            /// index, the type text picks among them and falls back to the first match; without a
            /// type, the first match wins.
            /// </summary>
            private static AnalogueIOBankInfo? BankFromLineIndex(AnalogueIOBankInfo[] banks, int lineIndex, string? bankType)
            {
                IEnumerable<AnalogueIOBankInfo> matches = banks.Where(b => b.Lines.First().Index <= lineIndex && b.Lines.Last().Index >= lineIndex);

                int count = matches.Count();
                if (count == 0)
                {
                    return null;
                }
                if (count == 1 || bankType is null)
                {
                    return matches.First();
                }
                return matches.FirstOrDefault(b => b.HwDescription == bankType) ?? matches.First();
            }

            /// <summary>
            /// currentLineIndex is a position in the current bank's Lines array, not a line Index.
            /// It starts at -1, so the first call returns Lines[0] of bank 0. Running past a bank's
            /// end resets it and moves to the next bank, which also skips empty banks. A null
            /// result means all banks are exhausted.
            /// </summary>
            private static AnalogueIOLine? NextLine(AnalogueIOBankInfo[] banks, ref int currentBank, ref int currentLineIndex)
            {
                while (currentBank < banks.Length)
                {
                    ++currentLineIndex;
                    AnalogueIOBankInfo bank = banks[currentBank];
                    if (currentLineIndex >= bank.Lines.Length)
                    {
                        currentLineIndex = -1;
                        ++currentBank;
                        continue;
                    }
                    return bank.Lines[currentLineIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// Same as the analogue entry, but over digital banks; Apply matches on line Index in the
        /// same way.
        /// </summary>
        public class ImportedEntry_DigitalIO : ImportedEntry
        {
            public DigitalIOBank Bank { get; private set; }

            public ImportedEntry_DigitalIO(int lineIndex, string description, DigitalIOBank bank)
                : base(lineIndex, description)
            {
                Bank = bank;
            }

            public override void Apply()
            {
                DigitalIOLine? line = Bank?.Lines.FirstOrDefault(line => line.Index == LineIndex);
                if (line is not null) line.IOLine.FriendlyName = Description;
            }
        }

        public class ImportNamesContext_DigitalIO : ImportNamesContext
        {
            public DigitalIOBank[] Banks { get; private set; }

            public ImportNamesContext_DigitalIO(DigitalIOBank[] banks)
            {
                Banks = banks;
            }

            /// <summary>
            /// Index handling matches the analogue version, but the bank is found from the line
            /// index alone, with no type column.
            /// </summary>
            public override List<ImportedEntry> GeneratePreview()
            {
                List<ImportedEntry> result = new List<ImportedEntry>();
                if (LineIndexColumn >= 0)
                {
                    int lineIndex = -1;
                    int pos = 0; // Find first valid
                    for (int i = 0; i < Data.Length; ++i)
                    {
                        if (int.TryParse(Data[i][LineIndexColumn].Trim(), out lineIndex))
                        {
                            pos = i;
                            break;
                        }
                    }
                    lineIndex -= pos;
                    lineIndex = Math.Max(lineIndex, 0);

                    for (int i = 0; i < Data.Length; ++i)
                    {
                        int currentLineIndex = lineIndex;
                        if (!int.TryParse(Data[i][LineIndexColumn].Trim(), out currentLineIndex))
                        {
                            currentLineIndex = lineIndex;
                        }
                        ++lineIndex;

                        result.Add(new ImportedEntry_DigitalIO(currentLineIndex, Data[i][DescriptionColumn].Trim(), BankFromLineIndex(Banks, currentLineIndex)));
                    }
                }
                else
                {
                    int currentBank = 0;
                    int currentLineIndex = -1;
                    for (int i = 0; i < Data.Length; ++i)
                    {
                        DigitalIOLine? line = NextVisibleLine(Banks, ref currentBank, ref currentLineIndex);
                        if (line is null)
                        {
                            break;
                        }
                        // The bank is looked up again from line.Index by binary search, not taken
                        // from currentBank.
                        result.Add(new ImportedEntry_DigitalIO(line.Index, Data[i][DescriptionColumn].Trim(), BankFromLineIndex(Banks, line.Index)));
                    }
                }
                return result;
            }

            /// <summary>
            /// Binary search over the half-open range [lower, upper) of banks, which must be
            /// ordered by ascending line Index with no overlap. For banks covering 0–7, 8–15, 16–23
            /// and 24–31, index 5 checks mid 2, then mid 1, then mid 0, and returns bank 0. An
            /// index in a gap between banks narrows to an empty range and yields null.
            /// </summary>
            private static DigitalIOBank? BankFromLineIndex(DigitalIOBank[] banks, int lowerBankIndex, int upperBankIndex, int lineIndex)
            {
                if (lowerBankIndex >= upperBankIndex)
                {
                    return null;
                }
                // For these non-negative bounds, truncating the product with 0.5 gives the same
                // result as integer division by 2.
                int mid = (int)((upperBankIndex + lowerBankIndex) * 0.5);
                DigitalIOBank bank = banks[mid];
                if (lineIndex < bank.Lines.First().Index)
                {
                    return BankFromLineIndex(banks, lowerBankIndex, mid, lineIndex);
                }
                if (lineIndex > bank.Lines.Last().Index)
                {
                    return BankFromLineIndex(banks, mid + 1, upperBankIndex, lineIndex);
                }
                return bank;
            }

            /// <summary>
            /// Rejects indexes outside the span from the first bank's first line to the last bank's
            /// last line before searching. An empty banks array makes First throw.
            /// </summary>
            private static DigitalIOBank? BankFromLineIndex(DigitalIOBank[] banks, int lineIndex)
            {
                if (lineIndex < banks.First().Lines.First().Index || lineIndex > banks.Last().Lines.Last().Index)
                {
                    return null;
                }
                return BankFromLineIndex(banks, 0, banks.Length, lineIndex);
            }

            /// <summary>
            /// Advances before testing, so it returns the next visible bank after the current one.
            /// When none remains, currentBank ends at banks.Length and the method returns null.
            /// </summary>
            private static DigitalIOBank? NextVisibleBank(DigitalIOBank[] banks, ref int currentBank)
            {
                while (currentBank < banks.Length)
                {
                    ++currentBank;
                    if (currentBank < banks.Length && banks[currentBank].IsVisible)
                    {
                        return banks[currentBank];
                    }
                }
                return null;
            }

            /// <summary>
            /// Works like the analogue NextLine but skips hidden banks, so a hidden bank 0 is
            /// passed over on the first call. Once no visible bank remains, currentBank equals
            /// banks.Length and every later call returns null immediately.
            /// </summary>
            private static DigitalIOLine? NextVisibleLine(DigitalIOBank[] banks, ref int currentBank, ref int currentLineIndex)
            {
                while (currentBank < banks.Length)
                {
                    ++currentLineIndex;
                    DigitalIOBank bank = banks[currentBank];
                    if (currentLineIndex >= bank.Lines.Length || !bank.IsVisible)
                    {
                        currentLineIndex = -1;
                        if (NextVisibleBank(banks, ref currentBank) is not null)
                        {
                            continue;
                        }
                        break;
                    }
                    return bank.Lines[currentLineIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// One imported row: the target line's Index value and its trimmed description, which Apply
        /// writes to that line.
        /// </summary>
        public abstract class ImportedEntry
        {
            public int LineIndex { get; private set; }
            public string Description { get; private set; }

            public ImportedEntry(int lineIndex, string description)
            {
                this.LineIndex = lineIndex;
                this.Description = description;
            }

            public abstract void Apply();
        }

        /// <summary>
        /// Shared state for the wizard pages. Data holds rows of cell text, and the three column
        /// properties pick which cell of each row is used, with -1 meaning no column chosen.
        /// </summary>
        public abstract class ImportNamesContext : NotifyPropertyChangedBase
        {
            public string[][] Data { get; set; }
            public int DescriptionColumn { get; set; }

            private int _lineIndexColumn;
            /// <summary>
            /// Only this property raises PropertyChanged, and only when the value actually changes;
            /// the other properties change without notice.
            /// </summary>
            public int LineIndexColumn
            {
                get => _lineIndexColumn;
                set
                {
                    if (_lineIndexColumn != value)
                    {
                        _lineIndexColumn = value;
                        NotifyPropertyChanged(nameof(LineIndexColumn));
                    }
                }
            }
            public int BankIndexColumn { get; set; }

            public abstract List<ImportedEntry> GeneratePreview();

            public ImportNamesContext()
            {
                // The backing field starts at 0, so setting it to -1 here goes through the setter
                // and raises a LineIndexColumn change during construction.
                DescriptionColumn = LineIndexColumn = BankIndexColumn = -1;
            }
        }
    }
}

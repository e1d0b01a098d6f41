using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    /// <summary>
    /// Builds programs, networks and cells from FFL text, as the IEC plug-in hands it (a program's
    /// text, the toolbox items) and as <see cref="ProgramSerializator"/> writes it.
    /// The lines may come whole or split into words: a word that starts no record belongs to the
    /// record before it ("Cell:XIC,X = 0,..." read word by word). Keys may have spaces around "=".
    /// </summary>
    public static class ProgramLoader
    {
        private static readonly string[] RecordStarts =
        {
            ProgramSerializator.InfoRecord, ProgramSerializator.EndInfoRecord, ProgramSerializator.NetworkRecord,
            ProgramSerializator.LabelRecord, ProgramSerializator.PragmaRecord, ProgramSerializator.CellRecord,
            ProgramSerializator.EndNetworkRecord
        };

        /// <summary>
        /// Fills the program with the networks of the text; the loaded program is not modified.
        /// </summary>
        public static void Load(Program program, string text, ILadderEditorHost host)
        {
            Queue<string> records = Tokenize(new[] { text ?? string.Empty });
            IList<Network> networks = program.BeginEditElements();
            try
            {
                while (records.Count > 0)
                {
                    Network network = new Network(program, networks.Count);
                    ReadNetwork(records, network, host);
                    network.SortAndOptimizeLines();
                    Network previous = networks.LastOrDefault();
                    network.Row = previous == null ? 0 : previous.Row + previous.HeaderHeight + previous.Height;
                    networks.Add(network);
                }
            }
            finally
            {
                program.FinishEditElements();
            }
            program.IsModified = false;
        }

        /// <summary>
        /// Reads one network from the text and inserts it into the (locked) networks at index count.
        /// </summary>
        public static void LoadNetwork(Program program, IList<Network> networks, int count, string text, ILadderEditorHost host)
        {
            Queue<string> records = Tokenize(new[] { text ?? string.Empty });
            Network network = new Network(program, count);
            ReadNetwork(records, network, host);
            network.SortAndOptimizeLines();
            networks.Insert(count, network);
        }

        /// <summary>
        /// Reads one network into the given network, or into a new one of the owner when none is given.
        /// </summary>
        /// <returns>false when the text holds no well-formed network.</returns>
        public static bool ReadNetworkFromString(Queue<string> networkLines, ref Network network, Program owner, ILadderEditorHost host)
        {
            Queue<string> records = Tokenize(networkLines);
            if (records.Count == 0)
                return false;
            try
            {
                if (network == null)
                    network = new Network(owner, owner.Networks.Count());
                ReadNetwork(records, network, host);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes the cells of the text (a toolbox item, or cells as <see cref="ProgramSerializator.SerializeCells"/>
        /// writes them) in the network. A network's own records and the selection make no cell.
        /// </summary>
        public static IEnumerable<Cell> LoadModelForDrag(Queue<string> networkLines, Network network, ILadderEditorHost host)
        {
            List<Cell> cells = new List<Cell>();
            foreach (string record in Tokenize(networkLines))
            {
                if (record.StartsWith(ProgramSerializator.CellRecord))
                {
                    Cell cell = ReadCell(record, network, host);
                    if (cell != null)
                        cells.Add(cell);
                }
                else if (!record.StartsWith(ProgramSerializator.NetworkRecord) && !record.StartsWith(ProgramSerializator.LabelRecord)
                         && !record.StartsWith(ProgramSerializator.PragmaRecord) && record != ProgramSerializator.EndNetworkRecord)
                {
                    throw new FormatException("Unknown ladder record " + record + ".");
                }
            }
            return cells;
        }

        /// <summary>
        /// Gives the records of the text, without "#info=FFL" and "#endinfo" (030's empty ladder
        /// text writes them "# info=FFL" and "# endinfo").
        /// </summary>
        private static Queue<string> Tokenize(IEnumerable<string> lines)
        {
            List<string> records = new List<string>();
            foreach (string line in lines)
            {
                if (line == null)
                    continue;
                foreach (string part in line.Trim('\0').Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string word = part.Trim();
                    if (word.StartsWith("# "))
                        word = "#" + word.Substring(2).TrimStart();
                    if (word.Length == 0)
                        continue;
                    if (records.Count == 0 || RecordStarts.Any(s => word.StartsWith(s)))
                        records.Add(word);
                    else
                        records[records.Count - 1] += " " + word;
                }
            }
            return new Queue<string>(records.Where(r => r != ProgramSerializator.InfoRecord && r != ProgramSerializator.EndInfoRecord));
        }

        private static void ReadNetwork(Queue<string> records, Network network, ILadderEditorHost host)
        {
            string header = Next(records);
            if (!header.StartsWith(ProgramSerializator.NetworkRecord))
                throw new FormatException("Network expected.");
            IDictionary<string, string> keys = ReadKeys(header.Substring(ProgramSerializator.NetworkRecord.Length));
            network.Comment = Text(keys);
            network.Height = Number(keys, "Z", 1);
            while (records.Count > 0 && records.Peek() != ProgramSerializator.EndNetworkRecord)
            {
                string record = records.Dequeue();
                if (record.StartsWith(ProgramSerializator.LabelRecord))
                    network.Label = Unescape(record.Substring(ProgramSerializator.LabelRecord.Length).Trim());
                else if (record.StartsWith(ProgramSerializator.PragmaRecord))
                    network.Pragma = Unescape(record.Substring(ProgramSerializator.PragmaRecord.Length).Trim());
                else if (record.StartsWith(ProgramSerializator.CellRecord))
                    ReadCell(record, network, host);
                else
                    throw new FormatException("Unknown ladder record " + record + ".");
            }
            if (Next(records) != ProgramSerializator.EndNetworkRecord)
                throw new FormatException("End_Network expected.");
        }

        /// <summary>
        /// The mnemonic gives the cell's kind; the selection (SEL) makes none.
        /// </summary>
        private static Cell ReadCell(string record, Network network, ILadderEditorHost host)
        {
            string body = record.Substring(ProgramSerializator.CellRecord.Length);
            int comma = body.IndexOf(',');
            string mnemonic = (comma < 0 ? body : body.Substring(0, comma)).Trim();
            IDictionary<string, string> keys = ReadKeys(comma < 0 ? string.Empty : body.Substring(comma + 1));

            Cell cell;
            ContactType contactType;
            CoilType coilType;
            DataType dataType;
            if (mnemonic == ProgramSerializator.SelectionMnemonic)
                return null;
            else if (Enum.IsDefined(typeof(ContactType), mnemonic) && Enum.TryParse(mnemonic, out contactType))
                cell = new Contact(network, contactType);
            else if (Enum.IsDefined(typeof(CoilType), mnemonic) && Enum.TryParse(mnemonic, out coilType))
                cell = new Coil(network, coilType);
            else if (Enum.IsDefined(typeof(DataType), mnemonic) && Enum.TryParse(mnemonic, out dataType))
                cell = new Data(network, dataType);
            else if (mnemonic == ProgramSerializator.JumpMnemonic || mnemonic == ProgramSerializator.ReturnMnemonic)
                cell = new Jump(network, mnemonic == ProgramSerializator.ReturnMnemonic);
            else if (mnemonic == ProgramSerializator.BranchMnemonic)
                cell = new Branch(network, null);
            else if (mnemonic == ProgramSerializator.LineMnemonic)
                cell = new Line(network);
            else if (mnemonic == ProgramSerializator.CommentMnemonic)
                cell = new Comment(network);
            else if (mnemonic == ProgramSerializator.BlockMnemonic)
                return ReadBlock(network, keys, host);
            else
                throw new FormatException("Unknown ladder element " + mnemonic + ".");

            SetPlace(cell, keys);
            return cell;
        }

        private static void SetPlace(Cell cell, IDictionary<string, string> keys)
        {
            cell.Text = Text(keys);
            cell.Column = Number(keys, "X", 0);
            cell.Row = Number(keys, "Y", 0);
            cell.Width = Number(keys, "H", 0) + 1;
            cell.Height = Number(keys, "V", 0) + 1;
            cell.IsHorizontal = Number(keys, "S", 1) != 0;
        }

        /// <summary>
        /// The text gives the block its kind; the host gives its IOs and icon by its type.
        /// </summary>
        private static Cell ReadBlock(Network network, IDictionary<string, string> keys, ILadderEditorHost host)
        {
            Block block = new Block(network);
            SetPlace(block, keys);
            if (host != null)
            {
                // The IOs set the height the block needs now.
                block.BlockIOs = host.GetBlockIOs(block.Type);
                block.BlockIcon = host.GetBlockIcon(block.Type) as ComponentResourceKey;
            }
            return block;
        }

        /// <summary>
        /// Reads "key = value" pairs split by commas; T is the last key and its text runs to the
        /// end of the record.
        /// </summary>
        private static IDictionary<string, string> ReadKeys(string body)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>();
            int index = 0;
            while (index < body.Length)
            {
                int equals = body.IndexOf('=', index);
                if (equals < 0)
                    throw new FormatException("Key expected in " + body + ".");
                string key = body.Substring(index, equals - index).Trim();
                int end = key == "T" ? body.Length : body.IndexOf(',', equals);
                if (end < 0)
                    end = body.Length;
                keys[key] = body.Substring(equals + 1, end - equals - 1).Trim();
                index = end + 1;
            }
            return keys;
        }

        private static string Text(IDictionary<string, string> keys)
        {
            string text;
            return keys.TryGetValue("T", out text) ? Unescape(text) : string.Empty;
        }

        private static int Number(IDictionary<string, string> keys, string key, int missing)
        {
            string text;
            if (!keys.TryGetValue(key, out text))
                return missing;
            int value;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                throw new FormatException("Number expected for " + key + ".");
            return value;
        }

        private static string Next(Queue<string> records)
        {
            if (records.Count == 0)
                throw new FormatException("Unexpected end of ladder text.");
            return records.Dequeue();
        }

        /// <summary>
        /// Undoes <see cref="ProgramSerializator.Escape"/>.
        /// </summary>
        private static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char code = text[++i];
                if (code == 'n')
                    sb.Append(Environment.NewLine);
                else if (code == 's')
                    sb.Append(' ');
                else if (code == 't')
                    sb.Append('\t');
                else if (code == 'u' && i + 4 < text.Length)
                {
                    sb.Append((char)int.Parse(text.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    i += 4;
                }
                else
                    sb.Append(code);
            }
            return sb.ToString();
        }
    }
}

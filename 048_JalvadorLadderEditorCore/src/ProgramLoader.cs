using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    /// <summary>
    /// Builds programs, networks and cells from the text that <see cref="ProgramSerializator"/> writes.
    /// The lines may come whole or split into words; empty items are skipped.
    /// </summary>
    public static class ProgramLoader
    {
        /// <summary>
        /// Fills the program with the networks of the text; the loaded program is not modified.
        /// </summary>
        public static void Load(Program program, string text, ILadderEditorHost host)
        {
            Queue<string> tokens = Tokenize(new[] { text ?? string.Empty });
            IList<Network> networks = program.BeginEditElements();
            try
            {
                while (tokens.Count > 0)
                {
                    Network network = new Network(program, networks.Count);
                    ReadNetwork(tokens, network, host);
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
            Queue<string> tokens = Tokenize(new[] { text ?? string.Empty });
            Network network = new Network(program, count);
            ReadNetwork(tokens, network, host);
            network.SortAndOptimizeLines();
            networks.Insert(count, network);
        }

        /// <summary>
        /// Reads one network into the given network, or into a new one of the owner when none is given.
        /// </summary>
        /// <returns>false when the text holds no well-formed network.</returns>
        public static bool ReadNetworkFromString(Queue<string> networkLines, ref Network network, Program owner, ILadderEditorHost host)
        {
            Queue<string> tokens = Tokenize(networkLines);
            if (tokens.Count == 0)
                return false;
            try
            {
                if (network == null)
                    network = new Network(owner, owner.Networks.Count());
                ReadNetwork(tokens, network, host);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes the cells of the text (as <see cref="ProgramSerializator.SerializeCells"/> writes them) in the network.
        /// </summary>
        public static IEnumerable<Cell> LoadModelForDrag(Queue<string> networkLines, Network network, ILadderEditorHost host)
        {
            Queue<string> tokens = Tokenize(networkLines);
            List<Cell> cells = new List<Cell>();
            while (tokens.Count > 0)
            {
                cells.Add(ReadCell(tokens, network, host));
            }
            return cells;
        }

        private static Queue<string> Tokenize(IEnumerable<string> lines)
        {
            Queue<string> tokens = new Queue<string>();
            foreach (string line in lines)
            {
                if (line == null)
                    continue;
                foreach (string token in line.Trim('\0').Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    tokens.Enqueue(token);
                }
            }
            return tokens;
        }

        private static void ReadNetwork(Queue<string> tokens, Network network, ILadderEditorHost host)
        {
            if (Next(tokens) != ProgramSerializator.NetworkKeyword)
                throw new FormatException("Network expected.");
            network.Label = Unquote(Next(tokens));
            network.Comment = Unquote(Next(tokens));
            network.Pragma = Unquote(Next(tokens));
            network.Width = ReadInt(tokens);
            network.Height = ReadInt(tokens);
            while (tokens.Count > 0 && tokens.Peek() != ProgramSerializator.EndNetworkKeyword)
            {
                ReadCell(tokens, network, host);
            }
            if (Next(tokens) != ProgramSerializator.EndNetworkKeyword)
                throw new FormatException("End_Network expected.");
        }

        private static Cell ReadCell(Queue<string> tokens, Network network, ILadderEditorHost host)
        {
            string kind = Next(tokens);
            string subtype = Next(tokens);
            int row = ReadInt(tokens);
            int column = ReadInt(tokens);
            int width = ReadInt(tokens);
            int height = ReadInt(tokens);
            string orientation = Next(tokens);
            string text = Unquote(Next(tokens));

            Cell cell;
            switch (kind)
            {
                case "Contact":
                    cell = new Contact(network, ParseEnum<ContactType>(subtype));
                    break;
                case "Coil":
                    cell = new Coil(network, ParseEnum<CoilType>(subtype));
                    break;
                case "Data":
                    cell = new Data(network, ParseEnum<DataType>(subtype));
                    break;
                case "Jump":
                    cell = new Jump(network, subtype == "Return");
                    break;
                case "Branch":
                    cell = new Branch(network, null);
                    break;
                case "Line":
                    cell = new Line(network);
                    break;
                case "Comment":
                    cell = new Comment(network);
                    break;
                case "Block":
                    return ReadBlock(network, row, column, width, height, orientation, text, host);
                default:
                    throw new FormatException("Unknown ladder element " + kind + ".");
            }
            cell.Text = text;
            SetPlace(cell, row, column, width, height, orientation);
            return cell;
        }

        private static void SetPlace(Cell cell, int row, int column, int width, int height, string orientation)
        {
            cell.Row = row;
            cell.Column = column;
            cell.Width = width;
            cell.Height = height;
            cell.IsHorizontal = orientation != ProgramSerializator.Vertical;
        }

        /// <summary>
        /// The text gives the block its kind; the host gives its IOs and icon by its type.
        /// </summary>
        private static Cell ReadBlock(Network network, int row, int column, int width, int height, string orientation, string text, ILadderEditorHost host)
        {
            Block block = new Block(network);
            block.Text = text;
            SetPlace(block, row, column, width, height, orientation);
            if (host != null)
            {
                // The IOs set the height the block needs now.
                block.BlockIOs = host.GetBlockIOs(block.Type);
                block.BlockIcon = host.GetBlockIcon(block.Type) as ComponentResourceKey;
            }
            return block;
        }

        private static string Next(Queue<string> tokens)
        {
            if (tokens.Count == 0)
                throw new FormatException("Unexpected end of ladder text.");
            return tokens.Dequeue();
        }

        private static int ReadInt(Queue<string> tokens)
        {
            int value;
            if (!int.TryParse(Next(tokens), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                throw new FormatException("Number expected.");
            return value;
        }

        private static T ParseEnum<T>(string name) where T : struct
        {
            T value;
            if (!Enum.TryParse(name, out value) || !Enum.IsDefined(typeof(T), value))
                throw new FormatException("Unknown " + typeof(T).Name + " " + name + ".");
            return value;
        }

        private static string Unquote(string token)
        {
            if (token.Length < 2 || token[0] != '"' || token[token.Length - 1] != '"')
                throw new FormatException("Quoted text expected.");
            return Uri.UnescapeDataString(token.Substring(1, token.Length - 2));
        }
    }
}

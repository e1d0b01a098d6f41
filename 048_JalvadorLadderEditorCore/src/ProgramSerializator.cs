using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    /// <summary>
    /// Writes programs, networks and cells as the text that <see cref="ProgramLoader"/> reads.
    /// One record per line; no token holds white space (texts are quoted and escaped), so the
    /// text reads back whether it is split into lines or into words.
    /// A network is "Network label comment pragma width height", its cells, then "End_Network".
    /// A cell is "kind subtype row column width height H|V text".
    /// </summary>
    public static class ProgramSerializator
    {
        internal const string NetworkKeyword = "Network";
        internal const string EndNetworkKeyword = "End_Network";
        internal const string NoSubtype = "-";
        internal const string Horizontal = "H";
        internal const string Vertical = "V";

        public static string Serialize(Program program)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Network network in program.Networks)
            {
                WriteNetwork(sb, network, true);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Without the label the text is a copy: the program gives a pasted network a label of its own.
        /// </summary>
        public static string Serialize(Network network, bool withLabel = true)
        {
            StringBuilder sb = new StringBuilder();
            WriteNetwork(sb, network, withLabel);
            return sb.ToString();
        }

        public static string SerializeCells(IEnumerable<IProgramElement> cells)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Cell cell in cells.OfType<Cell>())
            {
                WriteCell(sb, cell);
            }
            return sb.ToString();
        }

        private static void WriteNetwork(StringBuilder sb, Network network, bool withLabel)
        {
            sb.Append(NetworkKeyword).Append(' ')
              .Append(Quote(withLabel ? network.Label : string.Empty)).Append(' ')
              .Append(Quote(network.Comment)).Append(' ')
              .Append(Quote(network.Pragma)).Append(' ')
              .Append(network.Width.ToString(CultureInfo.InvariantCulture)).Append(' ')
              .Append(network.Height.ToString(CultureInfo.InvariantCulture))
              .Append(Environment.NewLine);
            foreach (Cell cell in network.Cells)
            {
                WriteCell(sb, cell);
            }
            sb.Append(EndNetworkKeyword).Append(Environment.NewLine);
        }

        private static void WriteCell(StringBuilder sb, Cell cell)
        {
            // Rails belong to the network and are made with it: the writer gives nothing for them.
            sb.Append(cell.AcceptVisitor(new CellWriter()));
        }

        /// <summary>
        /// Gives the record(s) of one cell.
        /// </summary>
        private class CellWriter : IElementVisitor<string>
        {
            public string VisitContact(Contact contact)
            {
                return Record("Contact", contact.ContactType.ToString(), contact);
            }

            public string VisitCoil(Coil coil)
            {
                return Record("Coil", coil.CoilType.ToString(), coil);
            }

            public string VisitData(Data data)
            {
                return Record("Data", data.DataType.ToString(), data);
            }

            public string VisitJump(Jump jump)
            {
                return Record("Jump", jump.IsReturn ? "Return" : "Jump", jump);
            }

            public string VisitBlock(Block block)
            {
                return Record("Block", NoSubtype, block);
            }

            public string VisitLine(Line line)
            {
                return Record("Line", NoSubtype, line);
            }

            public string VisitComment(Comment comment)
            {
                return Record("Comment", NoSubtype, comment);
            }

            public string VisitBranch(Branch branch)
            {
                // A branch is written one row at a time; the network joins the rows again
                // (Network.SortAndOptimizeLines) and takes back the cells that share them.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < branch.Height; i++)
                {
                    WriteRecord(sb, "Branch", NoSubtype, branch.Row + i, branch.Column, branch.Width, 1, branch.IsHorizontal, branch.Text);
                }
                return sb.ToString();
            }

            public string VisitRail(Rail rail)
            {
                return string.Empty;
            }

            public string VisitNetwork(Network network)
            {
                return string.Empty;
            }

            private static string Record(string kind, string subtype, Cell cell)
            {
                StringBuilder sb = new StringBuilder();
                WriteRecord(sb, kind, subtype, cell.Row, cell.Column, cell.Width, cell.Height, cell.IsHorizontal, cell.Text);
                return sb.ToString();
            }
        }

        private static void WriteRecord(StringBuilder sb, string kind, string subtype, int row, int column, int width, int height, bool isHorizontal, string text)
        {
            sb.Append(kind).Append(' ')
              .Append(subtype).Append(' ')
              .Append(row.ToString(CultureInfo.InvariantCulture)).Append(' ')
              .Append(column.ToString(CultureInfo.InvariantCulture)).Append(' ')
              .Append(width.ToString(CultureInfo.InvariantCulture)).Append(' ')
              .Append(height.ToString(CultureInfo.InvariantCulture)).Append(' ')
              .Append(isHorizontal ? Horizontal : Vertical).Append(' ')
              .Append(Quote(text))
              .Append(Environment.NewLine);
        }

        private static string Quote(string text)
        {
            return "\"" + Uri.EscapeDataString(text ?? string.Empty) + "\"";
        }
    }
}

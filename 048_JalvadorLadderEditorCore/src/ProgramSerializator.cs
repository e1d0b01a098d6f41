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
    /// Writes programs, networks and cells in the FFL text that the IEC plug-in hands the editor
    /// and that <see cref="ProgramLoader"/> reads. One record per line:
    /// "#info=FFL", then per network "Network:N=number,Z=height,I=0,S=1,C=-1,D=0,T=comment",
    /// "Lab:label", "Pragma:pragma", its cells and "End_Network"; cells alone (copy, drag) come
    /// between "#info=FFL" and "#endinfo".
    /// A cell is "Cell:mnemonic,X=column,Y=row,H=width-1,V=height-1,S=1|0 (horizontal|vertical),C=0,T=text".
    /// No record holds white space (texts are escaped), so the text reads back whether it is split
    /// into lines or into words.
    /// </summary>
    public static class ProgramSerializator
    {
        internal const string InfoRecord = "#info=FFL";
        internal const string EndInfoRecord = "#endinfo";
        internal const string NetworkRecord = "Network:";
        internal const string LabelRecord = "Lab:";
        internal const string PragmaRecord = "Pragma:";
        internal const string CellRecord = "Cell:";
        internal const string EndNetworkRecord = "End_Network";

        // The mnemonics of the cells whose models carry no name of their own (this build's own).
        internal const string JumpMnemonic = "JMP";
        internal const string ReturnMnemonic = "RET";
        internal const string SelectionMnemonic = "SEL";
        internal const string BlockMnemonic = "BLK";
        internal const string LineMnemonic = "HOR";
        internal const string BranchMnemonic = "VER";
        internal const string CommentMnemonic = "CMT";

        public static string Serialize(Program program)
        {
            StringBuilder sb = new StringBuilder(InfoRecord);
            foreach (Network network in program.Networks)
            {
                sb.Append(Environment.NewLine);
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
            StringBuilder sb = new StringBuilder(InfoRecord).Append(Environment.NewLine);
            foreach (Cell cell in cells.OfType<Cell>())
            {
                WriteCell(sb, cell);
            }
            return sb.Append(EndInfoRecord).ToString();
        }

        /// <summary>
        /// N is the network's number (its order + 1), Z its height; I, S, C and D are written as a
        /// new program's network has them (048's network holds nothing for them).
        /// </summary>
        private static void WriteNetwork(StringBuilder sb, Network network, bool withLabel)
        {
            sb.Append(NetworkRecord)
              .Append("N=").Append((network.Order + 1).ToString(CultureInfo.InvariantCulture))
              .Append(",Z=").Append(network.Height.ToString(CultureInfo.InvariantCulture))
              .Append(",I=0,S=1,C=-1,D=0,T=").Append(Escape(network.Comment))
              .Append(Environment.NewLine)
              .Append(LabelRecord).Append(Escape(withLabel ? network.Label : string.Empty)).Append(Environment.NewLine)
              .Append(PragmaRecord).Append(Escape(network.Pragma)).Append(Environment.NewLine);
            foreach (Cell cell in network.Cells)
            {
                WriteCell(sb, cell);
            }
            sb.Append(EndNetworkRecord);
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
                return Record(contact.ContactType.ToString(), contact);
            }

            public string VisitCoil(Coil coil)
            {
                return Record(coil.CoilType.ToString(), coil);
            }

            public string VisitData(Data data)
            {
                return Record(data.DataType.ToString(), data);
            }

            public string VisitJump(Jump jump)
            {
                return Record(jump.IsReturn ? ReturnMnemonic : JumpMnemonic, jump);
            }

            public string VisitBlock(Block block)
            {
                return Record(BlockMnemonic, block);
            }

            public string VisitLine(Line line)
            {
                return Record(LineMnemonic, line);
            }

            public string VisitComment(Comment comment)
            {
                return Record(CommentMnemonic, comment);
            }

            public string VisitBranch(Branch branch)
            {
                // A branch is written one row at a time; the network joins the rows again
                // (Network.SortAndOptimizeLines) and takes back the cells that share them.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < branch.Height; i++)
                {
                    WriteRecord(sb, BranchMnemonic, branch.Row + i, branch.Column, branch.Width, 1, branch.IsHorizontal, branch.Text);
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

            private static string Record(string mnemonic, Cell cell)
            {
                StringBuilder sb = new StringBuilder();
                WriteRecord(sb, mnemonic, cell.Row, cell.Column, cell.Width, cell.Height, cell.IsHorizontal, cell.Text);
                return sb.ToString();
            }
        }

        private static void WriteRecord(StringBuilder sb, string mnemonic, int row, int column, int width, int height, bool isHorizontal, string text)
        {
            sb.Append(CellRecord).Append(mnemonic)
              .Append(",X=").Append(column.ToString(CultureInfo.InvariantCulture))
              .Append(",Y=").Append(row.ToString(CultureInfo.InvariantCulture))
              .Append(",H=").Append((width - 1).ToString(CultureInfo.InvariantCulture))
              .Append(",V=").Append((height - 1).ToString(CultureInfo.InvariantCulture))
              .Append(",S=").Append(isHorizontal ? '1' : '0')
              .Append(",C=0,T=").Append(Escape(text))
              .Append(Environment.NewLine);
        }

        /// <summary>
        /// A text's white space and backslashes are escaped: "\n" a new line (as <see cref="Cell.Text"/>
        /// reads it), "\s" a space, "\t" a tab, "\\" a backslash, "\uXXXX" any other white space.
        /// </summary>
        internal static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder();
            string value = (text ?? string.Empty).Replace("\r\n", "\n");
            foreach (char c in value)
            {
                if (c == '\\')
                    sb.Append(@"\\");
                else if (c == '\n')
                    sb.Append(@"\n");
                else if (c == ' ')
                    sb.Append(@"\s");
                else if (c == '\t')
                    sb.Append(@"\t");
                else if (char.IsWhiteSpace(c))
                    sb.Append(@"\u").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

namespace Jalvador.MotionPerfect.ProjectCheck
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using ICSharpCode.AvalonEdit.Document;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// The differences between the project's copy of a program (FileProject) and the copy read back
    /// from the controller (FileController), found in the project's text (Document): word case the
    /// controller changed, spacing, the white space at the end of the file, a token written as
    /// another token of the controller, and any other change (line by line). Resolving them
    /// (ProgramUploadCheck.Resolve) edits Document into the controller's version.
    /// </summary>
    public class FileMismatch
    {
        #region Tokens

        private enum TokenKind
        {
            Word,
            Number,
            Text,
            Space,
            NewLine,
            Other
        }

        private class Token
        {
            public TokenKind Kind;
            public int Offset;
            public string Text;
        }

        /// <summary>
        /// Splits a program text into words, numbers, quoted strings, runs of spaces/tabs, line
        /// breaks and single other characters.
        /// </summary>
        private static List<Token> Tokenize(string text)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                int start = i;
                char ch = text[i];
                TokenKind kind;
                if (char.IsLetter(ch) || ch == '_')
                {
                    kind = TokenKind.Word;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                        ++i;
                }
                else if (char.IsDigit(ch))
                {
                    kind = TokenKind.Number;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '.'))
                        ++i;
                }
                else if (ch == '"')
                {
                    kind = TokenKind.Text;
                    ++i;
                    while (i < text.Length && text[i] != '"' && text[i] != '\r' && text[i] != '\n')
                        ++i;
                    if (i < text.Length && text[i] == '"')
                        ++i;
                }
                else if (ch == ' ' || ch == '\t')
                {
                    kind = TokenKind.Space;
                    while (i < text.Length && (text[i] == ' ' || text[i] == '\t'))
                        ++i;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    kind = TokenKind.NewLine;
                    ++i;
                    if (ch == '\r' && i < text.Length && text[i] == '\n')
                        ++i;
                }
                else
                {
                    kind = TokenKind.Other;
                    ++i;
                }
                tokens.Add(new Token { Kind = kind, Offset = start, Text = text.Substring(start, i - start) });
            }
            return tokens;
        }

        #endregion

        #region Member Data

        private readonly string _fileProject;
        private readonly string _fileController;
        private readonly TextDocument _document;
        private readonly ObservableCollection<Difference> _differences = new ObservableCollection<Difference>();

        #endregion

        #region Construction

        public FileMismatch(string fileProject, string fileController, TokenTable tokenTable)
        {
            if (string.IsNullOrEmpty(fileProject))
                throw new ArgumentNullException("fileProject");
            if (string.IsNullOrEmpty(fileController))
                throw new ArgumentNullException("fileController");
            _fileProject = fileProject;
            _fileController = fileController;
            _document = new TextDocument();
            _document.Text = File.ReadAllText(fileProject);
            // Loading the text is not an edit the user can undo.
            _document.UndoStack.ClearAll();
            Analyse(_document.Text, File.ReadAllText(fileController), tokenTable);
        }

        #endregion

        #region Properties

        public string FileProject
        {
            get { return _fileProject; }
        }

        public string FileController
        {
            get { return _fileController; }
        }

        /// <summary>
        /// The project's text, which resolving the differences changes.
        /// </summary>
        public TextDocument Document
        {
            get { return _document; }
        }

        public IEnumerable<Difference> Differences
        {
            get { return _differences; }
        }

        public int DifferenceCount
        {
            get { return _differences.Count; }
        }

        #endregion

        #region Analysis

        private void Analyse(string projectText, string controllerText, TokenTable tokenTable)
        {
            List<Token> pt = Tokenize(projectText);
            List<Token> ct = Tokenize(controllerText);
            Dictionary<string, CasingDifference> casing = new Dictionary<string, CasingDifference>(StringComparer.Ordinal);
            Dictionary<string, TokenReplacementDifference> replacements = new Dictionary<string, TokenReplacementDifference>(StringComparer.Ordinal);
            WhiteSpacingDifference spacing = null;

            int i = 0, j = 0;
            while (i < pt.Count || j < ct.Count)
            {
                // At the end of either text the rest is compared as a whole.
                if (i >= pt.Count || j >= ct.Count)
                {
                    AddEndDifference(pt, i, ct, j, projectText.Length);
                    break;
                }

                Token p = pt[i];
                Token c = ct[j];
                if (p.Text == c.Text)
                {
                    ++i;
                    ++j;
                    continue;
                }

                // Spacing within a line: changed, removed or added.
                if (p.Kind == TokenKind.Space || c.Kind == TokenKind.Space)
                {
                    if (spacing == null)
                    {
                        spacing = new WhiteSpacingDifference(_document);
                        _differences.Add(spacing);
                    }
                    if (p.Kind == TokenKind.Space && c.Kind == TokenKind.Space)
                    {
                        spacing.AddOccurence(p.Offset, p.Text.Length, c.Text);
                        ++i;
                        ++j;
                    }
                    else if (p.Kind == TokenKind.Space)
                    {
                        spacing.AddOccurence(p.Offset, p.Text.Length, string.Empty);
                        ++i;
                    }
                    else
                    {
                        spacing.AddOccurence(p.Offset, 0, c.Text);
                        ++j;
                    }
                    continue;
                }

                // The same word in another case: one difference per word and replacement.
                if (p.Kind == TokenKind.Word && c.Kind == TokenKind.Word && string.Compare(p.Text, c.Text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string key = p.Text + "\n" + c.Text;
                    CasingDifference cd;
                    if (!casing.TryGetValue(key, out cd))
                    {
                        cd = new CasingDifference(_document, p.Text, c.Text);
                        casing.Add(key, cd);
                        _differences.Add(cd);
                    }
                    cd.AddOccurence(p.Offset);
                    ++i;
                    ++j;
                    continue;
                }

                // One controller token written as another (both are tokens of the controller).
                if (p.Kind == TokenKind.Word && c.Kind == TokenKind.Word && IsToken(tokenTable, p.Text) && IsToken(tokenTable, c.Text))
                {
                    string key = p.Text + "\n" + c.Text;
                    TokenReplacementDifference rd;
                    if (!replacements.TryGetValue(key, out rd))
                    {
                        rd = new TokenReplacementDifference(_document, p.Text, c.Text);
                        replacements.Add(key, rd);
                        _differences.Add(rd);
                    }
                    rd.AddOccurence(p.Offset, p.Text.Length);
                    ++i;
                    ++j;
                    continue;
                }

                // Any other change: the rest of the line is replaced by the controller's rest of the
                // line, and the comparison goes on at the next line of both.
                int pEnd = NextLine(pt, i);
                int cEnd = NextLine(ct, j);
                string pRest = Join(pt, i, pEnd);
                string cRest = Join(ct, j, cEnd);
                GeneralDifference gd = new GeneralDifference(_document, pRest, cRest);
                gd.AddOccurence(p.Offset);
                _differences.Add(gd);
                i = pEnd;
                j = cEnd;
            }
        }

        /// <summary>
        /// What is left of one text when the other has ended: only white space gives an end of file
        /// spacing difference (lines added or removed), anything else a deletion or an insertion.
        /// </summary>
        private void AddEndDifference(List<Token> pt, int i, List<Token> ct, int j, int projectLength)
        {
            string pRest = Join(pt, i, pt.Count);
            string cRest = Join(ct, j, ct.Count);
            bool onlyWhiteSpace = pRest.Trim().Length == 0 && cRest.Trim().Length == 0;
            int pos = i < pt.Count ? pt[i].Offset : projectLength;
            if (onlyWhiteSpace)
            {
                int lineDiff = ct.Skip(j).Count(t => t.Kind == TokenKind.NewLine) - pt.Skip(i).Count(t => t.Kind == TokenKind.NewLine);
                _differences.Add(new EOFSpacingDifference(_document, pRest, pos, cRest, lineDiff));
            }
            else if (cRest.Length == 0)
            {
                DeletionDifference dd = new DeletionDifference(_document, pRest, string.Empty);
                dd.AddOccurence(pos);
                _differences.Add(dd);
            }
            else if (pRest.Length == 0)
            {
                InsertionDifference id = new InsertionDifference(_document, pRest, cRest);
                id.AddOccurence(pos);
                _differences.Add(id);
            }
            else
            {
                GeneralDifference gd = new GeneralDifference(_document, pRest, cRest);
                gd.AddOccurence(pos);
                _differences.Add(gd);
            }
        }

        /// <summary>
        /// Index of the first token after the next line break (or the end).
        /// </summary>
        private static int NextLine(List<Token> tokens, int index)
        {
            while (index < tokens.Count && tokens[index].Kind != TokenKind.NewLine)
                ++index;
            return Math.Min(index + 1, tokens.Count);
        }

        private static string Join(List<Token> tokens, int from, int to)
        {
            StringBuilder sb = new StringBuilder();
            for (int k = from; k < to; ++k)
                sb.Append(tokens[k].Text);
            return sb.ToString();
        }

        private static bool IsToken(TokenTable tokenTable, string word)
        {
            return tokenTable != null && tokenTable.Tokens.Any(t => string.Compare(t._name, word, StringComparison.OrdinalIgnoreCase) == 0);
        }

        #endregion
    }
}

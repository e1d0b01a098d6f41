using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvador.SharedLibrary
{
    public class LibraryFunction : CodeLabel
    {
        /// <summary>
        /// Cached text of GenerateCall; built once on first call and reused, so later changes to
        /// Name are not reflected.
        /// </summary>
        private string _codeFunctioCall;

        /// <summary>
        /// Parameters may be null and is then replaced by an empty list, so later code never sees
        /// null here.
        /// </summary>
        public LibraryFunction(int line, int column, string name, IProjectItem library, IEnumerable<ProgramVariable> parameters, string returnType):base(library)
        {
            Parameters = parameters ?? new List<ProgramVariable>();
            Name = name;
            ReturnType = returnType;
            Line = line;
            Column = column;
            // Builds a signature such as "Foo(a AS INTEGER, b AS FLOAT) AS INTEGER" for display;
            // with no parameters it is "Foo()".
            StringBuilder desc = new StringBuilder();
            desc.AppendFormat("{0}(", name);
            if (Parameters?.Count() > 0)
            {
                var isfirst = true;
                foreach ( var p in Parameters)
                {
                    if (!isfirst)
                        desc.Append(", ");
                    isfirst = false;
                    desc.AppendFormat("{0} AS {1}", p.Name, p.Type);
                }
            }
            desc.Append(")");
            // A blank or whitespace return type means the function returns nothing, so the " AS"
            // suffix is left off.
            if ( !string.IsNullOrWhiteSpace(ReturnType))
                desc.AppendFormat(" AS {0}", ReturnType);
            Description = desc.ToString();
        }

        public IEnumerable<ProgramVariable> Parameters { get;  }

        public string ReturnType { get; }

        public override string Description { get; }

        /// <summary>
        /// Produces a call template with placeholders in angle brackets, e.g. "&lt;INTEGER&gt; =
        /// Foo(&lt;a&gt;, &lt;b&gt;)", or "Foo()" without return type or parameters.
        /// </summary>
        public string GenerateCall()
        {
            // A whitespace-only cached value counts as not built, so the text is rebuilt in that
            // case.
            if (string.IsNullOrWhiteSpace(_codeFunctioCall))
            {
                StringBuilder fcall = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(ReturnType))
                {
                    // have return value
                    fcall.AppendFormat("<{0}> = ", ReturnType);
                }
                fcall.Append(Name);
                fcall.Append("(");
                if (Parameters?.Count() > 0)
                {
                    var isfirst = true;
                    foreach (var p in Parameters)
                    {
                        if (!isfirst)
                            fcall.Append(", ");
                        isfirst = false;
                        fcall.AppendFormat("<{0}>", p.Name);
                    }
                }
                fcall.Append(")");
                _codeFunctioCall = fcall.ToString();
            }
            return _codeFunctioCall;
        }


        /// <summary>
        /// This function calculates the new selection position and size within a function call test that was returned by GenerateCall.
        /// </summary>
        /// <param name="text">Text returned from GenerateCall</param>
        /// <param name="offset">Character offset where we should start looking for a substrig like "&lt;ReturnValue>" or "(&lt;parameter 1>,&lt;parameter 2>)"</param>
        /// <param name="startSelectionAt">Sets the index within that returned text string where the new selection should start</param>
        /// <returns>-1 if there is no sub string like &lt;value>, or a value that represents the length/size of that substring.</returns>
        public static int CalculateNewFunctionSelection(string text, int offset, out int startSelectionAt)
        {
            startSelectionAt = -1;
            // An offset at or past the end means nothing is left to scan; a negative offset is not
            // checked here.
            if (string.IsNullOrWhiteSpace(text) || offset >= text.Length)
                return -1;

            int res = -1;
            for (int i = offset; i < text.Length; i++)
            {
                char c = text[i];
                // A later '<' before any '>' moves the start, so the innermost opening bracket
                // before the first '>' wins.
                if (c == '<')
                {
                    // Found the start
                    startSelectionAt = i;
                } else if (c == '>')
                {
                    // A '>' with no '<' before it ends the search with -1 while startSelectionAt
                    // stays -1.
                    if (startSelectionAt <= -1)
                        break;
                    res = i - startSelectionAt + 1;
                    break; // Found the end
                } else if ( c == '\n' || c == '\r')
                {
                    break;
                }
            }
            return res;
        }
    }
}

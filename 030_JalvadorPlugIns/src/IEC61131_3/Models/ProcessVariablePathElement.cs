/*
 * One step of a variable path; ProcessComplexToken sets either Name or ArrayIndeces, never both.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class ProcessVariablePathElement
    {
        public string Name { get; set; }
        public IEnumerable<ArrayIndexProvider> ArrayIndeces { get; set; }
    }
}

/*
 * Shows compiler errors and warnings for a program, with a switch for whether warnings are
 * displayed.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IProgramEditorErrorPresenter
    {
        void SetCompilerErrors(IEnumerable<ProgramError> errors);
        void SetCompilerWarnings(IEnumerable<ProgramWarning> warnings);
        bool DisplayWarnings { get; set; }
    }
}

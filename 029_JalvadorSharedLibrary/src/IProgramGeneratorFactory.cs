/*
 * Declares a factory that builds a program item from a name, source text, target project and
 * flags, and exposes separate view factories for preview and editing.
 */
namespace Jalvador.SharedLibrary
{
    using System.Windows;

    using Jalvador.CommunicationsLibrary;


    public interface IProgramGeneratorFactory : ICodeGeneratorFactory, IFactoryBase
    {
        IItemBase CreateProgram(FrameworkElement sender, string programName, string sourceCode, IProject targetProject, ProgramFactoryFlags options);

        IItemViewFactory PreviewFactory
        {
            get;
        }

        IItemViewFactory EditorFactory
        {
            get;
        }
    }
}

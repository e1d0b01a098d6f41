/*
 * Factory that creates an IXmlTransform generator for a project and names its programming language
 * and item descriptors.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface ICodeGeneratorFactory : IFactoryBase
    {
        IXmlTransform CreateGenerator(IProject project);
        string ProgramLanguageName { get; }
        IEnumerable<IItemDescriptorBase> Descriptors { get; }
    }
}

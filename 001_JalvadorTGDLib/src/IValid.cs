using System.Collections.Generic;
using System.Drawing.Text;
using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.TGDLib
{
    public interface IValid
    {
        /// <summary>
        /// Should give details of why IsValid is false
        /// </summary>
        IEnumerable<string> PrivateValidationErrors { get; }
        /// <summary>
        /// Writable so the validation walk can store its result on each node.
        /// </summary>
        bool IsValid { get; set; }
    }

    public interface IValidatable : IValid
    {

        bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location);

        /// <summary>
        /// This method should call <see cref="IValidatable.ValidateNodeData(IValidatorContext, string, SearchPath)"/> on 
        /// self and also on any children that implement <see cref="IValidatable"/>.
        /// Manually specify a contextControlName or supply a validator object that has a control or set of controls that contain this data.
        /// The optional nvd delegate is invoked for each node being checked.
        /// </summary>
        /// <param name="validator">Please do not allow to be null.</param>
        /// <param name="contextControlName">controlName containing this validator, or in-combination with validator to have combined enumeration of all UIControls and local variables.</param>
        bool ValidateAgainst(IValidatorContext validator, string contextControlName, SearchPath location = null, NodeValidationDelegate nvd = null);
    }

}

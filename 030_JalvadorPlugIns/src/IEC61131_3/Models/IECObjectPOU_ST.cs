using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A program unit written in structured text (ST).
    /// </summary>
    public class IECObjectPOU_ST : IECObjectPOU
    {
        public IECObjectPOU_ST(IECContainer project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>
        /// The unit is created in the database with the ST language code; a UDFB gets kind 16,
        /// any other unit kind 1.
        /// </summary>
        public IECObjectPOU_ST(IECContainer project, string name, string desc, bool isUDFB, bool isSubProgram, VirtualFolder folder, bool isHidden, IECObjectPOU parent)
            : base(project, name, desc, (uint)DBConstants.LD_ST, (uint)(isUDFB ? 16 : 1), isSubProgram, folder, isHidden, parent)
        {
        }

        /// <summary>
        /// Library projects and task projects use different descriptors for the same unit kind.
        /// </summary>
        internal override IItemDescriptorBase InternalGetDescriptor()
        {
            return Container.IsLibrary ? (IItemDescriptorBase)LibraryDescriptor.DescriptorST : TaskDescriptor.DescriptorST;
        }

        #region Defines

        private IEnumerable<IECObjectDefine> _defines;

        /// <summary>
        /// The #define entries of the unit's code, parsed from its text when first read and kept
        /// until <see cref="UpdateDefines"/> parses an edited text.
        /// </summary>
        public IEnumerable<IECObjectDefine> Defines
        {
            get
            {
                if (_defines == null)
                    _defines = DefinesParser.ParseDefines(Text ?? string.Empty, Container, this).ToList();
                return _defines;
            }
        }

        /// <summary>
        /// Parses the defines again from the editor's text (the unit's text when null).
        /// </summary>
        public void UpdateDefines(string text)
        {
            _defines = DefinesParser.ParseDefines(text ?? Text ?? string.Empty, Container, this).ToList();
        }

        /// <summary>
        /// The define of that name (ignoring case): the unit's own first, then, unless
        /// <paramref name="localOnly"/>, the project's global defines. Null when there is none.
        /// </summary>
        public IECObjectDefine GetDefine(string name, bool localOnly)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            IECObjectDefine define = Defines.FirstOrDefault(d => string.Compare(d.DisplayName, name, true) == 0);
            if (define == null && !localOnly && Container.GlobalDefines != null)
                define = Container.GlobalDefines.GlobalDefines.FirstOrDefault(d => string.Compare(d.DisplayName, name, true) == 0);
            return define;
        }

        public bool IsDefine(string name, bool localOnly)
        {
            return GetDefine(name, localOnly) != null;
        }

        #endregion

    }
}

/*
 * Turns an XML template into BASIC code. The three profile movement elements (acceleration,
 * velocity and position) are answered with a localized "not supported" message line instead of
 * code. Every other element goes to the inherited generator.
 */
using System.Xml.Linq;

using Jalvador.ProfilesLib.Properties;

#nullable enable

namespace Jalvador.ProfilesLib.Logic {
    /// <summary>
    /// Jalvador BASIC code generator.
    /// </summary>
    public class ProfileBasicCodeGenerator :  Jalvador.SharedLibrary.BasicCodeGenerator {
        public override void Transform(XElement template, System.IO.StreamWriter stream) {
            // Calls the base implementation directly, so the root template element itself never
            // passes through the profile-element check in the override below.
            base.GenerateCodeCore(template, stream, true);
        }

        protected override void GenerateCodeCore(XElement element, System.IO.StreamWriter stream, bool addNewLines) {
            if (element == null)
                return;
            // Element names are matched exactly on the local name, ignoring the namespace; any
            // other casing falls through to the base generator.
            if (element.Name.LocalName == "mc_accelerationprofile")
                stream.WriteLine(Localizable.Str_MC_AccelerationProfileMovementNotSupportedInMinoLin_PleaseUseIEC61131_3STLanguage_);
            else if (element.Name.LocalName == "mc_velocityprofile")
                stream.WriteLine(Localizable.Str_MC_VelocityProfileMovementNotSupportedInMinoLin_PleaseUseIEC61131_3STLanguage_);
            else if (element.Name.LocalName == "mc_positionprofile")
                stream.WriteLine(Localizable.Str_MC_PositionProfileMovementNotSupportedInMinoLin_PleaseUseIEC61131_3STLanguage_);
            else
                base.GenerateCodeCore(element, stream, addNewLines);
        }
    }
}

/*
 * Finds the encoder info with the given id and index in the module's encoder component, returning
 * null when none matches.
 */
using System.Linq;
using Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal static class UIBuilderEncoderHelper
    {
        internal static Encoder GetEncoderInfo(uint id, uint idx, Module module)
        {
            var encoderComponent = module.GetComponent<Component_Encoder>();

            return encoderComponent.GetEncoderInfos().FirstOrDefault(item => { return item.Id == id && item.Index == idx; });
        }
    }
}

/*
 * A concrete switch graphic type that adds no members and passes its configuration and parameter
 * to the base constructor.
 */
using System.Windows;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    public class SwitchGraphicData : SwitchGraphicDataBase
    {
        #region Constructors
        public SwitchGraphicData(BasicSetupGraphic configuration, Parameter parameter) : base(configuration, parameter) { }
        #endregion
    }
}

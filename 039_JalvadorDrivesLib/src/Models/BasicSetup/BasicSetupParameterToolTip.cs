/*
 * A tooltip text with one optional dependence controlling when it applies.
 */
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupParameterToolTip : BasicSetupObject
    {
        public BasicSetupItemDependence Dependence { get; set; }
    }
}

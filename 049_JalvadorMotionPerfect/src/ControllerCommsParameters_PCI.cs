/*
 * Holds the communication settings for a controller linked over PCI. The constructor takes the
 * board number from the defaults' parameter item and rejects defaults whose item holds other data.
 * The settings can't be edited, and the display text joins the name with the link type's enum
 * name.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    public class ControllerCommsParameters_PCI : ControllerCommsParameters
    {



        public ControllerCommsParameters_PCI(Controller controller, commsInterface_t defaults)
            : base(controller, defaults)
        {
            pciParameters_t defaultData = defaults.DefaultParameters.Item as pciParameters_t;
            // A parameter item of another link type fails the cast and gives null here.
            if (defaultData == null)
                throw new ArgumentException(Localizable.StrInvalidArgumentType, "defaults");

            this._boardNumber = defaultData.BoardNumber;
        }



        public int BoardNumber
        {
            get { return _boardNumber; }
        }



        public override bool IsEditable
        {
            get { return false; }
        }



        public override string UIString
        {
            get { return String.Format("{0} ({1})", this.Name, Enum.GetName(typeof(commsLink_t), this.Type)); }
        }



        private int _boardNumber;
    }
}

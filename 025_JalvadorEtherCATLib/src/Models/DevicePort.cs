/*
 * Models a device's ports, each holding a one-character physics code and a localized Description
 * derived from that code, with change notifications on both. PortConfiguration always creates four
 * ports with indices 0 to 3 named A to D. It can fill their codes from a string, collects the
 * non-space ports other than A as destination ports, and reads the codes back as one trimmed
 * string.
 */
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Properties;

using System.Collections.Generic;

namespace Jalvador.EtherCATLib.Models
{
    public class DevicePort : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Physics is assigned through its setter, so any code other than ' ' also fills
        /// Description; with ' ' the setter sees no change from the initial field value and
        /// Description stays empty.
        /// </summary>
        public DevicePort(int index, string name, char physics)
        {
            Index = index;
            Name = name;
            Physics = physics;
        }

        public int Index { get; private set; }

        public string Name { get; private set; }

        public string Description
        {
            get
            {
                return _description;
            }

            private set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// For example, Name "B" with code 'Y' gives "Port B (" followed by the localized Y text
        /// and ")"; an empty Description leaves empty parentheses.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return string.Format("Port {0} ({1})", Name, Description);
            }
        }

        public char Physics
        {
            get
            {
                return _physics;
            }

            set
            {
                if (_physics != value)
                {
                    _physics = value;
                    NotifyPropertyChanged(nameof(Physics));

                    // Only 'Y', 'F' and 'K' have their own text; a space and every other character
                    // share the StrPortPhysics__ text.
                    switch (_physics)
                    {
                        case 'Y':
                            Description = Localizable.StrPortPhysics_Y;
                            break;

                        case 'F':
                            Description = Localizable.StrPortPhysics_F;
                            break;

                        case 'K':
                            Description = Localizable.StrPortPhysics_K;
                            break;

                        case ' ':
                        default:
                            Description = Localizable.StrPortPhysics__;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A port counts as used for any code but a space, including codes that share the default
        /// description.
        /// </summary>
        public bool IsUsed { get { return (Physics != ' '); } }

        private string _description = string.Empty;
        private char _physics = ' ';
    }

    public class PortConfiguration
    {
        public PortConfiguration()
        {
            _ports[0] = new DevicePort(0, "A", ' ');
            _ports[1] = new DevicePort(1, "B", ' ');
            _ports[2] = new DevicePort(2, "C", ' ');
            // Port D is created with index 3.
            _ports[3] = new DevicePort(3, "D", ' ');
        }

        /// <summary>
        /// Reads one code per port, in order A to D: characters beyond the fourth are ignored,
        /// ports past the string's end keep ' ', and a null string throws when Length is read.
        /// Example: "YY K" gives A='Y', B='Y', C=' ', D='K', and B and D become destination ports.
        /// </summary>
        public PortConfiguration(string physics) : this()
        {
            for (int i = 0; i < _ports.Length; i++)
                _ports[i].Physics = ' ';

            for (int i = 0; i < System.Math.Min(_ports.Length, physics.Length); i++)
            {
                _ports[i].Physics = physics[i];

                // DestinationPorts is filled only here, so later Physics changes on a port do not
                // add it to or remove it from that list.
                if (physics[i] != ' ' && i != 0)        // Do not include port A
                {
                    _destinationPorts.Add(_ports[i]);
                }
            }
        }

        public string Configuration
        {
            get
            {
                // Joins the four codes with an empty separator and trims trailing spaces, so codes
                // 'Y', 'Y', ' ', ' ' give "YY" while an inner space, as in "Y K", is kept.
                return _ports.Format(string.Empty, p => p.Physics.ToString()).TrimEnd();
            }
        }

        public IEnumerable<DevicePort> Ports { get { return _ports; } }
        public IEnumerable<DevicePort> DestinationPorts { get { return _destinationPorts; } }

        public DevicePort A { get { return _ports[0]; } }
        public DevicePort B { get { return _ports[1]; } }
        public DevicePort C { get { return _ports[2]; } }
        public DevicePort D { get { return _ports[3]; } }

        /// <summary>
        /// The A to D accessors and both constructors index this array as 0 to 3, so its length
        /// must stay four.
        /// </summary>
        private DevicePort[] _ports = new DevicePort[4];
        private List<DevicePort> _destinationPorts = new List<DevicePort>();
    }
}

/*
 * Immutable description of a device group, keyed by vendor ID and type ID, with a display name and
 * a 16x14 icon.
 */
using System.Windows.Media;

namespace Jalvador.EtherCATLib.Models
{
    public class Group
    {
        public Group(uint vendorId, string displayName, string id, ImageSource image)
        {
            VendorID = vendorId;
            DisplayName = displayName;
            Id = id;

            ProductImage = image;
        }

        public uint VendorID { get; }

        public string DisplayName { get; }

        public string Id { get; }

        public ImageSource ProductImage { get; }
    }
}

/*
 * Ties one device parameter description to its live value and, optionally, to the group it is
 * shown in. The number and name for the base object come from the description.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;


namespace Jalvador.DrivesLib.Models
{
    public class DriveValue : DriveObject, IDriveParamValueInfo, System.IDisposable
    {
        public DriveValueGroup Group { get; protected set; }
        public deviceParameter_t Info { get; protected set; }
        public IValue Value { get; protected set; }

        public DriveValue(deviceParameter_t info, IValue value, DriveValueGroup group = null)
            :base(info.number, info.name)
        {
            Group = group;
            Info = info;
            Value = value;
        }

        /// <summary>
        /// Disposes the value only if it implements IDisposable, then drops the reference so that
        /// Value reads as null afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            var disposable = Value as System.IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            Value = null;
        }
    }
}

/*
 * Reads a fixed set of info fields from a drive and keeps a flag saying whether a full read has
 * succeeded. UpdateOnce queues one read of every field on the async helper while the flag is
 * false. UpdateCore runs that read and sets the flag to true only if every field was read. A
 * handler on the module state clears the flag when the drive disconnects, so the next UpdateOnce
 * or field lookup reads again. GetField and the indexer look up one field by id and start this
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// A component used for reading information from an EtherCAT drive
    /// </summary>
    public class Component_Info : DriveComponent
    {
        /// <summary>
        /// The fields in the order given to the constructor; UpdateCore reads them in this order.
        /// </summary>
        private IEnumerable<IInfoField> _infoFields;
        /// <summary>
        /// Set by the queued UpdateCore result and cleared on disconnect; while false, each
        /// UpdateOnce call queues another read.
        /// </summary>
        private bool _updatedOnce;

        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Device_Info"; }
        }

        /// <summary>
        /// Same as the other constructor, but uses the localized info string as the component name.
        /// </summary>
        public Component_Info(Module module, AsyncActionHelper asyncHelper, params IInfoField[] infoFields) : this(module, Properties.Localizable.StrInfo, asyncHelper, infoFields) { }
        public Component_Info(Module module, string name, AsyncActionHelper asyncHelper, params IInfoField[] infoFields)
            : base(name, module, DriveComponent.ParameterLevels.None, asyncHelper)
        {
            _infoFields = infoFields;
            // Removed again in Dispose, so a disposed component stops reacting to state changes.
            _module.State.PropertyChanged += OnDriveStateChanged;
        }

        public override void Dispose()
        {
            if (_module != null && _module.State != null)
            {
                _module.State.PropertyChanged -= OnDriveStateChanged;
            }

            base.Dispose();
        }

        private void OnDriveStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to disconnected clears the flag; reconnecting does not start a read
            // until UpdateOnce or GetField is called.
            if (e.PropertyName == "IsConnected" && _module != null && _module.State != null && !_module.State.IsConnected)
            {
                _updatedOnce = false;
            }
        }

        /// <summary>
        /// Accepts the visitor to iterate through the Component's hierarchy.
        /// See the visitor pattern to understand how this works.
        /// </summary>
        /// <param name="visitor">The dive component visitor</param>
        /// <returns>scoped result</returns>
        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns false for a null field or when ReadValue throws; the exception is logged, not
        /// rethrown, so one bad field does not stop the rest.
        /// </summary>
        protected bool ReadPropertyOrDefault(IInfoField field, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            if (field == null) return false;
            try
            {
                field.ReadValue(context);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Update the information if needed from the drive.
        /// Then can be used together with IsConnected event to force a reload of information.
        /// </summary>
        /// <returns></returns>
        public bool UpdateOnce()
        {
            // Once a full read has succeeded, the call returns true at once and no further reads
            // are queued until a disconnect clears the flag.
            if (!_updatedOnce)
            {
                if (this.Module == null ||
                    !this.Module.DataLink.IsMediumAvailable)
                {
                    return false;
                }

                // The flag is set by the action's result, so the value returned just below is the
                // flag as it stands now, unless the helper runs the action before returning.
                _asyncHelper?.AddAction((oc) =>
                    _updatedOnce = UpdateCore(oc)
                );
            }
            return _updatedOnce;
        }

        protected virtual bool UpdateCore(ICommunicationsContext oc)
        {
            if (this.Module == null ||
                !this.Module.DataLink.IsMediumAvailable)
            {
                return false;
            }

            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrReadingDeviceInfo_);
            var flag = true;
            // Every field is read even after a failure; the result is true only if all reads
            // succeeded, and true for an empty field list.
            foreach (IInfoField infoField in _infoFields)
            {
                if (!ReadPropertyOrDefault(infoField, oc))
                {
                    flag = false;
                }
            }
            return flag;
        }

        public IInfoField GetField(RalvaToInfoConstants fieldID, bool updateValue = true)
        {
            // The first field whose Id matches the enum value is returned, or null; an update is
            // started only when a field was found and updateValue is true.
            var res = _infoFields.FirstOrDefault(f => f.Id == (uint)fieldID);
            if (res != null & updateValue) UpdateOnce();
            return res;
        }

        /// <summary>
        /// Always passes updateValue as true, so each lookup through the indexer can queue a read.
        /// </summary>
        public IInfoField this[RalvaToInfoConstants fieldID]
        {
            get
            {
                return GetField(fieldID);
            }
        }
    }
}

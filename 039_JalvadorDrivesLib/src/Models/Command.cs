/*
 * Wraps one drive function, found by its function number, as a command that writes values to the
 * drive through the module's data link. The constructor looks up the main descriptor and any
 * sub-parameter descriptors with the same number. A function with sub-parameters is complex and
 * gets one DriveValue per sub-parameter; otherwise a single DriveValue wraps the main descriptor.
 * Callers store values with the string overload for simple functions or the byte-buffer overload
 * for complex ones, and both then write every DriveValue in order through Execute(oc). ExecuteGet
 * reads a simple function's value back.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.XSD;
using System.Linq;

namespace Jalvador.DrivesLib.Models
{
    public class Command
    {
        #region Fields
        /// <summary>
        /// Module whose descriptors and data link serve every read and write of this command.
        /// </summary>
        private Module _drive;

        /// <summary>
        /// One entry per sub-parameter for a complex function, or a single entry for the main
        /// descriptor; the order follows the descriptor list and fixes the byte layout the buffer
        /// overload decodes.
        /// </summary>
        private DriveValue[] _functions;
        /// <summary>
        /// True when sub-parameters exist; it decides which Execute overload is allowed and blocks
        /// ExecuteGet.
        /// </summary>
        private bool _isComplex;
        /// <summary>
        /// Stays null when the main descriptor's item is not a valueInfo_i.
        /// </summary>
        private string _defaultValue;
        private deviceParameter_t _info;
        #endregion

        #region Constructor
        public Command(Module drive, RalvaToFunctionConstants cmd)
        {
            _drive = drive;
            // The null-conditional chain turns a missing module, module data or descriptor list
            // into a null func, which then raises the ApplicationException below rather than a
            // NullReferenceException.
            var func = drive?.ModuleData?.FunctionDescriptors?.FirstOrDefault(f=> f.number == (uint)cmd && !f.isSubParameter);

            if (func == null)
                throw new ApplicationException(Localizable.StrMissingFunctionConfiguration);
            
            if (func.Item is valueInfo_i info)
            {
                _defaultValue = info.defaultAsString;
            }

            _info = func;

            // Sub-parameters share the main descriptor's number; isSubParameter keeps the main
            // descriptor out of this set.
            var subfunctions = drive.ModuleData.FunctionDescriptors.Where(f => f.number == (uint)cmd && f.isSubParameter);
            if (subfunctions.Any())
            {
                _isComplex = true;
                // ToArray fixes the order once, so buffer decoding later walks the sub-parameters
                // in this same sequence.
                _functions = subfunctions.Select(fn => new DriveValue(fn, new ParameterValue_Direct(fn), null)).ToArray();
            }
            else
            {
                _functions = new DriveValue[]{ new DriveValue(func, new ParameterValue_Direct(func), null) };
                _isComplex = false;
            }
            // Every value must be supported by the data link, so one unsupported sub-parameter
            // rejects the whole command with the same exception as a missing descriptor.
            foreach(var fn in _functions)
            {
                if (!drive.DataLink.IsObjectSupported(fn))
                {
                    throw new ApplicationException(Localizable.StrMissingFunctionConfiguration);
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes each value in array order, sending whatever DisplayValue the overloads below last
        /// stored.
        /// </summary>
        public virtual void Execute(ICommunicationsContext oc)
        {
            foreach(DriveValue fn in _functions)
            {
                _drive.DataLink.WriteObjectValue(fn, oc);
            }

        }

        /// <summary>
        /// Decodes consecutive fields from buffer into the sub-parameters in array order, with i as
        /// the running byte offset. Example: sub-parameters INTEGER16 then UNSIGNED32 with a 6-byte
        /// buffer read bytes 0-1 (i becomes 2), then bytes 2-5 (i becomes 6); a third sub-parameter
        /// would get "0" because 6 is not less than the length. BitConverter uses the machine's
        /// byte order and throws if fewer bytes remain than the type needs.
        /// </summary>
        public virtual void Execute(byte[] buffer, ICommunicationsContext oc)
        {
            if (_isComplex)
            {
                int i = 0;

                foreach (DriveValue fn in _functions)
                {
                    string value = string.Empty;
                    if (i < buffer.Length)
                    {
                        // A data type not listed here leaves value empty and does not advance i.
                        switch (fn.Info.dataType)
                        {
                            case paramDataType_t.BOOLEAN:
                                value = BitConverter.ToBoolean(buffer, i + 1) ? "1":0.ToString();
                                i += 1;
                                break;
                            case paramDataType_t.UNSIGNED8:
                                value = buffer[i + 1].ToString();
                                i += 1;
                                break;
                            case paramDataType_t.INTEGER8:
                                value = ((sbyte)buffer[i + 1]).ToString();
                                i += 1;
                                break;
                            case paramDataType_t.INTEGER16:
                                value = BitConverter.ToInt16(buffer, i).ToString();
                                i += 2;
                                break;
                            case paramDataType_t.UNSIGNED16:
                                value = BitConverter.ToUInt16(buffer, i).ToString();
                                i += 2;
                                break;
                            case paramDataType_t.INTEGER32:
                                value = BitConverter.ToInt32(buffer, i).ToString();
                                i += 4;
                                break;
                            case paramDataType_t.UNSIGNED32:
                                value = BitConverter.ToUInt32(buffer, i).ToString();
                                i += 4;
                                break;
                            case paramDataType_t.INTEGER64:
                                value = BitConverter.ToInt64(buffer, i).ToString();
                                i += 8;
                                break;
                            case paramDataType_t.UNSIGNED64:
                                value = BitConverter.ToUInt64(buffer, i).ToString();
                                i += 8;
                                break;
                        }
                    }
                    else
                    {
                        // Sub-parameters past the end of the buffer are written as zero rather
                        // than skipped.
                        value = "0";
                    }

                    fn.Value.DisplayValue = value;
                }

                // Writing starts only after every sub-parameter has been decoded, so a decoding
                // exception sends nothing to the drive.
                Execute(oc);
            }
            else
            {
                throw new NotSupportedException(Localizable.StrNon_complexFunctionCanNotExecuteWithMultipleArguments);
            }
        }
        #endregion

        #region Properties

        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
        }

        public deviceParameter_t Info
        {
            get
            {
                return _info;
            }
        }

        #endregion

        /// <summary>
        /// Valid only for a simple function: stores the text in the single DriveValue and writes
        /// it.
        /// </summary>
        public virtual void Execute(string value, ICommunicationsContext oc)
        {
            if (_isComplex)
                throw new NotSupportedException(Localizable.StrComplexFunctionCanNotExecuteWithASingleArgument);

            this._functions[0].Value.DisplayValue = value;
            Execute(oc);
        }

        /// <summary>
        /// Reads the single value from the drive into its DriveValue, then returns the refreshed
        /// DisplayValue.
        /// </summary>
        public virtual string ExecuteGet(ICommunicationsContext oc)
        {
            if (_isComplex)
                throw new NotSupportedException(Localizable.StrComplexFunctionDoesNotHaveAResult);

            this._drive.DataLink.ReadObjectValue(this._functions[0], oc);
            return _functions[0].Value.DisplayValue;
        }
        /// <summary>
        /// Always true in this class; derived classes may override it.
        /// </summary>
        public virtual bool CanExecute
        {
            get
            {
                return true;
            }
        }
    }
}

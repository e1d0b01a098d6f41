/*
 * Builds and sends the controller's SCOPE start and stop commands. Info_t holds a sampling period,
 * either an address pair or a fifo file with its length and sample count, and a list of parameter
 * strings. ExecuteOn asks it for the command text and sends it, or records an error if no text can
 * be built. ExecuteOff sends a fixed stop command.
 */
using System.Linq;
using System.Text;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator SCOPE command
    /// </summary>
    public class SCOPE : Command
    {
        /// <summary>
        /// Information needed by SCOPE_ON command
        /// </summary>
        public struct Info_t
        {
            public int _period;
            public int _startAddress;
            public int _endAddress;
            public string[] _paramInfos;
            public string _fifo_file;
            public int _fifo_length;
            public int _fifo_samples;

            public Info_t(int period, int startAddress, int endAddress, params string[] paramInfos)
            {
                _period = period;
                _startAddress = startAddress;
                _endAddress = endAddress;
                _paramInfos = paramInfos;
                // An empty file name is what later makes ConstructCommand choose the address form.
                _fifo_file = "";
                _fifo_length = 0;
                _fifo_samples = 0;
            }

            public Info_t(int period, string fifo_file, int fifo_length, int fifo_samples, params string[] paramInfos)
            {
                _period = period;
                _fifo_file = fifo_file;
                _fifo_length = fifo_length;
                _fifo_samples = fifo_samples;
                _paramInfos = paramInfos;
                // The address fields are zeroed because the fifo form never writes them into the
                // command.
                _startAddress = 0;
                _endAddress = 0;
            }

            /// <summary>
            /// Construct SCOPE_ON command from the info
            /// </summary>
            /// <returns></returns>
            public string ConstructCommand()
            {
                // One missing or empty parameter string makes the whole command unbuildable, so
                // partial SCOPE(ON text is never produced.
                if ((_paramInfos == null) || (_paramInfos.Length == 0) || _paramInfos.Any(pi => string.IsNullOrEmpty(pi)))
                {
                    return null;
                }
                
                var sb = new StringBuilder();
                // A non-empty file name selects the fifo form, with the name in double quotes:
                // period 5, file f, length 100, samples 20 and parameter A give
                // SCOPE(ON,5,"f",100,20,A); otherwise period 10, addresses 0 and 999 and
                // parameters A, B give SCOPE(ON,10,0,999,A,B).
                if (_fifo_file.Length > 0)
                {
                    sb.AppendFormat("SCOPE(ON,{0},\"{1}\",{2},{3}", _period, _fifo_file, _fifo_length, _fifo_samples);
                } else {
                    sb.AppendFormat("SCOPE(ON,{0},{1},{2}", _period, _startAddress, _endAddress);
                }
                foreach (string paramInfo in _paramInfos)
                {
                    sb.Append(',');
                    sb.Append(paramInfo);
                }

                sb.Append(')');
                return sb.ToString();
            }
        }

        /// <summary>
        /// Execute SCOPE_ON command
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="info"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool ExecuteOn(CommandQueue commandQueue, ref Info_t info, ICommunicationsContext context)
        {
            var command = info.ConstructCommand();
            // A null command means the arguments were unusable; the error goes into the context
            // and nothing is sent.
            if (command == null)
            {
                context.Error.Add(new ErrorContext.MinoLinError(Jalvador.CommunicationsLibrary.Properties.Resources.StrSCOPE_ON_InvalidArguments));
                return false;
            }
            return Execute(commandQueue, command, context);
        }

        /// <summary>
        /// Execute SCOPE_OFF command
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool ExecuteOff(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Execute(commandQueue, "SCOPE(OFF)", context);
        }
    }
}

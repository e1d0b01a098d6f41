/*
 * Makes an MCExecData expression writable: the constructor always asks the base to wrap it as
 * ?expr;, and SetValue turns that into an assignment of the new value and runs it synchronously on
 * the server.
 */
using System;
using Jalvador.TECP;
using System.Diagnostics.CodeAnalysis;

namespace Jalvador.HMI.Support {
	/// <summary>
	/// An executable data point that also can be written
	/// </summary>
	class MCExecDataWritable : MCExecData {

		public MCExecDataWritable(string execString, int start, int len, ComponentMetadata owner, uint extraTimeout) :
			base(execString, start, len, true, owner, extraTimeout) {
		}
		
		//////////////////////////////////////////////////////////////////////
		
		public override int SetValue(object value) {

            // A null or TGD.UndefinedValue value sends nothing and still returns 0.
            if (value != null && value != TGD.UndefinedValue)
            {
                // AddUiRefs drops the leading ? and trailing ; before appending =value, so ?X;
                // with 5 becomes X=5.
                string execString = AddUiRefs(value.ToString());

                TelteRix.WriteLine("MCExec: executing ({0})", execString);

                object val = null;
                TECPErrorCode err = TECPErrorCode.NO_ERROR;
                string reason;
                // Waits up to the shared transmit timeout plus this instance's extra timeout.
                err = SharedEnvironment.Instance.Dynamic.TECPClient.Execute(execString, ref val, TECPClient.SyncMode.SYNC_TIMEOUT, SharedEnvironment.Instance.TransmitTimeout + m_ExtraTimeout, out reason);
                if (err != TECPErrorCode.NO_ERROR)
                {
                    throw new TGDRuntimeExecException(String.Format("Executing '{0}' failed: ({1}) {2}", execString, err, reason), reason);
                }
            }
			return 0;
		}
	}
}

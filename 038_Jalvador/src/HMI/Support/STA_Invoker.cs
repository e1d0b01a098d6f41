/*
 * Runs a delegate in a single-threaded apartment: inline unless the caller is MTA, else on a new
 * STA thread joined before returning.
 */
using System.Threading;

namespace Jalvador.HMI.Support
{
	public static class STA_Invoker
	{
		public static void Invoke(ThreadStart action)
		{
			// MessageBox-related stuff requires STA thread
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
			{
				Thread t = new Thread(action);
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
				t.Join();
			}
			else
				action.Invoke();
		}
	}
}

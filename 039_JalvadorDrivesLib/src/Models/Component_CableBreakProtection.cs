/*
 * Defines the cable break protection drive component and a scoped helper that raises its timeout
 * across a whole module tree. Constructing BreakProtectionTimeout puts the drive's advanced
 * component into high authority, then walks the drive and its sub-modules depth first. On each
 * module that has the component it calls IncreaseBreakProtectionTimeout and records the returned
 * original value. Disposing the helper hands each recorded value back to
 * RestoreBreakProtectionTimeout, so it is meant to wrap work that needs the longer timeout in a
 * using block.
 */
using System;
using System.Collections.Generic;

using Jalvador.DrivesLib.Properties;
using static Jalvador.SharedLibrary.CancelableOperation;

namespace Jalvador.DrivesLib.Models
{
	public abstract class Component_CableBreakProtection : DriveComponent
	{
		/// <summary>
		/// True if cable break protection is activated
		/// </summary>
		public abstract bool BreakProtectionActivated { get; set; }
		public abstract void TurnOnOffSafetyOperation(bool turnOn, Jalvador.CommunicationsLibrary.ICommunicationsContext context);
		public abstract string IncreaseBreakProtectionTimeout(Jalvador.CommunicationsLibrary.ICommunicationsContext context);
		public abstract void RestoreBreakProtectionTimeout(string oldValue, Jalvador.CommunicationsLibrary.ICommunicationsContext context);

		public override string HelpKeyword
			=> "MotionPerfect/EtherCAT_Drive_Cable_Break_Protection";

		public Component_CableBreakProtection(Module module) : base(Localizable.StrCableBreakProtection, module)
		{
		}

		public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// Max comms timeout support once cable break protection is on
		/// </summary>
		public class BreakProtectionTimeout : IDisposable
		{
			private Jalvador.CommunicationsLibrary.ICommunicationsContext _context;
			/// <summary>
			/// Maps each changed component to the value it returned before the increase; an empty
			/// value means nothing is restored for it.
			/// </summary>
			private Dictionary<Component_CableBreakProtection, string> _components = new Dictionary<Component_CableBreakProtection, string>();

			public BreakProtectionTimeout(Module module, Jalvador.CommunicationsLibrary.ICommunicationsContext oc)
			{
				_context = oc;

				var drive = module.Drive;
				var compAdvanced = drive.GetComponent<Component_Advanced>();
				// Entered before the traversal below changes any timeout.
				compAdvanced.EnterHighAuthority(true);

				TraverseModules(drive);
			}

			/// <summary>
			/// recursively find all component that is inheads Component_CableBreakProtection
			/// and store the original values
			/// </summary>
			/// <param name="root">Root Component</param>
			private void TraverseModules(Module root)
			{
				var brkProtection = root.GetComponent<Component_CableBreakProtection>();
				if (brkProtection != null)
				{
					string originalValue = string.Empty;
					try
					{
						originalValue = brkProtection.IncreaseBreakProtectionTimeout(_context);
					}
					catch(Exception ex)
					{
						// A failure partway through restores every component recorded so far, then
						// throws a new exception with the failed call's message and inner
						// exception, so the constructor never returns with a half-applied change.
						Dispose();
						// Restore the values changed so far and re-throw to the caller
						throw new Exception(ex.Message, ex.InnerException);
					}
					_components[brkProtection] = originalValue;
				}

				if(root.Modules != null)
				{
					foreach(var module in root.Modules)
					{
						TraverseModules(module);
					}
				}
			}

			public void Dispose()
			{
				Exception firstError = null;
				foreach(var brkProtection in _components.Keys)
				{
					var originalValue = _components[brkProtection];
					if (!string.IsNullOrEmpty(originalValue))
					{
						try
						{
							brkProtection.RestoreBreakProtectionTimeout(originalValue, _context);
						}
						catch(Exception ex)
						{
							// Restoring carries on past failures so every component gets its
							// attempt; only the first error is rethrown, after the map is cleared
							// so a second Dispose does nothing.
							if (firstError == null)
								firstError = ex;
						}
					}
				}

				_components.Clear();

				if (firstError != null)
					throw new Exception(firstError.Message, firstError);
			}
		}
	}
}

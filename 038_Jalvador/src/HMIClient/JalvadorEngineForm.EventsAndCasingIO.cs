/*
 * Turns controller event records into page events and drives the casing's digital outputs through
 * the controller connection. Each Raise_ method copies an event's fields into the form's mc*
 * fields and then has Invoke_Event call the matching Invoke_ method on every asynchronous events
 * provider, so handlers take their data from those shared fields rather than from arguments. The
 * Has_*_Listener properties ask the same providers whether anyone wants an event. The casing
 * methods build their command strings from the configuration on first use, cache them in fields
 * and run them through the TECP client. Display sizing, the system information and address
 * dialogs, timing tools for debugging and disposal complete the part.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using Jalvador.HMI.Support;
using Jalvador.TECP;
using System.Collections.Generic;
using Jalvador.HMIClient.Inspector;

#pragma warning disable 0169 // 'field' is never used

namespace Jalvador.HMIClient
{
	internal partial class JalvadorEngineForm : System.Windows.Forms.Form, ISpyPrmblk, ITECPErrorCallback, IJalvadorReconnectionListener, ITECPFileTransCallback, IDynamicEnvironment
	{
		#region ISpyPrmblk Members

		#region mcProgramStateChanged

		/// <summary>
		/// Does not check for a listener first. With no page selected the event is dropped and the
		/// mc* fields keep their earlier values.
		/// </summary>
		private void Raise_mcProgramStateChanged (Event9Process evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE    = evt.rawMessage;
				mcPROCESS        = evt.process;
				mcPROGRAM        = evt.program;
				mcPROGRAM_LINE   = evt.line;
				mcPROGRAM_STATE  = evt.state;
				mcPROGRAM_ERROR  = evt.error;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{
						h.Invoke_mcProgramStateChanged ();
					}
				);
			}
		}

		#endregion

		#region mcRobotMessage

		/// <summary>
		/// Combines the five robot listener flags. The non-short-circuit | reads all five
		/// properties of a provider, and Has_Listener stops at the first provider that reports any
		/// of them.
		/// </summary>
		internal bool Has_mcRobotMessage_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{
							return   h.Has_mcRobotModified_Listener
									| h.Has_mcRobotMoved_Listener
									| h.Has_mcRobotItemActivated_Listener
									| h.Has_mcRobotItemModified_Listener
									| h.Has_mcRobotItemDeleted_Listener;
						}
					);
				}
				return false;
			}
		}

		#endregion

		#region mcRobotModified

		/// <summary>
		/// Same pattern as the other Has_*_Listener properties: false without a selected page,
		/// otherwise true as soon as one provider reports the listener.
		/// </summary>
		internal bool Has_mcRobotModified_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcRobotModified_Listener; }
					);
				}
				return false;
			}
		}

		/// <summary>
		/// Copies the robot index, table offset, type and all six axis values before handlers run,
		/// so they see one consistent robot record.
		/// </summary>
		private void Raise_mcRobotModified (Event9RobotModified evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE       = evt.rawMessage;
				mcROBOT_INDEX       = evt.robotIndex;
				mcROBOT_TABLE_OFFSET= evt.tableOffset;
				mcROBOT_TYPE        = evt.robotType;
				mcROBOT_AXIS1       = evt.axis1;
				mcROBOT_AXIS2       = evt.axis2;
				mcROBOT_AXIS3       = evt.axis3;
				mcROBOT_AXIS4       = evt.axis4;
				mcROBOT_AXIS5       = evt.axis5;
				mcROBOT_AXIS6       = evt.axis6;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcRobotModified (); }
				);
			}
		}
        #endregion

		#region mcRobotMoved

		internal bool Has_mcRobotMoved_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcRobotMoved_Listener; }
					);
				}
				return false;
			}
		}

		/// <summary>
		/// Also overwrites mcPROCESS, mcPROGRAM and mcPROGRAM_LINE, which are shared with the
		/// program state event. mcPROGRAM_STATE and mcPROGRAM_ERROR are left untouched and keep the
		/// values of the last state change.
		/// </summary>
		private void Raise_mcRobotMoved (Event9RobotMoved evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE                = evt.rawMessage;
				mcPROCESS                    = evt.process;
				mcPROGRAM                    = evt.program;
				mcPROGRAM_LINE               = evt.line;
				mcROBOT_INDEX                = evt.robot_index;
				mcROBOT_TYPE                 = evt.robot_type;
				mcROBOT_MOVE_TYPE            = evt.move_type;
				mcROBOT_MOVE_TARGET_INDEX    = evt.t1_index;
				mcROBOT_MOVE_TARGET_NAME     = evt.t1_name;
				mcROBOT_MOVE_TARGET2_INDEX   = evt.t2_index;
				mcROBOT_MOVE_TARGET2_NAME    = evt.t2_name;
				mcROBOT_MOVE_SPEED           = evt.speed;
				mcROBOT_TOOL_INDEX           = evt.TO_index;
				mcROBOT_TOOL_NAME            = evt.TO_name;
				mcROBOT_OBJECT_FRAME_INDEX   = evt.OF_index;
				mcROBOT_OBJECT_FRAME_NAME    = evt.OF_name;
				mcROBOT_ROBOT_FRAME_INDEX    = evt.RF_index;
				mcROBOT_ROBOT_FRAME_NAME     = evt.RF_name;
				mcROBOT_CONFIG               = evt.robot_config;
				mcROBOT_MOVE_PRECISION       = evt.precision;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcRobotMoved (); }
				);
			}
		}

		#endregion

		#region mcRobotItemActivated

		internal bool Has_mcRobotItemActivated_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcRobotItemActivated_Listener; }
					);
				}
				return false;
			}
		}

		private void Raise_mcRobotItemActivated (Event9RobotItemActivated evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE                = evt.rawMessage;
				mcROBOT_ITEM_INDEX           = evt.index;
				mcROBOT_ITEM_TYPE            = evt.type;
				// The event's single axis value goes into mcROBOT_AXIS1. Handlers for this event
				// read it there, and AXIS2 to AXIS6 keep whatever an earlier event left in them.
				mcROBOT_AXIS1                = evt.axis;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcRobotItemActivated (); }
				);
			}
		}

		#endregion

		#region mcRobotItemModified

		internal bool Has_mcRobotItemModified_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcRobotItemModified_Listener; }
					);
				}
				return false;
			}
		}

		/// <summary>
		/// Fills the item's name and its six coordinates x, y, z, u, v and w in addition to its
		/// index and type.
		/// </summary>
		private void Raise_mcRobotItemModified (Event9RobotItemModified evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE       = evt.rawMessage;
				mcROBOT_ITEM_INDEX  = evt.index;
				mcROBOT_ITEM_TYPE   = evt.type;
				mcROBOT_ITEM_NAME   = evt.name;
				mcROBOT_ITEM_X = evt.x;
				mcROBOT_ITEM_Y = evt.y;
				mcROBOT_ITEM_Z = evt.z;
				mcROBOT_ITEM_U = evt.u;
				mcROBOT_ITEM_V = evt.v;
				mcROBOT_ITEM_W = evt.w;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcRobotItemModified (); }
				);
			}
		}

		#endregion

		#region Has_mcRobotItemDeleted_Listener

		internal bool Has_mcRobotItemDeleted_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcRobotItemDeleted_Listener; }
					);
				}
				return false;
			}
		}

		/// <summary>
		/// Carries a second index in mcROBOT_ITEM_INDEX2. Only the type and the two indices are
		/// refreshed, so the item name and coordinates remain from earlier events.
		/// </summary>
		private void Raise_mcRobotItemDeleted (Event9RobotItemDeleted evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE       = evt.rawMessage;
				mcROBOT_ITEM_TYPE   = evt.type;
				mcROBOT_ITEM_INDEX  = evt.index;
				mcROBOT_ITEM_INDEX2 = evt.index2;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcRobotItemDeleted (); }
				);
			}
		}

		#endregion

		#region mcUserMessage

		internal bool Has_mcUserMessage_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcUserMessage_Listener; }
					);
				}
				return false;
			}
		}

		/// <summary>
		/// Also reached from Channel9Message, which builds an Event9User whose raw message and
		/// message are the same text.
		/// </summary>
		private void Raise_mcUserMessage (Event9User evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE = evt.rawMessage;
				mcUSER_MESSAGE = evt.message;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcUserMessage (); }
				);
			}
		}
        #endregion

		#region mcProgramCompiled

		internal bool Has_mcProgramCompiled_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcProgramCompiled_Listener; }
					);
				}
				return false;
			}
		}

		/// <summary>
		/// Writes the compiled program's name into the same mcPROGRAM field that the program state
		/// and robot move events use.
		/// </summary>
		private void Raise_mcProgramCompiled (Event9ProgramCompiled evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE    = evt.rawMessage;
				mcPROGRAM        = evt.programName;
				mcPROGRAM_COMPILED = evt.compiled;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcProgramCompiled (); }
				);
			}
		}

		#endregion

		#region mcGlobalAdded

		internal bool Has_mcGlobalAdded_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcGlobalAdded_Listener; }
					);
				}
				return false;
			}
		}

		private void Raise_mcGlobalAdded (Event9GlobalAdded evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE    = evt.rawMessage;
				mcGLOBAL_NAME    = evt.globalName;
				mcGLOBAL_VALUE   = evt.globalValue;
				mcIS_GLOBAL      = evt.isGlobal;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcGlobalAdded (); }
				);
			}
		}

		#endregion

		#region mcGlobalDeleted

		internal bool Has_mcGlobalDeleted_Listener
		{
			get
			{
				Page page = GetSelectedPage ();
				if (page != null)
				{
					return Has_Listener (
						delegate (IAsyncEventsProvider h)
						{ return h.Has_mcGlobalDeleted_Listener; }
					);
				}
				return false;
			}
		}

		/// <summary>
		/// Does not touch mcGLOBAL_VALUE, so after a deletion that field still holds the value from
		/// the last added global.
		/// </summary>
		private void Raise_mcGlobalDeleted (Event9GlobalDeleted evt)
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				mcRAW_MESSAGE    = evt.rawMessage;
				mcGLOBAL_NAME    = evt.globalName;
				mcIS_GLOBAL      = evt.isGlobal;

				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcGlobalDeleted (); }
				);
			}
		}

		#endregion

		#endregion ISpyPrmblk Members

		#region MountedChanged

		/// <summary>
		/// Does not raise the event directly. It only posts a window message, so the notification
		/// is handled later through the form's message queue.
		/// </summary>
		private void OnMountedChanged (Object sender, System.EventArgs e)
		{
			RequestMountedChanged ();
		}

		private void RequestMountedChanged ()
		{
			// Without a window handle there is nothing to post to, so the request is skipped. Any
			// exception from the post is swallowed.
			if (m_hwd != IntPtr.Zero)
			{
				try
				{
					Win32.PostMessage (m_hwd, 1226u, IntPtr.Zero, IntPtr.Zero);
				}
				catch { }
			}
		}

		/// <summary>
		/// Unlike the Raise_ methods, checks for a MountedChanged listener before dispatching, so
		/// no call is queued when nobody listens.
		/// </summary>
		private void InvokeMountedChanged ()
		{
			Page page = GetSelectedPage ();
			if (page != null)
			{
				if (Has_Listener (
					delegate (IAsyncEventsProvider h)
					{ return h.Has_MountedChanged_Listener; }))
				{
					Invoke_Event (
						delegate (IAsyncEventsProvider h)
						{ h.Invoke_MountedChanged (); }
					);
				}
			}
		}

		#endregion

		#region Support funcs

		/// <summary>
		/// Puts every mc* field into a "no value" state: -1 for indices, axes, coordinates and
		/// types, empty strings for text, 0 for move speed and precision, and false for the command
		/// error continue flag.
		/// </summary>
		private void ResetGlobalVariables ()
		{
			mcPROCESS = -1;
			mcPROGRAM = string.Empty;
			mcPROGRAM_ERROR = string.Empty;
			mcPROGRAM_LINE = -1;
			mcPROGRAM_STATE = string.Empty;
			mcRAW_MESSAGE = string.Empty;

			mcROBOT_AXIS1 = -1;
			mcROBOT_AXIS2 = -1;
			mcROBOT_AXIS3 = -1;
			mcROBOT_AXIS4 = -1;
			mcROBOT_AXIS5 = -1;
			mcROBOT_AXIS6 = -1;
			mcROBOT_CONFIG = -1;
			mcROBOT_INDEX = -1;
			mcROBOT_ITEM_INDEX = -1;
			mcROBOT_ITEM_INDEX2 = -1;
			mcROBOT_ITEM_NAME = string.Empty;
			mcROBOT_ITEM_TYPE = string.Empty;

			mcROBOT_ITEM_U = -1;
			mcROBOT_ITEM_V = -1;
			mcROBOT_ITEM_W = -1;
			mcROBOT_ITEM_X = -1;
			mcROBOT_ITEM_Y = -1;
			mcROBOT_ITEM_Z = -1;
			mcROBOT_MOVE_PRECISION = 0;
			mcROBOT_MOVE_SPEED = 0;
			mcROBOT_MOVE_TARGET_INDEX = -1;
			mcROBOT_MOVE_TARGET_NAME = string.Empty;
			mcROBOT_MOVE_TARGET2_INDEX = -1;
			mcROBOT_MOVE_TARGET2_NAME = string.Empty;
			mcROBOT_MOVE_TYPE = -1;
			mcROBOT_OBJECT_FRAME_INDEX = -1;
			mcROBOT_OBJECT_FRAME_NAME = string.Empty;
			mcROBOT_ROBOT_FRAME_INDEX = -1;
			mcROBOT_ROBOT_FRAME_NAME = string.Empty;
			mcROBOT_TABLE_OFFSET = -1;
			mcROBOT_TOOL_INDEX = -1;
			mcROBOT_TOOL_NAME = string.Empty;
			mcROBOT_TYPE = -1;

			mcUSER_MESSAGE = string.Empty;

			mcCMD_ERROR_MESSAGE = string.Empty;
			mcCMD_ERROR_CONTINUE = false;
		}

		/// <summary>
		/// A non-empty fixed size from the page manager overrides the requested size. The chosen
		/// size is stored in m_ScreenW/m_ScreenH, which the system information dialog shows.
		/// </summary>
		internal void SetDisplaySize (Size size)
		{
			if (!m_PageManager.FixedSize.IsEmpty)
			{
				size = m_PageManager.FixedSize;
			}

			m_ScreenW = size.Width;
			m_ScreenH = size.Height;

			if (PageManager != null)
			{
				PageManager.ClientSize = size; // use client size directly
			}

			// If connected to the controller tell it about the client area available for display
			if (m_TECPClient != null)
			{
				// The controller receives the width and height as 16-bit values.
				m_TECPClient.SetScreenSize ((short)size.Width, (short)size.Height);
			}

			// Processes the pending window messages so the resize takes effect before the method
			// returns.
			Application.DoEvents ();
		}

		private void OnSystemInformation_Clicked (Object sender, System.EventArgs e)
		{
			// Shown modally and given the owner's TopMost setting so it is not hidden behind a
			// top-most owner.
			SystemInformationForm form = new SystemInformationForm (m_ScreenW, m_ScreenH);
			form.Owner = this.TopLevelControl as Form;
			form.TopMost = form.Owner.TopMost;
			Utilities.CenterForm (form);
			form.ShowDialog ();
		}

		#endregion Support funcs

		#region Casing IO

		public bool IsCasingIOEnabled
		{
			get { return m_Config.CasingIOEnable; }
		}

		/// <summary>
		/// Reads the four configured digital outputs in one request. All three out values start as
		/// null and stay null for signals whose channel is configured negative. Returns false when
		/// casing IO is disabled, when the request fails, or when the reply is not exactly four 0/1
		/// digits separated by commas. Example: the reply "1,0,1,1" with every signal active-high
		/// gives emergencyStop true, demandButton false and keyPosition 3.
		/// </summary>
		public bool FetchCasingIOStates (out bool? emergencyStop, out bool? demandButton, out int? keyPosition)
		{
			emergencyStop = null;
			demandButton = null;
			keyPosition = null;

			JalvadorEngineConfig config = m_Config;
			if (!config.CasingIOEnable)
			{
				return false;
			}

			object reply = null;
			// Do not notify error callback in case of error!
			if (cmdFetchAll == null)
			{
				// Built once and cached in cmdFetchAll, so later configuration changes do not
				// alter it. Negative channels are clamped to 0 to keep the command well-formed,
				// and their results are ignored below. The quoted commas between the READ_OP calls
				// produce the comma-separated reply checked later.
				cmdFetchAll = string.Format ("?READ_OP({0});\",\";READ_OP({1});\",\";READ_OP({2});\",\";READ_OP({3});",
											 Math.Max (config.CasingIOEmergencyStop, 0),
											 Math.Max (config.CasingIODemandButton, 0),
											 Math.Max (config.CasingIOKeyPosition1, 0),
											 Math.Max (config.CasingIOKeyPosition2, 0));
			}
			TECPErrorCode err = TECPErrorCode.NO_ERROR;
			string message;
			try
			{
				// The inspector's execute logging is switched off around this request, and the
				// finally block switches it back on even if Execute throws.
				InspectorForm.ExecuteLogDisable ();
				err = m_TECPClient.Execute (cmdFetchAll, ref reply, TECPClient.SyncMode.SYNC_TIMEOUT, m_Config.Timeout, out message);
			}
			finally
			{
				InspectorForm.ExecuteLogEnable ();
			}

			if (err != TECPErrorCode.NO_ERROR)
			{
				TelteRix.WriteLine (string.Format ("Retrieving digital outputs for casing failed: ({0}) {1}", err, message));
				return false;
			}

			// A reply that is not a string is logged as its ToString text, or as "<null>" when
			// there is no reply at all.
			string value = reply as String;
			if (value == null)
			{
				TelteRix.WriteLine ("Unexpected result when retrieving digital oputputs for casing: " + (reply == null ? "<null>" : reply.ToString ()));
				return false;
			}

			// Requires the exact form digit, comma, digit, comma, digit, comma, digit, so the
			// digits can be read by their fixed positions 0, 2, 4 and 6.
			if (value.Length != 7 ||
				(value[0] != '0' && value[0] != '1') ||
				value[1] != ',' ||
				(value[2] != '0' && value[2] != '1') ||
				value[3] != ',' ||
				(value[4] != '0' && value[4] != '1') ||
				value[5] != ',' ||
				(value[6] != '0' && value[6] != '1'))
			{
				TelteRix.WriteLine ("Expected four comma separated integers when retrieving digital oputputs for casing: " + value);
				return false;
			}

			if (config.CasingIOEmergencyStop >= 0)
			{
				// The != between the output level and the active-low flag works as an XOR: with
				// active-low set, an output at '0' reports true.
				emergencyStop = (value[0] != '0') != config.CasingIOEmergencyStopActiveLow;
			}

			if (config.CasingIODemandButton >= 0)
			{
				demandButton = (value[2] != '0') != config.CasingIODemandButtonActiveLow;
			}

			if (config.CasingIOKeyPosition1 >= 0 && config.CasingIOKeyPosition2 >= 0)
			{
				// The key position is a two-bit value with the first output worth 1 and the second
				// worth 2, giving 0 to 3. It is reported only when both channels are configured.
				// Example: active-high, first '0' and second '1' gives 2.
				keyPosition = ((value[4] != '0') != config.CasingIOKeyPosition1ActiveLow ? 1 : 0) +
					((value[6] != '0') != config.CasingIOKeyPosition2ActiveLow ? 2 : 0);
			}

			return true;
		}

		/// <summary>
		/// Does nothing when casing IO is disabled or no emergency stop channel is configured. The
		/// activate and deactivate commands are cached separately. For an active-low channel,
		/// activating writes 0 and deactivating writes 1.
		/// </summary>
		public void SetEmergencyStop (bool active)
		{
			JalvadorEngineConfig config = m_Config;

			if (!config.CasingIOEnable || config.CasingIOEmergencyStop < 0)
			{
				return;
			}

			if (active)
			{
				if (cmdEmergencyStopActivate == null)
				{
					cmdEmergencyStopActivate = string.Format ("OP({0},{1})", config.CasingIOEmergencyStop, config.CasingIOEmergencyStopActiveLow ? 0 : 1);
				}
			}
			else
			{
				if (cmdEmergencyStopDeactivate == null)
				{
					cmdEmergencyStopDeactivate = string.Format ("OP({0},{1})", config.CasingIOEmergencyStop, config.CasingIOEmergencyStopActiveLow ? 1 : 0);
				}
			}

			object extraReply = null;
			string message;
			// Runs with ASYNC_TIMEOUT. A failure is only logged, and callers get no result.
			TECPErrorCode err = TECPClient.Execute (
				active ? cmdEmergencyStopActivate : cmdEmergencyStopDeactivate,
				ref extraReply,
				TECPClient.SyncMode.ASYNC_TIMEOUT,
				m_Config.Timeout,
				out message);

			if (err != TECPErrorCode.NO_ERROR)
			{
				TelteRix.WriteLine (string.Format ("Setting emergency stop failed: ({0}) {1}", err, message));
			}
		}

		/// <summary>
		/// Same scheme as SetEmergencyStop, for the demand button channel and its own active-low
		/// flag.
		/// </summary>
		public void SetDemandButton (bool active)
		{
			JalvadorEngineConfig config = m_Config;

			if (!config.CasingIOEnable || config.CasingIODemandButton < 0)
			{
				return;
			}

			if (active)
			{
				if (cmdDemandButtonActivate == null)
				{
					cmdDemandButtonActivate = string.Format ("OP({0},{1})", config.CasingIODemandButton, config.CasingIODemandButtonActiveLow ? 0 : 1);
				}
			}
			else
			{
				if (cmdDemandButtonDeactivate == null)
				{
					cmdDemandButtonDeactivate = string.Format ("OP({0},{1})", config.CasingIODemandButton, config.CasingIODemandButtonActiveLow ? 1 : 0);
				}
			}

			object extraReply = null;
			string message;
			TECPErrorCode err = TECPClient.Execute (
				active ? cmdDemandButtonActivate : cmdDemandButtonDeactivate,
				ref extraReply,
				TECPClient.SyncMode.ASYNC_TIMEOUT,
				m_Config.Timeout,
				out message);

			if (err != TECPErrorCode.NO_ERROR)
			{
				TelteRix.WriteLine (string.Format ("Setting demand button failed: ({0}) {1}", err, message));
			}
		}

		/// <summary>
		/// Encodes the position on the two key outputs to match FetchCasingIOStates: 2 drives only
		/// the second output active, 1 only the first, and any other value, including 3, drives
		/// both inactive, which reads back as 0. Both writes are joined with ':' into one command.
		/// Each variant is cached after its first use.
		/// </summary>
		public void SetKeyPosition (int position)
		{
			JalvadorEngineConfig config = m_Config;

			if (!config.CasingIOEnable || config.CasingIOKeyPosition1 < 0 || config.CasingIOKeyPosition2 < 0)
			{
				return;
			}

			String cmd;
			if (position == 2)
			{
				if (cmdSetKeyPosition2 == null)
				{
					cmdSetKeyPosition2 = string.Format ("OP({0},{1}):OP({2},{3})",
						config.CasingIOKeyPosition1, config.CasingIOKeyPosition1ActiveLow ? 1 : 0,
						config.CasingIOKeyPosition2, config.CasingIOKeyPosition2ActiveLow ? 0 : 1);
				}

				cmd = cmdSetKeyPosition2;
			}
			else if (position == 1)
			{
				if (cmdSetKeyPosition1 == null)
				{
					cmdSetKeyPosition1 = string.Format ("OP({0},{1}):OP({2},{3})",
						config.CasingIOKeyPosition1, config.CasingIOKeyPosition1ActiveLow ? 0 : 1,
						config.CasingIOKeyPosition2, config.CasingIOKeyPosition2ActiveLow ? 1 : 0);
				}

				cmd = cmdSetKeyPosition1;
			}
			else
			{
				if (cmdSetKeyPosition0 == null)
				{
					cmdSetKeyPosition0 = string.Format ("OP({0},{1}):OP({2},{3})",
						config.CasingIOKeyPosition1, config.CasingIOKeyPosition1ActiveLow ? 1 : 0,
						config.CasingIOKeyPosition2, config.CasingIOKeyPosition2ActiveLow ? 1 : 0);
				}

				cmd = cmdSetKeyPosition0;
			}

			object extraReply = null;
			string message;
			TECPErrorCode err = TECPClient.Execute (cmd, ref extraReply, TECPClient.SyncMode.ASYNC_TIMEOUT, m_Config.Timeout, out message);

			if (err != TECPErrorCode.NO_ERROR)
			{
				TelteRix.WriteLine (string.Format ("Setting key position failed: ({0}) {1}", err, message));
			}
		}

		#endregion Casing IO

		#region IDynamicEnvironment Members

		/// <summary>
		/// Assigns only when the size differs from the current client size.
		/// </summary>
		public void SetClientSize (Size size)
		{
			if (ClientSize != size)
				ClientSize = size;
		}

		/// <summary>
		/// The fixed size is always stored, and SetDisplaySize uses it. An empty size clears it
		/// without resizing anything, so later display sizes come from the callers again.
		/// </summary>
		public void SetFixedClientSize (Size size)
		{
			m_PageManager.FixedSize = size;
			if (!size.IsEmpty)
			{
				if (m_FrontPanel != null)
					m_FrontPanel.Size = size;
				SetClientSize (size);
			}
		}

		#endregion

		#region FastUI

		/// <summary>
		/// Opens the address form without blocking. It is skipped while MCAddressForm.Instance is
		/// non-null, so at most one such form is opened from here.
		/// </summary>
		internal void DisplayMCAdderssFastUI ()
		{
			if (MCAddressForm.Instance == null)
			{
				MCAddressForm form = new MCAddressForm (null, MC_ADDRESS);
				form.Owner = this.TopLevelControl as Form;
				form.TopMost = form.Owner.TopMost;
				Utilities.CenterForm (form);
				form.Show ();
			}
		}

		#endregion

		#region DEBUG

		/// <summary>
		/// For more than five values, drops one lowest and one highest before averaging with
		/// integer division. Example: 10, 12, 11, 50, 9, 13 sum to 105; removing 9 and 50 leaves 46
		/// over 4, shown as 11. The title count is the original number of values.
		/// </summary>
		private void DbgDisplayMeasurements (List<int> measurements)
		{
			if (measurements.Count > 0)
			{
				// Calculate average skipping lowest and highest value unless there are very few values
				int sum = 0;
				int lowest = -1;
				int highest = -1;
				int i;

				for (i = 0; i < measurements.Count; i++)
				{
					if (lowest < 0 || measurements[lowest] > measurements[i])
						lowest = i;
					if (highest < 0 || measurements[highest] < measurements[i])
						highest = i;
					sum += measurements[i];
				}

				int n = measurements.Count;

				// lowest equals highest only when all values are equal, since the strict
				// comparisons keep the first index for both. Then nothing is removed.
				if (n > 5 && lowest != highest)
				{
					sum -= measurements[lowest];
					sum -= measurements[highest];
					n -= 2;
				}

				if (n > 0)
				{
					sum /= n;
				}

				MessageBox.Show (string.Format ("Average of {0} : {1}", measurements.Count, sum), "Result");
			}
		}

		/// <summary>
		/// Times blocks of 1000 synchronous executions of a test call in milliseconds from
		/// Environment.TickCount. Retry runs another block. The first error ends that block's loop,
		/// shows the message and stops, and the average of the completed blocks is then shown.
		/// </summary>
		private void OnDebugConnected_EXEC (Object sender, EventArgs e)
		{
			if (Connected)
			{
				string message = string.Empty;
				uint t = 1000U;
				int n = 1000;
				TECPErrorCode err = TECPErrorCode.NO_ERROR;
				string cmds = "?basictestfunc()";
				object reply = null;
				List<int> measurements = new List<int> (256);

				int startTick;
				int i;
				int diff;
				do
				{
					startTick = Environment.TickCount;
					for (i = 0; i < n && err == 0; i++)
					{
						err = m_TECPClient.Execute (cmds, ref reply, TECPClient.SyncMode.SYNC_TIMEOUT, t, out message);
					}
					diff = Environment.TickCount - startTick;
					if (err != TECPErrorCode.NO_ERROR)
					{
						MessageBox.Show ("Error:  " + message);
						break;
					}
					measurements.Add (diff);
				} while (MessageBox.Show ("Took:  " + diff, "Done", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Retry);

				DbgDisplayMeasurements (measurements);
			}
		}

		/// <summary>
		/// Sets up parameter block 0 with variable indices 0 and 1, then times blocks of 1000
		/// synchronous ParamBlockP3 reads into a reusable 64-entry array. Only the result of the
		/// ParamBlockP0 call decides whether timing starts.
		/// </summary>
		private void OnDebugConnected_POLL (Object sender, EventArgs e)
		{
			if (Connected)
			{
				string message;
				ArrayList indicesVars = new ArrayList ();
				indicesVars.Add (0);
				indicesVars.Add (1);
				uint t = 1000U;
				int n = 1000;
				TECPErrorCode err = m_TECPClient.ParamBlockP8 (0, TECPClient.SyncMode.SYNC_TIMEOUT, t, out message);
				err = m_TECPClient.ParamBlockP0 (0, 2, null, -1, indicesVars, TECPClient.SyncMode.SYNC_TIMEOUT, t, out message);
				if (err != 0)
				{
					MessageBox.Show ("Error:  " + message);
					return;
				}

				List<int> measurements = new List<int> (256);
				TECPParamBlockValue[] values = new TECPParamBlockValue[64];
				int outLength;
				int startTick;
				int i;
				int diff;
				do
				{
					startTick = Environment.TickCount;
					for (i = 0; i < n && err == 0; i++)
					{
						err = m_TECPClient.ParamBlockP3 (0, -1, ref values, out outLength, TECPClient.SyncMode.SYNC_TIMEOUT, t, out message);
					}
					diff = Environment.TickCount - startTick;
					if (err != TECPErrorCode.NO_ERROR)
					{
						MessageBox.Show ("Error:  " + message);
						break;
					}
					measurements.Add (diff);
				} while (MessageBox.Show ("Took:  " + diff, "Done", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Retry);
				DbgDisplayMeasurements (measurements);
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// m_isDisposing is set before OnDisposing runs, so code it triggers can tell that shutdown
		/// is in progress. base.Dispose is called whether or not disposing is true.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				m_isDisposing = true;

				OnDisposing ();

				if (components != null)
				{
					components.Dispose ();
				}
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Page events

		/// <summary>
		/// Raised on the UI thread just before the pages of a newly loaded design are shown.
		/// </summary>
		public event EventHandler LockScreenNotice;

		/// <summary>
		/// Null when there is no page manager or no selected page. Every Raise_ method and
		/// Has_*_Listener property checks for this null.
		/// </summary>
		private Page GetSelectedPage ()
		{
			return m_PageManager != null ? m_PageManager.SelectedPage : null;
		}

		/// <summary>
		/// Calls the handler for the selected page and each panel that provides asynchronous
		/// events, on the UI thread.
		/// </summary>
		private void Invoke_Event (InvokeEventDelegate handler)
		{
			// Off the UI thread the call is re-posted with BeginInvoke and returns at once, so the
			// caller does not wait for the handlers. The mc* fields are read by handlers when they
			// eventually run.
			if (NeedsInvoke)
			{
				BeginInvoke (new Action<InvokeEventDelegate> (Invoke_Event), handler);
				return;
			}
			foreach (IAsyncEventsProvider provider in m_PageManager.GetAsyncEventsProviders ())
				handler (provider);
		}

		/// <summary>
		/// True when the check is true for any provider of asynchronous events.
		/// </summary>
		private bool Has_Listener (PropCheckerDelegate check)
		{
			// Runs on the calling thread without marshalling and returns false when there are no
			// providers.
			foreach (IAsyncEventsProvider provider in m_PageManager.GetAsyncEventsProviders ())
			{
				if (check (provider))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Receives the controller's channel 9 messages (AR1). Each message reaches the page as
		/// the raw message and as a user message; a null array means a message came in a format
		/// that could not be read.
		/// </summary>
		private void Channel9Message (string[] messages)
		{
			// A null array is logged and ignored, and null entries inside the array are skipped
			// one by one.
			if (messages == null)
			{
				TelteRix.WriteLine ("Channel9: unreadable message");
				return;
			}
			foreach (string message in messages)
			{
				if (message == null)
					continue;
				Event9User evt = new Event9User ();
				evt.rawMessage = message;
				evt.message = message;
				// Keeps only the 12 most recent channel 9 events under a lock. Example: the 13th
				// enqueue drops the oldest one.
				lock (_queue9)
				{
					_queue9.Enqueue (evt);
					while (_queue9.Count > 12)
						_queue9.Dequeue ();
				}
				// Sets the user message fields first so that the channel 9 handlers, which follow,
				// can read them. The user message dispatch needs a selected page, but the channel
				// 9 dispatch does not.
				Raise_mcUserMessage (evt);
				Invoke_Event (
					delegate (IAsyncEventsProvider h)
					{ h.Invoke_mcChannel9Message (); }
				);
			}
		}

		/// <summary>
		/// The decimal separator messages hooked in the constructor; they go on to the form's own
		/// handling.
		/// </summary>
		private int WndProcCallback (IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
		{
			// Leaving handled false on every call means this hook never consumes a message. The
			// return value of 0 is the same for every message.
			handled = false;
			return 0;
		}

		#endregion

	} // class JalvadorEngineForm

} // namespace

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMIClient {
    internal partial class JalvadorEngineForm : Form, Inspector.ISpyPrmblk, TECP.ITECPErrorCallback, TECP.IJalvadorReconnectionListener, TECP.ITECPFileTransCallback, HMI.Support.IDynamicEnvironment {

		private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(JalvadorEngineForm));
			this.Form1_ToolsOnTop = new MenuItem();
			this.Form1_ScreenCapture = new MenuItem();
			this.Form1_Separator = new MenuItem();
			this.Form1_FileExit = new MenuItem();
			this.Form1_File = new MenuItem();
			this.Form1_ToolsOptions = new MenuItem();
			this.Form1_ToolsKbdHookTest = new MenuItem();
			this.Form1_Tools = new MenuItem();
			this.Form1_ToolsSystemInformation = new MenuItem();
			this.Form1_MainMenu = new MainMenu();
			this.SuspendLayout();

			// 
			// _ToolsOnTop
			// 
			this.Form1_ToolsOnTop.Text = "";
			// 
			// _ScreenCapture
			// 
			this.Form1_ScreenCapture.Text = "Capture...";
			this.Form1_ScreenCapture.Click += new System.EventHandler(this.OnCaptureImage_Clicked);

			// 
			// _Separator
			// 
			this.Form1_Separator.Text = "-";
			// 
			// _FileExit
			// 
			this.Form1_FileExit.Text = "Exit";
			this.Form1_FileExit.Click += ExitHMI;
			// 
			// _File
			// 
			this.Form1_File.MenuItems.Add(this.Form1_ScreenCapture);
			this.Form1_File.MenuItems.Add(this.Form1_Separator);
			this.Form1_File.MenuItems.Add(this.Form1_FileExit);
			this.Form1_File.Text = "File";
			// 
			// _ToolsOptions
			// 
			this.Form1_ToolsOptions.Text = "Options...";
			this.Form1_ToolsOptions.Click += new System.EventHandler(this.Form1_ToolsOptions_Click);
			// 
			// _ToolsKbdHookTest
			// 
			this.Form1_ToolsKbdHookTest.Text = "Key hook tester";
			this.Form1_ToolsKbdHookTest.Click+=OnKeyHookTester_Clicked;
			// 
			// _Tools
			// 
			this.Form1_Tools.MenuItems.Add(this.Form1_ToolsOptions);
			this.Form1_Tools.MenuItems.Add(this.Form1_ToolsKbdHookTest);
			this.Form1_Tools.MenuItems.Add(this.Form1_ToolsSystemInformation);
			this.Form1_Tools.Text = "Tools";
			// 
			// Form1_MainMenu
			// 
			this.Form1_MainMenu.MenuItems.Add(this.Form1_File);
			this.Form1_MainMenu.MenuItems.Add(this.Form1_Tools);

			// 
			// _ToolsSystemInformation
			// 
			this.Form1_ToolsSystemInformation.Text = "System Information";
			this.Form1_ToolsSystemInformation.Click += new System.EventHandler(this.OnSystemInformation_Clicked);

			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.ClientSize = new System.Drawing.Size(800, 480);
			this.Font = new Font("Tahoma", 10f, FontStyle.Regular);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;

			this.Icon = (Icon)resources.GetObject("$this.Icon");   
			this.KeyPreview = true;
			this.Menu = this.Form1_MainMenu;
			this.Name = "JalvadorEngineForm";

			this.ResumeLayout(false);
		}


		private void PostInitializeComponent()
        {
			ControlBox = true;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = "Jalvador HMI Client W32";

            Form1_ToolsOnTop.Text = "Always On Top";
            Form1_ToolsOnTop.Click += new EventHandler(Form1_ToolsOnTop_Click);
            Form1_Tools.MenuItems.Add(Form1_ToolsOnTop);

            Form1_Tools.MenuItems.Add(new MenuItem() { Text = "-" });

            var menuItem = new MenuItem() { Text = "Licences..." };
            menuItem.Click += (s, e) => { var f = new LicenceManagerForm(this); f.ShowDialog(); };
            Form1_Tools.MenuItems.Add(menuItem);

			if (Inspector.InspectorForm.OwnerForm != null) {
                MenuItem menu = new MenuItem("Inspector");
				menu.Click += new EventHandler((s,e) => {
					Inspector.InspectorForm.ShowWindow();
				});

                Form1_MainMenu.MenuItems.Add(menu);
			}

			this.Name = "JalvadorEngineForm";
			this.Text += HMI.Support.Constants.ExeVersion;
        }

        internal class EventMessage {
            public string rawMessage;
        }

        internal class Event9Raw : EventMessage {
        }

        internal class Event9Process : EventMessage {
            public int process;
            public int line;
            public string program;
            public string state;
            public string error;
        }

        internal class Event9RobotMoved : EventMessage {
            public int process;
            public int line;
            public int robot_index;
            public int robot_type;
            public int move_type;
            public int t1_index;
            public int t2_index;
            public int TO_index;
            public int OF_index;
            public int RF_index;
            public int robot_config;
            public string program;
            public string t1_name;
            public string t2_name;
            public string TO_name;
            public string OF_name;
            public string RF_name;
            public double speed;
            public double precision;
        }

        internal class Event9RobotModified : EventMessage {
            public int robotIndex;
            public int tableOffset;
            public int robotType;
            public int axis1;
            public int axis2;
            public int axis3;
            public int axis4;
            public int axis5;
            public int axis6;
        }

        internal class Event9RobotItemActivated : EventMessage {
            public string type;
            public int index;
            public int axis;
        }

        internal class Event9RobotItemModified : EventMessage {
            public string type;
            public int index;
            public string name;
            public double x;
            public double y;
            public double z;
            public double u;
            public double v;
            public double w;
        }

        internal class Event9RobotItemDeleted : EventMessage {
            public string type;
            public int index;
            public int index2;
        }

        internal class Event9User : EventMessage {
            public string message;
        }

        internal class Event9ProgramCompiled : EventMessage {
            public string programName;
            public bool compiled;
        }

        internal class Event9GlobalAdded : EventMessage {
            public string globalName;
            public bool isGlobal;
            public double globalValue;
        }

        internal class Event9GlobalDeleted : EventMessage {
            public string globalName;
            public bool isGlobal;
        }

        public delegate void Action2Delegate(object o1, object o2);
        public delegate void GlobalKeyHookHandler(uint keyCode, bool keyUp);
        private delegate void InvokeEventDelegate(HMI.Support.IAsyncEventsProvider handler);
        private delegate void ProgLabelUpdateDelegate(string s);
        private delegate bool PropCheckerDelegate(HMI.Support.IAsyncEventsProvider handler);
        private delegate void SetupPageDelegate(int z_Idx, string z_LocalTGDFileName, Dictionary<Type, List<HMI.Support.PropSetter>> defaults, int licenceHandle);
        private delegate void ShowBannerDelegate(string z_Filename, int z_Dummy);
        private delegate void ShowMessageUIDelegate(string message, bool showResetBtn);
        private delegate void ShowPageByIndexDelegate(int z_PageToShow);
        private delegate void ShowProgressUIDelegate(string z_TopText, string z_BottomText);
        private delegate void TGDLoadDelegate(string z_FileName, Control.ControlCollection z_Controls, char z_Postpend, EventHandler z_Event);
        private delegate void UpdateProgressUIDelegate(int progress100, string status2);

    }
}
